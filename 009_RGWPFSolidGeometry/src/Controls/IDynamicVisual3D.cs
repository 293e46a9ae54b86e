using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// 可展开的面（圆锥侧面、圆柱侧面、底面等）的基类：MainBands是面，LineBands是展开时显示的边框。
    /// Duration从0（折叠）到1（展开），任一几何属性变化都会重建网格。
    /// </summary>
    public abstract class IDynamicVisual3D : BaseVisual3D
    {
        public static readonly DependencyProperty RadiusProperty = DependencyPropertyEx.Register<double, IDynamicVisual3D>("Radius", 1.0, OnGeometryDataChanged);
        public static readonly DependencyProperty YHeightProperty = DependencyPropertyEx.Register<double, IDynamicVisual3D>("YHeight", 1.0, OnGeometryDataChanged);
        public static readonly DependencyProperty DurationProperty = DependencyPropertyEx.Register<double, IDynamicVisual3D>("Duration", 0.0, OnGeometryDataChanged);
        public static readonly DependencyProperty ShowBorderProperty = DependencyPropertyEx.Register<bool, IDynamicVisual3D>("ShowBorder", false, OnGeometryDataChanged);
        public static readonly DependencyProperty ShowInnerProperty = DependencyPropertyEx.Register<bool, IDynamicVisual3D>("ShowInner", false, OnGeometryDataChanged);
        public static readonly DependencyProperty LineBrushProperty = DependencyPropertyEx.Register<Brush, IDynamicVisual3D>("LineBrush", Brushes.Black, (s, e) => s.LineBrushChanged());

        /// <summary>
        /// 边框
        /// </summary>
        protected readonly GeometryModel3D LineBands = new GeometryModel3D();

        /// <summary>
        /// 半径（圆锥、圆柱为底面半径）
        /// </summary>
        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        /// <summary>
        /// 高度的一半（上下沿在±YHeight）
        /// </summary>
        public double YHeight
        {
            get => (double)GetValue(YHeightProperty);
            set => SetValue(YHeightProperty, value);
        }

        /// <summary>
        /// 展开进度 0：折叠 1：展开
        /// </summary>
        public double Duration
        {
            get => (double)GetValue(DurationProperty);
            set => SetValue(DurationProperty, value);
        }

        public bool ShowBorder
        {
            get => (bool)GetValue(ShowBorderProperty);
            set => SetValue(ShowBorderProperty, value);
        }

        /// <summary>
        /// 透明时也生成面（填充模式下可点中）
        /// </summary>
        public bool ShowInner
        {
            get => (bool)GetValue(ShowInnerProperty);
            set => SetValue(ShowInnerProperty, value);
        }

        public Brush LineBrush
        {
            get => (Brush)GetValue(LineBrushProperty);
            set => SetValue(LineBrushProperty, value);
        }

        /// <summary>
        /// 边框粗细，随编辑界面的缩放变化
        /// </summary>
        public double Diameter => ViewModel?.LineRadius ?? 0.04;

        public BaseGeometryViewModel ViewModel { get; set; }

        /// <summary>
        /// 属性变化时已经重建过网格，视图模型可跳过一次强制重建
        /// </summary>
        public bool IsGeometryUpdate { get; set; }

        protected IDynamicVisual3D()
        {
            LineBrushChanged();
            var group = new Model3DGroup();
            group.Children.Add(MainBands);
            group.Children.Add(LineBands);
            Visual3DModel = group;
        }

        protected abstract void UpdateGeometry(bool animation = false);

        public override void GeometryChanged()
        {
            UpdateGeometry();
            IsGeometryUpdate = true;
        }

        /// <summary>
        /// 画刷的透明与否决定是否生成面，所以同时重建网格
        /// </summary>
        public override void BrushChanged()
        {
            MainBands.Material = MaterialHelper.CreateMaterial(MainBrush, null, null, 1d, 0d, true);
            MainBands.BackMaterial = MainBands.Material;
            UpdateGeometry();
        }

        private void LineBrushChanged()
        {
            LineBands.Material = MaterialHelper.CreateMaterial(LineBrush, null, null, 1d, 0d, true);
            LineBands.BackMaterial = LineBands.Material;
        }
    }
}
