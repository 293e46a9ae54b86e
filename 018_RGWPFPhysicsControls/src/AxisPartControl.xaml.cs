/*
 * Draws a labelled coordinate axis for a physics display. SetAxisRange rounds the limits to a
 * label step and places the horizontal axis at the zero row between canvas heights 60 and 390. It
 * then rebuilds the tick rectangles and labels for each half-axis and hands them to ItemsControls,
 * with JudgeMark choosing tick count, tick-length alternation and label step. convertAxisToCanvas
 * maps values into canvas coordinates using the stored limits and the panel sizes that
 * SetAxisRange sets, so it depends on an earlier SetAxisRange call; the constructor makes one. The
 * remaining methods place and show dashed guide lines and a value readout for a point.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;


namespace RG.WPF.Physics.Controls
{
    /// <summary>
    /// AxisPartControl.xaml 的交互逻辑
    /// </summary>
    public partial class AxisPartControl : UserControl
    {
        /// <summary>
        /// Canvas y of the bottom end of the vertical span; the zero row is interpolated between
        /// this and init_y_y2.
        /// </summary>
        private static readonly int init_y_y1 = 390;

        /// <summary>
        /// Canvas y of the top end of that span, where y_max lands.
        /// </summary>
        private static readonly int init_y_y2 = 60;

        /// <summary>
        /// Limits as rounded by SetAxisRange; convertAxisToCanvas rejects points outside them and
        /// scales by them.
        /// </summary>
        private int x_max = 5;

        private int y_min;

        private int y_max = 5;

        /// <summary>
        /// Built once in the constructor and replayed at the start of every SetAxisRange call.
        /// </summary>
        private Storyboard axis_storyboard;

        /// <summary>
        /// Each list is cleared and refilled by SetAxisRange, then assigned as the ItemsSource of
        /// the matching ItemsControl.
        /// </summary>
        private List<Rectangle> axis_x_mark_list = new List<Rectangle>();//横轴标点数量

        private List<TextBlock> axis_x_value_list = new List<TextBlock>();//横轴坐标值数量

        private List<Rectangle> axis_y_mark_plug_list = new List<Rectangle>();//纵轴 标点数量

        private List<TextBlock> axis_y_value_plug_list = new List<TextBlock>();//纵轴 坐标值数量

        private List<Rectangle> axis_y_mark_minus_list = new List<Rectangle>();//纵轴 标点数量 负数

        private List<TextBlock> axis_y_value_minus_list = new List<TextBlock>();//纵轴 坐标值数量

        public AxisPartControl()
        {
            InitializeComponent();

            axis_storyboard = new Storyboard();

            // Each listed element gets its own 0-to-1 opacity animation of 0.2 s; the vertical
            // axis line, the y arrow and the unit labels are not listed, so they do not fade.
            foreach (FrameworkElement item in new List<FrameworkElement>() { line_x_axis, rectangle_zero_x_mark, textblock_zero_value,
                 path_x_arrow, itemscontrol_axis_x_mark, itemscontrol_axis_x_value,itemscontrol_axis_y_mark_plus, itemscontrol_axis_y_value_plus ,
                 itemscontrol_axis_y_mark_minus,itemscontrol_axis_y_value_minus})
            {
                DoubleAnimation doubleAnimation = new DoubleAnimation()
                {
                    From = 0,
                    To = 1,
                    Duration = TimeSpan.FromSeconds(0.2),
                };
                Storyboard.SetTarget(doubleAnimation, item);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(OpacityProperty));
                axis_storyboard.Children.Add(doubleAnimation);
            }

            // Default range so the axis is drawn before any caller sets one: x from 0 to 4, y from
            // -5 to 5.
            SetAxisRange(4, 5, -5);
        }


        /// <summary>
        /// 获取坐标轴最上方的位置
        /// </summary>
        /// <returns></returns>
        public double getAxisXTop()
        {
            // SetAxisRange sets Y1 to the zero row, so this is the canvas y of the horizontal
            // axis.
            return line_x_axis.Y1;
        }

        /// <summary>
        /// 设置坐标轴范围（最大值绝对值） x轴最大 y轴最大，y轴最小。
        /// </summary>
        /// <param name="x_max"></param>
        /// <param name="y_max"></param>
        /// <param name="y_min"></param>
        public void SetAxisRange(int x_max, int y_max, int y_min = 0)
        {
            // The fade replays even when the range below is rejected.
            axis_storyboard.Begin();//播放动画

            // With both limits zero the ratio for zeroHeight would be 0/0, so the call stops here
            // and the previous layout stays.
            if (y_max == 0 && y_min == 0)
            {
                return;
            }

            // From 11 to 20 labels step by 2, so an odd limit moves one further out: 13 becomes
            // 14. In C# a negative odd number has remainder -1, so below -13 becomes -14.
            if (y_max > 10 && y_max < 20 && y_max % 2 == 1)
            {
                y_max += 1;
            }
            if (y_min < -10 && y_min > -20 && y_min % 2 == -1)
            {
                y_min -= 1;
            }

            // From 21 to 50 the labels step by 5, so a limit is pushed to the next multiple of 5.
            // For example, 23 becomes 25.
            if (x_max > 20 && x_max <= 50 && x_max % 5 != 0)
            {
                x_max += 5 - x_max % 5;
            }
            if (y_max > 20 && y_max <= 50 && y_max % 5 != 0)
            {
                y_max += 5 - y_max % 5;
            }
            // A negative remainder makes 5 + y_min % 5 the distance to the next lower multiple:
            // -23 % 5 is -3, so -23 drops by 2 to -25.
            if (y_min < -20 && y_min >= -50 && y_min % 5 != 0)
            {
                y_min -= 5 + y_min % 5;
            }

            // Above 50 the labels step by 10, so a limit that is not a multiple of 10 is pushed
            // to the next multiple of 10. For example, 55 becomes 60.
            if (x_max > 50 && x_max % 10 != 0)
            {
                x_max += 10 - x_max % 10;
            }
            if (y_max > 50)
            {
                if (y_max % 10 != 0)
                {
                    y_max += 10 - y_max % 10;
                }
            }
            if (y_min < -50)
            {
                if (y_min % 10 != 0)
                {
                    // For example -55 % 10 is -5, so y_min drops by 5 to -60.
                    y_min -= 10 + y_min % 10;
                }
            }
            this.x_max = x_max;
            this.y_min = y_min;
            this.y_max = y_max;

            //重新设置高
            int zeroHeight = (int)(y_max * 1.0 / (y_max - y_min) * (init_y_y1 - init_y_y2)) + init_y_y2;
            line_x_axis.Y1 = zeroHeight;
            line_x_axis.Y2 = zeroHeight;

            // The vertical line extends 10 past each end whose half-axis has values; a zero limit
            // ends the line at the axis itself.
            line_y_axis.Y1 = init_y_y1 + (y_min == 0 ? 0 : 10);
            line_y_axis.Y2 = init_y_y2 + (y_max == 0 ? 0 : -10);


            // With no positive half the horizontal axis sits at the top, so ticks and labels go
            // above it, the y unit and arrow move to the bottom and the arrow is flipped to point
            // down.
            if (y_max == 0)
            {
                Canvas.SetTop(itemscontrol_axis_x_mark, zeroHeight - 8);
                Canvas.SetTop(itemscontrol_axis_x_value, zeroHeight - 24);
                Canvas.SetTop(textblock_axis_y_unit, 397);
                Canvas.SetTop(path_y_arrow, 391);
                Canvas.SetLeft(path_y_arrow, 41);
                TransformGroup transform1 = new TransformGroup();
                ScaleTransform scaleTransform = new ScaleTransform(1, -1);
                transform1.Children.Add(scaleTransform);

                path_y_arrow.LayoutTransform = transform1;
            }
            else
            {
                Canvas.SetTop(itemscontrol_axis_x_mark, zeroHeight + 3);
                Canvas.SetTop(itemscontrol_axis_x_value, zeroHeight + 12);
                Canvas.SetTop(textblock_axis_y_unit, 20);
                Canvas.SetTop(path_y_arrow, 38);
                Canvas.SetLeft(path_y_arrow, 40);
                // Resets the arrow to unflipped, undoing a flip left by an earlier all-negative
                // range.
                TransformGroup transform1 = new TransformGroup();
                RotateTransform rotateTransform = new RotateTransform(0);
                ScaleTransform scaleTransform = new ScaleTransform(1, 1);
                transform1.Children.Add(scaleTransform);

                path_y_arrow.LayoutTransform = transform1;
            }

            // The x arrow and unit follow the axis to its new height.
            Canvas.SetTop(path_x_arrow, zeroHeight - 12);
            Canvas.SetTop(textblock_axis_x_unit, zeroHeight - 12);

            #region 横轴设置

            // Setting ItemsSource to null before reassigning the same List makes the control
            // regenerate its items, since a List raises no change notifications.
            axis_x_mark_list.Clear();
            axis_x_value_list.Clear();
            itemscontrol_axis_x_mark.ItemsSource = null;
            itemscontrol_axis_x_value.ItemsSource = null;


            int jude_value, jude_value_change, jude_value_step;
            jude_value = x_max;
            jude_value_change = -1;
            jude_value_step = 1;
            // JudgeMark turns the limit into a tick count, a starting length offset and a label
            // step; for x_max 4 it gives 8 ticks, offset -1, step 1.
            JudgeMark(ref jude_value, ref jude_value_change, ref jude_value_step);
            int mark_width = 6;
            int value_num = 0;

            // Each pass draws a tick 6 + 2 * offset long and then flips the offset, so with -1
            // ticks alternate 4 and 8 long and only long ones get a label, advanced by step first:
            // for 4 the labels are 1, 2, 3, 4. An offset of 0 stays 0, giving every tick length 6
            // and a label.
            for (int i = 1; i <= jude_value; i++)
            {
                Rectangle rectangle = new Rectangle()
                {
                    Width = 1,
                    Height = (mark_width + jude_value_change * 2),
                    Fill = new SolidColorBrush(Color.FromArgb(255, 120, 120, 120)),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = y_max == 0 ? System.Windows.VerticalAlignment.Bottom : System.Windows.VerticalAlignment.Top,
                };
                jude_value_change = jude_value_change * -1;
                value_num += jude_value_change != 1 ? jude_value_step : 0;
                axis_x_mark_list.Add(rectangle);

                if (jude_value_change != 1)
                {

                    TextBlock textBlock = new TextBlock()
                    {
                        FontSize = 14,
                        Text = Convert.ToString(value_num) + ((value_num < 10) ? " " : ""),
                        Foreground = new SolidColorBrush(Color.FromArgb(255, 120, 120, 120)),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Top,
                    };
                    axis_x_value_list.Add(textBlock);
                }


            }
            itemscontrol_axis_x_mark.ItemsSource = axis_x_mark_list;

            itemscontrol_axis_x_value.ItemsSource = axis_x_value_list;

            #endregion

            #region 纵轴设置

            //正半轴

            axis_y_mark_plug_list.Clear();
            axis_y_value_plug_list.Clear();
            itemscontrol_axis_y_mark_plus.ItemsSource = null;
            itemscontrol_axis_y_value_plus.ItemsSource = null;

            jude_value = y_max;
            // value_num starts at y_max, taken before JudgeMark changes jude_value, because these
            // labels run from the top downward.
            value_num = jude_value;
            jude_value_change = -1;
            jude_value_step = 1;

            JudgeMark(ref jude_value, ref jude_value_change, ref jude_value_step);

            mark_width = 6;
            for (int i = 1; i <= jude_value; i++)
            {
                // The offset flips before drawing here, so the first tick is long and labelled
                // y_max, and each following short tick lowers the value by step; for 5 the labels
                // read 5, 4, 3, 2, 1 in list order. With offset 0 every tick is labelled and
                // lowers the value.
                jude_value_change = jude_value_change * -1;
                Rectangle rectangle = new Rectangle()
                {
                    Height = 1,
                    Width = (mark_width + jude_value_change * 2),
                    Fill = new SolidColorBrush(Color.FromArgb(255, 120, 120, 120)),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                };

                axis_y_mark_plug_list.Add(rectangle);

                if (jude_value_change == -1)
                {
                    value_num -= jude_value_change != 1 ? jude_value_step : 0;
                    continue;
                }


                TextBlock textBlock = new TextBlock()
                {
                    FontSize = 14,
                    Text = Convert.ToString(value_num),
                    Foreground = new SolidColorBrush(Color.FromArgb(255, 120, 120, 120)),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                };
                value_num -= jude_value_change != 1 ? jude_value_step : 0;
                axis_y_value_plug_list.Add(textBlock);
            }
            // From the axis up to 10 short of the line's top end; with the default range 225 - 50
            // - 10 = 165.
            itemscontrol_axis_y_mark_plus.Height = (line_x_axis.Y1 - line_y_axis.Y2) + (y_max == 0 ? 0 : -10);
            itemscontrol_axis_y_mark_plus.ItemsSource = axis_y_mark_plug_list;

            itemscontrol_axis_y_value_plus.Height = (line_x_axis.Y1 - line_y_axis.Y2) + (y_max == 0 ? 0 : -10);
            itemscontrol_axis_y_value_plus.ItemsSource = axis_y_value_plug_list;

            //负半轴

            axis_y_mark_minus_list.Clear();
            axis_y_value_minus_list.Clear();
            itemscontrol_axis_y_mark_minus.ItemsSource = null;
            itemscontrol_axis_y_value_minus.ItemsSource = null;
            // The negative half counts outward from zero like the x axis, using the magnitude of
            // y_min, and prefixes each label with a minus sign.
            jude_value = -1 * y_min;
            jude_value_change = -1;
            jude_value_step = 1;
            JudgeMark(ref jude_value, ref jude_value_change, ref jude_value_step);
            mark_width = 6;
            value_num = 0;
            for (int i = 1; i <= jude_value; i++)
            {
                Rectangle rectangle = new Rectangle()
                {
                    Height = 1,
                    Width = (mark_width + jude_value_change * 2),
                    Fill = new SolidColorBrush(Color.FromArgb(255, 94, 94, 94)),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Bottom,
                };
                jude_value_change = jude_value_change * -1;
                value_num += jude_value_change != 1 ? jude_value_step : 0;
                axis_y_mark_minus_list.Add(rectangle);
                if (jude_value_change != 1)
                {
                    TextBlock textBlock = new TextBlock()
                    {
                        FontSize = 14,
                        Text = "-" + Convert.ToString(value_num),
                        Foreground = new SolidColorBrush(Color.FromArgb(255, 94, 94, 94)),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Bottom,
                    };
                    axis_y_value_minus_list.Add(textBlock);

                }
            }
            // Mirrors the positive half: 400 - 225 - 10 = 165 for the default range.
            itemscontrol_axis_y_mark_minus.Height = (line_y_axis.Y1 - line_x_axis.Y1) + (y_min == 0 ? 0 : -10);
            itemscontrol_axis_y_mark_minus.ItemsSource = axis_y_mark_minus_list;
            itemscontrol_axis_y_value_minus.Height = (line_y_axis.Y1 - line_x_axis.Y1) + (y_min == 0 ? 0 : -10);
            itemscontrol_axis_y_value_minus.ItemsSource = axis_y_value_minus_list;

            #endregion

        }

        /// <summary>
        /// 转换坐标轴内容到画布值
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        public bool convertAxisToCanvas(double x, double y, ref double left, ref double top)
        {
            // Out-of-range points return false and leave left and top as they were.
            if (x > x_max || x < 0 || y > y_max || y < y_min)
            {
                return false;
            }
            double x_length = x_max;
            double y_length = (y_max - y_min);
            // x scales across the width of the x tick panel, starting at the axis line's X1.
            left = (x - 0) / x_length * itemscontrol_axis_x_mark.Width + line_x_axis.X1;
            // y is measured down from the y_max end: (y_max - y) / (y_max - y_min) times the two
            // half-panel heights, added to the positive panel's top. For -5 to 5 with 165 each, y
            // = 0 lands 0.5 * 330 = 165 below that top. The negative value panel's height is used;
            // SetAxisRange sets it equal to the negative mark panel's.
            top = (y_length - (y - y_min)) / y_length * (itemscontrol_axis_y_mark_plus.Height + itemscontrol_axis_y_value_minus.Height) + Canvas.GetTop(itemscontrol_axis_y_mark_plus);
            return true;
        }

        /// <summary>
        /// 设置虚线可见性
        /// </summary>
        /// <param name="visibility"></param>
        public void setDottedLineVisiability(Visibility visibility)
        {
            // This method changes both lines together, so checking one is enough to skip a
            // repeated set.
            if (line_dotted_to_x.Visibility == visibility) return;
            line_dotted_to_x.Visibility = visibility;
            line_dotted_to_y.Visibility = visibility;
        }

        /// <summary>
        /// 设置坐标值可见性
        /// </summary>
        /// <param name="visibility"></param>
        public void setValueVisiablity(Visibility visibility)
        {
            // Both borders change together here, so one check covers both.
            if (border_x_value.Visibility == visibility) return;
            border_x_value.Visibility = visibility;
            border_y_value.Visibility = visibility;
        }

        /// <summary>
        /// 设置虚线的坐标点
        /// </summary>
        /// <param name="location"></param>
        public void setDottedLineLocation(Point? location)
        {
            // A null point leaves the lines where they were.
            if (!location.HasValue) return;

            // line_dotted_to_x gets equal X ends, so it is vertical and keeps its own Y1;
            // line_dotted_to_y ends at the point with Y1 at the same height, so it is horizontal
            // and keeps its own X1.
            line_dotted_to_x.X1 = location.Value.X;
            line_dotted_to_x.X2 = location.Value.X;
            line_dotted_to_x.Y2 = location.Value.Y;
            line_dotted_to_y.Y1 = location.Value.Y;
            line_dotted_to_y.X2 = location.Value.X;
            line_dotted_to_y.Y2 = location.Value.Y;
        }

        /// <summary>
        /// 设置坐标点的文本内容
        /// </summary>
        /// <param name="point"></param>
        public void setAxisValue(Point? point)
        {
            if (!point.HasValue) return;

            // Both readouts show at most two decimals.
            textblock_x_value.Text = Convert.ToString(Math.Round(point.Value.X, 2));
            textblock_y_value.Text = Convert.ToString(Math.Round(point.Value.Y, 2));
            // Shifts the x readout left by 5 per character plus 20, using integer division: "3.25"
            // gives (-40 - 40) / 2 = -40. The top offset is fixed and the y border is not moved.
            border_x_value.Margin = new Thickness((-1 * textblock_x_value.Text.Length * 10 - 40) / 2, -65, 0, 0);
        }


        #region 判断 end

        /// <summary>
        /// 判断起始值 变化值 增长值
        /// </summary>
        /// <param name="mark_count"></param>
        /// <param name="mark_change">1、-1</param>
        /// <param name="mark_step"></param>
        private void JudgeMark(ref int mark_count, ref int mark_change, ref int mark_step)
        {
            // Up to 6 the count doubles, giving each unit a short tick and a long labelled one; 7
            // to 10 keeps one equal-length labelled tick per unit; 11 to 20 keeps one tick per
            // unit with alternating lengths, labelled every 2.
            if (mark_count <= 6)
            {
                mark_count = mark_count * 2;
                //不变 不变
            }
            else if (mark_count <= 10)
            {
                mark_change = 0;
            }
            else if (mark_count <= 20)
            {
                mark_step = 2;
            }
            else if (mark_count <= 50)
            {
                // From 21 to 50, one equal-length tick per 5 units, each labelled: 25 gives 5
                // ticks labelled 5 to 25.
                mark_count = mark_count / 5;
                mark_change = 0;
                mark_step = 5;
            }
            else if (mark_count > 50)
            {
                // Above 50, two ticks per 10 units with labels every 10: 60 gives 12 ticks
                // labelled 10 to 60.
                mark_count = mark_count / 10 * 2;
                mark_step = 10;
            }
        }
        #endregion

        private void usercontrol_background_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
