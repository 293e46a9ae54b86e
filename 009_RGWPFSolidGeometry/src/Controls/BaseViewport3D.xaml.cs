/*
 * Hosts a HelixToolkit solid-geometry view with an orthographic main camera and a separate rotate
 * viewport. It drives unfold and fold animation, sphere-drag rotation, fills and persistence
 * through abstract hooks that subclasses fill in. The AnimationFrame dependency property runs from
 * 0 to MaxFrame, and its change callback calls Unfold. Unfold opens the geometry up to frame 1,
 * then turns the camera toward a fixed end view between 1 and 2, resizing the viewport on each
 * frame. Fill, unfold, fold and changed rotations are stored as Operations with old and new
 * ISaveInfo snapshots in Steps for undo, and state is saved as JSON plus a PNG snapshot and
 * restored by InitViewPort3DInfo.
 */
using HelixToolkit.Wpf;
using log4net;
using Newtonsoft.Json;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Com.Zenvelin.Constant;
using System.Windows.Threading;
using static RG.WPF.SolidGeometry.Utils.CameraUtil;
using System.IO;
using System.Windows.Controls.Primitives;

namespace RG.WPF.SolidGeometry.Controls
{
    public abstract partial class BaseViewport3D : UserControl, IBaseGeometry
    {
        #region 变量
        /// <summary>
        /// When false, the init timer sets Opacity to 1 once the camera controller is ready; when
        /// true, this class never raises Opacity from the 0 it sets at startup.
        /// </summary>
        public Boolean IsNotPPTPlugin { get; set; } = true;
        public event ColorChangedHandler LineColorChangedEvent;
        public event ColorChangedHandler PageColorChangedEvent;
        /// <summary>
        /// Invoked with true when a sphere rotation starts and with false when it completes.
        /// </summary>
        public Action<Boolean> OnSphereRotate { get; set; }
        protected readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared two ways: the constructor sets the view model's ViewPort3D and IGeometry back to
        /// this control, and most state reads and writes go through it.
        /// </summary>
        public BaseGeometryViewModel ViewModel;
        /// <summary>
        /// Camera target for frame MaxFrame: it looks DefaultLookLength (10) units down -Z, and
        /// with endUpDirection it gives a straight front view.
        /// </summary>
        protected Vector3D endLookDirection = new Vector3D(0, 0, -DefaultLookLength);
        protected Vector3D endUpDirection = new Vector3D(0, 1, 0);
        /// <summary>
        /// Seconds a full 0-to-MaxFrame or MaxFrame-to-0 storyboard takes.
        /// </summary>
        protected const int AnimatingDuration = 4;
        /// <summary>
        /// Frames 0 to 1 unfold the geometry; frames 1 to 2 move the camera from the saved
        /// directions to the end directions.
        /// </summary>
        protected const double MaxFrame = 2;
        protected const double DefaultLookLength = 10;
        protected const double Deviation = 5;

        #region 可配属性
        /// <summary>
        /// 膨胀量（开始动画后的膨胀）
        /// </summary>
        protected int expandAppend = 10;
        /// <summary>
        /// 默认膨胀量（视角变化的膨胀）
        /// </summary>
        protected int defaultAppend = 5;
        /// <summary>
        /// 收缩量（结束动画后的收缩）
        /// </summary>
        protected int expandFinalAppend = 5;

        /// <summary>
        /// Receives GetRotateAngle(mainCamera) after a reset that is not part of a running
        /// animation.
        /// </summary>
        public Action<Point3D> OnRotateChanged { get; set; }
        /// <summary>
        /// Receives ViewModel.Size3D after resets and mode changes.
        /// </summary>
        public Action<Point3D> On3DSizeChanged { get; set; }
        /// <summary>
        /// 画布大小修改时触发
        /// </summary>
        public Action<Double, double> On2DSizeChanged { get; set; }
        /// <summary>
        /// Fired after an expand or fold finishes and its step has been recorded; on fast-forward
        /// it fires only after frameChanged is signalled.
        /// </summary>
        public Action OnStoryboardCompleted { get; set; }
        #endregion

        /// <summary>
        /// Last width and height applied to the viewports; saved into unfold info and restored by
        /// SetViewPortUnfold.
        /// </summary>
        protected Point viewportSize;
        /// <summary>
        /// The step being built, shared between the method that starts an action and the handler
        /// that finishes it, so only one can be in flight at a time.
        /// </summary>
        protected Operation operation;

        protected Storyboard storyboard;
        /// <summary>
        /// Camera look and up directions captured before unfolding; interpolation from frame 1
        /// starts from them, and fold, stop and restore return the camera to them.
        /// </summary>
        protected Vector3D lookDirection;
        protected Vector3D upDirection;

        /// <summary>
        /// Last size computed from a range plus its margin; StartSphereRotate sizes from it and
        /// AwaitForChange waits for the control to reach realWidth.
        /// </summary>
        private Double realWidth;
        private Double realHeight;

