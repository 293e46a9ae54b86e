/*
 * Holds the geometry of PowerPoint shapes and maps each text box to per-character cells, so that a
 * selection rectangle can be turned into the text under it. ShapeInfo keeps an unscaled position
 * and a cached Rect for hit tests. TextBoxInfo adds a Rate-scaled bound and builds TextDict once,
 * laying characters row by row on a fixed FontSize grid. GetSelectedText first rejects rectangles
 * outside BoundRect, then joins every character whose cell overlaps the selection. SlideShapeInfo
 * groups a slide's size, its Rate and its list of shapes.
 */
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MateAddIn.Models
{
    /// <summary>
    /// 图形信息
    /// </summary>
    public class ShapeInfo
    {
        public Shape Shape { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
        public int Type { get; set; }

        /// <summary>
        /// Rect.Empty marks the rectangle as not yet built. The Rect getter fills it once from
        /// Left, Top, Width and Height, so changes to those properties after the first read are not
        /// reflected.
        /// </summary>
        private Rect rect=Rect.Empty;

        public double Rate { get; set; }

        public string Data { get; set; }

        public Rect Rect 
        { 
            get {
                if (rect==Rect.Empty)
                {
                    rect = new Rect(Left, Top, Width, Height);
                }
                return rect; 
            } 
        }

        /// <summary>
        /// 当前点是否在视图里
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public bool HitTest(Point point)
        {
            // Rect.Contains counts points on the edges as inside. The test uses the unscaled Rect,
            // not anything multiplied by Rate.
            return  Rect.Contains(point);
        }

        /// <summary>
        /// 当前图形是否在可视区域里
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public Rect Intersect(Rect rect)
        {
            // Returns Rect.Empty when the two rectangles do not overlap, so callers compare the
            // result against Rect.Empty or check IsEmpty.
            return Rect.Intersect(this.Rect, rect);
        }
    }

    /// <summary>
    /// 文本框图形信息
    /// </summary>
    public class TextBoxInfo : ShapeInfo
    {
        /// <summary>
        /// 文本大小
        /// </summary>
        public double FontSize { get; set; }
        /// <summary>
        /// 文本框大小
        /// </summary>
        public double BoundHeight { get; set; }
        public double BoundWidth { get; set; }
        public double BoundTop { get; set; }
        public double BoundLeft { get; set; }
        private Rect boundRect;

        public Rect BoundRect
        {
            get
            {
                // Unlike Rect, every coordinate here is multiplied by Rate and rebuilt on each
                // read. For example, BoundLeft 10 with Rate 2 gives X 20.
                boundRect = new Rect(this.BoundLeft * this.Rate, this.BoundTop * this.Rate, this.BoundWidth * this.Rate, this.BoundHeight * this.Rate);
                return boundRect;
            }
        }

        /// <summary>
        /// 缩进
        /// </summary>
        public Thickness Margin { get; set; }

        /// <summary>
        /// 文本
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Built on the first read of TextDict and kept afterwards, so later changes to Text,
        /// FontSize, the bounds or Rate do not rebuild it.
        /// </summary>
        private List<KeyValuePair<string, Rect>> textDict;

        /// <summary>
        /// 文本结合
        /// </summary>
        public List<KeyValuePair<string, Rect>> TextDict
        {
            get
            {
                if (textDict == null)
                {
                    // Rows and columns are BoundHeight and BoundWidth divided by FontSize.
                    // Convert.ToInt32 rounds to the nearest integer, with halves going to even, so
                    // a width of 110 with FontSize 20 gives 5.5 and becomes 6 columns.
                    textDict = new List<KeyValuePair<string, Rect>>();
                    ///计算单行文本框行数
                    int high = Convert.ToInt32(this.BoundHeight / this.FontSize);
                    ///计算单行文本框列数
                    int width = Convert.ToInt32(this.BoundWidth / this.FontSize);

                    // support is always 1 here, so multiplying by it leaves every cell unchanged.
                    int support = 1;

                    if (Text.Contains("\r"))
                    {
                        string[] textArray = Text.Split('\r');
                        // Cells are made only when the number of '\r'-separated lines equals the
                        // computed row count; otherwise TextDict stays empty. Lines are not
                        // wrapped at the column count in this branch.
                        if (textArray.Length == high)
                        {
                            for (int h = 1; h <= textArray.Length; h++)
                            {
                                for (int w = 1; w <= textArray[h - 1].Length; w++)
                                {
                                    ///此时的结合应该是一一对应
                                    var textbound = new Rect((this.BoundLeft + this.FontSize * (w - 1)) * this.Rate * support, (this.BoundTop + this.FontSize * (h - 1)) * this.Rate * support, this.FontSize * this.Rate * support, this.FontSize * this.Rate * support);
                                    textDict.Add(new KeyValuePair<string, Rect>(textArray[h - 1][w - 1].ToString(), textbound));
                                }
                            }
                        }
                    }
                    else
                    {
                        ///长度小于文本框一行的大小
                        if (Text.Length <= width)
                        {
                            ///此时的结合应该是一一对应
                            for (int w = 1; w <= Text.Length; w++)
                            {
                                // Each character gets a FontSize-square cell in column w-1 of the
                                // first row, scaled by Rate. With BoundLeft 10, FontSize 20 and
                                // Rate 2, the third character sits at X (10+40)*2 = 100 with a
                                // size of 40.
                                var textbound = new Rect((this.BoundLeft + this.FontSize * (w - 1)) * this.Rate * support, this.BoundTop * this.Rate * support, this.FontSize * this.Rate * support, this.FontSize * this.Rate * support);
                                textDict.Add(new KeyValuePair<string, Rect>(Text[w - 1].ToString(), textbound));
                            }
                        }
                        else
                        {
                            ///算计有多少行
                            int ouputHigh = (int)Math.Ceiling((double)Text.Length / width);

                            // Text longer than one row is cut into chunks of width characters. For
                            // example, 12 characters with width 5 give ceil(12/5) = 3 rows holding
                            // 5, 5 and then the last 2.
                            string LastText = Text;

                            for (int h = 1; h <= ouputHigh; h++)
                            {
                                string inputText = "";
                                // When the remaining text is exactly width long, it is taken whole
                                // and LastText becomes empty. Because the row count is
                                // ceil(length/width), this can only happen on the final row.
                                if (LastText.Length >= width)
                                {
                                    inputText = LastText.Substring(0, width);
                                    LastText = LastText.Substring(width);
                                }
                                else
                                {
                                    inputText = LastText;
                                }

                                for (int w = 1; w <= inputText.Length; w++)
                                {
                                    var textbound = new Rect((this.BoundLeft + this.FontSize * (w - 1)) * this.Rate * support, (this.BoundTop + this.FontSize * (h - 1)) * this.Rate * support, this.FontSize * this.Rate * support, this.FontSize * this.Rate * support);
                                    textDict.Add(new KeyValuePair<string, Rect>(inputText[w - 1].ToString(), textbound));
                                }

                            }

                        }
                    }
                }
                return textDict;
            }
        }

        /// <summary>
        /// 获取选中文本
        /// </summary>
        /// <returns></returns>
        public string GetSelectedText(Rect rect)
        {
            // Null or empty Text returns an empty string before TextDict is ever built.
            if (string.IsNullOrEmpty(Text))
            {
                return string.Empty;
            }
            // Early exit: a selection outside the scaled bound cannot overlap any character cell.
            if (Rect.Intersect(BoundRect, rect) == Rect.Empty)
            {
                return string.Empty;
            }
            string output = string.Empty;
            foreach (var item in TextDict)
            {
                // For rectangles whose edges only touch, WPF's Rect.Intersect returns a zero-size
                // rectangle that is not empty, so a cell touching the edge of the selection is
                // included.
                if (!Rect.Intersect(rect, item.Value).IsEmpty)
                {
                    // Characters are appended in the order they were added.
                    output += item.Key;
                }
            }
            return output;

        }
    }

    /// <summary>
    /// The shape list starts empty so shapes can be added without a null check. Rate is stored
    /// alongside the slide size but is not applied in this class.
    /// </summary>
    public class SlideShapeInfo
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rate { get; set; }
        public List<ShapeInfo> ShpeInfos { get; set; } = new List<ShapeInfo>();
    }
}
