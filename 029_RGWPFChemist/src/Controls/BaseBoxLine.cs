/*
 * Lays IBox items out in a horizontal row on a Canvas. Each box is placed to the right of the one
 * before it, starting at Padding, and the row is shifted vertically so its content starts at
 * Padding while BaseLineTop tracks the baseline. Insert, Remove and UpdateBox change the Boxes
 * list and then call RefreshUI, which reflows left positions, then tops, then raises
 * OnLineSizeChanged and invalidates measure. Each inserted box is hooked to OnBoxSizeChanged so
 * its own size changes re-run the layout, and Remove and Clear unhook it. Font sizes default by
 * Level, and the row can be copied out as an RLine model.
 */
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Chemist.Controls
{
    /// <summary>
    /// 文本内容的基线
    /// </summary>
    public class BaseBoxLine : Canvas, IBoxLine
    {
        /// <summary>
        /// Null until set; while a field is null, BaseFontSize and SubFontSize fall back to
        /// level-based FontUtil sizes.
        /// </summary>
        private double? _baseFontSize;

        private double? _superiorFontSize;

        public event EventHandler OnLineSizeChanged;

        public int Level { get; protected set; }

        public double BaseFontSize
        {
            get
            {
                // An explicit value wins. Otherwise level 0 uses FontUtil.HugFontSize and levels 1
                // to 3 use FontUtil.MediumFontSize.
                if (_baseFontSize != null)
                    return (double)_baseFontSize;
                if (Level != 0)
                    return FontUtil.MediumFontSize;
                return FontUtil.HugFontSize;
            }
            set
            {
                _baseFontSize = value;
            }
        }
        public double SubFontSize
        {
            get
            {
                if (_superiorFontSize != null)
                    return (double)_superiorFontSize;
                if (Level != 0)
                    return FontUtil.SmallFontSize;
                return FontUtil.BigFontSize;
            }
            set
            {
                _superiorFontSize = value;
            }
        }
        /// <summary>
        /// While true, Insert attaches boxes without positioning them or refreshing, so a later
        /// UpdateBox or RefreshUI is needed to lay them out.
        /// </summary>
        public bool IsStopUpdate { get; set; }
        public double Left
        {
            get { return GetLeft(this); }
            set { SetLeft(this, value); }
        }
        public double Top
        {
            get { return GetTop(this); }
            set { SetTop(this, value); }
        }

        public virtual double BaseLineTop { get; set; }
        public double LineWidth
        {
            get
            {
                if (Boxes.Count == 0)
                    return 0;
                // The last box's Right minus the leading Padding; this relies on the boxes being
                // kept in left-to-right order.
                return Boxes.Last().Right - Padding;
            }
        }

        public double LineHeight
        {
            get
            {
                if (Boxes.Count == 0)
                    return 0;
                // The height reaches at least one base font height below BaseLineTop, even when
                // every box is shorter.
                double bottom = Boxes.Max(b => b.Bottom);
                double bottom2 = FontUtil.GetFontHeight(BaseFontSize) + BaseLineTop;
                return Math.Max(bottom, bottom2) - Padding;
            }
        }

        public List<IBox> Boxes { get; protected set; }
        protected double Padding { get; set; }

        protected BaseBoxLine(int level)
        {
            // Level is clamped to 0..3, so -2 becomes 0 and 7 becomes 3.
            level = level < 0 ? 0 : level;
            level = level > 3 ? 3 : level;
            Level = level;
            Boxes = new List<IBox>();
        }

        /// <summary>
        /// 基线相对于（0,0）的坐标
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Point PointToZeroLine(Point point)
        {
            // A sub-line adds its own offset and hands the point to its owner's line. The
            // recursion climbs until it reaches a line that isn't an ISubLine, and that point is
            // returned.
            ISubLine subLine = this as ISubLine;
            if (subLine != null)
            {
                point.X += Left;
                point.Y += Top;
                return subLine.Owner.Line.PointToZeroLine(point);
            }
            return point;
        }

        #region IBoxLine

        /// <summary>
        /// 在指定坐标插入框
        /// </summary>
        /// <param name="index"></param>
        /// <param name="box"></param>
        public void Insert(int index, IBox box)
        {
            // Wraps the index into 0..Count. With 3 boxes, -1 becomes 3 (append), -4 becomes 0 and
            // 2 stays 2.
            index += Boxes.Count + 1;
            index %= (Boxes.Count + 1);
            // Line is set before AppendToHost and Update so the box sees its owning line;
            // OnBoxSizeChanged later relies on box.Line to find it.
            box.Line = this;
            Boxes.Insert(index, box);
            box.AppendToHost(this);
            box.OnBoxSizeChanged += OnBoxSizeChanged;
            if (IsStopUpdate)
                return;
            // The box is placed right after its left neighbour, or at Padding when it comes first.
            box.Update(index == 0 ? Padding : Boxes[index - 1].Right, this);
            RefreshUI();
        }

        public void RaiseOnLineSizeChanged()
        {
            OnLineSizeChanged?.Invoke(this, new EventArgs());
        }

        public void ChangeColor(Brush oldBrush, Brush newBrush, bool needReset = true, bool isSelectedAll = false)
        {
            foreach (var box in Boxes)
            {
                box.ChangeColor(oldBrush, newBrush, needReset, isSelectedAll);
            }
        }

        public void UpdateBox(IBox box)
        {
            if (box == null) return;
            int idx = Boxes.IndexOf(box);
            if (idx < 0) return;
            box.Update(idx == 0 ? Padding : Boxes[idx - 1].Right, this);
            RefreshUI();
        }

        public void RefreshUI()
        {
            // The left pass runs before the top pass, and the event fires only after both, so
            // listeners see the final positions.
            AdjustLeft();
            AdjustTop();
            RaiseOnLineSizeChanged();
            InvalidateMeasure();
        }

        /// <summary>
        /// 在指定位置删除
        /// </summary>
        /// <param name="box"></param>
        public void Remove(IBox box)
        {
            int idx = Boxes.IndexOf(box);
            if (idx == -1) return;
            // Unknown boxes are ignored. A removed box is unhooked so its later size changes no
            // longer relayout this line.
            box.RemoveInHost(this);
            Boxes.RemoveAt(idx);
            box.OnBoxSizeChanged -= OnBoxSizeChanged;
            RefreshUI();
        }

        public void Clear()
        {
            // Each box is detached and unhooked, but RefreshUI isn't called and OnLineSizeChanged
            // isn't raised.
            while (Boxes.Count > 0)
            {
                var box = Boxes[0];
                box.RemoveInHost(this);
                Boxes.RemoveAt(0);
                box.OnBoxSizeChanged -= OnBoxSizeChanged;
            }
        }
        #endregion

        public RLine ToRLine()
        {
            // Copies the level, the boxes and the resolved font sizes, so defaults taken from
            // Level are written out as concrete values.
            var result = new RLine(0);
            result.Level = Level;
            foreach (var box in Boxes)
            {
                result.Add(box.ToRBox());
            }
            result.BaseFontSize = BaseFontSize;
            result.SubFontSize = SubFontSize;

            return result;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = ElementUtil.GetRenderSize(this, constraint);
            // The height is at least one base font line plus Padding, and then Padding is added on
            // both axes. For example, a 50×10 render with font height 20 and Padding 2 becomes
            // 52×24.
            double height = FontUtil.GetFontHeight(BaseFontSize) + Padding;
            if (size.Height < height)
                size.Height = height;
            size.Width += Padding;
            size.Height += Padding;
            return size;
        }

        private void OnBoxSizeChanged(object sender, EventArgs e)
        {
            var box = sender as IBox;
            if (box != null)
            {
                // Relays through box.Line, which Insert set to this line.
                box.Line.UpdateBox(box);
                OnLineSizeChanged?.Invoke(this, e);
            }
        }

        private void AdjustLeft()
        {
            for (int i = 0; i < Boxes.Count; i++)
            {
                Boxes[i].Left = i == 0 ? Padding : Boxes[i - 1].Right;
            }
        }

        private void AdjustTop()
        {
            if (Boxes.Count == 0) return;
            var allSub = true;
            foreach(var box in Boxes)
            {
                if (box as SubBox == null)
                {
                    allSub = false;
                    break;
                }
            }
            // When every box is a SubBox, the shift moves BaseLineTop to Padding and moves the
            // boxes by the same amount.
            if (allSub)
            {
                var minTop = Boxes.Min(b => b.Top);
                if (BaseLineTop != Padding)
                {
                    var offset = BaseLineTop - Padding;
                    BaseLineTop = Padding;
                    Boxes.ForEach(b => { b.Top -= offset; });
                }
            }
            else
            {
                // Otherwise the topmost box is moved to Padding. With Padding 0, the top box at 5
                // and BaseLineTop 12, every box moves up 5 and BaseLineTop becomes 7.
                var minTop = Boxes.Min(b => b.Top);
                if (minTop != Padding)
                {
                    var offset = minTop - Padding;
                    BaseLineTop = BaseLineTop - offset;
                    Boxes.ForEach(b => { b.Top -= offset; });
                }
            }
        }

        /// <summary>
        /// Explicit interface member that forwards to UIElement.TranslatePoint.
        /// </summary>
        Point IBoxLine.TranslatePoint(Point point, UIElement element) { return TranslatePoint(point, element); }
    }
}