        /// <summary>
        /// Set by SetViewPortUnfold so that the next change of AnimationFrame to MaxFrame skips
        /// Unfold, because the state has already been restored directly.
        /// </summary>
        private Boolean justUpdateData = false;
        /// <summary>
        /// Field copy of AnimationFrame, kept in step by the change callback and read by SetMode
        /// and RefreshView.
        /// </summary>
        private double animationFrame;
        private OperationSteps steps;
        #region 手势旋转
        /// <summary>
        /// Guards AddRotateEvent and RemoveRotateEvent so each handler is attached at most once.
        /// </summary>
        private Boolean isRotateEventAdded = false;
        /// <summary>
        /// Created by the init timer once the camera controller exists; stays null until then.
        /// </summary>
        private RotateHandler rotateHandler;
        #endregion
        #region Helix
        protected Viewport3D rotateViewport1;
        protected OrthographicCamera mainCamera, rotateCamera;
        #endregion
        #region 动画
        /// <summary>
        /// Auto-reset signal set by the frame callback during fast-forward; a waiting task consumes
        /// one Set and then notifies completion.
        /// </summary>
        protected AutoResetEvent frameChanged = new AutoResetEvent(false);
        #endregion
        #endregion
        #region 属性
        /// <summary>
        /// Set when a second stylus touches down while one is being tracked; CompleteSphereRotate
        /// then switches to Default mode instead of reporting a release, and clears it.
        /// </summary>
        public Boolean IsDowns { get; set; }
        /// <summary>
        /// Index of the unfold type, handed to RotaiondTemp on each frame and saved with the unfold
        /// info.
        /// </summary>
        public int Animation { get; set; }
        public String Title { get; protected set; }
        public int UnfoldList { get; protected set; }
        public string Id { get; set; }
        /// <summary>
        /// True while a fast-forward is finishing; it makes the frame callback set frameChanged and
        /// selects the smaller final margin when sizing.
        /// </summary>
        public Boolean IsFastforward { get; set; } = false;
        /// <summary>
        /// Created on first access so the history is bound to this control.
        /// </summary>
        public OperationSteps Steps
        {
            get
            {
                if (steps == null)
                    steps = new OperationSteps(this);
                return steps;
            }
        }
        /// <summary>
        /// True only while GetViewPort3DInfoAsync is producing its JSON.
        /// </summary>
        public Boolean InInserting { get; private set; } = false;
        public BaseGeometryViewModel BaseViewModel { get { return ViewModel; } }
        public Viewport3D MainViewport { get; }
        /// <summary>
        /// true while expanding, false while folding, null when no storyboard is running or its
        /// completion has been handled.
        /// </summary>
        public Boolean? IsExpandAnimation { get; set; }
        /// <summary>
        /// True whenever IsExpandAnimation has a value, so both directions count as playing.
        /// </summary>
        public Boolean Playing { get { return IsExpandAnimation != null; } }
        public double AnimationFrame
        {
            get { return (double)GetValue(AnimationFrameProperty); }
            set { SetValue(AnimationFrameProperty, value); }
        }
        /// <summary>
        /// Defaults to 0, which is the folded state; every change runs AnimationFrameChanges.
        /// </summary>
        public static readonly DependencyProperty AnimationFrameProperty = DependencyProperty.Register("AnimationFrame", typeof(double), typeof(BaseViewport3D), new PropertyMetadata(0.0, new PropertyChangedCallback(AnimationFrameChanges)));
        /// <summary>
        /// Passes straight through to the view model; SetMode also updates event hooks and
        /// visibility.
        /// </summary>
        public GeometryMode Mode
        {
            get { return ViewModel.Mode; }
            set { ViewModel.Mode = value; }
        }
        #endregion
        #region Dependency Property 变化相关
        /// <summary>
        /// Runs on each AnimationFrame change, from the storyboard, from fast-forward, from redo
        /// and from restore, and turns the new frame into geometry and camera state.
        /// </summary>
        private static void AnimationFrameChanges(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseViewport3D view = d as BaseViewport3D;
            if (view != null)
            {
                view.animationFrame = view.AnimationFrame;
                // Consumes the one skip requested by SetViewPortUnfold; other frames, or MaxFrame
                // without the flag, go on to Unfold.
                if (view.justUpdateData && view.AnimationFrame == MaxFrame)
                {
                    view.justUpdateData = false;
                    return;
                }
                view.Unfold(view.AnimationFrame);
                // Lets a fast-forward completion task waiting on frameChanged proceed after the
                // forced frame has been applied.
                if (view.IsFastforward)
                    view.frameChanged.Set();
            }
        }
        #endregion
        /// <summary>
        /// Wiring order matters: InitializeComponent must run before the named viewports are read,
        /// and both cameras must be resolved before anything positions them.
        /// </summary>
        public BaseViewport3D(BaseGeometryViewModel viewModel)
        {
            DataContext = viewModel;
            ViewModel = viewModel;
            viewModel.ViewPort3D = this;
            InitializeComponent();
            MainViewport = viewport.Viewport;
            rotateViewport1 = rotateViewport.Viewport;
            // Both viewports must hold an OrthographicCamera, otherwise construction fails with an
            // exception.
            if (!Viewport3DUtil.TryGetOrthographicCamera(rotateViewport1, out rotateCamera) || !Viewport3DUtil.TryGetOrthographicCamera(MainViewport, out mainCamera))
                throw new Exception("没有定义正确的相机对象");
            AddContent();
            viewModel.IGeometry = this;
            InitailCameraController();
            // Turntable rotation requested by the view model also resizes the viewport and
            // refreshes which geometry is visible.
            ViewModel.RotateAction = (angle, right) =>
            {
                RotateTurntable(mainCamera, angle, right);
                ResetViewportState();
                ViewModel.UpdateGeometryVisiblity();
            };
            ViewModel.SizeChangeAction = () =>
            {
                Target(mainCamera);
                ResetViewportState();
            };
            // Raises LineColorChangedEvent only when the two brushes differ.
            ViewModel.LineColorChangeAction = (oldBrush, newBrush) =>
            {
                if (!oldBrush.Equals(newBrush))
                    LineColorChangedEvent?.Invoke(oldBrush, newBrush);
            };
            // Raises PageColorChangedEvent when the brushes differ, and also when both are null;
            // RandomFill passes null and null to force the event.
            ViewModel.PageColorChangeAction = (oldBrush, newBrush) =>
              {
                  if ((oldBrush == null && newBrush == null) || !Object.Equals(oldBrush, newBrush))
                      PageColorChangedEvent?.Invoke(oldBrush, newBrush);
              };
            // Binds the three viewports together, then puts the main camera at its default
            // distance and sizes the rotate camera from the main viewport.
            Viewport3DUtil.ViewportBinding(viewport, baseViewport, rotateViewport);
            Reset(mainCamera, DefaultLookLength, MainViewport);
            UpdateWidth(rotateCamera, MainViewport);
            // Each instance gets a fresh Id here; InitViewPort3DInfo replaces it with a saved one,
            // and SaveImage uses it as the PNG file name.
            Id = Guid.NewGuid().ToString();
            // Turns off press-and-hold for stylus input on this control.
            SetValue(Stylus.IsPressAndHoldEnabledProperty, false);
        }
        #region Animation
        /// <summary>
        /// Stores the geometry unfold progress (0 to 1) in ViewModel.Duration and lets the subclass
        /// apply it for the current Animation index.
        /// </summary>
        private void Animate(double frame)
        {
            ViewModel.Duration = frame;
            RotaiondTemp(frame, Animation);
        }
        /// <summary>
        /// For frames up to 1 only the geometry moves. Past 1, the camera is interpolated with dif
        /// = frame - 1: at frame 1.5 each direction is halfway from the saved direction to the end
        /// direction, and at 2 it equals the end direction.
        /// </summary>
        public void Unfold(double frame)
        {
            double dif = frame - 1;
            if (1 >= frame)
                Animate(frame);
            else
            {
                // If the geometry is not yet fully unfolded when a frame past 1 arrives, for
                // example after jumping from 0.8 to 1.3, this frame only completes the unfold to 1
                // and leaves the camera unchanged.
                if (ViewModel.Duration != 1)
                    Animate(1);
                else
                {
                    Vector3D upOff = endUpDirection - upDirection;
                    Vector3D lookOff = endLookDirection - lookDirection;
                    Update(mainCamera, upDirection + upOff * dif, lookDirection + lookOff * dif);
                }
            }
            // Any nonzero frame is sized with the animation margins and sends no rotate or size
            // notifications; frame 0 uses normal sizing and notifies.
            ResetViewportState(frame != 0);
            // Visibility is recomputed at frame 0 only when no storyboard is running; otherwise
            // the fold completion handler does it.
            if (frame == 0 && !Playing)
                ViewModel.UpdateGeometryVisiblity();
        }
        /// <summary>
        /// Subclass hook that applies unfold progress frame (0 to 1) for the given animation type;
        /// the base version does nothing.
        /// </summary>
        protected virtual void RotaiondTemp(double frame, int animation)
        {
        }
        /// <summary>
        /// 刷新视区
        /// </summary>
        private void RefreshView()
        {
            // Recomputes the size, and recomputes visibility only in the folded state.
            ResetViewportState();
            if (animationFrame == 0)
                ViewModel.UpdateGeometryVisiblity();
        }
        #endregion
        #region Initials
        /// <summary>
        /// 初始化Timer
        /// </summary>
        private void InitailCameraController()
        {
            // Keeps the control invisible until the camera controller is ready; only the plugin
            // case (IsNotPPTPlugin false) makes it visible again here.
            Opacity = 0;
            // Polls every 0.2 s at render priority, because the Helix camera controller and the
            // layout width are not ready during construction.
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromSeconds(0.2) };
            timer.Tag = 0;
            timer.Tick += (sender, args) =>
            {
                int time = (int)timer.Tag;
                if (time >= 15)
                {
                    if (!IsNotPPTPlugin)
                    {
                        Opacity = 1.0;
                    }
                    timer.Stop();
                    return;
                }
                timer.Tag = time++;
                // Retries on a later tick until the controller exists and the main viewport has a
                // nonzero width.
                if (viewport.CameraController == null || MainViewport.ActualWidth == 0)
                    return;
                // Built-in manipulation is turned off on both controllers, and the sphere is named
                // so InSphere can recognise hits on it.
                viewport.CameraController.IsManipulationEnabled = false;
                baseViewport.CameraController.IsManipulationEnabled = false;
                AttachedProperties.SetName(Sphere, "Sphere");
                // Rotation is driven through this handler on the base viewport's controller; mouse
                // and stylus code assume it exists.
                rotateHandler = new RotateHandler(baseViewport.CameraController, false);
                if (!IsNotPPTPlugin)
                {
                    Opacity = 1.0;
                }
                timer.Stop();
                // Once ready, the camera is aimed and the view sized and refreshed a single time,
                // and the timer is stopped.
                Target(mainCamera);
                RefreshView();
            };
            timer.Start();
        }
        #endregion
        #region Steps
        /// <summary>
        /// 获取信息，用于克隆或者序列化
        /// </summary>
        /// <param name="isAsync"></param>
        /// <returns></returns>
        private ISaveInfo GetInfo(bool isAsync = false)
        {
            // The subclass creates the object; base fields follow, and the subclass adds its own
            // through AppendInfo at the end.
            ISaveInfo info = CreateInfo();
            info.XHeight = ViewModel.XHeight;
            info.YHeight = ViewModel.YHeight;
            info.ZHeight = ViewModel.ZHeight;
            info.DefaulFill = ViewModel.FillBrush;
            // The unfold-only fields below are filled only when the frame is nonzero.
            info.IsUnfold = AnimationFrame != 0;
            info.UpDirection = mainCamera.UpDirection;
            info.LookDirection = mainCamera.LookDirection;
            info.Position = mainCamera.Position;
            if (info.IsUnfold)
            {
                info.UnfoldUpDirection = upDirection;
                info.UnfoldLookDirection = lookDirection;
                info.Animation = Animation;
                // With isAsync true, 10 is added to each dimension, so a 300 x 200 viewport saves
                // as 310 x 210.
                info.Width = viewportSize.X + (isAsync ? 10 : 0);
                info.Height = viewportSize.Y + (isAsync ? 10 : 0);
            }
            AppendInfo(info);
            return info;
        }
        /// <summary>
        /// 用于缩略图或者持久化的图片存储
        /// </summary>
        /// <returns></returns>
        private string SaveImage()
        {
            // Renders the control at its size rounded up, at 96 DPI, into a PNG under
            // Constants.BaseFolder/mirror named after Id, and returns the full file path.
            double w = Math.Ceiling(this.RenderSize.Width);
            double h = Math.Ceiling(this.RenderSize.Height);
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)w, (int)h, 96, 96, PixelFormats.Default);
            // Arranges at the rounded size first so the render covers the whole bitmap.
            this.Arrange(new Rect(new Size(w, h)));
            renderTargetBitmap.Render(this);
            PngBitmapEncoder pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            string savePath = Path.Combine(Constants.BaseFolder, @"mirror");
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }
            string fullName = "";
            // Create truncates, so a previous larger snapshot with the same Id leaves no trailing
            // bytes after the new PNG.
            using (FileStream fileStream = File.Open(Path.Combine(savePath, Id + ".png"), FileMode.Create))
            {
                pngImage.Save(fileStream);
                // The stream's Name is the full path, which is returned and stored as
                // ISaveInfo.Path.
                fullName = fileStream.Name;
            }
            return fullName;
        }
        #endregion
        #region 默认填充（流程上不用）
        /// <summary>
        /// 设置默认填充;
        /// 如果类型为流程时，点通过下一步的方式设置，线使用SetDefaultBrush_Page进行设置
        /// 如果是限制填充，只对给定颜色的进行修改
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="isPage"></param>
        public void SetDefaultBrush(Brush brush, Boolean isPage, Brush limitBrush = null)
        {
            // Only solid brushes go on: for any other brush GetHalfBrush returns null and nothing
            // changes.
            var halfBrush = GetHalfBrush(brush);
            if (halfBrush == null)
                return;
            if (isPage)
                SetDefaultBrush_Page(brush, halfBrush, limitBrush);
            else
                SetDefaultBrush_Line(brush, halfBrush, limitBrush);
        }
        /// <summary>
        /// 设置图形属性填充（用于填充一个图形，多个图形可能有多个状态）
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="halfBrush"></param>
        /// <param name="limitBrush"></param>
        protected abstract void SetDefaultBrush_Line(Brush brush, Brush halfBrush, Brush limitBrush = null);
        /// <summary>
        /// 设置背景填充
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="halfBrush"></param>
        /// <param name="limitBrush"></param>
        private void SetDefaultBrush_Page(Brush brush, Brush halfBrush, Brush limitBrush = null)
        {
            // With no limit every cached visual takes the brush as both its main brush and its
            // default fill; with a limit only visuals whose current brush text equals the limit's
            // are changed.
            if (limitBrush == null)
            {
                foreach (BaseVisual3D visual in ViewModel.CacheAnimations)
                {
                    if (visual == null) continue;
                    visual.MainBrush = visual.DefaultFill = brush;
                    Visual3DUtil.AdjustVisualLocation(visual, brush, ViewModel.Animations);
                }
            }
            else
            {
                foreach (BaseVisual3D visual in ViewModel.CacheAnimations)
                {
                    if (visual == null) continue;
                    // Brushes are compared by ToString, so two separate solid brushes of the same
                    // colour count as equal.
                    if (visual.MainBrush.ToString() == limitBrush.ToString())
                    {
                        visual.MainBrush = visual.DefaultFill = brush;
                        Visual3DUtil.AdjustVisualLocation(visual, brush, ViewModel.Animations);
                    }
                }
            }
        }
        #endregion
        #region 转换部分
        /// <summary>
        /// 填充
        /// </summary>
        public void RandomFill()
        {
            // Snapshots state before and after the view model's random fill, so undo can restore
            // the earlier colours.
            operation = new Operation() { Type = OperationType.Fill, OldInfo = GetSaveInfo() };
            ViewModel.RandomFill();
            operation.NewInfo = GetSaveInfo();
            Steps.Add(operation);
            // Passing null twice takes the both-null branch of PageColorChangeAction, so
            // PageColorChangedEvent always fires after a random fill.
            ViewModel.PageColorChangeAction?.Invoke(null, null);
        }
        /// <summary>
        /// Only stores brush and fill type on the view model; nothing is repainted here.
        /// </summary>
        public void SetBrushe(Brush brush, FillType type = FillType.All)
        {
            ViewModel.FillBrush = brush;
            ViewModel.FillType = type;
        }
        public void SetDefaultBrush(Brush brush, Brush oldBrush, bool isPage)
        {
            var halfBrush = GetHalfBrush(brush);
        }
        /// <summary>
        /// Returns a new solid brush. A fully opaque colour gets alpha 127, so opaque red
        /// (255,255,0,0) becomes (127,255,0,0); a colour already translucent keeps its alpha; any
        /// non-solid brush gives null.
        /// </summary>
        public SolidColorBrush GetHalfBrush(Brush brush)
        {
            SolidColorBrush scb = brush as SolidColorBrush;
            if (scb != null)
            {
                var color = scb.Color;
                if (color.ScA == 1)
                {
                    color.ScA = 0.5f;
                    color = Color.FromArgb(127, color.R, color.G, color.B);
                }
                return new SolidColorBrush(color);
            }
            return null;
        }
        #endregion
        #region 初始化，修改，设置，复位等
        /// <summary>
        /// 更新ViewPort3D的宽高大小
        /// </summary>
        /// <param name="width"></param> 包围盒的宽
        /// <param name="height"></param>包围盒的高
        protected void UpdateViewportSize(double width, double height)
        {
            // Resizes all three viewports, passes width / 100 to UpdateWidth for both cameras (a
            // width of 500 gives 5), notifies listeners and stores the size.
            Viewport3DUtil.RefreshViewportSize(width, height, viewport, baseViewport, rotateViewport);
            UpdateWidth(mainCamera, width / 100);
            UpdateWidth(rotateCamera, width / 100);
            On2DSizeChanged?.Invoke(width, height);
            viewportSize = new Point(width, height);
        }

        /// <summary>
        /// 更新ViewPort3D的宽高大小
        /// </summary>
        /// <param name="range">四个范围值</param>
        /// <param name="append">多出来的长度大小</param>
        protected void UpdateViewportSize(double[] range, double append)
        {
            // range is read as [minX, maxX, minY, maxY]: {10, 110, 20, 80} with append 5 gives a
            // 105 x 65 viewport, which is also saved in realWidth and realHeight.
            Point size = new Point(range[1] - range[0], range[3] - range[2]);
            double width = size.X + append;
            double height = size.Y + append;
            realWidth = width;
            realHeight = height;
            UpdateViewportSize(width, height);
        }
        /// <summary>
        /// 使用包围盒更新ViewPort3D的宽高大小
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="range"></param>
        /// <param name="append"></param>
        protected void UpdateViewportSize(Rect3D rect, double[] range, double append)
        {
            // Aims the main camera at the given box before resizing, so position and size come
            // from the same bounds.
            Target(mainCamera, rect);
            UpdateViewportSize(range, append);
        }
        /// <summary>
        /// 动画时更新ViewPort3D的宽高大小
        /// </summary>
        private void UpdateViewportSize_InAnimating()
        {
            // Starts as NaN so the subclass fills in every bound from the current geometry.
            double[] range = new double[] { double.NaN, double.NaN, double.NaN, double.NaN };
            Rect3D rect3D = GetRect3D();
            CalculateRect3D(ref rect3D, range);
            // Uses the 5-unit final margin at MaxFrame or during fast-forward, and the 10-unit
            // margin on intermediate frames.
            UpdateViewportSize(rect3D, range, (AnimationFrame == MaxFrame || IsFastforward) ? expandFinalAppend : expandAppend);
        }
        /// <summary>
        /// 非动画状态时更新ViewPort3D的宽高大小 
        /// </summary>
        private void UpdateViewportSize_InNotAnimating()
        {
            // Re-aims the camera before measuring, so the range reflects the current view.
            Target(mainCamera);
            double[] range = new double[] { double.NaN, double.NaN, double.NaN, double.NaN };
            CalculateRange(range);
            switch (ViewModel.Mode)
            {
                case GeometryMode.Rotate:
                    // In Rotate mode the range also grows to cover the bounds of the Circles
                    // visuals.
                    Viewport3DUtil.UpdateRectSize(MainViewport, range, Visual3DHelper.FindBounds(Circles.Children));
                    break;
            }
            // Adds the default 5-unit margin.
            UpdateViewportSize(range, defaultAppend);
        }
        /// <summary>
        /// 计算范围值
        /// </summary>
        protected abstract void CalculateRange(double[] range);
        /// <summary>
        /// Returns the 3D box that the animating size path aims at and passes to CalculateRect3D.
        /// </summary>
        protected abstract Rect3D GetRect3D();
        /// <summary>
        /// Must fill range with the four bounds that UpdateViewportSize reads, and may adjust rect.
        /// </summary>
        protected abstract void CalculateRect3D(ref Rect3D rect, double[] range);
        /// <summary>
        /// Subclass hook called with true before an unfold starts or is restored, and with false
        /// after a fold or stop.
        /// </summary>
        protected abstract void GetReadyFor_VisibleObject(bool isExpand = true);
        /// <summary>
        /// 获取操作对象
        /// </summary>
        private void GetReadyFor_Operation()
        {
            // Records the unfold state before the action only when the view model reports
            // expanded; otherwise OldInfo stays null, which UndoFast treats as starting from
            // folded.
            operation = new Operation() { Type = OperationType.Unfold, OldInfo = ViewModel.IsExpand ? GetViewPortUnfold() : null };
        }
        /// <summary>
        /// 获取视区信息
        /// </summary>
        protected virtual void GetReadyFor_AdjustCamera()
        {
            // Saves the camera before an unfold; Unfold later interpolates from these values, and
            // fold or stop return to them.
            lookDirection = mainCamera.LookDirection;
            upDirection = mainCamera.UpDirection;
        }
        /// <summary>
        /// 准备动画内容
        /// </summary>
        /// <param name="isExpand"></param>
        private void GetReadyFor_Storyboard(bool isExpand = true)
        {
            // One storyboard animates AnimationFrame from 0 to MaxFrame to expand or from MaxFrame
            // to 0 to fold, over AnimatingDuration seconds; each tick runs the frame callback.
            DoubleAnimation fda = new DoubleAnimation
            {
                From = isExpand ? 0.0 : MaxFrame,
                To = isExpand ? MaxFrame : 0.0,
                Duration = TimeSpan.FromSeconds(AnimatingDuration)
            };
            Storyboard.SetTarget(fda, this);
            Storyboard.SetTargetProperty(fda, new PropertyPath(AnimationFrameProperty));
            storyboard = new Storyboard();
            storyboard.Children.Add(fda);
            if (isExpand)
                storyboard.Completed += ExpandStoryboard_Completed;
            else
                storyboard.Completed += FoldStoryboard_Completed;
            // A new storyboard with a fresh handler is built for each run; the previous one is
            // stopped by StopAnimation or StopStoryboard.
            storyboard.Begin();
        }
        /// <summary>
        /// 变成动画状态完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ExpandStoryboard_Completed(object sender, EventArgs args)
        {
            // Finishing is delayed 0.1 s at render priority before the step is recorded and the
            // new state read.
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromSeconds(0.1) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                IsExpandAnimation = null;
                // New unfold info is captured only when expanded; otherwise NewInfo keeps its
                // earlier value.
                if (ViewModel.IsExpand)
                    operation.NewInfo = GetViewPortUnfold();
                Steps.Add(operation);
                // During fast-forward, completion waits on a pool thread for frameChanged and is
                // then raised on the UI thread; normally it is raised right away.
                if (IsFastforward)
                {
                    Task.Run(() =>
                    {
                        // Blocks a pool thread until a frame change signals frameChanged. Completion is
                        // then marshalled back to the UI thread.
                        frameChanged.WaitOne();
                        this.Dispatcher.Invoke(() =>
                        {
                            OnStoryboardCompleted?.Invoke();
                        });
                    });
                }
                else
                    OnStoryboardCompleted?.Invoke();
            };
            timer.Start();
        }
        /// <summary>
        /// 折叠动画完成后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void FoldStoryboard_Completed(object sender, EventArgs args)
        {
            // Fold completion updates visibility, returns the visible objects to their folded
            // setup, clears the playing state and records the step before notifying.
            ViewModel.UpdateGeometryVisiblity();
            GetReadyFor_VisibleObject(false);
            IsExpandAnimation = null;
            Steps.Add(operation);
            if (IsFastforward)
            {
                Task.Run(() =>
                {
                    frameChanged.WaitOne();
                    this.Dispatcher.Invoke(() =>
                    {
                        OnStoryboardCompleted?.Invoke();
                    });
                });
            }
            else
                OnStoryboardCompleted?.Invoke();
        }
        #endregion
        #region 鼠标事件
        private void AddRotateEvent()
        {
            // Entering Rotate mode shows the sphere and rotate viewport and subscribes the camera,
            // mouse and stylus handlers once.
            if (!isRotateEventAdded)
            {
                isRotateEventAdded = true;
                Sphere.Visible = true;
                rotateViewport.Visibility = Visibility.Visible;
                // Built-in manipulation is turned off here; rotation runs through the handlers
                // below.
                baseViewport.IsManipulationEnabled = false;
                baseViewport.CameraChanged += BaseViewport_CameraChanged;
                baseViewport.MouseUp += BaseViewport_MouseUp;
                baseViewport.MouseDown += BaseViewport_MouseDown;
                baseViewport.StylusUp += BaseViewport_StylusUp;
                baseViewport.StylusDown += BaseViewport_StylusDown;
                baseViewport.LostStylusCapture += BaseViewport_LostStylusCapture;
            }
        }

        private void RemoveRotateEvent()
        {
            // Undoes AddRotateEvent, hiding the sphere and rotate viewport and detaching each
            // handler it attached.
            if (isRotateEventAdded)
            {
                isRotateEventAdded = false;
                Sphere.Visible = false;
                rotateViewport.Visibility = Visibility.Collapsed;
                baseViewport.IsManipulationEnabled = false;
                baseViewport.CameraChanged -= BaseViewport_CameraChanged;
                baseViewport.MouseUp -= BaseViewport_MouseUp;
                baseViewport.MouseDown -= BaseViewport_MouseDown;
                baseViewport.StylusUp -= BaseViewport_StylusUp;
                baseViewport.StylusDown -= BaseViewport_StylusDown;
                baseViewport.LostStylusCapture -= BaseViewport_LostStylusCapture;
            }
        }
        #region 触摸事件
        /// <summary>
        /// Id of the stylus that started a possible rotation, or -1 when none is tracked.
        /// </summary>
        private int touchId = -1;
        /// <summary>
        /// A 50 ms delay, created on first use, between a stylus touching the sphere and the
        /// rotation starting.
        /// </summary>
        private DispatcherTimer StylusTimer
        {
            get
            {
                if (_stylusTimer == null)
                {
                    _stylusTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(0.05) };
                }
                return _stylusTimer;
            }
        }
        private DispatcherTimer _stylusTimer;
        #region Stylus
        private void BaseViewport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse events raised while a stylus is over the control are ignored; the stylus
            // handlers deal with that input.
            if (this.IsStylusOver) return;
            lastPoint = new Point(double.NaN, double.NaN);
            baseViewport.MouseMove -= BaseViewport_MouseMove;
            if (ViewModel.InSphereRotate)
            {
                CompleteSphereRotate();
            }
        }
        /// <summary>
        /// A press only counts when the first hit under the pointer is the sphere; the press point
        /// is stored and move tracking begins.
        /// </summary>
        private void BaseViewport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsStylusOver) return;
            if (InSphere(e.GetPosition(this)))
            {
                lastPoint = e.GetPosition(baseViewport);
                baseViewport.MouseMove += BaseViewport_MouseMove;
                e.Handled = true;
            }
        }

        private void BaseViewport_MouseMove(object sender, MouseEventArgs e)
        {
            Point current = e.GetPosition(baseViewport);
            System.Console.WriteLine(string.Format("LastPoint:{0} CurPoint:{1}", lastPoint, current));
            // The first move to a new point detaches this handler and starts a rotation through
            // rotateHandler, so later moves go to the handler only.
            if (current != lastPoint)
            {
                baseViewport.MouseMove -= BaseViewport_MouseMove;
                StartSphereRotate();
                rotateHandler.DeltaCount = 2;
                rotateHandler.Execute();
            }
        }
        #endregion
        #region Touch
        private void BaseViewport_StylusDown(object sender, StylusDownEventArgs e)
        {
            // A second stylus with a different id cancels the pending or running single-touch
            // rotation: capture is released, handler moves are detached and the start timer
            // stopped.
            if (touchId != -1 && touchId != e.StylusDevice.Id)
            {
                IsDowns = true;
                this.ReleaseStylusCapture();
                log.Debug("BaseViewport_PreviewStylusDown:" + touchId);
                if (ViewModel.InSphereRotate && baseViewport.CameraController != null)
                {
                    baseViewport.CameraController.MouseMove -= rotateHandler.OnMouseMove;
                }
                StylusTimer.Stop();
                StylusTimer.Tick -= Timer_Tick;
            }
            else
            {
                // A first touch on the sphere arms the 50 ms start timer and shares its id with
                // the rotate handler.
                if (InSphere(e.GetPosition(this)))
                {
                    log.Debug("BaseViewport_PreviewStylusDown:InSphere");
                    StylusTimer.Tick += Timer_Tick;
                    StylusTimer.Start();
                    touchId = e.StylusDevice.Id;
                    rotateHandler.StylusId = touchId;
                }
            }
        }
        private void BaseViewport_LostStylusCapture(object sender, StylusEventArgs e)
        {
            System.Console.WriteLine("BaseViewport3D - OnLostStylusCapture:" + e.StylusDevice.StylusButtons[0].StylusButtonState);
            // Losing capture while the first stylus button is not up finishes the rotation as if
            // lifted and stops the start timer.
            if (e.StylusDevice.StylusButtons[0].StylusButtonState != StylusButtonState.Up)
            {
                System.Console.WriteLine("BaseViewport3D - OnLostStylusCapture");
                CompleteSphereRotate_Stylus();
                StylusTimer.Stop();
            }
            base.OnLostStylusCapture(e);
        }
        /// <summary>
        /// Fires once: the timer is closed first, then the rotation starts just as on a mouse move.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            CloseTimer(sender as DispatcherTimer);
            StartSphereRotate();
            rotateHandler.DeltaCount = 2;
            rotateHandler.Execute();
        }
        /// <summary>
        /// Stops and disables the timer and removes Timer_Tick, so a later touch can subscribe
        /// again without double firing.
        /// </summary>
        private void CloseTimer(DispatcherTimer timer)
        {
            if (timer == null) return;
            timer.Stop();
            timer.IsEnabled = false;
            timer.Tick -= Timer_Tick;
        }
        /// <summary>
        /// Lifting the stylus always completes the rotation; CompleteSphereRotate does nothing if
        /// none had started.
        /// </summary>
        private void BaseViewport_StylusUp(object sender, StylusEventArgs e)
        {
            CompleteSphereRotate_Stylus();
        }
        #endregion
        #endregion
        /// <summary>
        /// NaN marks that no mouse press is in progress.
        /// </summary>
        private Point lastPoint = new Point(double.NaN, double.NaN);
        /// <summary>
        /// Each camera change during rotation recomputes which geometry parts are visible.
        /// </summary>
        private void BaseViewport_CameraChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.UpdateGeometryVisiblity();
        }
        /// <summary>
        /// Stores the camera's up and look directions and any unfold state, so completion can tell
        /// whether anything changed.
        /// </summary>
        private void StartSphereRotate()
        {
            operation = new Operation()
            {
                Type = OperationType.Rotate,
                Rotate = new Recode<Vector3D[]>() { Old = new Vector3D[] { mainCamera.UpDirection, mainCamera.LookDirection } },
                OldInfo = ViewModel.IsExpand ? GetViewPortUnfold() : null
            };
            // Makes the viewport a square 1.5 times the larger real side: 200 x 120 becomes 300 x
            // 300.
            var width = Math.Max(realWidth, realHeight) * 1.5;
            log.Debug(string.Format("StartSphereRotate: {0}", width));
            UpdateViewportSize(width, width);
            OnSphereRotate?.Invoke(true);
            ViewModel.InSphereRotate = true;
            // Resetting the handler's last point makes its first move a starting point rather than
            // a jump.
            rotateHandler.LastPoint = new Point(double.NaN, double.NaN);
            ViewModel.InRotating = true;
            ViewModel.OnCaptured?.Invoke();
        }
        #region 阻塞方式
        /// <summary>
        /// 等待控件大小变为要生成的大小，超时则不再等待
        /// </summary>
        private void AwaitForChange()
        {
            // Blocks its caller, polling every 50 ms for up to 160 tries (about 8 s), until
            // RenderSize and ActualWidth both equal realWidth when rounded to five decimals.
            var renderWidth = double.Parse(realWidth.ToString("0.00000"));
            int count = 0;
            int max_count = 160;
            double width, actualWidth;
            while (true)
            {
                count++;
                if (count > max_count)
                {
                    log.Debug(string.Format("AwaitForChange 已经等待了{0}次了，不等了!!!!", max_count));
                    break;
                }
                width = double.Parse(this.RenderSize.Width.ToString("0.00000"));
                actualWidth = double.Parse(this.ActualWidth.ToString("0.00000"));
                log.Debug(string.Format("AwaitForChange 当前的RenderWidth: {0} 当前的ActualWidth:{1} 要生成的大小: {2}", width, actualWidth, renderWidth));
                // Stops as soon as layout has reached the target width; a timeout only logs and
                // returns.
                if (renderWidth == width && width == actualWidth)
                {
                    break;
                }
                Thread.Sleep(50);
            }
            log.Debug(string.Format("AwaitForChange 等待了{0}次了，终于获得了正确的大小了!!!!", count - 1));
        }
        /// <summary>
        /// Runs on the UI thread: clears the rotation flag, restores normal sizing, waits on a pool
        /// thread for the layout width and then decides whether a step is recorded.
        /// </summary>
        private async void CompleteSphereRotate()
        {
            if (ViewModel.InSphereRotate)
            {
                ViewModel.InSphereRotate = false;
                OnSphereRotate?.Invoke(false);
                // Sizing back to the normal range replaces the enlarged square from
                // StartSphereRotate and sets the realWidth that AwaitForChange waits for.
                UpdateViewportSize_InNotAnimating();
                await Task.Run(() =>
                {
                    AwaitForChange();
                });
                ViewModel.InRotating = false;
                // A step is recorded when the up or the look direction differs from the start.
                // A rotation that keeps both unchanged counts as no change.
                if (mainCamera.UpDirection != operation.Rotate.Old[0] || mainCamera.LookDirection != operation.Rotate.Old[1])
                {
                    operation.Rotate.New = new Vector3D[] { mainCamera.UpDirection, mainCamera.LookDirection };
                    operation.NewInfo = ViewModel.IsExpand ? GetViewPortUnfold() : null;
                    Steps.Add(operation);
                    // A changed rotation reports OnReleased(true) unless a second touch arrived,
                    // in which case the view returns to Default mode; an unchanged rotation
                    // reports OnReleased(false).
                    if (!IsDowns)
                        ViewModel.OnReleased?.Invoke(true);
                    else
                    {
                        ViewModel.OnCaptured?.Invoke();
                        SetMode(GeometryMode.Default);
                    }
                }
                else
                    ViewModel.OnReleased?.Invoke(false);
                IsDowns = false;
            }
        }

        #endregion
        /// <summary>
        /// Detaches the handler's mouse tracking, completes the rotation and clears the tracked
        /// stylus id on both this control and the handler.
        /// </summary>
        private void CompleteSphereRotate_Stylus()
        {
            if (baseViewport.CameraController != null)
            {
                baseViewport.CameraController.MouseMove -= rotateHandler.OnMouseMove;
            }
            CompleteSphereRotate();
            rotateHandler.StylusId = touchId = -1;
        }

        /// <summary>
        /// True only when the nearest hit at the point is the visual named "Sphere" by the init
        /// timer; no hits gives false.
        /// </summary>
        private Boolean InSphere(Point position)
        {
            IList<Viewport3DHelper.HitResult> results = Viewport3DHelper.FindHits(baseViewport.Viewport, position);

            if (results == null || results.Count == 0)
                return false;
            if (AttachedProperties.GetName(results[0].Visual) == "Sphere")
                return true;
            return false;
        }
        #endregion
        #region 状态及转换管理
        /// <summary>
        /// 撤销（快进）
        /// </summary>
        public void UndoFast(Action<Operation> action)
        {
            // Only while a storyboard is running: it stops it, records the partial action and
            // undoes it at once through Steps.Undo, which receives action.
            if (IsExpandAnimation == null)
                return;
            CommonUtil.StopStoryboard(ref storyboard);
            operation.IsUndoFast = true;
            if (IsExpandAnimation == true)
            {
                operation.NewInfo = new ISaveInfo()
                {
                    Animation = Animation
                };
                // An expand that began folded resets geometry progress to 0 and clears Animation;
                // one that began unfolded restores the earlier Animation.
                if (operation.OldInfo == null)
                {
                    Animate(0);
                    Animation = 0;
                }
                else
                    Animation = operation.OldInfo.Animation;
            }
            else
            {
                // An interrupted fold is recorded as ending at animation 0, and the earlier
                // Animation index is restored.
                operation.NewInfo = new ISaveInfo()
                {
                    Animation = 0
                };
                Animation = operation.OldInfo.Animation;
            }
            IsExpandAnimation = null;
            Steps.Add(operation);
            Steps.Undo(action);
        }
        /// <summary>
        /// 恢复（快进）
        /// </summary>
        /// <param name="operation"></param>
        public void RedoFast(Operation operation)
        {
            // Redoes a fast step. A nonzero animation jumps to the end camera with frame 1 and
            // then, 0.1 s later, replaces NewInfo with the live unfold info; zero returns to the
            // saved camera at frame 0.
            Animation = operation.NewInfo.Animation;
            operation.IsUndoFast = false;
            if (operation.NewInfo.Animation != 0)
            {
                GetReadyFor_VisibleObject();
                Update(mainCamera, endUpDirection, endLookDirection);
                AnimationFrame = 1;
                DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromSeconds(0.1) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    operation.NewInfo = GetViewPortUnfold();
                };
                timer.Start();
            }
            else
            {
                operation.NewInfo = null;
                GetReadyFor_VisibleObject(false);
                Update(mainCamera, upDirection, lookDirection);
                AnimationFrame = 0;
            }
        }
        /// <summary>
        /// 停止动画
        /// </summary>
        /// <param name="refresh"></param>
        public void StopAnimation(bool refresh = false)
        {
            // The camera is always re-aimed. When unfolded, the storyboard stops, the saved camera
            // is restored and the frame goes to 0, and that frame change runs Unfold(0) through
            // the callback.
            Target(mainCamera);
            if (AnimationFrame != 0)
            {
                CommonUtil.StopStoryboard(ref storyboard);
                Update(mainCamera, upDirection, lookDirection);
                GetReadyFor_VisibleObject(false);
                // Sets the dependency property and then its field copy to 0.
                animationFrame = AnimationFrame = 0;
                IsExpandAnimation = null;
            }
            else if (refresh)
                RefreshView();
        }
        /// <summary>
        /// 开始折叠动画（默认动画类型：index=0）
        /// </summary>
        /// <param name="index">幅开动画类型</param>
        public Boolean OpenAnimation(int index)
        {
            // Refused while playing. The operation is taken before StopAnimation so that OldInfo
            // keeps the unfolded state being left.
            if (Playing)
                return false;
            GetReadyFor_Operation();
            StopAnimation(false);
            Animation = index;
            IsExpandAnimation = true;
            IsFastforward = false;
            // Camera directions are saved after the stop has restored them, so interpolation
            // starts from the folded view.
            GetReadyFor_AdjustCamera();
            GetReadyFor_VisibleObject(true);
            GetReadyFor_Storyboard();
            return true;
        }
        /// <summary>
        /// 开始还原动画
        /// </summary>
        public Boolean PutAnimation()
        {
            // Refused while playing or when already folded; the fold storyboard runs from MaxFrame
            // down to 0.
            if (Playing || AnimationFrame == 0)
                return false;
            IsExpandAnimation = false;
            IsFastforward = false;
            GetReadyFor_Operation();
            GetReadyFor_Storyboard(false);
            return true;
        }
        /// <summary>
        /// 快进/快退
        /// </summary>
        public void Fastforward()
        {
            // Jumps a running storyboard to its end state and runs its completion handler
            // directly.
            if (IsExpandAnimation == null)
                return;
            CommonUtil.StopStoryboard(ref storyboard);
            IsFastforward = true;
            if (IsExpandAnimation == true)
            {
                // Sets the camera to the end view, then frame 1; that frame change runs Unfold and
                // sets frameChanged.
                Update(mainCamera, endUpDirection, endLookDirection);
                AnimationFrame = 1;
                // The completed handler is called directly. With IsFastforward set, it waits for a
                // frame change through frameChanged before notifying.
                ExpandStoryboard_Completed(null, null);
            }
            else
            {
                // Restores the saved camera and folds to frame 0 before completing.
                Update(mainCamera, upDirection, lookDirection);
                AnimationFrame = 0;
                FoldStoryboard_Completed(null, null);
            }
        }
        /// <summary>
        /// Keeps element's Width and Height one-way bound to the main viewport control's size.
        /// </summary>
        public void BindingLength(FrameworkElement element)
        {
            element.SetBinding(WidthProperty, new Binding("Width") { Source = viewport, Mode = BindingMode.OneWay });
            element.SetBinding(HeightProperty, new Binding("Height") { Source = viewport, Mode = BindingMode.OneWay });
        }
        /// <summary>
        /// 重置模型位置或信息
        /// </summary>
        public void ResetViewPort()
        {

            // Full reset: stops any animation, clears the history, restores heights, camera and
            // colours, then notifies rotate and size listeners.
            StopAnimation(true);
            Steps.Reset();
            ViewModel.ResetHeight();
            Reset(mainCamera, DefaultLookLength, MainViewport);
            ResetGeometryColor();
            OnRotateChanged?.Invoke(GetRotateAngle(mainCamera));
            On3DSizeChanged?.Invoke(ViewModel.Size3D);
        }

        /// <summary>
        /// 重置视角
        /// </summary>
        /// <param name="animation"></param>
        public void ResetViewportState(bool animation = false)
        {
            // Uses animation margins whenever animation is requested or the frame is nonzero;
            // rotate and size notifications are sent only when animation is false.
            if (animation || AnimationFrame != 0)
            {
                UpdateViewportSize_InAnimating();
            }
            else
            {
                UpdateViewportSize_InNotAnimating();
            }
            if (!animation)
            {
                OnRotateChanged?.Invoke(GetRotateAngle(mainCamera));
                On3DSizeChanged?.Invoke(ViewModel.Size3D);
            }
        }
        /// <summary>
        /// 隐藏3DViewport
        /// </summary>
        public void HideBaseViewPort()
        {
            // Hides the viewport that carries the sphere and mouse handling.
            baseViewport.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 显示3DViewport,是否是显示旋转的3DViewport
        /// </summary>
        /// <param name="isRotate"></param>
        public void ShowBaseViewPort(bool isRotate)
        {
            // Makes the base viewport visible again.
            baseViewport.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 设置图形模式
        /// </summary>
        /// <param name="mode"></param>
        public void SetMode(GeometryMode mode, Boolean refreshView = true)
        {
            // Rotate mode hooks the sphere handlers and every other mode unhooks them; Default
            // mode also stops any pending stylus start and detaches the handler's mouse tracking.
            Console.WriteLine("SetMode:" + mode.ToString());
            ViewModel.Mode = mode;
            if (mode == GeometryMode.Rotate)
            {
                AddRotateEvent();
            }
            else
            {
                RemoveRotateEvent();
            }
            if (mode == GeometryMode.Default)
            {
                StylusTimer.Stop();
                if (rotateHandler != null && baseViewport.CameraController != null)
                {
                    baseViewport.CameraController.MouseMove -= rotateHandler.OnMouseMove;
                }
            }
            // Default mode leaves an unfolded view as it is and skips the size notification.
            if (mode == GeometryMode.Default && animationFrame != 0)
            {
                return;
            }
            // Fill mode hides the base viewport and runs the fill hook only when folded, returning
            // early without stopping any animation or sending a size notification.
            if (mode == GeometryMode.Fill)
            {
                baseViewport.Visibility = Visibility.Collapsed;
                if (AnimationFrame == 0)
                    OnModeSetToFill();
                return;
            }
            else if (mode == GeometryMode.Unfold && animationFrame != 0)
            {
                // Unfold mode with an unfolded view runs the subclass hook; any other case stops
                // the animation (refreshing if asked) and shows the base viewport.
                OnModeSetToUnfold();
            }
            else
            {
                StopAnimation(refreshView);
                baseViewport.Visibility = Visibility.Visible;
            }
            On3DSizeChanged?.Invoke(ViewModel.Size3D);
        }
        /// <summary>
        /// 模式设置为填空的状态
        /// </summary>
        protected abstract void OnModeSetToFill();
        /// <summary>
        /// 模式设置为展开状态
        /// </summary>
        protected abstract void OnModeSetToUnfold();
        #endregion
        #region 持久化相关
        /// <summary>
        /// Restores saved state from JSON. Data whose Type name does not appear in this class's
        /// name is ignored, and any exception is logged and not passed on.
        /// </summary>
        public void InitViewPort3DInfo(String json)
        {
            try
            {
                Console.WriteLine("3D " + json);
                ISaveInfo info = DeserializeJson(json);
                if (info == null)
                    return;
                if (!this.GetType().Name.Contains(info.Type.ToString()))
                    return;
                // Keeps the generated Id when the saved one is null or empty.
                if(!string.IsNullOrEmpty(info.Id))
                Id = info.Id;
                ViewModel.SetHeight(info.XHeight, info.YHeight, info.ZHeight);
                InitGeometryColor(info);
                ViewModel.FillBrush = info.DefaulFill;
                // Unfolded data is restored straight to MaxFrame by SetViewPortUnfold; otherwise
                // the view is put back to Default mode and folded.
                if (info.IsUnfold)
                {
                    ViewModel.Mode = GeometryMode.Unfold;
                    SetViewPortUnfold(info);
                }
                else
                {
                    ViewModel.Mode = GeometryMode.Default;
                    StopAnimation();
                }
                // The saved camera is applied last, and sizing and redraw run only if the control
                // is already loaded.
                Update(mainCamera, info.UpDirection, info.LookDirection, info.Position);
                if (this.IsLoaded)
                {
                    this.UpdateLayout();
                    ResetViewportState();
                    this.InvalidateVisual();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
        /// <summary>
        /// Builds the info on the UI thread and returns what DeserializeJson makes of its JSON
        /// text, not the object GetInfo created.
        /// </summary>
        public ISaveInfo GetSaveInfo()
        {
            string json = this.Dispatcher.Invoke<string>(() =>
            {
                return JsonConvert.SerializeObject(GetInfo(false));
            });
            return DeserializeJson(json);
        }
        /// <summary>
        /// Restores an unfolded state without playing: it sets the camera, unfold progress 1, saved
        /// pre-unfold directions and saved size before moving the frame.
        /// </summary>
        public void SetViewPortUnfold(ISaveInfo info)
        {
            CommonUtil.StopStoryboard(ref storyboard);
            Update(mainCamera, info.UpDirection, info.LookDirection, info.Position);
            GetReadyFor_VisibleObject();
            upDirection = info.UnfoldUpDirection;
            lookDirection = info.UnfoldLookDirection;
            Animation = info.Animation;
            Animate(1);
            Viewport3DUtil.RefreshViewportSize(info.Width, info.Height, viewport, baseViewport, rotateViewport);
            viewportSize = new Point(info.Width, info.Height);
            UpdateWidth(mainCamera, info.Width / 100);
            UpdateWidth(rotateCamera, info.Width / 100);

            // Setting the frame to MaxFrame right after this flag makes the callback skip Unfold,
            // so the restored camera and size are kept.
            justUpdateData = true;
            animationFrame = AnimationFrame = MaxFrame;
        }

        /// <summary>
        /// 获取展开态完整数据
        /// </summary>
        /// <returns></returns>
        public virtual ISaveInfo GetViewPortUnfold()
        {
            // Snapshot of the unfold state; IsUnfold follows the animation index, so index 0 is
            // recorded as not unfolded.
            return new ISaveInfo()
            {
                UnfoldUpDirection = upDirection,
                UnfoldLookDirection = lookDirection,
                Width = viewportSize.X,
                Height = viewportSize.Y,
                Animation = Animation,
                UpDirection = mainCamera.UpDirection,
                LookDirection = mainCamera.LookDirection,
                Position = mainCamera.Position,
                IsUnfold = Animation != 0,
            };
        }
        /// <summary>
        /// 用于持久化的字符串
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetViewPort3DInfoAsync()
        {
            // Marks insertion, switches to Default mode and waits on a pool thread for the layout
            // width before building the info and PNG on the UI thread.
            InInserting = true;
            SetMode(GeometryMode.Default);
            await Task.Run(() =>
            {
                AwaitForChange();
            });
            string json = Application.Current.Dispatcher.Invoke(() =>
            {
                ISaveInfo info = GetInfo(false);
                // The snapshot path is stored with the info so the saved JSON refers to the PNG.
                info.Path = SaveImage();
                return JsonConvert.SerializeObject(info);
            });
            log.Debug(string.Format("After Reset: {0} {1} {2}", RenderSize, realWidth, realHeight));
            InInserting = false;
            return json;
        }
        /// <summary>
        /// Called once by the constructor to add the subclass's geometry to the viewports.
        /// </summary>
        protected abstract void AddContent();
        /// <summary>
        /// Supplies the subclass-specific info object that GetInfo fills.
        /// </summary>
        protected abstract ISaveInfo CreateInfo();
        /// <summary>
        /// Adds subclass fields after the base fields have been set.
        /// </summary>
        protected abstract void AppendInfo(ISaveInfo info);
        /// <summary>
        /// Turns saved JSON into info; InitViewPort3DInfo stops when it returns null.
        /// </summary>
        protected abstract ISaveInfo DeserializeJson(String json);
        /// <summary>
        /// Applies saved geometry colours during restore.
        /// </summary>
        public abstract void InitGeometryColor(ISaveInfo info, Boolean? isAll = null);
        /// <summary>
        /// Returns geometry colours to their defaults as part of ResetViewPort.
        /// </summary>
        protected abstract void ResetGeometryColor();
        #endregion
    }
}
