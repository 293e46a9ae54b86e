using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RG.WPF.Chemist.Enums;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;
using RG.WPF.Toolkit.Utils;

namespace RG.WPF.Chemist.Controls
{
    /// <summary>
    /// 方程式部分
    /// </summary>
    public class HasLineBox : BaseBox
    {
        /// <summary>
        /// 顶部（Y）
        /// </summary>
        public override double Top
        {
            get { return _top; }
            set
            {
                // Only the change is applied to the children: moving Top from 10 to 15 moves the
                // arrow and both lines down by 5.
                var offsetTop = value - _top;

                ArrowElement.Top += offsetTop;
                if (TopLine != null)
                {
                    TopLine.Top += offsetTop;
                }
                if (BtmLine != null)
                {
                    BtmLine.Top += offsetTop;
                }

                _top = value;
            }
        }

        private double _top;

        private bool _isChangedColor;

        /// <summary>
        /// 左侧（X）
        /// </summary>
        public override double Left
        {
            get { return ArrowElement.Left; }
            set
            {
                // The arrow's Left is the box's Left; the sub lines follow by the same offset.
                var offsetLeft = value - ArrowElement.Left;
                ArrowElement.Left = value;
                if (TopLine != null)
                {
                    TopLine.Left += offsetLeft;
                }
                if (BtmLine != null)
                {
                    BtmLine.Left += offsetLeft;
                }
            }
        }

        /// <summary>
        /// 顶部线
        /// </summary>
        public ISubLine TopLine { get; private set; }

        /// <summary>
        /// 底部线
        /// </summary>
        public ISubLine BtmLine { get; private set; }

        /// <summary>
        /// 箭头
        /// </summary>
        public ArrowElement ArrowElement { get; private set; }

        /// <summary>
        /// 方框级别
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// 方框顶部是否被选择
        /// </summary>
        public bool? IsSelectedTop { get; set; }

        /// <summary>
        /// arrow前景色
        /// </summary>
        private string _foreground = ResUtil.TextMainBrushColor;

        /// <summary>
        /// 方程式
        /// </summary>
        /// <param name="line"></param>
        /// <param name="type"></param>
        public HasLineBox(IBoxLine line, ArrowType type)
        {
            Line = line;
            ArrowElement = new ArrowElement(type, line.BaseFontSize);
            // Sub lines are one level deeper than the line holding this box; PointToLine relies on
            // levels to climb back to Level 0.
            Level = line.Level + 1;
            TopLine = new SubLine(Level) { Owner = this };
            // Each new sub line starts with one NormalBox, so selection and input into it find a
            // box.
            TopLine.Insert(-1, new NormalBox(TopLine));
            BtmLine = new SubLine(Level) { Owner = this };
            BtmLine.Insert(-1, new NormalBox(BtmLine));
            AddElement(TopLine as FrameworkElement);
            AddElement(ArrowElement);
            AddElement(BtmLine as FrameworkElement);
        }

        /// <summary>
        /// 方程式
        /// </summary>
        /// <param name="line"></param>
        /// <param name="hasline"></param>
        public HasLineBox(IBoxLine line, RHasLine hasline)
        {
            Line = line;
            _foreground = hasline.Foreground;
            _isChangedColor = hasline.IsChangedColor;
            ArrowElement = new ArrowElement(hasline.ArrowType, line.BaseFontSize)
            {
                Length = hasline.ArrowWidth
            };
            // The saved foreground string is turned into a brush and applied to the arrow before
            // it is placed.
            ArrowElement.ChangeColor(null, hasline.Foreground.ToBrush());
            ArrowElement.UpdateLocation(hasline.ArrowLeft, hasline.ArrowTop);

            // A sub line is rebuilt only when its saved height is not zero; otherwise it stays
            // null, and the members here check for that.
            if (hasline.TopLine.Height != 0d)
            {
                // The restored line gets no parent line; Owner links it back to this box instead.
                TopLine = hasline.TopLine.ToLine(null) as ISubLine;
                TopLine.Owner = this;
                TopLine.Top = hasline.TopTop;
                TopLine.Left = hasline.TopLeft;
                AddElement(TopLine as FrameworkElement);
            }

            if (hasline.BtmLine.Height != 0d)
            {
                BtmLine = hasline.BtmLine.ToLine(null) as ISubLine;
                BtmLine.Owner = this;
                BtmLine.Top = hasline.BtmTop;
                BtmLine.Left = hasline.BtmLeft;
                AddElement(BtmLine as FrameworkElement);
            }

            AddElement(ArrowElement);

            // _top is written to the field, so the restored line tops are not moved again. Left
            // goes through the setter, however, and the arrow already sits at ArrowLeft, so each
            // restored line shifts by Left − ArrowLeft.
            _top = hasline.Top;
            Left = hasline.Left;
            BoxWidth = hasline.BoxWidth;
            BoxHeight = hasline.BoxHeight;
        }

