/*
 * Base for one box in an equation line: it owns the WPF elements that draw the box, tracks its
 * position and size, and finds its neighbours through the IBoxLine that holds it. Subclasses
 * register their elements through AddElement. AddElement also subscribes to child line and text
 * events, so any size or text change is raised again as OnBoxSizeChanged. AppendToHost and
 * RemoveInHost add those same elements to a Canvas or take them off it. Selection and input walk
 * into the first or last child, recursing through nested lines until a text box is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;
using RG.WPF.Toolkit.Utils;

namespace RG.WPF.Chemist.Controls
{
    /// <summary>
    /// 一般框
    /// </summary>
    public abstract class BaseBox : IBox
    {
        /// <summary>
        /// 元素集合
        /// </summary>
        private List<FrameworkElement> _elements = new List<FrameworkElement>();

        /// <summary>
        /// 下一个方框元素
        /// </summary>
        public IBox NextBox
        {
            get
            {
                if (Line == null)
                {
                    return null;
                }

                // Position is found by searching the line's box list; a box not in that list gets
                // −1 and so has no neighbours.
                var index = Line.Boxes.IndexOf(this);
                // The last box has no next box; with three boxes, index 2 returns null.
                if (index < 0 || index == Line.Boxes.Count - 1)
                {
                    return null;
                }
                return Line.Boxes[index + 1];
            }
        }

        public IBox PrevBox
        {
            get
            {
                if (Line == null)
                {
                    return null;
                }

                var index = Line.Boxes.IndexOf(this);
                // Index 0 (the first box) and −1 (not found) both give no previous box.
                if (index <= 0)
                {
                    return null;
                }
                return Line.Boxes[index - 1];
            }
        }

        /// <summary>
        /// 方框宽度
        /// </summary>
        public double BoxWidth { get; protected set; }

        /// <summary>
        /// 方框高度
        /// </summary>
        public double BoxHeight { get; protected set; }

        /// <summary>
        /// 方框左侧（X）
        /// </summary>
        public virtual double Left { get; set; }

        /// <summary>
        /// 方框顶部（Y）
        /// </summary>
        public virtual double Top { get; set; }

        /// <summary>
        /// 方框底部（Y）
        /// </summary>
        public double Bottom => Top + BoxHeight;

        /// <summary>
        /// 方框右侧（X）
        /// </summary>
        public double Right => Left + BoxWidth;

        /// <summary>
        /// 方框矩形
        /// </summary>
        public Rect Rect => new Rect(Left, Top, BoxWidth, BoxHeight);

        /// <summary>
        /// 方框所处的行
        /// </summary>
        public IBoxLine Line { get; set; }

        /// <summary>
        /// 子元素
        /// </summary>
        public List<FrameworkElement> Children
        {
            get
            {
                // The filtered list is built on the first read and then kept, so it holds the line
                // and text-block elements that were in _elements at that moment, in the order they
                // were added.
                if (_children == null)
                {
                    _children = new List<FrameworkElement>();
                    foreach (var element in _elements)
                    {
                        if (element is IBoxLine || element is ITextBlock)
                        {
                            _children.Add(element);
                        }
                    }
                }
                return _children;
            }
        }
        private List<FrameworkElement> _children;

        /// <summary>
        /// 触发大小改变事件
        /// </summary>
        public event EventHandler OnBoxSizeChanged;

        /// <summary>
        /// 转换为序列化对象
        /// </summary>
        /// <returns></returns>
        public abstract RBox ToRBox();

        /// <summary>
        /// Turns a point in this box's coordinates into coordinates of the Level 0 line by adding
        /// the box offset and then the Left/Top of each enclosing line. Example: a box at (5, 2) in
        /// a Level 1 sub line at (30, 10) turns point (1, 1) into (6, 3), then (36, 13), and the
        /// walk moves on to the line holding the sub line's owner box.
        /// </summary>
        public Point PointToLine(Point point)
        {
            point.X += Left;
            point.Y += Top;

            var line = Line;
            // The loop ends only when a line of Level 0 is reached; each step climbs from a
            // SubLine to the line of its owner box.
            while (line.Level != 0)
            {
                point.X += line.Left;
                point.Y += line.Top;

                var topLine = line as SubLine;
                if (topLine != null)
                {
                    line = topLine.Owner.Line;
                }
            }
            return point;
        }
        /// <summary>
        /// 更新方框位置大小
        /// </summary>
        /// <param name="left"></param>
        /// <param name="line"></param>
        public abstract void Update(double left, IBoxLine line);

        /// <summary>
        /// 方框子元素大小改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChildSizeChanged(object sender, EventArgs e)
        {
            OnBoxSizeChanged?.Invoke(this, e);
        }

        /// <summary>
        /// 将文字块加入画板宿主
        /// </summary>
        /// <param name="canvas"></param>
        public void AppendToHost(Canvas canvas)
        {
            foreach (var element in _elements)
            {
                canvas.Children.Add(element);
            }
        }

        /// <summary>
        /// 将文字块移除画板宿主
        /// </summary>
        /// <param name="canvas"></param>
        public void RemoveInHost(Canvas canvas)
        {
            foreach (var element in _elements)
            {
                canvas.Children.Remove(element);
            }
        }

        /// <summary>
        /// Every drawn element of a box goes through here. It is recorded for hosting and hit
        /// tests, tagged with this box so the element leads back to it, and hooked so that child
        /// changes bubble up as OnBoxSizeChanged.
        /// </summary>
        protected void AddElement(FrameworkElement element)
        {
            _elements.Add(element);
            element.Tag = this;
            var line = element as IBoxLine;
            if (line != null)
            {
                line.OnLineSizeChanged += OnChildSizeChanged;
                // An element that is a line gets only the line hook; the text hook is not also
                // attached.
                return;
            }
            var box = element as ITextBlock;
            if (box != null)
            {
                box.OnTextChanged += OnChildSizeChanged;
            }
        }

        /// <summary>
        /// Only the horizontal span is tested, ends included; Top and Bottom play no part.
        /// </summary>
        public bool Contains(Point point)
        {
            return Left <= point.X && Right >= point.X;
        }

        public abstract void ChangeColor(Brush oldBrush, Brush newBrush, bool needReset = true, bool isSelectAll = false);

        /// <summary>
        /// Walks to the leftmost text box. A line child recurses into its first box, and a text box
        /// gets its default caret index. Returns null when the line child has no boxes or the first
        /// child is neither kind.
        /// </summary>
        public ITextBox SelectLeft()
        {
            var element = Children.First();
            var line = element as IBoxLine;
            if (line != null)
            {
                if (line.Boxes.Count == 0)
                {
                    return null;
                }
                return line.Boxes.First().SelectLeft();
            }
            var box = element as ITextBox;
            if (box != null)
            {
                box.SetCaretIndex();
                return box;
            }
            return null;
        }

        /// <summary>
        /// Mirror of SelectLeft on the last child, using SetCaretIndex(true) for the caret.
        /// </summary>
        public ITextBox SelectRight()
        {
            var element = Children.Last();
            var line = element as IBoxLine;
            if (line != null)
            {
                if (line.Boxes.Count == 0)
                {
                    return null;
                }
                return line.Boxes.Last().SelectRight();
            }
            var box = element as ITextBox;
            if (box != null)
            {
                box.SetCaretIndex(true);
                return box;
            }
            return null;
        }

        /// <summary>
        /// 开始输入
        /// </summary>
        /// <returns></returns>
        public ITextBox Input(bool isLast = true)
        {
            if (Children.Count > 0)
            {
                var element = isLast ? Children.Last() : Children.First();

                var box = element as ITextBox;
                if (box != null)
                {
                    // Empty text always puts the caret at 0. Otherwise it goes to the end when
                    // entering from the last child ("H2O" gives 3) and to 0 when entering from the
                    // first.
                    box.CaretIndex = box.IsEmptyText ? 0 : (isLast ? box.Text.Length : 0);
                    box.IsInput = true;
                    return box;
                }

                var line = element as IBoxLine;
                if (line != null)
                {
                    // A line child passes isLast on to its last or first box, so input reaches the
                    // innermost text box on that side.
                    return isLast ? line.Boxes.Last().Input(isLast) : line.Boxes.First().Input(isLast);
                }
            }
            return null;
        }

        public ITextBox HitBox(System.Windows.Input.MouseButtonEventArgs e)
        {
            // An arrow box never reports a hit from this method.
            if (this is HasLineBox)
            {
                return null;
            }
            foreach (var element in _elements)
            {
                // Each element is tested in its own coordinates, so the point is inside when it
                // lies between 0 and the element's actual width and height. The first such element
                // wins, and the result is null if that element is not an ITextBox.
                var point = e.GetPosition(element);
                if (point.X >= 0 && point.X <= element.ActualWidth && point.Y >= 0 && point.Y <= element.ActualHeight)
                {
                    return element as ITextBox;
                }
            }
            return null;
        }
    }
}
