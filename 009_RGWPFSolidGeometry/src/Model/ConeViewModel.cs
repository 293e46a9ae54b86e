/*
 * Models a cone whose apex sits at (0, YHeight, 0) and whose base rim is a ring of sampled points
 * at y = -YHeight, and keeps its 3D visuals in step with size, mode, fill and camera. UpdatePeaks
 * samples the rim into _points. From the camera, the two UpdateProximalRatio overloads and
 * UpdateAnnulusDottedStatus find the rim point nearest the viewer, the two rim points that bound
 * the cone's outline on screen, and whether the far half of the rim should be dotted.
 * UpdateAnnulus then moves the two apex-to-rim lines and the two rim visuals to match. The cone
 * and base-circle surfaces sit in Animations and CacheAnimations, built cone first, and their
 * pointer callbacks recolour surfaces or rim, with the rim colour copied to both surfaces'
 * outlines.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Model
{
    /// <summary>
    /// Answers the BaseGeometryViewModel hooks for height, duration, mode, geometry, visibility and
    /// undo of fills.
    /// </summary>
    public class ConeViewModel : BaseGeometryViewModel
    {
        /// <summary>
        /// Indices into _points of the two rim points at the angular ends of the rim as seen from
        /// the apex on screen; set by the viewport overload of UpdateProximalRatio.
        /// </summary>
        private int _minIndex;
        private int _maxIndex;

        /// <summary>
        /// Position of the rim point nearest the camera as a fraction of a full turn (index /
        /// count), so it still fits after UpdatePeaks changes the point count; 0.25 until a camera
        /// has been measured.
        /// </summary>
        private double _proximalRatio = 0.25d;

        /// <summary>
        /// Target spacing of rim points: with XHeight 10 and spacing 1, UpdatePeaks makes
        /// (int)62.83 = 62 points.
        /// </summary>
        private double _lineLength = BaseGeometryViewModel.InitLineLength;
        /// <summary>
        /// False when the rim surrounds the apex on screen in all four quadrants; the outline lines
        /// are then hidden and the dotted test is skipped.
        /// </summary>
        private bool _annulusLineStatus = true;
        /// <summary>
        /// True when the far half of the rim projects nearer the apex on screen than the near half;
        /// passed to both rim visuals as DottedStatus.
        /// </summary>
        private bool _annulusDottedStatus = true;
        /// <summary>
        /// Rim samples, replaced rather than cleared by UpdatePeaks.
        /// </summary>
        private ObservableCollection<Quaternion> _points = new ObservableCollection<Quaternion>();
        /// <summary>
        /// Two lines from the apex to the rim; after the first build, entry 0 goes to _minIndex and
        /// entry 1 to _maxIndex.
        /// </summary>
        public ObservableCollection<Visual3D> LineAnnulus { get; set; } = new ObservableCollection<Visual3D>();
        public ObservableCollection<Visual3D> DottedAnnulus { get; set; } = new ObservableCollection<Visual3D>();
        /// <summary>
        /// Holds the clickable rim (Type 2); DottedAnnulus holds a Type 3 rim with no callbacks.
        /// Both are named "Annulus", the name UndoRedoFill matches.
        /// </summary>
        public ObservableCollection<Visual3D> Annulus { get; set; } = new ObservableCollection<Visual3D>();

        public ConeViewModel()
        {
            HasZ = false;
            // Points must exist before the annulus is built, and UpdatePeaks is what first creates
            // the annulus visuals that UpdateMode later shows.
            UpdatePeaks();
            UpdateScale();
            UpdateRotation();
            UpdateAnimations();
            UpdateMode();
        }

        #region Animations
        /// <summary>
        /// 检测是否可点击
        /// </summary>
        /// <param name="obj">可视化元素</param>
        /// <returns></returns>
        private bool Cone_DownFunc(object obj)
        {
            // Surfaces take a press only in Fill mode, with a brush chosen and a fill type other
            // than Line; the rim's own check admits line fills.
            return Mode == GeometryMode.Fill
                    && FillBrush != null
                    && FillType != FillType.Line;
        }

        /// <summary>
        /// 当可视化元素被拖动时修改的元素颜色
        /// </summary>
        /// <param name="obj">可视化元素</param>
        /// <param name="move">是否移动</param>
        private void Cone_MoveAction(object obj, bool move)
        {
            Brush hotBrush;
            // The out brush is discarded; unlike Annulus_MoveAction, Animations is handed to the
            // helper.
            Visual3DUtil.MoveAction(obj, FillBrush, move, Animations, out hotBrush);
        }

        /// <summary>
        /// 当可视化元素被释放时修改的元素颜色
        /// </summary>
        /// <param name="obj">可视化元素</param>
        private void Cone_UpAction(object obj)
        {
            // Surface colour is reported through PageColorChangeAction, while the rim uses
            // LineColorChangeAction.
            Visual3DUtil.UpAction(obj, FillBrush, PageColorChangeAction, IsExpand, IGeometry, Animations);
        }

        /// <summary>
        /// 创建锥体
        /// </summary>
        /// <param name="name">名称</param>
        /// <returns></returns>
        private ConeDynamicVisual3D GetCone(string name)
        {
            // Size comes from XHeight and YHeight; UpdateAnimations later pushes new values into
            // this same object instead of replacing it.
            return new ConeDynamicVisual3D()
            {
                Radius = XHeight,
                YHeight = YHeight,
                Name = name,
                ViewModel = this,
                DownFunc = Cone_DownFunc,
                MoveAction = Cone_MoveAction,
                UpAction = Cone_UpAction
            };
        }

        /// <summary>
        /// 检测是否可点击
        /// </summary>
        /// <param name="obj">可视化元素</param>
        /// <returns></returns>
        private bool Circle_DownFunc(object obj)
        {
            // Same press rule as the cone.
            return Mode == GeometryMode.Fill
                    && FillBrush != null
                    && FillType != FillType.Line;
        }

        /// <summary>
        /// 当可视化元素被拖动时修改的元素颜色
        /// </summary>
        /// <param name="obj">可视化元素</param>
        /// <param name="move">是否移动</param>
        private void Circle_MoveAction(object obj, bool move)
        {
            Brush hotBrush;
            Visual3DUtil.MoveAction(obj, FillBrush, move, Animations, out hotBrush);
        }

        /// <summary>
        /// 当可视化元素被释放时修改的元素颜色
        /// </summary>
        /// <param name="obj">可视化元素</param>
        private void Circle_UpAction(object obj)
        {
            Visual3DUtil.UpAction(obj, FillBrush, PageColorChangeAction, IsExpand, IGeometry, Animations);
        }

        /// <summary>
        /// 创建圆环
        /// </summary>
        /// <param name="name">名称</param>
        /// <returns></returns>
        private CircleDynamicVisual3D GetCircle(string name)
        {
            return new CircleDynamicVisual3D()
            {
                YHeight = YHeight,
                Radius = XHeight,
                Name = name,
                ViewModel = this,
                DownFunc = Circle_DownFunc,
                MoveAction = Circle_MoveAction,
                UpAction = Circle_UpAction
            };
        }

        /// <summary>
        /// 修改变量值时刷新动画
        /// </summary>
        private void UpdateAnimations()
        {
            // The first call builds the surfaces, cone before circle, in both lists.
            // CacheAnimations keeps that order, so index 0 is the cone and 1 the circle for
            // OnDurationChanged and UpdateAnnulus, while UndoRedoFill may reorder Animations.
            if (Animations.Count == 0)
            {
                ConeDynamicVisual3D cone = GetCone("ConeDynamic");
                Animations.Add(cone);
                CacheAnimations.Add(cone);

                CircleDynamicVisual3D circle = GetCircle("CircleDynamic");
                Animations.Add(circle);
                CacheAnimations.Add(circle);
            }
            else
            {
                ConeDynamicVisual3D cone = CacheAnimations[0] as ConeDynamicVisual3D;
                if (cone != null)
                {
                    cone.Radius = XHeight;
                    cone.YHeight = YHeight;
                    // A true IsGeometryUpdate skips one GeometryChanged call; the flag is then
                    // cleared, so the next change rebuilds.
                    if (!cone.IsGeometryUpdate)
                    {
                        cone.GeometryChanged();
                    }
                    cone.IsGeometryUpdate = false;
                }

                CircleDynamicVisual3D circle = CacheAnimations[1] as CircleDynamicVisual3D;
                if (circle != null)
                {
                    circle.YHeight = YHeight;
                    circle.Radius = XHeight;
                    if (!circle.IsGeometryUpdate)
                    {
                        circle.GeometryChanged();
                    }
                    circle.IsGeometryUpdate = false;
                }
            }
        }
        #endregion

        #region Annulus
        private void UpdateAnnulus()
        {
            // First call: the lines go a quarter and three quarters of a turn past the proximal
            // point. With 20 points and ratio 0.25 the indices are 10 and 20, which wraps to 0.
            // Rounding to two decimals before the int cast keeps a product like 9.9999999 from
            // truncating to 9.
            if (Annulus.Count == 0)
            {
                int quadrantIndex = (int)Math.Round(_points.Count * (_proximalRatio + 0.25d), 2);
                int length1 = _points.Count;
                quadrantIndex = quadrantIndex >= length1 ? quadrantIndex - length1 : quadrantIndex;
                int quadrantIndex1 = (int)Math.Round(_points.Count * (_proximalRatio + 0.75d), 2);
                quadrantIndex1 = quadrantIndex1 >= length1 ? quadrantIndex1 - length1 : quadrantIndex1;
                LineAnnulus.Add(GetLine3D(new Point3D(0, YHeight, 0), new Point3D(_points[quadrantIndex].X, _points[quadrantIndex].Y, _points[quadrantIndex].Z), LineRadius, GeometryBursh.LineDefault));
                LineAnnulus.Add(GetLine3D(new Point3D(0, YHeight, 0), new Point3D(_points[quadrantIndex1].X, _points[quadrantIndex1].Y, _points[quadrantIndex1].Z), LineRadius, GeometryBursh.LineDefault));

                // Both rim visuals start black and receive their indices only on later calls.
                Annulus.Add(GetAnnulus("Annulus"));
                DottedAnnulus.Add(GetDottedAnnulus("Annulus"));
            }
            else
            {
                // Lines show only before any surface exists or while the cone's Duration * 10
                // truncates to 0, for example 0.05 but not 0.1.
                var canAnimations = true;
                if (CacheAnimations.Count > 0)
                {
                    canAnimations = canAnimations && (int)((CacheAnimations[0] as ConeDynamicVisual3D).Duration * 10) == 0;
                }
                (LineAnnulus[0] as LineVisual3D).Visibility = _annulusLineStatus && canAnimations ? Visibility.Visible : Visibility.Collapsed;
                (LineAnnulus[1] as LineVisual3D).Visibility = _annulusLineStatus && canAnimations ? Visibility.Visible : Visibility.Collapsed;
                // The indices come from the last viewport measurement and may exceed a rim that
                // UpdatePeaks has just shrunk; in that case only visibility changes here.
                if (_minIndex < _points.Count && _maxIndex < _points.Count)
                {
                    UpdateLine3D(LineAnnulus[0], new Point3D(0, YHeight, 0), new Point3D(_points[_minIndex].X, _points[_minIndex].Y, _points[_minIndex].Z), LineRadius);
                    UpdateLine3D(LineAnnulus[1], new Point3D(0, YHeight, 0), new Point3D(_points[_maxIndex].X, _points[_maxIndex].Y, _points[_maxIndex].Z), LineRadius);

                    AnnulusVisual3D annulus = Annulus[0] as AnnulusVisual3D;
                    annulus.Radius = LineRadius;
                    annulus.LineLength = _lineLength;
                    annulus.DottedStatus = _annulusDottedStatus;
                    // ObservableCollection does not override Equals, so this is a reference test,
                    // and each new set built by UpdatePeaks is handed on.
                    if (!annulus.CirclePoints.Equals(_points))
                    {
                        annulus.CirclePoints = _points;
                    }
                    // OneIndex takes _maxIndex and TwoIndex takes _minIndex, the same pairing as
                    // the dotted rim below.
                    if (annulus.OneIndex != _maxIndex || annulus.TwoIndex != _minIndex)
                    {
                        annulus.OneIndex = _maxIndex;
                        annulus.TwoIndex = _minIndex;
                    }

                    AnnulusVisual3D dotted = DottedAnnulus[0] as AnnulusVisual3D;
                    dotted.Radius = LineRadius;
                    dotted.LineLength = _lineLength;
                    dotted.DottedStatus = _annulusDottedStatus;
                    if (!dotted.CirclePoints.Equals(_points))
                    {
                        dotted.CirclePoints = _points;
                    }
                    if (dotted.OneIndex != _maxIndex || dotted.TwoIndex != _minIndex)
                    {
                        dotted.OneIndex = _maxIndex;
                        dotted.TwoIndex = _minIndex;
                    }
                }
            }
        }

        /// <summary>
        /// 检测是否可点击
        /// </summary>
        /// <param name="obj">可视化元素</param>
        /// <returns></returns>
        private bool Annulus_DownFunc(object obj)
        {
            // The rim accepts every fill type except None, line fills included.
            return Mode == GeometryMode.Fill
                    && FillBrush != null
                    && FillType != FillType.None;
        }

        /// <summary>
        /// 当可视化元素被拖动时修改的元素颜色
        /// </summary>
        /// <param name="obj">可视化元素</param>
        /// <param name="move">是否移动</param>
        private void Annulus_MoveAction(object obj, bool move)
        {
            Brush hotBrush;
            // Null replaces Animations here. On success the dotted rim gets the same hot brush, so
            // both halves of the rim preview together.
            if (Visual3DUtil.MoveAction(obj, FillBrush, move, null, out hotBrush))
            {
                (DottedAnnulus[0] as AnnulusVisual3D).MainBrush = hotBrush;
            }
        }

        /// <summary>
        /// 当可视化元素被释放时修改的元素颜色
        /// </summary>
        /// <param name="obj">可视化元素</param>
        private void Annulus_UpAction(object obj)
        {
            // On success the colour also goes to the dotted rim and to LineBrush on both surfaces;
            // both Animations entries are set, so their order after UndoRedoFill does not matter.
            if (Visual3DUtil.UpAction(obj, FillBrush, LineColorChangeAction, IsExpand, IGeometry))
            {
                (DottedAnnulus[0] as AnnulusVisual3D).MainBrush = FillBrush;
                (DottedAnnulus[0] as AnnulusVisual3D).DefaultFill = FillBrush;

                (Animations[0] as IDynamicVisual3D).LineBrush = FillBrush;
                (Animations[1] as IDynamicVisual3D).LineBrush = FillBrush;
            }
        }

        /// <summary>
        /// 创建环形虚线图
        /// </summary>
        /// <param name="name">名称</param>
        /// <returns></returns>
        private AnnulusVisual3D GetAnnulus(string name)
        {
            // Type 2 is the rim that carries pointer callbacks; GetDottedAnnulus builds Type 3
            // without them.
            return new AnnulusVisual3D()
            {
                MainBrush = Brushes.Black,
                DefaultFill = Brushes.Black,
                LineLength = _lineLength,
                Radius = LineRadius,
                DottedStatus = _annulusDottedStatus,
                CirclePoints = _points,
                ProximalRatio = _proximalRatio,
                Type = 2,
                Mode = false,
                Name = name,
                DownFunc = Annulus_DownFunc,
                MoveAction = Annulus_MoveAction,
                UpAction = Annulus_UpAction
            };
        }

        /// <summary>
        /// 创建虚线
        /// </summary>
        /// <param name="name">名称</param>
        /// <returns></returns>
        private AnnulusVisual3D GetDottedAnnulus(string name)
        {
            return new AnnulusVisual3D()
            {
                MainBrush = Brushes.Black,
                DefaultFill = Brushes.Black,
                LineLength = _lineLength,
                Radius = LineRadius,
                DottedStatus = _annulusDottedStatus,
                CirclePoints = _points,
                ProximalRatio = _proximalRatio,
                Type = 3,
                Mode = false,
                Name = name
            };
        }
        #endregion        

        public List<Point3D> GetEdges()
        {
            // Each rim point yields two entries, the base point and the same X and Z at height
            // YHeight, so n rim points give 2n points in pairs.
            List<Point3D> points = new List<Point3D>();
            for (int i = 0; i < _points.Count; i++)
            {
                points.Add(new Point3D(_points[i].X, _points[i].Y, _points[i].Z));
                points.Add(new Point3D(_points[i].X, YHeight, _points[i].Z));
            }
            return points;
        }

        protected override void OnHeightChanged()
        {
            // Points are rebuilt first because UpdatePeaks also refreshes the annulus from them;
            // rotation is left alone.
            UpdatePeaks();
            UpdateScale();
            UpdateAnimations();
        }

        /// <summary>
        /// Relies on CacheAnimations holding the cone at 0 and the circle at 1. A Duration of 0.1
        /// or more also hides the outline lines on the next UpdateAnnulus.
        /// </summary>
        protected override void OnDurationChanged(double duration)
        {
            (CacheAnimations[0] as ConeDynamicVisual3D).Duration = duration;
            (CacheAnimations[1] as CircleDynamicVisual3D).Duration = duration;
        }

        protected override void UpdateMode()
        {
            base.UpdateMode();

            // Outside Fill and Model modes every visual is made visible; in those two modes this
            // method leaves visibility as it is.
            if (GeometryMode.Fill != Mode && GeometryMode.Model != Mode)
            {
                Visual3DUtil.UpdateVisible(Annulus, Visibility.Visible);
                Visual3DUtil.UpdateVisible(LineAnnulus, Visibility.Visible);
                Visual3DUtil.UpdateVisible(DottedAnnulus, Visibility.Visible);
                Visual3DUtil.UpdateVisible(Animations, Visibility.Visible);
            }

            // Inner faces are shown only in Fill mode.
            foreach (Visual3D item in Animations)
            {
                (item as IDynamicVisual3D).ShowInner = Mode == GeometryMode.Fill;
            }

            foreach (Visual3D item in Annulus)
            {
                AnnulusVisual3D annulus = item as AnnulusVisual3D;
                if (annulus != null)
                {
                    // The rim is a hotspot only in Fill mode.
                    annulus.Hotspot = GeometryMode.Fill == Mode;
                }
            }
        }

        /// <summary>
        /// 更新视图
        /// </summary>
        protected override void UpdateGeometry()
        {
            // The annulus is refreshed before the surfaces and the scale.
            UpdateAnnulus();
            UpdateAnimations();
            UpdateScale();
        }


        protected override void UndoRedoFill(Brush brush, string name)
        {
            // Only the first cached surface with a matching name is recoloured. A transparent one
            // is moved to the end of Animations and an opaque one to the front, because WPF 3D
            // draws in collection order and blends a transparent surface only over what was drawn
            // before it.
            for (int i = 0; i < CacheAnimations.Count; i++)
            {
                BaseVisual3D animation = CacheAnimations[i] as BaseVisual3D;
                if (animation.Name.Equals(name))
                {
                    animation.MainBrush = brush;
                    animation.DefaultFill = brush;
                    Animations.Remove(animation);
                    if (brush.IsTransparent())
                    {
                        Animations.Add(animation);
                    }
                    else
                    {
                        Animations.Insert(0, animation);
                    }
                    break;
                }
            }

            // A rim match recolours the same things Annulus_UpAction does: the rim, the dotted rim
            // and both surfaces' LineBrush.
            var annulus = Annulus[0] as BaseVisual3D;
            if (annulus.Name.Equals(name))
            {
                annulus.MainBrush = brush;
                annulus.DefaultFill = brush;

                (Animations[0] as IDynamicVisual3D).LineBrush = brush;
                (Animations[1] as IDynamicVisual3D).LineBrush = brush;

                (DottedAnnulus[0] as AnnulusVisual3D).MainBrush = brush;
                (DottedAnnulus[0] as AnnulusVisual3D).DefaultFill = brush;
            }
        }

        /// <summary>
        /// 设置虚线状态
        /// </summary>
        public override void UpdateGeometryVisiblity()
        {
            // The viewport pass runs first because it sets _annulusLineStatus and the outline
            // indices. The camera-distance pass then sets _proximalRatio, which
            // UpdateAnnulusDottedStatus reads.
            Viewport3D viewport = IGeometry.MainViewport;
            Vector3D position = Viewport3DUtil.GetCameraPosition(viewport).ToVector3D();
            UpdateProximalRatio(IGeometry.MainViewport);
            UpdateProximalRatio(position);

            if (_annulusLineStatus)
            {
                UpdateAnnulusDottedStatus(position, viewport);
            }

            UpdateAnnulus();
        }

        /// <summary>
        /// 修改变量值时刷新椎体布点
        /// </summary>
        private void UpdatePeaks()
        {
            // Count is the circumference divided by the spacing, truncated, and delta spreads
            // exactly count samples over a turn. With XHeight 2 and spacing 1, count is 12 and
            // delta is π/6, so the real spacing is a little over 1.
            int count = (int)(Math.PI * 2 * XHeight / _lineLength);
            double delta = Math.PI * 2 / count;
            _points = new ObservableCollection<Quaternion>();
            for (int i = 0; i < count; i++)
            {
                // The Quaternion is used as a four-value holder: the base-circle point in X, Y and
                // Z, and in W the sample angle plus π/2.
                _points.Add(new Quaternion(
                            XHeight * Math.Cos(delta * i),
                            -YHeight,
                            XHeight * Math.Sin(delta * i),
                            Math.PI / 2.0 + delta * i
                    )
                );
            }
            // Without IGeometry there is no viewport, so the indices and statuses keep their last
            // values.
            if (IGeometry != null)
            {
                UpdateProximalRatio(IGeometry.MainViewport);
                if (_annulusLineStatus)
                {
                    UpdateAnnulusDottedStatus(Viewport3DUtil.GetCameraPosition(IGeometry.MainViewport).ToVector3D(), IGeometry.MainViewport);
                }
            }
            // Builds the rim visuals on the first call and refreshes them after that.
            UpdateAnnulus();
        }

        /// <summary>
        /// 获取虚线状态
        /// </summary>
        private void UpdateAnnulusDottedStatus(Vector3D position, Viewport3D viewport)
        {
            int count = _points.Count;
            // Points a quarter turn apart are offset from the nearest rim point. For example, with
            // 20 points and a ratio of 0.25, nearIndex is 5 and farIndex is 15. Indices at or
            // above count are wrapped once, which is enough because the ratio is below 1.
            int nearIndex = (int)Math.Round(_points.Count * _proximalRatio, 2);
            int farIndex = (int)Math.Round(_points.Count * (_proximalRatio + 0.5d), 2);

            farIndex = farIndex >= count ? farIndex - count : farIndex;
            int index1 = (int)Math.Round(_points.Count * (_proximalRatio + 0.75d), 2);
            index1 = index1 >= count ? index1 - count : index1;

            // With the apex at screen (100, 50), near at (100, 150) and far at (100, 90), the far
            // distance 40 is below 100, so the status becomes true.
            Point3D nearPoint = new Point3D(_points[nearIndex].X, _points[nearIndex].Y, _points[nearIndex].Z);
            Point3D farPoint = new Point3D(_points[farIndex].X, _points[farIndex].Y, _points[farIndex].Z);
            Point3D origin = new Point3D(0, YHeight, 0);

            Point nearScreenPoint = Viewport3DHelper.Point3DtoPoint2D(viewport, nearPoint);
            Point farScreenPoint = Viewport3DHelper.Point3DtoPoint2D(viewport, farPoint);
            Point originPoint = Viewport3DHelper.Point3DtoPoint2D(viewport, origin);

            _annulusDottedStatus = (farScreenPoint - originPoint).Length < (nearScreenPoint - originPoint).Length;
        }

        /// <summary>
        /// 获取观察点所在的象限
        /// </summary>
        /// <param name="position"></param>
        private void UpdateProximalRatio(Vector3D position)
        {
            // The coarse pass checks every fifth rim point for the one nearest the camera, with a
            // minLength of 0 meaning none found yet. The fine pass then checks two points on
            // either side. Example: 40 points, nearest at 12; if sample 10 wins the coarse pass,
            // the window 8..12 finds 12 and the ratio is 12/40 = 0.3.
            int index = 0;
            int count = _points.Count;
            double minLength = 0;
            int quadrant = index;
            while (_points.Any() && index < count)
            {
                double length = (position - new Vector3D(_points[index].X, _points[index].Y, _points[index].Z)).Length;
                if (length < minLength || minLength == 0)
                {
                    minLength = length;
                    quadrant = index;
                }
                index += 5;
            }
            for (int i = 0; i < 5; i++)
            {
                index = quadrant + i - 2;
                // Wraps once around the rim: -1 becomes count - 1, and count becomes 0.
                index = index < 0 ? count + index : index > count - 1 ? index - count : index;
                double length = (position - new Vector3D(_points[index].X, _points[index].Y, _points[index].Z)).Length;
                if (length < minLength)
                {
                    minLength = length;
                    quadrant = index;
                }
            }
            _proximalRatio = quadrant * 1.0 / count;
        }

        /// <summary>
        /// For one screen quadrant, tracks the rim points with the smallest and largest |dy/dx| of
        /// their offset from the apex; MinLength and MaxLength hold those ratios.
        /// </summary>
        private class Quadrant
        {
            public double MaxLength { get; set; }
            public int MaxIndex { get; set; }
            public double MinLength { get; set; }
            public int MinIndex { get; set; }

            /// <summary>
            /// Because of the else-if, a call moves at most one bound. Seeding both bounds from a
            /// point and then passing that same point changes nothing.
            /// </summary>
            public void CompareSize(int index, Point slope)
            {
                if (Math.Abs(slope.Y / slope.X) < MinLength)
                {
                    MinLength = Math.Abs(slope.Y / slope.X);
                    MinIndex = index;
                }
                else if (Math.Abs(slope.Y / slope.X) > MaxLength)
                {
                    MaxLength = Math.Abs(slope.Y / slope.X);
                    MaxIndex = index;
                }
            }
        }
        /// <summary>
        /// 获取观察点所在的象限
        /// </summary>
        /// <param name="viewport"></param>
        private void UpdateProximalRatio(Viewport3D viewport)
        {
            // Projects every third rim point and sorts its offset from the projected apex by sign:
            // key 1 for X>0,Y>0, 2 for X>0,Y<0, 3 for X<0,Y<0, 4 for X<0,Y>0. In terms of atan2(Y,
            // X) the keys run in falling angle, and offsets lying on an axis are skipped.
            Point origin = Viewport3DHelper.Point3DtoPoint2D(viewport, new Point3D(0, YHeight, 0));

            Dictionary<int, Quadrant> dic = new Dictionary<int, Quadrant>();
            int index = 0;
            int count = _points.Count;
            while (_points.Any() && index < count)
            {
                Point centerPoint = Viewport3DHelper.Point3DtoPoint2D(viewport, new Point3D(_points[index].X, _points[index].Y, _points[index].Z));
                Point centerSlope = new Point(centerPoint.X - origin.X, centerPoint.Y - origin.Y);
                if (centerSlope.X == 0 || centerSlope.Y == 0)
                {
                    index += 3;
                    continue;
                }
                if (centerSlope.X > 0 && centerSlope.Y > 0)
                {
                    if (!dic.ContainsKey(1))
                    {
                        dic[1] = new Quadrant
                        {
                            MinIndex = index,
                            MaxIndex = index,
                            MinLength = Math.Abs(centerSlope.Y / centerSlope.X),
                            MaxLength = Math.Abs(centerSlope.Y / centerSlope.X)
                        };
                    }
                    dic[1].CompareSize(index, centerSlope);
                }
                else if (centerSlope.X > 0 && centerSlope.Y < 0)
                {
                    if (!dic.ContainsKey(2))
                    {
                        dic[2] = new Quadrant
                        {
                            MinIndex = index,
                            MaxIndex = index,
                            MinLength = Math.Abs(centerSlope.Y / centerSlope.X),
                            MaxLength = Math.Abs(centerSlope.Y / centerSlope.X)
                        };
                    }
                    dic[2].CompareSize(index, centerSlope);
                }
                else if (centerSlope.X < 0 && centerSlope.Y < 0)
                {
                    if (!dic.ContainsKey(3))
                    {
                        dic[3] = new Quadrant
                        {
                            MinIndex = index,
                            MaxIndex = index,
                            MinLength = Math.Abs(centerSlope.Y / centerSlope.X),
                            MaxLength = Math.Abs(centerSlope.Y / centerSlope.X)
                        };
                    }
                    dic[3].CompareSize(index, centerSlope);
                }
                else if (centerSlope.X < 0 && centerSlope.Y > 0)
                {
                    if (!dic.ContainsKey(4))
                    {
                        dic[4] = new Quadrant
                        {
                            MinIndex = index,
                            MaxIndex = index,
                            MinLength = Math.Abs(centerSlope.Y / centerSlope.X),
                            MaxLength = Math.Abs(centerSlope.Y / centerSlope.X)
                        };
                    }
                    dic[4].CompareSize(index, centerSlope);
                }
                index += 3;
            }

            //四个象限无法渲染虚线状态
            if (dic.Count == 0)
            {
                // No quadrant hit, so every status and index is left as it was.
                return;
            }
            // Hits in all four quadrants mean the rim encircles the apex on screen, so there is no
            // outline pair and no dotted half.
            if (dic.Count == 4)
            {
                _annulusLineStatus = false;
                _annulusDottedStatus = false;
                return;
            }
            _annulusLineStatus = true;

            int max = 0;
            int min = 0;

            // min and max become the first and last quadrants of the occupied run. Keys 4 and 1
            // meet across Y>0, so {4,1} gives min 4 and max 1, {3,4,1} gives 3 and 1, and {4,1,2}
            // gives 4 and 2. Otherwise the smallest and largest keys are the ends, e.g. {2,3}
            // gives 2 and 3.
            if (dic.Count == 1)
            {
                max = dic.First().Key;
                min = dic.First().Key;
            }
            else if (dic.ContainsKey(1) && dic.ContainsKey(4))
            {
                if (dic.Count == 2)
                {
                    max = 1;
                    min = 4;
                }
                else
                {
                    max = dic.ContainsKey(2) ? 2 : 1;
                    min = dic.ContainsKey(3) ? 3 : 4;
                }
            }
            else
            {
                max = min = dic.First().Key;
                foreach (int item in dic.Keys)
                {
                    max = item > max ? item : max;
                    min = item < min ? item : min;
                }
            }
            // _minIndex is the rim point at the high-angle end of the run, and _maxIndex the point
            // at the low-angle end.
            _minIndex = GetIndex(min, dic[min], true);
            _maxIndex = GetIndex(max, dic[max], false);
        }

        /// <summary>
        /// |dy/dx| rises with the angle in quadrants 1 and 3 and falls with it in 2 and 4. So the
        /// max end, which wants the lowest angle, takes MinIndex in 1 and 3 and MaxIndex in 2 and
        /// 4, and the min end takes the reverse.
        /// </summary>
        private int GetIndex(int slope, Quadrant q, bool min)
        {
            switch (slope)
            {
                case 1:
                case 3:
                    return !min ? q.MinIndex : q.MaxIndex;
                case 2:
                case 4:
                    return !min ? q.MaxIndex : q.MinIndex;
                default:
                    return -1;
            }
        }
    }
}
