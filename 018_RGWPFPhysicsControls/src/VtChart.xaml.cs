using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Physics.Controls
{
    /// <summary>
    /// 平抛频闪点的速度面板：水平速度 vx 不变，竖直速度 vy = gt，合速度 v 与水平方向的夹角 θ；
    /// 展开后是 0 到 MaxTime 的 v-t 图。
    /// </summary>
    public partial class VtChart : UserControl
    {
        private const double g = 10;
        private const double arrowLength = 150;
        private const double chartLeft = 20, chartBottom = 110, chartWidth = 160, chartHeight = 100;
        private double maxTime = 2;
        private double velocityX;
        private double time;
        private bool isDetail;

        /// <summary>
        /// 用户展开或收起 v-t 图后触发
        /// </summary>
        public event EventHandler IsDetailVisibilityChange;

        public VtChart()
        {
            InitializeComponent();
        }

        public double MaxTime
        {
            get { return this.maxTime; }
            set { this.maxTime = value; this.Refresh(); }
        }

        public double VelocityX
        {
            get { return this.velocityX; }
            set { this.velocityX = value; this.Refresh(); }
        }

        public double Time
        {
            get { return this.time; }
            set { this.time = value; this.Refresh(); }
        }

        public bool IsDetail
        {
            get { return this.isDetail; }
            set { this.isDetail = value; }
        }

        public bool GetIsDetail()
        {
            return this.isDetail;
        }

        /// <summary>
        /// 显示或隐藏 v-t 图，隐藏时不占位置
        /// </summary>
        public void SetVisibity(Visibility visibility)
        {
            this._detailGrid.Visibility = visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 放在频闪点右侧，超出画布时放到左侧
        /// </summary>
        public void SetPlacement(Point point)
        {
            FrameworkElement parent = this.Parent as FrameworkElement;
            double left = point.X + 24;
            if (parent != null && left + this.ActualWidth > parent.ActualWidth)
            {
                left = point.X - 24 - this.ActualWidth;
            }
            double top = point.Y - 40;
            if (parent != null && top + this.ActualHeight > parent.ActualHeight)
            {
                top = parent.ActualHeight - this.ActualHeight;
            }
            Canvas.SetLeft(this, left);
            Canvas.SetTop(this, Math.Max(-40, top));
        }

        private void Refresh()
        {
            double vy = g * this.time;
            double v = Math.Sqrt(this.velocityX * this.velocityX + vy * vy);
            double angle = Math.Atan2(vy, this.velocityX) * 180 / Math.PI;
            this._vxText.Text = "水平速度 vx = " + Math.Round(this.velocityX, 1) + " m/s";
            this._vyText.Text = "竖直速度 vy = " + Math.Round(vy, 1) + " m/s";
            this._vText.Text = "合速度 v = " + Math.Round(v, 1) + " m/s";
            this._angleText.Text = "tanθ = vy / vx = " + (this.velocityX == 0 ? "-" : Math.Round(vy / this.velocityX, 2).ToString());

            // 箭头按落地时的合速度缩放，最长 arrowLength
            double vMax = Math.Sqrt(this.velocityX * this.velocityX + Math.Pow(g * this.maxTime, 2));
            double scale = vMax == 0 ? 0 : arrowLength / vMax;
            this._vxArrow.SpeedLength = this.velocityX * scale;
            this._vyArrow.SpeedLength = vy * scale;
            this._vArrow.SpeedLength = v * scale;
            this._vRotate.Angle = angle;
            this._arc.AngleTo = angle;

            if (this.maxTime <= 0 || vMax == 0)
            {
                return;
            }
            Func<double, double> x = t => chartLeft + t / this.maxTime * chartWidth;
            Func<double, double> y = value => chartBottom - value / vMax * chartHeight;
            this.SetLine(this._vxLine, x(0), y(this.velocityX), x(this.maxTime), y(this.velocityX));
            this.SetLine(this._vyLine, x(0), y(0), x(this.maxTime), y(g * this.maxTime));
            PointCollection points = new PointCollection();
            for (int i = 0; i <= 20; i++)
            {
                double t = this.maxTime * i / 20;
                points.Add(new Point(x(t), y(Math.Sqrt(this.velocityX * this.velocityX + g * g * t * t))));
            }
            this._vLine.Points = points;
            this.SetLine(this._timeLine, x(this.time), chartBottom, x(this.time), y(v));
            this._maxTimeText.Text = this.maxTime + "s";
            Canvas.SetLeft(this._maxTimeText, x(this.maxTime) - 8);
        }

        private void SetLine(System.Windows.Shapes.Line line, double x1, double y1, double x2, double y2)
        {
            line.X1 = x1; line.Y1 = y1; line.X2 = x2; line.Y2 = y2;
        }

        private void DetailButton_Click(object sender, RoutedEventArgs e)
        {
            this.isDetail = !this.isDetail;
            this.SetVisibity(this.isDetail ? Visibility.Visible : Visibility.Collapsed);
            this.IsDetailVisibilityChange?.Invoke(this, EventArgs.Empty);
        }

        private void VtChart_MouseDown(object sender, RoutedEventArgs e)
        {
            // 点在面板上不收起面板
            e.Handled = true;
        }
    }
}
