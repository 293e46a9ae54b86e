/*
 * Builds a ring of short cylinders from a list of points: each point's X, Y and Z give a position,
 * and W gives the angle of its segment in the XZ plane. Most property changes rebuild both meshes
 * through GeometryChanged. A Type change goes through TypeChanged instead, which first halves the
 * brush opacity when Type becomes 3. Mode decides whether the solid arc's bounds come from
 * ProximalRatio or from the two index properties, and Type together with DottedStatus decides
 * which points inside and outside that arc get a segment. A second mesh with a transparent
 * material holds thicker copies of the segments when Hotspot is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// 圆环
    /// </summary>
    internal class AnnulusVisual3D : BaseVisual3D
    {
        /// <summary>
        /// 圆的坐标
        /// </summary>
        public static readonly DependencyProperty CirclePointsProperty = DependencyPropertyEx.Register<ObservableCollection<Quaternion>, AnnulusVisual3D>(nameof(CirclePoints), new ObservableCollection<Quaternion>(), OnGeometryDataChanged);
        /// <summary>
        /// 近心率
        /// </summary>
        public static readonly DependencyProperty ProximalRatioProperty = DependencyPropertyEx.Register<double, AnnulusVisual3D>(nameof(ProximalRatio), 0d, OnGeometryDataChanged);
        /// <summary>
        /// DottedStatus的第一个索引
        /// </summary>
        public static readonly DependencyProperty OneIndexProperty = DependencyPropertyEx.Register<int, AnnulusVisual3D>(nameof(OneIndex), 0, OnGeometryDataChanged);
        /// <summary>
        /// DottedStatus的第二个索引
        /// </summary>
        public static readonly DependencyProperty TwoIndexProperty = DependencyPropertyEx.Register<int, AnnulusVisual3D>(nameof(TwoIndex), 0, OnGeometryDataChanged);
        /// <summary>
        /// 环的半径
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyPropertyEx.Register<double, AnnulusVisual3D>(nameof(Radius), 0.01, OnGeometryDataChanged);
        /// <summary>
        /// 短线长度
        /// </summary>
        public new static readonly DependencyProperty LineLengthProperty = DependencyPropertyEx.Register<double, AnnulusVisual3D>(nameof(LineLength), Math.PI / 16, OnGeometryDataChanged);
        /// <summary>
        /// 是否每个 一个短线
        /// </summary>
        public static readonly DependencyProperty DottedStatusProperty = DependencyPropertyEx.Register<bool, AnnulusVisual3D>(nameof(DottedStatus), true, OnGeometryDataChanged);
        /// <summary>
        /// 默认模式 或 自定义模式 默认true
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyPropertyEx.Register<bool, AnnulusVisual3D>(nameof(Mode), true, OnGeometryDataChanged);
        /// <summary>
        /// 热点
        /// </summary>
        public static readonly DependencyProperty HotspotProperty = DependencyPropertyEx.Register<bool, AnnulusVisual3D>(nameof(Hotspot), false, OnGeometryDataChanged);
        /// <summary>
        /// 展开环的类型
        /// 0为默认 
        /// 虚线间隔 1：虚线间隔
        /// 全实现 2：全实线
        /// 虚线加粗 3：虚线加粗
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyPropertyEx.Register<int, AnnulusVisual3D>(nameof(Type), 1, (s, e) => s.TypeChanged());

        /// <summary>
        /// 圆的坐标
        /// </summary>
        public ObservableCollection<Quaternion> CirclePoints
        {
            get => (ObservableCollection<Quaternion>)GetValue(CirclePointsProperty);
            set => SetValue(CirclePointsProperty, value);
        }
        /// <summary>
        /// 近心率
        /// </summary>
        public double ProximalRatio
        {
            get => (double)GetValue(ProximalRatioProperty);
            set => SetValue(ProximalRatioProperty, value);
        }
        /// <summary>
        /// Used only when Mode is false, and then as the end of the solid arc, while TwoIndex is
        /// its start.
        /// </summary>
        public int OneIndex
        {
            get => (int)GetValue(OneIndexProperty);
            set => SetValue(OneIndexProperty, value);
        }
        public int TwoIndex
        {
            get => (int)GetValue(TwoIndexProperty);
            set => SetValue(TwoIndexProperty, value);
        }
        /// <summary>
        /// 环的半径
        /// </summary>
        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }
        /// <summary>
        /// Hides the base LineLength with its own dependency property; the value is the segment
        /// length, doubled in GeometryChanged when Type is 3.
        /// </summary>
        public new double LineLength
        {
            get => (double)GetValue(LineLengthProperty);
            set => SetValue(LineLengthProperty, value);
        }
        /// <summary>
        /// 每个 一个短线 或连续
        /// </summary>
        public bool DottedStatus
        {
            get => (bool)GetValue(DottedStatusProperty);
            set => SetValue(DottedStatusProperty, value);
        }
        /// <summary>
        /// 默认模式 或 自定义模式 默认true
        /// </summary>
        public bool Mode
        {
            get => (bool)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }
        /// <summary>
        /// 热点 默认false
        /// </summary>
        public bool Hotspot
        {
            get => (bool)GetValue(HotspotProperty);
            set => SetValue(HotspotProperty, value);
        }
        /// <summary>
        /// 展开环的类型
        /// 0为默认 
        /// 虚线间隔 1：虚线间隔
        /// 全实现 2：全实线
        /// 虚线加粗 3：虚线加粗、透明
        /// </summary>
        public int Type
        {
            get => (int)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }
        /// <summary>
        /// type=3时，透明
        /// </summary>
        public override Brush MainBrush
        {
            get => (Brush)GetValue(MainBrushProperty);
            set
            {
                // Only the Type at the moment of assignment matters here: a brush set while Type
                // is not 3 keeps its opacity.
                if (Type == 3)
                {
                    value = BrushUtil.GetBrushInOpacity(value, 0.5f);
                }
                SetValue(MainBrushProperty, value);
            }
        }

        /// <summary>
        /// Second model in the group; it gets a transparent material and receives the thicker
        /// hotspot cylinders, or an empty mesh when Hotspot is false.
        /// </summary>
        readonly GeometryModel3D _hotspotBands = new GeometryModel3D();

        /// <summary>
        /// Material and geometry are built before the group is assigned, so Visual3DModel starts
        /// with both models filled; Type still has its default of 1 here, so BrushChange does not
        /// alter the opacity.
        /// </summary>
        public AnnulusVisual3D()
        {
            BrushChange();
            GeometryChanged();
            Model3DGroup tmpModel = new Model3DGroup();
            tmpModel.Children.Add(MainBands);
            tmpModel.Children.Add(_hotspotBands);
            Visual3DModel = tmpModel;
        }

        public override void BrushChanged()
        {
            // Back faces share the front material so the cylinders look the same from either side.
            MainBands.Material = MaterialHelper.CreateMaterial(this.MainBrush, null, null, 1d, 0d, true);
            MainBands.BackMaterial = MainBands.Material;
            _hotspotBands.Material = MaterialHelper.CreateMaterial(Brushes.Transparent.Color, 0d);
            _hotspotBands.BackMaterial = _hotspotBands.Material;
        }

        public override void GeometryChanged()
        {
            // Both builders start empty on every call, so a null or empty CirclePoints produces
            // empty meshes instead of keeping the old geometry.
            var isbmb = new MeshBuilder();
            var isbmbHotSpot = new MeshBuilder();
            if (CirclePoints != null && CirclePoints.Any())
            {
                var count = CirclePoints.Count;
                int one;
                int two;
                if (Mode)
                {
                    // Example with 64 points and ProximalRatio 0: one = 16 and two = 48. With
                    // ProximalRatio 0.5, one = 48 and two = 80, which wraps to 16, so the arc
                    // crosses index 0. The cast after Math.Round drops any fraction.
                    one = (int)Math.Round(CirclePoints.Count * (ProximalRatio + 0.25), 2);
                    // A single subtraction of count brings values in [count, 2·count) back into
                    // range.
                    one = one >= count ? one - count : one;
                    two = (int)Math.Round(CirclePoints.Count * (ProximalRatio + 0.75), 2);
                    two = two >= count ? two - count : two;
                }
                else
                {
                    // TwoIndex becomes the arc start and OneIndex its end.
                    one = TwoIndex;
                    two = OneIndex;
                }
                int indexTime = 0;  //索引统计 达到下面索引限制重置
                int indexTimeNum = 2;   //临界数
                // Type 3 counts four solid points per drawn segment instead of two and also
                // doubles the segment length, giving longer segments with wider gaps.
                if (Type == 3)
                {
                    //粗虚线环
                    indexTimeNum = 4;
                }
                for (int i = 0; i < count; i++)
                {
                    var point = new Vector3D(CirclePoints[i].X, CirclePoints[i].Y, CirclePoints[i].Z);
                    double LineLengths = LineLength;
                    if (Type == 3)
                    {
                        //粗虚线环
                        LineLengths *= 2;
                    }
                    // A point is solid when DottedStatus is set and its index lies in [one, two),
                    // or, when two < one, in the wrapped range [one, count) plus [0, two); if one
                    // equals two, no point is solid.
                    bool isSolid = DottedStatus && ((two > one && i >= one && i < two) || (two < one && ((i >= one && i < count) || (i >= 0 && i < two))));
                    if (isSolid)
                    {
                        indexTime++;
                    }
                    // Type 1 draws every non-solid point plus the first of each indexTimeNum solid
                    // points (with 2, the 1st, 3rd, 5th…). Type 2 draws only non-solid points. Any
                    // other Type draws a point only when (indexTime - 1) % indexTimeNum is 0.
                    // Non-solid points keep the last count, and before the first solid point (0 -
                    // 1) % n is -1 in C#, so those points are skipped for the other types.
                    if (Type == 1 ? (!isSolid || (indexTime - 1) % indexTimeNum == 0) : Type == 2 ? !isSolid : (indexTime - 1) % indexTimeNum == 0)
                    {
                        // W is used as an angle: the segment runs LineLengths along (cos W, 0, sin
                        // W), so it lies parallel to the XZ plane.
                        var dot = new Vector3D(LineLengths * Math.Cos(CirclePoints[i].W), 0, LineLengths * Math.Sin(CirclePoints[i].W));
                        isbmb.AddCylinder(point.ToPoint3D(), (point + dot).ToPoint3D(), Radius, 8);
                        if (Hotspot)
                        {
                            // Hotspot cylinders have four times the radius and only four sides,
                            // and they go into the transparent model.
                            isbmbHotSpot.AddCylinder(point.ToPoint3D(), (point + dot).ToPoint3D(), Radius * 4, 4);
                        }
                    }
                }
            }
            // ToMesh(true) freezes the meshes; both are replaced on every rebuild.
            MainBands.Geometry = isbmb.ToMesh(true);
            _hotspotBands.Geometry = isbmbHotSpot.ToMesh(true);
        }

        private void TypeChanged()
        {
            // Only a change to 3 touches the brush; every change rebuilds the geometry.
            if (Type == 3)
            {
                this.BrushChange();
            }
            GeometryChanged();
        }

        private void BrushChange()
        {
            if (Type == 3)
            {
                // SetValue is called directly instead of the MainBrush setter, so the opacity is
                // applied once here and not a second time by the setter.
                SetValue(MainBrushProperty, BrushUtil.GetBrushInOpacity(MainBrush, 0.5f));
            }
            BrushChanged();
        }
    }
}
