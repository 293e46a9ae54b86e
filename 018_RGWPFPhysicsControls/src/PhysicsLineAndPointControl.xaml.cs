/*
 * Draws one velocity-time line for uniformly accelerated motion on canvases from the XAML. Along
 * the line sit six evenly spaced clickable points, and a faint shaded area lies under it. A
 * storyboard replays the motion over Time seconds. The host sets the physics values through the
 * constructor or updateParameters, then calls updateLineAndPoint with canvas coordinates; that
 * call fills points_value, which the selected-point getters read, and sizes, begins and parks the
 * storyboard. While playing, each clock tick copies the storyboard time into Timestep, widens the
 * line canvas to match, reveals the point reached and raises TimestepEvent. OutLineLabel draws its
 * text as white-outlined geometry.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using InteractiveDataDisplay.WPF;
using RG.WPF.Toolkit.Controls;
namespace RG.WPF.Physics.Controls
{
    /// <summary>
    /// PhysicsLineAndPointControl.xaml 的交互逻辑
    /// </summary>
    public partial class PhysicsLineAndPointControl : UserControl
    {
        /// <summary>
        /// Builds the six hidden point buttons and both storyboards; point positions and the shadow
        /// shape stay unset until updateLineAndPoint is called.
        /// </summary>
        public PhysicsLineAndPointControl(double accelerated_apeed, double initial_speed, double current_speed, double time, Visibility point_visibility, Brush color_brush)
        {
            this.InitializeComponent();
            // The ellipses do not exist yet, so this colours only the line and shadow; each
            // ellipse takes color_brush directly in the loop below.
            ColorBrush = color_brush;
            line.Stroke = color_brush;
            line.StrokeThickness = 2;
            this.point_visibility = point_visibility;
            //初始化操作点
            for (int i = 0; i < 6; i++)
            {
                // Each 20x20 transparent button wraps a 12x12 ellipse, and both carry Tag i, so a
                // click on either resolves to the same point index. Buttons start collapsed and
                // are shown as playback reaches them.
                StylusPlugInButton click_area = new StylusPlugInButton
                {
                    Width = 20,
                    Height = 20,
                    Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0)),
                    Tag = i,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Visibility = Visibility.Collapsed,
                    Template = FindResource("button_nothing_template") as ControlTemplate
                };
                click_area.Click += ClickAreaClick;
                // InvokeAction is a second route into ItemClick besides Click, and it passes the
                // button itself rather than the event source.
                click_area.InvokeAction += () => { ItemClick(click_area); };
                Ellipse el = new Ellipse
                {
                    Height = 12,
                    Width = 12,
                    Fill = color_brush,
                    Stroke = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)),
                    StrokeThickness = 1,
                    Tag = i
                };
                click_area.Content = el;
                point_ellipses.Add(el);
                points.Add(click_area);
                canvas_point_background.Children.Add(click_area);
            }
            //初始化shardow
            shardow_path.Fill = color_brush;
            shardow_path.Opacity = 0.1;
            //初始化动画系统
            play_storyboard = new Storyboard();
            // From and To are both 1, so the opacity never changes; the animation only gives the
            // storyboard a Time-second duration to act as the playback clock.
            double_animation = new DoubleAnimation
            {
                From = 1,
                To = 1
            };
            Storyboard.SetTarget(double_animation, canvas_line_background);
            Storyboard.SetTargetProperty(double_animation, new PropertyPath(OpacityProperty));
            play_storyboard.Children.Add(double_animation);
            //播放事件定义
            play_storyboard.CurrentTimeInvalidated += (s, e) =>
            {
                // While IsRunning is false, as after pause, stop or seek, ticks leave Timestep,
                // the width and the points untouched.
                if (!this.IsRunning)
                {
                    return;
                }
                Timestep = play_storyboard.GetCurrentTime().TotalSeconds;
                setWidthByTime(Timestep);
                if (this.point_visibility == Visibility.Visible)
                {
                    // The index is floor(Timestep*5/Time): with Time 10 and Timestep 4.3 it is
                    // floor(2.15) = 2, and at Timestep equal to Time it reaches 5, the last point.
                    if (points[Convert.ToInt32(Math.Floor((this.Timestep * 5 / this.Time)))].Visibility != Visibility.Visible)
                    {
                        points[Convert.ToInt32(Math.Floor(Timestep * 5 / Time))].Visibility = this.point_visibility;
                    }
                }
                TimestepEvent?.Invoke(this, new RoutedEventArgs());
            };
            play_storyboard.Completed += (s, e) =>
            {
                // Listeners hear of completion only while IsRunning is still set.
                if (IsRunning)
                {
                    IsRunning = false;
                    CompleteEvent?.Invoke(this, new RoutedEventArgs());
                }
            };

            updateParameters(accelerated_apeed, initial_speed, current_speed, time);

            infoStoryboard = new Storyboard();
            // Three-second storyboard with no From or To; its Completed handler closes the popup,
            // so restarting it restarts the countdown.
            DoubleAnimation da = new DoubleAnimation()
            {
                Duration = TimeSpan.FromSeconds(3),
            };
            Storyboard.SetTarget(da, popup_info);
            Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));
            infoStoryboard.Children.Add(da);
            infoStoryboard.Completed += (s, e) =>
            {
                popup_info.IsOpen = false;
            };
        }
        //获得相关的颜色刷
        public Brush ColorBrush
        {
            get
            {
                return this.color_brush;
            }
            // Recolours the line, the shadow and every existing point ellipse together.
            set
            {
                this.color_brush = value;
                line.Stroke = value;
                shardow_path.Fill = value;
                foreach (Ellipse e in point_ellipses)
                {
                    e.Fill = value;
                }
            }
        }
        public bool IsRunning { get => is_running; set => is_running = value; }
        public double Timestep { get => timestep; set => timestep = value; }

        public double AcceleratedSpeed { get => accelerated_speed; set => accelerated_speed = value; }
        public double InitialSpeed { get => initial_speed; set => initial_speed = value; }
        public double CurrentSpeed { get => current_speed; set => current_speed = value; }
        public double Time { get => time; set => time = value; }
        public int YMax { get => y_max; set => y_max = value; }
        public int YMin { get => y_min; set => y_min = value; }
        public int XMax { get => x_max; set => x_max = value; }
        public int SelectionAcceleratedSpeed { get => selection_accelerated_speed; set => selection_accelerated_speed = value; }
        public int SelectionInitialSpeed { get => selection_initial_speed; set => selection_initial_speed = value; }
        public int SelectionCurrentSpeed { get => selection_current_speed; set => selection_current_speed = value; }
        public int SelectionTime { get => selection_time; set => selection_time = value; }

        /// <summary>
        /// Public delegate fields invoked with this control as sender.
        /// </summary>
        public RoutedEventHandler TimestepEvent;
        public RoutedEventHandler CompleteEvent;
        public RoutedEventHandler PointChangeEvent;

        private List<StylusPlugInButton> points = new List<StylusPlugInButton>();
        private List<Ellipse> point_ellipses = new List<Ellipse>();
        /// <summary>
        /// Two entries per point: index 2i holds the physics value (time, velocity) and 2i+1 the
        /// canvas position.
        /// </summary>
        private List<Point> points_value = new List<Point>();
        /// <summary>
        /// -1 means no point is selected; otherwise an index 0 to 5 into points.
        /// </summary>
        private int selected_point = -1;
        private double accelerated_speed, initial_speed, current_speed, time;
        private int selection_accelerated_speed, selection_initial_speed, selection_current_speed, selection_time;
        private int y_max, y_min, x_max;
        /// <summary>
        /// Slope and intercept of the drawn line in canvas coordinates.
        /// </summary>
        private double k, b;
        private Brush color_brush;
        private Visibility point_visibility;
        private Storyboard play_storyboard;
        private DoubleAnimation double_animation;
        private bool is_running;
        private double timestep;
        private Storyboard infoStoryboard;


        /// <summary>
        /// 更新参数
        /// </summary>
        /// <param name="accelerated_apeed">加速度大小</param>
        /// <param name="initial_speed">初始速度大小</param>
        /// <param name="current_speed">末速度大小</param>
        /// <param name="time">频闪间隔</param>
        public void updateParameters(double accelerated_apeed, double initial_speed, double current_speed, double time)
        {
            AcceleratedSpeed = accelerated_apeed;
            InitialSpeed = initial_speed;
            CurrentSpeed = current_speed;
            Time = time;
            // Only the local copy is rounded up, so Time keeps the exact duration while XMax gets
            // the next whole second; 4.2 gives 5.
            time = Math.Ceiling(time);
            XMax = (int)time;
            // Convert.ToInt32 rounds to the nearest integer, sending halves to the even value.
            YMax = Convert.ToInt32(Math.Max(initial_speed, current_speed));
            YMin = Convert.ToInt32(Math.Min(initial_speed, current_speed));
            int maxMagnitude = Math.Abs(y_max);
            // YMax + YMin > YMax holds only when YMin is positive; both speeds are then above zero
            // and no negative range is needed.
            int minMagnitude = ((YMax + YMin) > YMax) ? 0 : Math.Abs(YMin);
            // With a negative speed the range becomes symmetric: speeds 3 and -5 give maxMagnitude
            // 3 and minMagnitude 5, so YMax 5 and YMin -5. Speeds 2 and 6 give YMax 6 and YMin 0.
            // A zero YMax stays 0: speeds 0 and -4 give YMax 0 and YMin -4.
            YMax = maxMagnitude == 0 ? 0 : Math.Max(maxMagnitude, minMagnitude);
            YMin = minMagnitude == 0 ? 0 : Math.Min(-1 * maxMagnitude, -1 * minMagnitude);
        }

        /// <summary>
        /// Takes the line endpoints and the canvas y of the time axis, places the six points along
        /// the line and positions the clock at the current Timestep.
        /// </summary>
        public void updateLineAndPoint(double x1, double y1, double x2, double y2, double axis_x_y1)
        {
            line.X1 = x1; line.Y1 = y1; line.X2 = x2; line.Y2 = y2;
            // k and b give y = kx + b through both endpoints; every point's canvas y is read from
            // this equation.
            k = (y2 - y1) / (x2 - x1);
            b = y2 - k * x2;
            points_value.Clear();

            for (int i = 0; i < 6; i++)
            {
                //计算点的横纵坐标
                //横坐标均分
                double x = (x2 - x1) / 5 * i + x1;
                double y = k * x + b;
                // Times step by Time/5, and velocity comes from v0 + a·t on the stored values, not
                // from the drawn line; with Time 10 the times are 0, 2, 4, 6, 8 and 10.
                points_value.Add(new Point(Time / 5 * i, initial_speed + accelerated_speed * (Time / 5 * i)));
                points_value.Add(new Point(x, y));
                //设置操作点的横纵坐标
                Canvas.SetLeft(points[i], x - 10);
                // Offsets of 10 centre the 20x20 button on the computed point.
                Canvas.SetTop(points[i], y - 10);
            }

            // Begin, Seek, Pause leaves the clock paused at the current Timestep under the new
            // duration, so resume can continue from there.
            double_animation.Duration = TimeSpan.FromSeconds(Time);
            play_storyboard.Begin();
            play_storyboard.Seek(TimeSpan.FromSeconds(Timestep));
            play_storyboard.Pause();
            // The area-under-line polygon runs from the line down to the axis at axis_x_y1.
            // Convert.ToString uses the invariant culture, so the path syntax always gets a dot
            // decimal separator.
            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
            // The shape traces the line, drops to the axis at x2, runs back along the axis to x1
            // and closes.
            shardow_path.Data = Geometry.Parse("M " + Convert.ToString(x1, inv) + "," + Convert.ToString(y1, inv) + " L" + Convert.ToString(x2, inv) + "," + Convert.ToString(y2, inv) + " L" + Convert.ToString(x2, inv) + "," + Convert.ToString(axis_x_y1, inv) + " L" + Convert.ToString(x1, inv) + "," + Convert.ToString(axis_x_y1, inv) + " Z");
            // The shadow starts hidden until setShardowVisibility shows it.
            shardow_path.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// 判断参数是否相同
        /// </summary>
        public bool Equals(double accelerated_apeed, double initial_speed, double current_speed, double time)
        {
            // Exact double comparison, so values that differ only by rounding count as different.
            if (AcceleratedSpeed == accelerated_apeed && InitialSpeed == initial_speed && CurrentSpeed == current_speed && Time == time)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断参数是否相同
        /// </summary>
        public bool Equals(PhysicsLineAndPointControl obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.AcceleratedSpeed == AcceleratedSpeed && obj.InitialSpeed == InitialSpeed && obj.CurrentSpeed == CurrentSpeed && obj.Time == Time)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 取消选择
        /// </summary>
        public void deselectPoint()
        {
            changeSelectPoint();
        }
        /// <summary>
        /// 切换选择的点
        /// </summary>
        public void changeSelectPoint(int point_index = -1)
        {
            // Selecting the index that is already selected toggles it off, as does -1.
            if (point_index == -1 || point_index == selected_point)
            {
                selected_point = -1;
                return;
            }
            selected_point = point_index;
        }
        /// <summary>
        /// 获得选择的点
        /// </summary>
        public Point? getSelectedPoint()
        {
            if (selected_point == -1)
            {
                return null;
            }
            else
            {
                // Throws if updateLineAndPoint has not yet filled points_value.
                return points_value[selected_point * 2];
            }
        }
        public Point? getSelectedPointLocation()
        {
            if (selected_point == -1)
            {
                return null;
            }
            else
            {
                return points_value[selected_point * 2 + 1];
            }
        }

        /// <summary>
        /// 显示或者隐藏点
        /// </summary>
        public void setPointsVisiability(Visibility visibility)
        {
            point_visibility = visibility;
            // Only points already reached, indices 0 through floor(Timestep*5/Time), change now;
            // later ones take the new point_visibility when playback reveals them.
            for (int i = 0; i <= Convert.ToInt32(Math.Floor((this.Timestep * 5 / this.Time))); i++)
            {

                points[i].Visibility = visibility;
            }
        }

        /// <summary>
        /// 是否显示阴影
        /// </summary>
        public void setShardowVisibility(Visibility visibility)
        {
            shardow_path.Visibility = visibility;
        }

        public void play()
        {
            // Playback always restarts from time zero with only the first point shown.
            foreach (StylusPlugInButton item in points)
            {
                item.Visibility = Visibility.Collapsed;
            }
            points[0].Visibility = point_visibility;
            play_storyboard.Begin();
            IsRunning = true;
        }
        public void pause()
        {
            if (!IsRunning)
            {
                return;
            }
            play_storyboard.Pause();
            IsRunning = false;
        }
        public void resume()
        {
            // A paused clock that has not reached Time continues; otherwise, at the end or after
            // stop, playback restarts from zero with all points hidden.
            if (play_storyboard.GetIsPaused() && play_storyboard.GetCurrentTime().TotalSeconds != Time)
            {
                // Points from the reached index onward are hidden again, and the tick handler
                // reveals each one as the clock passes it.
                for (int i = Convert.ToInt32(Math.Floor((this.Timestep * 6 / this.Time))); i < 6; i++)
                {

                    points[i].Visibility = Visibility.Collapsed;
                }
                play_storyboard.Resume();
            }
            else
            {
                foreach (StylusPlugInButton item in points)
                {
                    item.Visibility = Visibility.Collapsed;
                }
                play_storyboard.Begin();
            }

            IsRunning = true;
        }
        public void stop()
        {
            // Cleared before Stop so the tick handler ignores any time change the stop causes.
            IsRunning = false;
            play_storyboard.Stop();
        }
        public void seek(double value)
        {
            int i;
            // Points 0 through floor(value*5/Time) get the current visibility and the rest
            // collapse; with Time 10 and value 5, points 0 to 2 show.
            for (i = 0; i <= Convert.ToInt32(Math.Floor((value * 5 / this.Time))); i++)
            {
                points[i].Visibility = point_visibility;
            }
            for (; i < 6; i++)
            {
                points[i].Visibility = Visibility.Collapsed;
            }
            Timestep = value;
            // The control ends paused with IsRunning false, so ticks are ignored and Timestep and
            // the line width are set here directly.
            play_storyboard.Seek(TimeSpan.FromSeconds(value));
            play_storyboard.Pause();
            IsRunning = false;
            setWidthByTime(Timestep);
        }

        /// <summary>
        /// Thickness 4 marks the selected line; 2 matches the constructor's default.
        /// </summary>
        public void setLineSelected(bool select)
        {
            if (select)
            {
                line.StrokeThickness = 4;
            }
            else
            {
                line.StrokeThickness = 2;
            }
        }

        public void showFirstDrawInfo()
        {
            textblock_info.Text = "点击“频闪点”显示更多参数";
            // The hint is anchored on the fifth point's ellipse.
            popup_info.PlacementTarget = point_ellipses[4];
            popup_info.HorizontalOffset = -67;
            popup_info.IsOpen = true;
            // Stop before Begin restarts the three-second countdown, so a hint shown again stays
            // open a full three seconds.
            this.infoStoryboard.Stop();
            this.infoStoryboard.Begin();

        }
        public void showFirstDeleteInfo()
        {
            textblock_info.Text = "长按可以删除线条";
            popup_info.PlacementTarget = point_ellipses[2];
            // Half the gap between points 2 and 3 moves the popup to the middle of that segment,
            // and -45 shifts it left.
            popup_info.HorizontalOffset = (Canvas.GetLeft(points[3]) - Canvas.GetLeft(points[2])) / 2 - 45;
            popup_info.VerticalOffset = (Canvas.GetTop(points[3]) - Canvas.GetTop(points[2])) / 2;
            popup_info.IsOpen = true;
            this.infoStoryboard.Stop();
            this.infoStoryboard.Begin();

        }
        public void setWidthByTime(double timestep)
        {
            // Width tracks the x the motion has covered: with X1 50, X2 250, Time 10 and timestep
            // 4 it is 0.4 × 200 + 50 = 130.
            canvas_line_background.Width = timestep / Time * (line.X2 - line.X1) + line.X1;
        }
        /// <summary>
        /// Toggles selection by the element's Tag, then raises PointChangeEvent with null arguments
        /// even when the selection was cleared.
        /// </summary>
        private void ItemClick(FrameworkElement item)
        {
            if (!(item.Tag is int TagValue))
            {
                deselectPoint();
            }
            else
            {
                changeSelectPoint(TagValue);
            }

            //触发点击点事件

            PointChangeEvent?.Invoke(this, null);


        }
        private void ClickAreaClick(object sender, RoutedEventArgs e)
        {
            // OriginalSource may be the inner ellipse rather than the button; both carry the same
            // int Tag.
            ItemClick(e.OriginalSource as FrameworkElement);
        }



        private void Grid_MouseDown(object sender, RoutedEventArgs e)
        {
            // Any mouse press on the grid dismisses the hint popup early.
            popup_info.IsOpen = false;
        }
    }
    //外边框label
    public class OutLineLabel : Label
    {
        /// <summary>
        /// Rebuilt by textChange each time Text is set and null until then.
        /// </summary>
        public Geometry TextGeometry;

        private string text = "";
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                textChange();
            }
        }
   

        private void textChange()
        {
            FormattedText formattedText = new FormattedText(Text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), this.FontSize, this.Foreground);
            this.Height = formattedText.Height;
            // The geometry starts at x = 75 − text width, so the text's right edge sits at x 75.
            // Font changes made after Text is set do not rebuild it.
            TextGeometry = formattedText.BuildGeometry(new Point(75 - formattedText.Width, 0));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Fills the glyphs with Foreground and outlines them with a 0.4-wide white pen over
            // the base label rendering.
            drawingContext.DrawGeometry(this.Foreground, new Pen(Brushes.White, 0.4), TextGeometry);
        }
    }
}