        public override void ChangeColor(Brush oldBrush, Brush newBrush, bool needReset = true, bool isSelectAll = false)
        {
            // needReset clears the flag that would otherwise stop the arrow from being recoloured
            // below.
            if (needReset)
            {
                _isChangedColor = false;
            }
            // A null old brush takes the whole-box path. When a side is selected (IsSelectedTop
            // not null) and this is not a select-all, only that side's line is recoloured.
            // Otherwise both lines and the arrow are recoloured, and the new colour is kept in
            // _foreground.
            if (oldBrush == null)
            {
                //选择全部
                if (!isSelectAll && IsSelectedTop != null)
                {
                    if (IsSelectedTop == true)
                    {
                        TopLine?.ChangeColor(oldBrush, newBrush, needReset, true);
                    }
                    else
                    {
                        BtmLine?.ChangeColor(oldBrush, newBrush, needReset, true);
                    }
                }
                else
                {
                    TopLine?.ChangeColor(oldBrush, newBrush, needReset, true);
                    BtmLine?.ChangeColor(oldBrush, newBrush, needReset, true);
                    ArrowElement.ChangeColor(oldBrush, newBrush);
                    _isChangedColor = true;
                    _foreground = newBrush.ToString();
                }
            }
            else//选中改变颜色 or 选中鼠标移到未高亮的位置
            {
                // With an old brush, both lines always take the change. The arrow changes only if
                // it was not already recoloured and its own ChangeColor reports a change, and only
                // then is _foreground updated.
                TopLine?.ChangeColor(oldBrush, newBrush, needReset, true);
                BtmLine?.ChangeColor(oldBrush, newBrush, needReset, true);
                if (!_isChangedColor && ArrowElement.ChangeColor(oldBrush, newBrush))
                {
                    _foreground = newBrush.ToString();
                }
            }
        }

        /// <summary>
        /// 更新方框位置大小
        /// </summary>
        public override void Update(double left, IBoxLine line)
        {
            //基线差(height-baseline)
            var offsetBaseLine = FontUtil.GetFontHeight(line.BaseFontSize);
            //箭头位置
            ArrowElement.Left = left;
            var arrowRenderHeight = ArrowElement.GetRenderHeight(ArrowElement.ArrowType, line.BaseFontSize);
            // The arrow is centred in the base font height below BaseLineTop: BaseLineTop 10, font
            // height 20 and arrow height 6 give arrowTop 17.
            var arrowTop = line.BaseLineTop + (offsetBaseLine - ArrowElement.RenderHeight) / 2;

            var arrowWidth = ArrowElement.GetRenderWidth(line.BaseFontSize);
            ArrowElement.Top = arrowTop;

            double renderTopLineWidth = 0, renderTopLineHeight = 0;
            double renderBtmLineWidth = 0, renderBtmLineHeight = 0;
            var boxHeight = ArrowElement.RenderHeight;

            //初始化先放上面
            _top = arrowTop;

            //更新上面那根线
            if (TopLine != null)
            {
                renderTopLineWidth = TopLine.LineWidth;
                renderTopLineHeight = TopLine.LineHeight;
                // The top line sits 3.5 above the arrow: a line height of 15 gives Top 17 − 3.5 −
                // 15 = −1.5, and the box height grows from 6 to 24.5.
                TopLine.Top = arrowTop - 3.5 - renderTopLineHeight;
                boxHeight += 3.5 + renderTopLineHeight;
                // The field is written rather than Top, because the setter would shift the arrow
                // and lines that were just placed.
                _top = TopLine.Top;
            }

            //更新下面那根线
            if (BtmLine != null)
            {
                renderBtmLineWidth = BtmLine.LineWidth;
                renderBtmLineHeight = BtmLine.LineHeight;
                // The bottom line starts 3.5 below the arrow at 17 + 6 + 3.5 = 26.5; a line height
                // of 12 grows the box height to 40.
                BtmLine.Top = arrowTop + ArrowElement.RenderHeight + 3.5;
                boxHeight += 3.5 + renderBtmLineHeight;
            }

            //保存线最宽
            var boxWidth = arrowWidth;
            var lineWidth = Math.Max(renderTopLineWidth, renderBtmLineWidth);
            // The box widens only when a line is wider than the arrow, and then by a margin of 6:
            // lines of 40 and 20 with an arrow of 30 give a width of 46.
            if (lineWidth > arrowWidth)
            {
                boxWidth = lineWidth + 6;
            }

            //如果上线比较长
            if (TopLine != null)
            {
                // Each line is centred in the box width: with left 0 and width 46, the 40-wide
                // line starts at 3 and the 20-wide line at 13.
                TopLine.Left = left + (boxWidth - renderTopLineWidth) / 2;
            }
            //如果下线比较长
            if (BtmLine != null)
            {
                BtmLine.Left = left + (boxWidth - renderBtmLineWidth) / 2;
            }

            //修改箭头宽度
            ArrowElement.Length = boxWidth;
            BoxWidth = boxWidth;
            BoxHeight = boxHeight;
        }

        public override RBox ToRBox()
        {
            // Position and size are not set here; a missing sub line is written as a new RLine of
            // the same level.
            return new RHasLine(ArrowElement.ArrowType, Level)
            {
                Foreground = _foreground,
                IsChangedColor = _isChangedColor,
                TopLine = TopLine == null ? new RLine(Level) : TopLine.ToRLine(),
                BtmLine = BtmLine == null ? new RLine(Level) : BtmLine.ToRLine()
            };
        }
    }
}
