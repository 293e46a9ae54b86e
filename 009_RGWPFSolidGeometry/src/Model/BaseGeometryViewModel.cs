/*
 * Base view model for a resizable, rotatable 3D solid in a WPF viewport. It keeps three extents
 * clamped to a fixed range and builds the on-screen handles. Spheres and scale lines handle
 * stretching, and axis lines with rings handle rotation. Handle visuals are created on first use
 * by UpdateScale and UpdateRotation, and their mouse callbacks are wired in GetSphere and
 * GetRibbon. A press stores the old state in an Operation, and a release records it in
 * IGeometry.Steps only if something changed. UpdateVisual3D replays these steps for undo and redo.
 * Subclasses supply geometry rebuilding, fill replay and visibility through the abstract hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Com.Zenvelin;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.SolidGeometry.Utils;

namespace RG.WPF.SolidGeometry.Model
{
    /// <summary>
    /// Derived types must implement UpdateGeometry, OnHeightChanged, UndoRedoFill and
    /// UpdateGeometryVisiblity; the handle, drag and history logic here calls them.
    /// </summary>
    public abstract class BaseGeometryViewModel : NotifyObject
    {
        /// <summary>
        /// Also the divisor in Size3D, so an extent equal to 1.2 is reported as 100.
        /// </summary>
        public const double DefaultLength = 1.2;
        /// <summary>
        /// Lower bound applied by the XHeight, YHeight and ZHeight setters; MaxLength is the upper
        /// bound, giving 0.12..4.8.
        /// </summary>
        public static readonly double MinLength = 0.12;
        public static readonly double MaxLength = 4.8;
        protected static readonly double InitLineLength = Math.PI * 1.25 / 100;
        private static List<Brush> sbrushes = null;

        /// <summary>
        /// Created on first read and seeded from the current millisecond, so two instances first
        /// used in the same millisecond get the same sequence.
        /// </summary>
        protected Random SRandom
        {
            get
            {
                if (srandom == null)
                {
                    srandom = new Random(DateTime.Now.Millisecond);
                }

                return srandom;
            }
        }

        /// <summary>
        /// Static, so the list is shared by every instance and filled only once, on first read.
        /// </summary>
        protected static List<Brush> SBrushes
        {
            get
            {
                if (sbrushes == null)
                {
                    InitBrushes();
                }

                return sbrushes;
            }
        }

        /// <summary>
        /// List order fixes which brush index 0..5 refers to in RandomFill. A key that
        /// TryFindResource does not find is skipped, so later brushes move down one index.
        /// </summary>
        private static void InitBrushes()
        {
            sbrushes = new List<Brush>();
            var brushes = new List<string>()
            {
                "Brushes.Pen.Red", "Brushes.Pen.Orange", "Brushes.Pen.Yellow", "Brushes.Pen.Blue",
                "Brushes.Pen.Purple", "Brushes.Pen.Green"
            };

            foreach (var item in brushes)
            {
                if (System.Windows.Application.Current.TryFindResource(item) is Brush brush)
                {
                    sbrushes.Add(brush);
                }
            }
        }

        private Random srandom;
        private GeometryMode _mode = GeometryMode.Stretch;
        /// <summary>
        /// Writing these fields directly, as SetHeight does, bypasses the MinLength/MaxLength clamp
        /// in the property setters.
        /// </summary>
        protected double _xHeight = DefaultLength;
        protected double _yHeight = DefaultLength;
        protected double _zHeight = DefaultLength;
        /// <summary>
        /// 操作时相机缩放，用于当前几何体的缩放比例改变
        /// </summary>
        protected double scale = 1;
        /// <summary>
        /// Base sizes at Scale 1; the public radius properties divide them by Scale so handles keep
        /// a steady on-screen size when zoomed.
        /// </summary>
        private double lineRadius = 0.04;
        private double axieRadius = 0.02;
        private double moveAxieRadius = 0.03;
        private double sphereRadius = 0.08;
        private double moveSphereRadius = 0.1;

        /// <summary>
        /// 是否有z轴切割面，图形可能是平面，底面几何体有z轴切割面
        /// </summary>
        protected bool HasZ { get; set; } = true;

        #region Action

        public Action OnCaptured { get; set; }

        public Action<bool> OnReleased { get; set; }

        /// <summary>
        /// 发生尺寸变化操作
        /// </summary>
        public Action SizeChangeAction;

        /// <summary>
        /// 几何体轮廓线颜色变化，蓝色：设为默认，绿色：不设为默认
        /// </summary>
        public Action<Brush, Brush> LineColorChangeAction;

        /// <summary>
        /// 几何体填充颜色变化，蓝色：设为默认，绿色：不设为默认
        /// </summary>
        public Action<Brush, Brush> PageColorChangeAction;

        /// <summary>
        /// 坐标系切换
        /// </summary>
        public Action<double, Vector3D> RotateAction;

        #endregion

        public BaseViewport3D ViewPort3D;

        public GeometryMode Mode
        {
            get => _mode;
            // A changed value calls UpdateMode, which shows the stretch or rotate handles to
            // match.
            set => this.Coerce(
                ref _mode, value,
                () => Mode,
                null,
                _ =>
                {
                    UpdateMode();
                },
                null);
        }

        public double XHeight
        {
            get => _xHeight;
            // Clamped before storing, e.g. 5.0 becomes 4.8 and 0.05 becomes 0.12; a change then
            // calls OnHeightChanged so the subclass rebuilds.
            set => Update(
                ref _xHeight, value,
                () => XHeight,
                v => v < MinLength ? MinLength : (v > MaxLength ? MaxLength : v),
                null, null,
                () => OnHeightChanged());
        }

        public double YHeight
        {
            get => _yHeight;
            set => Update(
                ref _yHeight, value,
                () => YHeight,
                v => v < MinLength ? MinLength : (v > MaxLength ? MaxLength : v),
                null, null,
                () => OnHeightChanged());
        }

        public double ZHeight
        {
            get => _zHeight;
            set => Update(
                ref _zHeight, value,
                () => ZHeight,
                v => v < MinLength ? MinLength : (v > MaxLength ? MaxLength : v),
                null, null,
                () => OnHeightChanged());
        }

        /// <summary>
        /// 展开状态 0：折叠状态 1或2：展开状态
        /// </summary>
        private double _duration;
        /// <summary>
        /// Only a real change calls OnDurationChanged. IsExpand treats any non-zero value as
        /// expanded, and stretch and rotate operations then also store unfold info.
        /// </summary>
        public double Duration
        {
            get { return _duration; }
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    OnDurationChanged(value);
                }
            }
        }

        public bool IsExpand
        {
            get
            {
                return Duration != 0;
            }
        }

        /// <summary>
        /// 编辑界面的放大等级
        /// </summary>
        public double Scale
        {
            get { return scale; }
            set
            {
                if (scale != value)
                {
                    scale = value;
                    // Handle radii are derived from scale, so geometry is rebuilt whenever the
                    // zoom level changes.
                    UpdateGeometry();
                }
            }
        }

        /// <summary>
        /// 当前界面的旋转角度
        /// </summary>
        public double Rotate { get; set; }

        /// <summary>
        /// 当前是否在进行视图切换
        /// </summary>
        public bool InRotating { get; set; }

        /// <summary>
        /// 几何体的填充样式，默认纯色填充
        /// </summary>
        public Brush FillBrush { get; set; }

        public FillType FillType { get; set; } = FillType.All;

        public ObservableCollection<Visual3D> ScaleAxis { get; set; } = new ObservableCollection<Visual3D>();

        public ObservableCollection<Visual3D> Spheres { get; set; } = new ObservableCollection<Visual3D>();

        public ObservableCollection<Visual3D> RotationAxis { get; set; } = new ObservableCollection<Visual3D>();

        public ObservableCollection<Visual3D> Circles { get; set; } = new ObservableCollection<Visual3D>();

        public ObservableCollection<Visual3D> Animations { get; set; } = new ObservableCollection<Visual3D>();

        public ObservableCollection<Visual3D> CacheAnimations { get; set; } = new ObservableCollection<Visual3D>();

        public IBaseGeometry IGeometry { get; set; }

        public Vector3D Vector
        {
            get
            {
                return new Vector3D(XHeight, YHeight, ZHeight);
            }
        }

        public Point3D Size3D
        {
            get
            {
                // Extents as percentages of DefaultLength, e.g. XHeight 2.4 gives X = 2.4 / 1.2 *
                // 100 = 200.
                return new Point3D(XHeight / DefaultLength * 100, YHeight / DefaultLength * 100, ZHeight / DefaultLength * 100);
            }
        }

        /// <summary>
        /// 直线型刻度的放大比例
        /// </summary>
        public double LineRadius
        {
            // E.g. at Scale 2 this is 0.04 / 2 = 0.02. The other radius properties divide their
            // base value by Scale in the same way.
            get { return lineRadius / Scale; }
        }

        /// <summary>
        /// 普通刻度线的放大比例
        /// </summary>
        public double AxieRadius
        {
            get { return axieRadius / Scale; }
        }

        /// <summary>
        /// 操作中刻度线的放大比例
        /// </summary>
        public double MoveAxieRadius
        {
            get { return moveAxieRadius / Scale; }
        }

        /// <summary>
        /// 普通球坐标的放大比例
        /// </summary>
        public double SphereRadius
        {
            get { return sphereRadius / Scale; }
        }

        /// <summary>
        /// 操作中球坐标的放大比例
        /// </summary>
        public double MoveSphereRadius
        {
            get { return moveSphereRadius / Scale; }
        }

        #region 基本方法
        protected abstract void UpdateGeometry();
        protected abstract void OnHeightChanged();
        protected abstract void UndoRedoFill(Brush brush, string name);
        public abstract void UpdateGeometryVisiblity();

        public void ResetHeight()
        {
            SetHeight(DefaultLength, DefaultLength, DefaultLength);
        }

        /// <summary>
        /// Sets all three extents at once without clamping, raises one change notice per property,
        /// then calls OnHeightChanged a single time instead of once per axis.
        /// </summary>
        public void SetHeight(double x, double y, double z)
        {
            _xHeight = x;
            _yHeight = y;
            _zHeight = z;
            RaisePropertyChanged(nameof(XHeight), nameof(YHeight), nameof(ZHeight));
            OnHeightChanged();
        }

        /// <summary>
        /// Gives each cached animation a random brush while spreading colours evenly. The pool
        /// holds each index 0..5 once per started group of six. Draws are made without replacement,
        /// so no index is used more often than the number of groups. E.g. Count 8: nums = 1 + 1 =
        /// 2, the pool has 12 entries, and 8 of them are drawn. Count 0 leaves the pool empty and
        /// does nothing.
        /// </summary>
        public void RandomFill()
        {
            var Count = CacheAnimations.Count;
            var source = new List<int>();
            var nums = Count / 6 + (Count % 6 > 0 ? 1 : 0);
            for (int i = 0; i < nums; i++)
            {
                source.Add(0);
                source.Add(1);
                source.Add(2);
                source.Add(3);
                source.Add(4);
                source.Add(5);
            }

            var ids = new int[Count];
            for (int i = 0; i < Count; i++)
            {
                var k = SRandom.Next(source.Count);
                ids[i] = source[k];
                source.RemoveAt(k);
            }

            for (int i = 0; i < Count; i++)
            {
                if (CacheAnimations[i] is BaseVisual3D basevisual)
                {
                    // Setting DefaultFill together with MainBrush makes the random colour the one
                    // a visual returns to after hover effects.
                    basevisual.MainBrush = basevisual.DefaultFill = SBrushes[ids[i]];
                }
            }
        }
        #endregion

        #region 拉伸操作

        #region 更新球
        /// <summary>
        /// Points just beyond each stretch handle, pushed out along its axis by half a sphere
        /// radius; the Z point is added only when HasZ is set, giving two or three points.
        /// </summary>
        public List<Point3D> GetSpheres()
        {
            List<Point3D> poss = new List<Point3D>();
            // E.g. at Scale 1, SphereRadius is 0.08, so offset is 0.04 and the X point is (XHeight
            // + 0.04, -YHeight, 0).
            double offset = SphereRadius / 2;
            poss.Add(new Point3D(XHeight + offset, -YHeight, 0));
            poss.Add(new Point3D(0, YHeight + offset, 0));
            if (HasZ)
            {
                poss.Add(new Point3D(0, -YHeight, ZHeight + offset));
            }
            return poss;
        }
        #endregion

        #region 更新刻度
        const string SphereX = nameof(SphereX);
        const string SphereY = nameof(SphereY);
        const string SphereZ = nameof(SphereZ);
        const string ScaleAxisX = nameof(ScaleAxisX);
        const string ScaleAxisY = nameof(ScaleAxisY);
        const string ScaleAxisZ = nameof(ScaleAxisZ);
        /// <summary>
        /// The first call builds the X, Y and Z handles; later calls only move and resize them.
        /// Spheres and ScaleAxis must stay in X, Y, Z index order, because UpdateStretchStatus
        /// finds a sphere's line by index.
        /// </summary>
        private void UpdateScale_XYZ()
        {
            if (Spheres.Count == 0)
            {
                Spheres.Add(GetSphere(new Point3D(XHeight, -YHeight, 0), SphereRadius, GeometryBursh.GeometryX, new Vector3D(1, 0, 0), SphereX));
                Spheres.Add(GetSphere(new Point3D(0, YHeight, 0), SphereRadius, GeometryBursh.GeometryY, new Vector3D(0, 1, 0), SphereY));
                Spheres.Add(GetSphere(new Point3D(0, -YHeight, ZHeight), SphereRadius, GeometryBursh.GeometryZ, new Vector3D(0, 0, 1), SphereZ));
                // Two-way bindings on the XHeight/YHeight/ZHeight paths, so a Value set on a
                // sphere during a drag can flow back through the clamping setters.
                BindingOperations.SetBinding(Spheres[0], SphereVisual3D.ValueProperty, new Binding(nameof(XHeight)) { Mode = BindingMode.TwoWay });
                BindingOperations.SetBinding(Spheres[1], SphereVisual3D.ValueProperty, new Binding(nameof(YHeight)) { Mode = BindingMode.TwoWay });
                BindingOperations.SetBinding(Spheres[2], SphereVisual3D.ValueProperty, new Binding(nameof(ZHeight)) { Mode = BindingMode.TwoWay });
            }
            else
            {
                UpdateSphere(Spheres[0], new Point3D(XHeight, -YHeight, 0));
                UpdateSphere(Spheres[1], new Point3D(0, YHeight, 0));
                UpdateSphere(Spheres[2], new Point3D(0, -YHeight, ZHeight));
            }

            if (ScaleAxis.Count == 0)
            {
                // All three scale lines start from (0, -YHeight, 0) and end at the matching sphere
                // centre, so each line grows with its extent.
                ScaleAxis.Add(GetLine3D(new Point3D(0, -YHeight, 0), new Point3D(XHeight, -YHeight, 0), AxieRadius, GeometryBursh.GeometryX, ScaleAxisX));
                ScaleAxis.Add(GetLine3D(new Point3D(0, -YHeight, 0), new Point3D(0, YHeight, 0), AxieRadius, GeometryBursh.GeometryY, ScaleAxisY));
                ScaleAxis.Add(GetLine3D(new Point3D(0, -YHeight, 0), new Point3D(0, -YHeight, ZHeight), AxieRadius, GeometryBursh.GeometryZ, ScaleAxisZ));
            }
            else
            {
                UpdateLine3D(ScaleAxis[0], new Point3D(0, -YHeight, 0), new Point3D(XHeight, -YHeight, 0));
                UpdateLine3D(ScaleAxis[1], new Point3D(0, -YHeight, 0), new Point3D(0, YHeight, 0));
                UpdateLine3D(ScaleAxis[2], new Point3D(0, -YHeight, 0), new Point3D(0, -YHeight, ZHeight));
            }
        }

        /// <summary>
        /// Same as UpdateScale_XYZ but without the Z handle. With HasZ false the collections hold
        /// only two entries each.
        /// </summary>
        private void UpdateScale_XY()
        {
            if (Spheres.Count == 0)
            {
                Spheres.Add(GetSphere(new Point3D(XHeight, -YHeight, 0), SphereRadius, GeometryBursh.GeometryX, new Vector3D(1, 0, 0), SphereX));
                Spheres.Add(GetSphere(new Point3D(0, YHeight, 0), SphereRadius, GeometryBursh.GeometryY, new Vector3D(0, 1, 0), SphereY));
                BindingOperations.SetBinding(Spheres[0], SphereVisual3D.ValueProperty, new Binding(nameof(XHeight)) { Mode = BindingMode.TwoWay });
                BindingOperations.SetBinding(Spheres[1], SphereVisual3D.ValueProperty, new Binding(nameof(YHeight)) { Mode = BindingMode.TwoWay });
            }
            else
            {
                UpdateSphere(Spheres[0], new Point3D(XHeight, -YHeight, 0));
                UpdateSphere(Spheres[1], new Point3D(0, YHeight, 0));
            }

            if (ScaleAxis.Count == 0)
            {
                ScaleAxis.Add(GetLine3D(new Point3D(0, -YHeight, 0), new Point3D(XHeight, -YHeight, 0), AxieRadius, GeometryBursh.GeometryX, ScaleAxisX));
                ScaleAxis.Add(GetLine3D(new Point3D(0, -YHeight, 0), new Point3D(0, YHeight, 0), AxieRadius, GeometryBursh.GeometryY, ScaleAxisY));
            }
            else
            {
                UpdateLine3D(ScaleAxis[0], new Point3D(0, -YHeight, 0), new Point3D(XHeight, -YHeight, 0));
                UpdateLine3D(ScaleAxis[1], new Point3D(0, -YHeight, 0), new Point3D(0, YHeight, 0));
            }
        }

        public void UpdateScale()
        {
            if (HasZ)
            {
                UpdateScale_XYZ();
            }
            else
            {
                UpdateScale_XY();
            }
        }
        #endregion

        #region 更新刻线
        const string RotationAxisX = nameof(RotationAxisX);
        const string RotationAxisY = nameof(RotationAxisY);
        const string RotationAxisZ = nameof(RotationAxisZ);
        const string CircleX = nameof(CircleX);
        const string CircleY = nameof(CircleY);
        const string CircleZ = nameof(CircleZ);
        /// <summary>
        /// Rotation axes and rings are created once only, at fixed unit positions. Later calls
        /// leave them unchanged, so they do not follow the extents.
        /// </summary>
        public void UpdateRotation()
        {
            if (RotationAxis.Count == 0)
            {
                RotationAxis.Add(GetLine3D(new Point3D(0, 0, 0), new Point3D(1, 0, 0), AxieRadius, GeometryBursh.CircleX, RotationAxisX));
                RotationAxis.Add(GetLine3D(new Point3D(0, 0, 0), new Point3D(0, 1, 0), AxieRadius, GeometryBursh.CircleY, RotationAxisY));
                RotationAxis.Add(GetLine3D(new Point3D(0, 0, 0), new Point3D(0, 0, 1), AxieRadius, GeometryBursh.CircleZ, RotationAxisZ));
            }

            if(Circles.Count == 0)
            {
                // Each ring is a band about 0.1 wide, from -0.05 to 0.05 along its axis, drawn
                // with 100 divisions around the circle.
                Circles.Add(GetRibbon(new Point3D(-5E-2, 0, 0), new Point3D(5E-2, 0, 0), 1.98, 100, GeometryBursh.CircleX, CircleX));
                Circles.Add(GetRibbon(new Point3D(0, -5E-2, 0), new Point3D(0, 5E-2, 0), 1.99, 100, GeometryBursh.CircleY, CircleY));
                Circles.Add(GetRibbon(new Point3D(0, 0, -5E-2), new Point3D(0, 0, 5E-2), 2, 100, GeometryBursh.CircleZ, CircleZ));
            }
        }
        #endregion

        #region Sphere操作
        /// <summary>
        /// 可操作条件检查
        /// </summary>
        private bool Sphere_DownFunc(object obj)
        {
            // Stores the extents before the drag, plus unfold info when expanded, so
            // Sphere_UpAction can tell whether anything changed.
            if (obj is SphereVisual3D sphere)
            {
                sphere.Operation = new Operation()
                {
                    Type = OperationType.Stretch,
                    Stretch = new Recode<Vector3D>()
                    {
                        Old = new Vector3D(XHeight, YHeight, ZHeight)
                    },
                    OldInfo = IsExpand ? IGeometry?.GetViewPortUnfold() : null
                };
                sphere.InOperating = true;
                OnCaptured?.Invoke();
            }

            // Returns true for any object, even one that is not a sphere.
            return true;
        }

        /// <summary>
        /// 记录锚点
        /// </summary>
        private void Sphere_DownAction(object obj, Point? point)
        {
            if (obj is SphereVisual3D sphere)
            {
                sphere.Down(point);
            }
        }

        /// <summary>
        /// 操作结束
        /// </summary>
        private void Sphere_UpAction(object obj)
        {
            if (obj is SphereVisual3D sphere)
            {
                // A step is recorded only if at least one extent differs from the value captured
                // on press; a click without movement records nothing.
                if (XHeight != sphere.Operation.Stretch.Old.X || YHeight != sphere.Operation.Stretch.Old.Y || ZHeight != sphere.Operation.Stretch.Old.Z)
                {
                    sphere.Operation.Stretch.New = new Vector3D(XHeight, YHeight, ZHeight);
                    sphere.Operation.NewInfo = IsExpand ? IGeometry?.GetViewPortUnfold() : null;
                    // Steps is the history that UpdateVisual3D later replays with undo true or
                    // false.
                    IGeometry.Steps.Add(sphere.Operation);
                    // InOperating is cleared whether or not a change is recorded.
                    sphere.InOperating = false;
                    UpdateStretchStatus(sphere);
                    OnReleased?.Invoke(true);
                }
                else
                {
                    sphere.InOperating = false;
                    UpdateStretchStatus(sphere);
                    OnReleased?.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Hover feedback: a hovered sphere and its scale line grow to the moving radii, and shrink
        /// back when the pointer leaves.
        /// </summary>
        private void Sphere_MoveAction(object obj, bool move)
        {
            if(obj is SphereVisual3D sphere)
            {
                UpdateStretchStatus(sphere, move);
            }
        }

        /// <summary>
        /// 执行拖动
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="point"></param>
        private void Sphere_DragAction(object obj, Point? point)
        {
            if (obj is SphereVisual3D sphere)
            {
                // The sphere computes its new position itself; SizeChangeAction then lets
                // listeners react on every drag step, not only on release.
                sphere.Move(point);
                SizeChangeAction?.Invoke();
            }
        }

        /// <summary>
        /// Wires all five mouse callbacks, so every stretch handle shares the same capture, drag
        /// and record logic.
        /// </summary>
        private SphereVisual3D GetSphere(Point3D postion, double radius, Brush brush, Vector3D direction, string name = "")
        {
            return new SphereVisual3D()
            {
                Position = postion,
                Radius = radius,
                MainBrush = brush,
                Direction = direction,
                Name = name,
                DownFunc = Sphere_DownFunc,
                DownAction = Sphere_DownAction,
                UpAction = Sphere_UpAction,
                MoveAction = Sphere_MoveAction,
                DragAction = Sphere_DragAction
            };
        }
        #endregion

        #region Ribbon操作
        /// <summary>
        /// 是否处于球坐标的旋转中
        /// </summary>
        public bool InSphereRotate { get; set; }

        /// <summary>
        /// 可操作条件检查
        /// 记录当前摄像机视角，用于接下来的旋转操作
        /// </summary>
        private bool Ribbon_DownFunc(object obj)
        {
            // Rotation works only with an orthographic camera. Without one, false is returned and
            // no operation is started.
            if (obj is CircleVisual3D ribbon && Viewport3DUtil.TryGetOrthographicCamera(IGeometry.MainViewport, out var camera))
            {
                ribbon.Operation = new Operation()
                {
                    Type = OperationType.Rotate,
                    Rotate = new Recode<Vector3D[]>()
                    {
                        Old = new Vector3D[] { camera.UpDirection, camera.LookDirection },
                    },
                    OldInfo = IsExpand ? IGeometry?.GetViewPortUnfold() : null
                };
                OnCaptured?.Invoke();
                InRotating = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 操作结束
        /// 用当前摄像机的信息更新锚点，进行操作映射
        /// </summary>
        private void Ribbon_UpAction(object obj)
        {
            if (obj is CircleVisual3D ribbon && Viewport3DUtil.TryGetOrthographicCamera(IGeometry.MainViewport, out var camera))
            {
                // A step is recorded only if the camera actually turned between press and release.
                if (camera.UpDirection != ribbon.Operation.Rotate.Old[0] || camera.LookDirection != ribbon.Operation.Rotate.Old[1])
                {
                    ribbon.Operation.Rotate.New = new Vector3D[] { camera.UpDirection, camera.LookDirection };
                    ribbon.Operation.NewInfo = IsExpand ? IGeometry?.GetViewPortUnfold() : null;
                    IGeometry.Steps.Add(ribbon.Operation);
                    OnReleased?.Invoke(true);
                }
                else
                {
                    OnReleased?.Invoke(false);
                }
                InRotating = false;
            }
        }

        private void Ribbon_MoveAction(object obj, bool move)
        {
            if(obj is CircleVisual3D ribbon)
            {
                // Hover shows the ring at 70% opacity unless a sphere rotation is running; leaving
                // restores DefaultFill.
                ribbon.MainBrush = move && !InSphereRotate ? BrushUtil.GetBrushInOpacity(ribbon.DefaultFill, 0.7f) : ribbon.DefaultFill;
            }
        }

        /// <summary>
        /// 鼠标点击偏移转化几何体旋转操作
        /// </summary>
        private void Ribbon_OffsetAction(object obj, Vector delta)
        {
            if (obj is CircleVisual3D ribbon)
            {
                // Removes the current screen rotation from the mouse delta, so it is measured in
                // the unrotated view.
                delta = InverseRotate(delta);
                LineVisual3D line = null;
                Vector3D axis = default;
                // The ring's name picks the matching rotation axis line and 3D axis. An unknown
                // name leaves line null and ends the method.
                switch (ribbon.Name)
                {
                    case CircleX:
                        line = RotationAxis[0] as LineVisual3D;
                        axis = new Vector3D(1, 0, 0);
                        break;
                    case CircleY:
                        line = RotationAxis[1] as LineVisual3D;
                        axis = new Vector3D(0, 1, 0);
                        break;
                    case CircleZ:
                        line = RotationAxis[2] as LineVisual3D;
                        axis = new Vector3D(0, 0, 1);
                        break;
                }

                if (line == null)
                    return;

                var viewport = HelixToolkit.Wpf.Visual3DHelper.GetViewport3D(ribbon);
                var point1 = HelixToolkit.Wpf.Viewport3DHelper.Point3DtoPoint2D(viewport, line.Point1);
                var point2 = HelixToolkit.Wpf.Viewport3DHelper.Point3DtoPoint2D(viewport, line.Point2);
                // k is the slope of the line perpendicular to the ring's axis as seen on screen.
                // E.g. an axis projected straight up, (0, -100), gives k = 0, so only horizontal
                // drag counts.
                var k = -(point2 - point1).X / (point2 - point1).Y;

                // Projects the delta onto the slope-k direction, driven by the dominant component.
                // With |k| > 1 the Y component drives it, otherwise X does, which keeps the
                // division by k away from values near zero.
                Vector addDistance = new Vector(Math.Abs(k) > 1 ? (delta.Y / k) : delta.X, Math.Abs(k) > 1 ? delta.Y : (delta.X * k));
                var angle1 = MathUtil.GetTanAngle(delta);
                var angle2 = MathUtil.GetTanAngle(point2 - point1);
                // The sign comes from which side of the projected axis the drag points. If the
                // angle from the axis to the delta, wrapped into 0..2π, is below π, the length is
                // positive; otherwise it is negative.
                var changeLength = angle1 + (angle1 < angle2 ? Math.PI * 2 : 0) - angle2 < Math.PI ? addDistance.Length : -addDistance.Length;

                var lastValue = _lastChangeLength;
                _lastChangeLength = changeLength;

                //反向
                if (changeLength * lastValue < 0)
                {
                    return;
                }

                RotateAction?.Invoke(changeLength, axis);
            }
        }

        /// <summary>
        /// Starts positive, so the first drag event in the negative direction is dropped.
        /// </summary>
        private double _lastChangeLength = 1;

        /// <summary>
        /// 获取圆环
        /// thetaDiv控制圆环精度
        /// </summary>
        private CircleVisual3D GetRibbon(Point3D point1, Point3D point2, double radius, int thetaDiv, Brush brush, string name = "")
        {
            var result = new CircleVisual3D()
            {
                Point1 = point1,
                Point2 = point2,
                Radius = radius,
                ThetaDiv = thetaDiv,
                MainBrush = brush,
                DefaultFill = brush,
                Name = name,
                DownFunc = Ribbon_DownFunc,
                UpAction = Ribbon_UpAction,
                MoveAction = Ribbon_MoveAction,
                OffsetAction = Ribbon_OffsetAction
            };
            // Also sets the HelixToolkit attached name, so the ring can be identified through
            // HelixToolkit as well as through its own Name.
            HelixToolkit.Wpf.AttachedProperties.SetName(result, name);
            return result;
        }
        #endregion

        #region 辅助操作函数
        private void UpdateSphere(Visual3D visual, Point3D postion)
        {
            if (visual is SphereVisual3D sphere)
            {
                sphere.Position = postion;
                // Keeps the enlarged radius while the sphere is being dragged, so a geometry
                // update during a drag does not shrink the active handle.
                sphere.Radius = sphere.InOperating ? MoveSphereRadius : SphereRadius;
            }
        }

        /// <summary>
        /// Sphere names map to ScaleAxis indexes 0..2, so this depends on the X, Y, Z order set in
        /// UpdateScale. A sphere with an unmatched name is ignored.
        /// </summary>
        private void UpdateStretchStatus(SphereVisual3D sphere, bool isHover = false)
        {
            if (sphere == null) return;
            LineVisual3D line = null;
            switch (sphere.Name)
            {
                case SphereX:
                    line = ScaleAxis[0] as LineVisual3D;
                    break;
                case SphereY:
                    line = ScaleAxis[1] as LineVisual3D;
                    break;
                case SphereZ:
                    line = ScaleAxis[2] as LineVisual3D;
                    break;
            }

            if (line == null) return;
            // A handle shows the enlarged radii while it is pressed or hovered; otherwise both
            // sphere and line go back to normal size.
            if (sphere.InOperating || isHover)
            {
                sphere.Radius = MoveSphereRadius;
                line.Radius = MoveAxieRadius;
                line.InOperating = true;
            }
            else
            {
                sphere.Radius = SphereRadius;
                line.Radius = AxieRadius;
                line.InOperating = false;
            }
        }

        //线条半径使用固定值
        protected void UpdateLine3D(Visual3D visual, Point3D point1, Point3D point2)
        {
            if (visual is LineVisual3D line)
            {
                line.Point1 = point1;
                line.Point2 = point2;
                line.Radius = line.InOperating ? MoveAxieRadius : axieRadius;
            }
        }

        /// <summary>
        /// Overload that takes an explicit radius, ignoring the line's operating state and Scale.
        /// </summary>
        protected void UpdateLine3D(Visual3D visual, Point3D point1, Point3D point2, double radius)
        {
            if (visual is LineVisual3D line)
            {
                line.Point1 = point1;
                line.Point2 = point2;
                line.Radius = radius;
            }
        }

        protected LineVisual3D GetLine3D(Point3D point1, Point3D point2, double radius, Brush brush, string name = "")
        {
            return new LineVisual3D()
            {
                Point1 = point1,
                Point2 = point2,
                Radius = radius,
                MainBrush = brush,
                Name = name
            };
        }

        /// <summary>
        /// 将拉伸axis转变为正常的axis方向
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        private Vector InverseRotate(Vector vector)
        {
            // Zero is returned unchanged, so no matrix is built for the common unrotated case.
            if (Rotate == 0)
            {
                return vector;
            }

            var matrix = Matrix.Identity;
            // Matrix.Rotate takes degrees. The inverted matrix therefore turns the vector back by
            // Rotate degrees, e.g. Rotate 90 maps (1, 0) to about (0, -1).
            matrix.Rotate(Rotate);
            matrix.Invert();
            matrix.Transform(vector);
            return matrix.Transform(vector);
        }
        #endregion

        #endregion

        #region Mode操作
        protected virtual void UpdateMode()
        {
            // Stretch shows only scale axes and spheres, and Rotate shows only rotation axes and
            // rings. Any other mode hides all four groups.
            Visual3DUtil.UpdateVisible(ScaleAxis, Mode == GeometryMode.Stretch ? Visibility.Visible : Visibility.Collapsed);
            Visual3DUtil.UpdateVisible(Spheres, Mode == GeometryMode.Stretch ? Visibility.Visible : Visibility.Collapsed);
            Visual3DUtil.UpdateVisible(RotationAxis, Mode == GeometryMode.Rotate ? Visibility.Visible : Visibility.Collapsed);
            Visual3DUtil.UpdateVisible(Circles, Mode == GeometryMode.Rotate ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Empty hook for subclasses; called only when Duration actually changes.
        /// </summary>
        protected virtual void OnDurationChanged(double duration)
        {
        }
        #endregion

        #region 历史操作
        /// <summary>
        /// Replays one recorded step, restoring Old values when undo is true and New values
        /// otherwise. A null operation or an unknown type does nothing.
        /// </summary>
        public void UpdateVisual3D(Operation operation, bool undo)
        {
            if (operation == null)
                return;

            switch (operation.Type)
            {
                case OperationType.Stretch:
                    var vector = undo ? operation.Stretch.Old : operation.Stretch.New;
                    // Each axis is set only if it differs, because every setter call runs
                    // OnHeightChanged; restored values still pass through the clamp.
                    if (XHeight != vector.X)
                    {
                        XHeight = vector.X;
                    }

                    if (YHeight != vector.Y)
                    {
                        YHeight = vector.Y;
                    }

                    if (ZHeight != vector.Z)
                    {
                        ZHeight = vector.Z;
                    }

                    // Resets viewport state after 150 ms on the UI thread, giving the height
                    // changes time to take effect first.
                    if(IGeometry.IsNotPPTPlugin)
                    {
                        Task.Delay(150).ContinueWith((t) =>
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            IGeometry.ResetViewportState(false);
                        })
                        );
                    }
                    break;
                case OperationType.Rotate:
                    // Index 0 is the up direction and index 1 the look direction, the order used
                    // when Ribbon_DownFunc and Ribbon_UpAction stored them.
                    var camera = undo ? operation.Rotate.Old : operation.Rotate.New;
                    Viewport3DUtil.SetCameraInfo(IGeometry.MainViewport, camera[0], camera[1]);
                    if (IGeometry.IsNotPPTPlugin)
                    {
                        // Like the Stretch case, this continuation goes through the Dispatcher.
                        Task.Delay(50).ContinueWith((t) =>
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            IGeometry.ResetViewportState(false);
                        })
                        );
                    }
                    // Visibility is recomputed after a camera change, so faces and handles match
                    // the restored view.
                    UpdateGeometryVisiblity();
                    break;
                case OperationType.Fill:
                    // A fill step without Fill data restores the whole colour set from the stored
                    // unfold info and returns early, skipping UndoRedoFill.
                    if (operation.Fill == null)
                    {
                        var info = undo ? operation.OldInfo : operation.NewInfo;
                        IGeometry.InitGeometryColor(info, false);
                        return;
                    }
                    var brush = undo ? operation.Fill.Old : operation.Fill.New;
                    var name = operation.Fill.Name;
                    UndoRedoFill(brush, name);
                    break;
                default:
                    return;
            }
        }
        #endregion
    }
}
