/*
 * Pans and zooms the whiteboard canvas ("roaming") from mouse, stylus and multi-touch input, and
 * clamps panning to keep the page content in view. A press from RoamingDown puts InRoaming in a
 * pending false state. RoamingMove promotes the gesture through StartRoaming once enough movement
 * builds up. Each frame then goes through CanvasRoaming, which classifies the motion as pan or
 * pinch with GetCurType and composes a new page matrix from the baseline snapshot taken at the
 * start. EndRoming and RomingReset release capture and clear the shared gesture state: DownPoint,
 * downMatrix, downSlideScale, movePoints and the classification counters. In document mode,
 * changes are raised through RoamingEvent instead of being written to the page matrix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using System.IO.Packaging;
using System.Windows.Markup;
using System.Windows.Media.Animation;

using Com.Zenvelin.Constant;
using Com.Zenvelin.AiApi;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Utils;
using RG.WPF.Toolkit.Base;

using Com.Zenvelin.Utils;
using log4net;
using SimTransfer;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// Interaction logic for WhiteBoardCanvas.xaml
    /// </summary>
    public partial class WhiteBoardCanvas : Canvas, IUnTurbo, INotifyPropertyChanged, IDisposable, IPageCanvas
    {
        protected override void OnStylusEnter(StylusEventArgs e)
        { 
            base.OnStylusEnter(e);
            log.Debug("OnStylusEnter:" + e.StylusDevice.Id);
            // In split view, a stylus that owns a split eraser starts an erase at its entry point.
            // Otherwise split view does nothing here. Outside split view, any stylus capture is
            // dropped on entry.
            if (IsSplitView)
            {
                SplitViewInfo info;
                if (TryGetSplitViewInfo(e.StylusDevice, out info) && info.SplitEraser !=null)
                {
                    info.SplitEraser.MouseDown(e.GetPosition(this), false);

                    return;
                }
            }
            else
            {
                this.ReleaseStylusCapture();
            }
        } 

        public string StrSlideScal
        {
            get
            {
                // Rounds the percentage with Math.Round's default to-even rule, so a scale of
                // 1.234 shows as "123%".
                return String.Format("{0}%", Math.Round(SlideScal * 100));
            }
        }
        public double SlideScal
        {
            get
            {
                // A backing value of exactly 1 counts as unset: the getter then reports the page's
                // stored horizontal scale. RomingReset sets 1 to fall back to it.
                if (slideScal == 1 && CurPage != null)
                {
                    return CurPage.PagePara.Scal.Width;
                }
                else
                {
                    return slideScal;
                }
            }
            set
            {
                // NaN is logged with the call stack and replaced by 1, which sends the getter back
                // to the page scale.
                if (double.IsNaN(value))
                {
                    log.ErrorFormat("SlideScal is NaN:{0}", new StackTrace());
                    value = 1;
                }
                slideScal = value;
                // Only the formatted text is announced. The timer restart keeps the scale overlay
                // visible for another interval after each change.
                SetPropretyChanged(this, "StrSlideScal");
                RestTimer();
                if (SelectAtom != null)
                {
                    RefleshSeletion();
                }
            }
        }
        public bool ShowScal
        {
            get
            {
                return showScal;
            }
            set
            {
                showScal = value;
                SetPropretyChanged(this, "ShowScal");
            }
        }

        public Point? DownPoint
        {
            get
            {
                return downPoint;
            }
            set
            {
                downPoint = value;
            }
        }
        /// <summary>
        /// 是否在漫游中
        /// </summary>
        public bool? InRoaming
        {
            // Tri-state gesture flag: null means no gesture, false means pressed but not yet moved
            // far enough (set by RoamingDown), and true means roaming.
            get
            {
                return this.inRoaming;
            }
            set
            {
                if (inRoaming != value)
                {
                    this.inRoaming = value;
                    log.Debug("InRoaming_set:" + this.inRoaming.ToString());
                }
            }
        }

        public bool HasSelectInSpace { get; set; }
        private void InitRoaming()
        {
            log.Info("InitRoaming");
            // Handlers are attached only when roaming is enabled. The hide timer is created once,
            // with a 1000 interval, and reused across later calls.
            if (this.canRoaming)
            {
                this.MouseDown += new MouseButtonEventHandler(RoamingMouseEvent);
                this.MouseMove += new MouseEventHandler(RoamingMouseEvent);
                this.MouseUp += new MouseButtonEventHandler(RoamingMouseEvent);

                this.StylusDown += new StylusDownEventHandler(RoamingStylusDownEvent);
                this.StylusMove += new StylusEventHandler(RoamingStylusEvent);
                this.StylusUp += new StylusEventHandler(RoamingStylusUpEvent);
                this.LostMouseCapture += new MouseEventHandler(RoamingLostMouseCapture);

                Window owner = Window.GetWindow(this);
                if (owner != null)
                {
                    // The owner window is looked up at call time. If the canvas is not yet in a
                    // window, no Deactivated handler is attached.
                    owner.Deactivated += OwnerWindow_Deactivated;
                }
                this.TouchDown += new EventHandler<TouchEventArgs>(RoamingTouchEvent);
                if (hideBgtimer == null) hideBgtimer = BasicUtil.SetTimers(HideBgRoamingGrid, 1000, false);
            }
        }
        private void UnitRoaming()
        {
            log.Info("UnitRoaming");

            // Removal with new delegate instances works because delegates compare equal by target
            // and method.
            this.MouseDown -= new MouseButtonEventHandler(RoamingMouseEvent);
            this.MouseMove -= new MouseEventHandler(RoamingMouseEvent);
            this.MouseUp -= new MouseButtonEventHandler(RoamingMouseEvent);

            this.StylusDown -= new StylusDownEventHandler(RoamingStylusDownEvent);
            this.StylusMove -= new StylusEventHandler(RoamingStylusEvent);
            this.StylusUp -= new StylusEventHandler(RoamingStylusUpEvent);
            Window owner = Window.GetWindow(this);
            if (owner != null)
            {
                owner.Deactivated -= OwnerWindow_Deactivated;
            }
            this.LostMouseCapture -= new MouseEventHandler(RoamingLostMouseCapture);

            this.TouchDown -= new EventHandler<TouchEventArgs>(RoamingTouchEvent);
            // Hides the scale overlay. The hide timer is left as it is.
            bdCanvas.Visibility = Visibility.Collapsed;
        }

        public event EventHandler<RoamingEventArgs> RoamingEvent;
        public event EventHandler RoamingEndEvent;
        public event EventHandler<InputEventArgs> MouseClicked;

        private bool CheckCanRoming()
        {
            // Once a gesture is roaming, it keeps roaming: none of the mode checks below can
            // interrupt it mid-gesture.
            var isInroaming = InRoaming == true;

            if (isInroaming == true)
            {
                return true;
            }

            if (this.IsSplitView)
            {
                log.Debug("CheckCanRoming:分屏模式，此时不能漫游");
                return false;
            }
            if (IsInTempEraser)
            {
                log.Debug("CheckCanRoming:手势橡皮模式，此时不能漫游");
                return false;
            }
            if (this.SelectAtom != null && !(this.SelectAtom.Shape is LineShape))
            {
                log.Debug("CheckCanRoming:此时在操作图元，不能操作");
                return false;
            }
            if (ActiveTool.InkType == InkType.text)
            {
                log.Debug("CheckCanRoming:此时正在准备插入文字，不能操作");
                return false;
            }

            if (IsAltimeter)
            {
                log.Debug("CheckCanRoming:展台的，独立操作，不能操作");
                return false;
            }

            if (IsPPT)
            {
                log.Debug("CheckCanRoming:PPT不能操作");
                return false;
            }

            if (PoemPreview != null)
            {
                log.Debug("PoemPreview != null ");
                return false;
            }

            // A pen press held longer than 200 GetTickTimes units before movement is left to
            // drawing. A firstDownTime of -1, set by RomingReset, skips this test.
            var farDownTimeMinus = BasicUtil.GetTickTimes() - firstDownTime;
            if (IsPen && firstDownTime > 0 && farDownTimeMinus > 200)
            {
                log.Debug("这个时间是给画笔判断用的");
                return false;
            }  

            return this.CanRoaming;
        }
        private void StartRoaming(Point point)
        {
            log.DebugFormat("StartRoamin【IsPointer：{0},IsMultiPen：{1}】", IsPointer, IsMultiPen);
            // CheckCanRoming may refuse, in which case nothing is reset and InRoaming stays as it
            // was.
            if (CheckCanRoming())
            {
                log.DebugFormat("StartRoamin CheckCanRoming");
                ResetLastObject();
                lastLen = -1;
                this.kalman = null;
                InRoaming = true;
                curStylusDrive = null;
                if (IsPen) inkControl.ResetInk();
                // The matrix, point and scale captured here form the baseline. Later frames
                // compose the transform from these values instead of stacking per-frame deltas, so
                // rounding does not accumulate.
                this.downMatrix = this.CurPage.PagePara.Matrix;
                this.DownPoint = point;
                this.downSlideScale = this.SlideScal;


                // Sends 2 when a stylus is over the canvas and 1 otherwise.
                GernerMethod.SendDotModel(DotOperaType.MetroeUnitMode, IsStylusOver?2:1);
                // Capturing both devices keeps move and up events arriving here even when the
                // pointer leaves the canvas.
                CaptureMouse();
                CaptureStylus();
            }
        }

        private void ResetLastObject()
        {
            // The last clipped atom is moved far outside the page. Ink hit testing stays off until
            // RomingReset turns it back on.
            if (LastClipObject != null && LastClipObject is Atom)
            {
                (LastClipObject as Atom).Location = new Point(200000, -1);
            }
            inkControl.IsHitTestVisible = false;

            LastCloudImgPoint = new Point();
            LastAppImgPoint = new Point();
            LastInsertImgPoint = new Point();
            LastInsertImgCount = 0;
            LastAppImgCount = 0;
            if (OwnerControl != null)
            {
                OwnerControl.LastAddTextPoint = new Point();
            } 
            CleanSelect();
        }
        /// <summary>
        /// 判断最大最小边界
        /// </summary>
        private Vector UpdateMoveAllow(Vector vec)
        {
            // A zero vector returns at once and leaves the previous limits and allow flags
            // unchanged.
            if (vec.X == 0 && vec.Y == 0)
            {
                return vec;
            }

            // Content bounds are recomputed lazily when the right or bottom extent is still zero.
            if (CurPage.AtomMostRight == 0 || CurPage.AtomMostBottom == 0) CurPage.UpdateMostBound();
            Point leftPoint = new Point(CurPage.AtomMostLeft, CurPage.AtomMostTop);
            Point rightPoint = new Point(CurPage.AtomMostRight, CurPage.AtomMostBottom);

            var tempMatrix = downMatrix;

            // Rescales the baseline matrix by the current page scale relative to the gesture's
            // starting scale, around the down point, so the bounds match what is shown.
            tempMatrix.ScaleAt(CurPage.PagePara.Scal.Width / downSlideScale, CurPage.PagePara.Scal.Height / downSlideScale, downPoint.Value.X, downPoint.Value.Y);

            Rect rect = new Rect(tempMatrix.Transform(leftPoint), tempMatrix.Transform(rightPoint));
            //分别找出相册画线中最上、最下、最左和最右的点，求两两之间的距离再求出他们的矩形可以拖动的距离

            maxVecX = ActualWidth - minOffset - rect.Left;
            // The limits keep at least minOffset of the content box inside the canvas. Example:
            // width 1000, minOffset 50 and box 300..600 give maxVecX 650 and minVecX -550, so a
            // drag of 800 clamps to 650 and -700 clamps to -550.
            minVecX = 0 + minOffset - rect.Right;

            maxVecY = ActualHeight - minOffset - rect.Top;
            minVecY = 0 + minOffset - rect.Bottom;

            var poX = vec.X;
            var poY = vec.Y;
            // Each flag records whether the requested vector went past the limit in that
            // direction, before clamping.
            allowTop = poY < minVecY;
            allowBottom = poY > maxVecY;
            allowLeft = poX < minVecX;
            allowRight = poX > maxVecX;

            // Only the side the vector points toward is clamped, so a zero component stays zero.
            if (vec.X > 0)
            {
                vec.X = Math.Min(maxVecX, vec.X);
            }
            else if (vec.X < 0)
            {
                vec.X = Math.Max(minVecX, vec.X);
            }
            if (vec.Y > 0)
            {
                vec.Y = Math.Min(maxVecY, vec.Y);
            }
            else if (vec.Y < 0)
            {
                vec.Y = Math.Max(minVecY, vec.Y);
            }

            Console.WriteLine(string.Format("vec:{0},", vec));
            return vec;
        }
        private double CanvasScal(Point pt, double scal)
        {
            // Returns 1 when no zoom was applied. Otherwise it returns the applied absolute scale.
            if (PoemPreview != null) return 1;
            if (CanRoaming == false)
            {
                return 1;
            }
            this.ShowScal = true;
            // The request is rounded to two decimals and clamped between MinSlideScal and
            // MaxSlideScal. If that equals the current scale, only the hide timer restarts.
            scal = Math.Round(scal, 2);
            scal = Math.Min(scal, MaxSlideScal);
            scal = Math.Max(scal, MinSlideScal);
            if (scal == SlideScal)
            {
                this.RestTimer();
                return 1;
            }

            // Ratio from the current scale to the target. For example, 1.5 to 1.2 gives 0.8,
            // applied on top of the matrix.
            var changeScal = scal / SlideScal;

            if (IsDocument)
            {
                // Document pages receive the absolute scale through RoamingEvent, and the page
                // matrix is left untouched.
                this.RoamingEvent?.Invoke(this, new RoamingEventArgs() { Offset = default(Vector), Scale = scal, ScaleCenter = pt, RoamType = RoamType.Gesture });
                return scal;
            }

            Matrix mt = downMatrix;
            // An identity baseline, as left by RomingReset or CheckSlideScal, means no gesture
            // snapshot, so the live page matrix is scaled instead.
            if (mt.IsIdentity)
            {
                mt = CurPage.PagePara.Matrix;
            }
            mt.ScaleAt(changeScal, changeScal, pt.X, pt.Y);
            CurPage.PagePara.Matrix = mt;


            foreach (IAtom item in this.CurPage.Atoms)
            {
                // Each line's cached click geometry is dropped after the scale change. EndRoming
                // rebuilds it for on-screen lines after a pinch.
                LineShape offsetLine = item.Shape as LineShape;
                if (offsetLine != null)
                {
                    offsetLine.ClickGeometry = null;
                }
            }


            this.UpdateCanvas(true);
            RefleshSeletion(true);
            bdCanvas.Visibility = Visibility.Visible;
            // Set last, so the property's timer restart and selection refresh see the final scale.
            SlideScal = scal;
            return scal;
        }

        private void CanvasRoaming()
        {
            if (PoemPreview != null) return;
            
            // The first stylus device seen in a gesture becomes the driving device that
            // RoamingMove filters on.
            if (curStylusDrive == null) curStylusDrive = Stylus.CurrentStylusDevice;

            var pts = movePoints.Values.ToList();
            // When a stylus or touch is over the canvas, live touch positions are used instead of
            // the recorded move points.
            if (IsStylusOver)
            {
                pts = new List<Point>();
                foreach (var item in this.TouchesOver) pts.Add(item.GetTouchPoint(this).Position);
            }


            // Uses the bounding-box centre of all contacts and the spread from GetLength. A
            // multi-contact spread under 15 is too small to measure a pinch, so the frame is
            // skipped.
            var po = GetCenter(pts);
            double dis = pts.GetLength();
            if (pts.Count > 1 && dis < 15)
            {
                log.Debug("矩形距离太短：" + dis);
                return;
            }

            // The first frame of a gesture only sets the baseline. With several contacts it stores
            // the spread and returns. With one contact it uses 1 as the spread and carries on.
            if (lastLen <= 0)
            {
                if (pts.Count > 1)
                {
                    log.Debug("上次的值没有赋值需要处理一下：" + lastLen);
                    DownPoint = po;
                    lastLen = dis;
                    return;
                }
                lastLen = 1;
                DownPoint = po;
            }

            var vec = po - DownPoint;
            var len = vec.Value.Length;
            var len2 = dis - lastLen;
            // Quantises the spread ratio to steps of 0.05. For example, spread 113 over 100 gives
            // 1.13, then 2.26, rounded to 2.3, then 1.15.
            var scall = Math.Round(dis / lastLen * 2d, 1) / 2d;
            // When both spreads are under 20, the ratio would jump on tiny finger distances, so
            // the current scale ratio is kept.
            if (dis < 20 && lastLen < 20)
            {
                scall = this.SlideScal / this.downSlideScale;
            }


            // Rotation is always passed as 0, so only pan and pinch can be detected.
            int tCurType = this.GetCurType(len, len2, 0);
            // On a type change, the baseline is re-captured from the current state and this frame
            // is skipped, so the new motion starts without a jump. A change from stable to pan
            // keeps the existing baseline.
            if (tCurType != lastType)
            {
                //设置配置中的base点
                if (!(lastType == (int)OperaType.stable && tCurType == (int)OperaType.downUpwithSlideDown))
                {
                    this.lastLen = -1;
                    this.kalman = null;
                    this.DownPoint = po;
                    this.downMatrix = this.CurPage.PagePara.Matrix;
                    this.downSlideScale = this.SlideScal;
                    lastType = tCurType;
                    return;
                }
            }
            lastType = tCurType;
            switch (curType)
            {
                case (int)OperaType.stable:
                    {
                        // With several contacts, panning waits until enough samples exist to
                        // classify the motion.
                        if (pts.Count > 1 && operaDatas.Count < OperaDataCount)
                        {
                            return;
                        }
                        CanvasRoaming(po, this.downSlideScale);
                        this.ShowScal = false;
                        break;//漫游
                    }
                case (int)OperaType.downUpwithSlideDown:
                    CanvasRoaming(po, this.downSlideScale);
                    this.ShowScal = false;
                    break;//漫游
                case (int)OperaType.downUpwithScalDown:
                    {
                        // Scales the baseline scale by the quantised ratio. During a multi-contact
                        // pinch, line hit geometry is dropped and the overlay shows until the
                        // timer hides it.
                        CanvasRoaming(po, scall * this.downSlideScale);//畫板漫遊
                        if (pts.Count > 1)
                        {
                            foreach (var item in this.CurPage.Atoms)
                            {
                                LineShape offsetLine = item.Shape as LineShape;
                                if (offsetLine != null)
                                {
                                    offsetLine.ClickGeometry = null;
                                }
                            }
                            this.hideBgtimer.Start();
                            this.ShowScal = true;
                        }
                        break;
                    }//縮放手勢
                default:
                    break;
            }
        }

        /// <summary>
        /// 漫游画布
        /// </summary>
        private Point CanvasRoaming(Point newPoint, double scal)
        {
            // Roaming is refused only when the gesture is not active and roaming is disabled.
            if (InRoaming != true && CanRoaming == false)
            {
                Console.WriteLine("CanRoaming is {0} return", CanRoaming);
                return newPoint;
            }
            if (DownPoint == null || CurPage == null) {
                Console.WriteLine("DownPoint is {0} Or CurPage is {1} return", DownPoint, CurPage);
                return newPoint;
            }

            if (double.IsNaN(scal))
            {
                log.Error("scal is double.NaN");
                return newPoint;
            }
            if (IsDocument && scal == 0)
            {
                return newPoint;
            }
            // The offset is measured from DownPoint, which stays fixed for the whiteboard, so each
            // frame applies the whole move since the baseline.
            Vector vec = newPoint - DownPoint.Value;
          
            scal = Math.Round(scal, 2);
            scal = Math.Min(scal, MaxSlideScal);
            scal = Math.Max(scal, MinSlideScal); 

            // Converts the absolute scale to a ratio of the baseline scale. For example, 1.5 with
            // a baseline of 1.2 gives 1.25.
            scal = scal / downSlideScale; 

            var sclx = scal;
            var scly = scal;
            if (IsDocument == false)
            {
                vec = UpdateMoveAllow(vec);
            }

            if (IsDocument)
            {
                // Document mode ignores a (0,0) point.
                if (newPoint == default(Point))
                {
                    return newPoint;
                }
            }
            // Re-derives the point from the clamped vector, so the scale centre follows the
            // clamped position.
            newPoint = vec + DownPoint.Value;

            if (IsDocument)
            {
                // Document mode advances DownPoint every frame, so each event carries an
                // incremental offset and the absolute scale.
                DownPoint = newPoint;
                this.RoamingEvent?.Invoke(this, new RoamingEventArgs() { Offset = vec, Scale = scal * downSlideScale, ScaleCenter = newPoint, RoamType = RoamType.Gesture });//scalePoint 这个值  不要更新
                return newPoint;
            }


            // Translation comes before scaling, and the scale centre is the already translated
            // screen point, so the content under the fingers stays under them.
            var tempMatrix = downMatrix;
            tempMatrix.Translate(vec.X, vec.Y);
            tempMatrix.ScaleAt(sclx, scly, newPoint.X, newPoint.Y);
            CurPage.PagePara.Matrix = tempMatrix;
            UpdateCanvas(true);
            // Stores the absolute scale, which also restarts the hide timer.
            this.SlideScal = sclx * downSlideScale;
            if (Keyboard.IsKeyDown(Key.Space) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                this.Cursor = SpaceCursor;
            return newPoint;
        }

        public void UpdatePageRoaming(object sender, double offsetX, double offsetY, double scale)
        {
            // Builds the matrix from scratch, with no baseline: translate, then scale around the
            // horizontal centre and top edge after the offset.
            SelectAtom = null;
            SlideScal = scale;
            RefleshSeletion();
            Matrix mt = Matrix.Identity;
            mt.Translate(offsetX, offsetY);
            mt.ScaleAt(scale, scale, (this.ActualWidth / 2.0) + offsetX, offsetY);
            CurPage.PagePara.Matrix = mt;
            UpdateCanvas(true);
        }
        /// <summary>
        /// Ends the gesture. Without force, it stays in roaming while more than one touch, or a
        /// single inactive touch, remains over the canvas. A true force ends it anyway.
        /// </summary>
        private void EndRoming(bool force = false)
        {
            log.Info("EndRoming:" + this.InRoaming);
            // Without an active or pending gesture there is nothing to end.
            if (this.InRoaming == null)
            {
                return;
            }
            // After a pinch, only lines currently on screen get their click geometry rebuilt.
            // Lines elsewhere keep the null set while scaling.
            if (this.InRoaming == true && curType == (int)OperaType.downUpwithScalDown)
            {
                foreach (IAtom item in this.CurPage.Atoms)
                {
                    Atom atom = item as Atom;
                    if (atom != null)
                    {
                        LineShape lineShape = atom.Shape as LineShape;
                        if (lineShape != null && atom.InScreen)
                        {
                            lineShape.UpdateClickGeometry();
                        }
                    }
                }
            }

            if (force == false)
            {
                if ((this.TouchesOver.Count() == 1 && this.TouchesOver.First().IsActive == false) || this.TouchesOver.Count() > 1)
                {
                    log.Debug("判断一下当前还有触笔在");
                    return;
                }
            }

            // The reset runs before InRoaming is cleared, because RomingReset only clears gesture
            // state while InRoaming is non-null.
            RomingReset();
            this.InRoaming = null;
            // Content bounds are refreshed so the next UpdateMoveAllow clamps against the moved
            // content.
            CurPage.UpdateMostBound();
            if (IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
            }
            if (IsStylusCaptured)
            {
                this.ReleaseStylusCapture();
            }
            this.SpaceCursor = null;

            // The restore mode is sent only on the whiteboard when more than one key is recorded
            // in MovePointsLists: 2 for pen, 1 for pointer.
            if (IsWhiteBoard && this.MovePointsLists.Keys.Count > 1)
            {
                if (IsPen || IsPointer)
                {
                    var mode = IsPen ? 2 : 1;

                    GernerMethod.SendDotModel(DotOperaType.MetroeRestoreMode, mode, 3);
                }
            }
        }

        private void RomingReset()
        {
            // Gesture state is cleared only when a gesture was pending or active. Ink hit testing
            // is turned back on in every case.
            if (this.InRoaming != null)
            {
                this.RoamingEndEvent?.Invoke(this, null);
                lastLen = -1;
                curStylusDrive = null;
                downMatrix = Matrix.Identity;
                DownPoint = null;

                movePoints.Clear();
                firstDownTime = -1;
                firstDownStylusId = -1;
                bdCanvas.Visibility = Visibility.Collapsed;

                this.ShowScal = false;
                // Setting 1 makes the SlideScal getter fall back to the page's stored scale.
                this.SlideScal = 1;
                curType = (int)OperaType.stable;
                operaDatas.Clear();
                // A lastType of -1 matches no classification, so the first frame of the next
                // gesture always re-baselines.
                lastType = -1;

                changeType = (int)OperaType.stable;

                this.kalman = null;
            }
            inkControl.IsHitTestVisible = true;
        }

        private void RestTimer()
        {
            if (hideBgtimer != null)
            {
                // Stopping before starting restarts the countdown, so the overlay hides one
                // interval after the last scale change.
                hideBgtimer.Stop();
                hideBgtimer.Start();
            }
        }

        /// <summary>
        /// 隐藏背景
        /// </summary>
        private void HideBgRoamingGrid()
        {
            ShowScal = false;

            // The visibility change is queued on the canvas's dispatcher instead of being set
            // directly.
            this.Dispatcher.BeginInvoke(
                    new Action(() => bdCanvas.Visibility = Visibility.Collapsed)
                    );
        }

        /// <summary>
        /// 一组点的中心位置
        /// </summary>
        private Point GetCenter(List<Point> positions)
        {
            // An empty list yields (0,0). Otherwise the result is the bounding-box centre, not the
            // average: (0,0), (10,0) and (2,8) give (5,4).
            if (positions.Count < 1)
            {
                return new Point();
            }
            Rect rect = Rect.Empty;
            for (int index = 0; index < positions.Count; index++)
            {
                rect.Union(positions[index]);
            }
            Point center = rect.TopLeft + new Vector(rect.Width / 2, rect.Height / 2);
            return center;
        }

        private double GetScalLen(List<Point> points)
        {
            // Returns the mean distance of the points to their bounding-box centre, or 1 when
            // fewer than two points give no spread.
            if (points.Count < 2) return 1;
            var center = GetCenter(points);
            var result = 0d;
            for (int index = 0; index < points.Count; index++)
            {
                result+= points[index].GetDistance(center);
            }
            return result / points.Count;
        }
        //操作数据
        private int MaxUndoListCount = 500;
        /// <summary>
        /// Samples of movement and spread changes for classification. The oldest entry is removed
        /// before adding once the count exceeds 500, so the list holds at most 501.
        /// </summary>
        private List<OperaData> operaDatas = new List<OperaData>();
        private int GetCurType(double distance, double scallen, double roate)
        {
            if (this.operaDatas.Count > this.MaxUndoListCount)
            {
                this.operaDatas.RemoveAt(0);
            }
            this.operaDatas.Add(new OperaData(distance, scallen, roate));

            // Until OperaDataCount samples exist, the current classification is kept. Clearing the
            // list after a switch restarts this warm-up.
            if (this.operaDatas.Count < OperaDataCount)
            {
                return curType;
            }
            //先计算出最近的这几组
            var item = GetVariationFromList(this.operaDatas);

            int newtype = (int)OperaType.stable;

            //旋转或者漫游
            if (item.distance > 1.5 * Math.Max(item.scallen, item.roate))
            {
                newtype = (int)OperaType.downUpwithSlideDown;
            }
            //放大缩小
            else if (item.scallen > 15 || item.scallen > Math.Max(3 * item.distance, 3))
            {
                newtype = (int)OperaType.downUpwithScalDown;
            }


            if (operaDic == null)
            {
                operaDic = new Dictionary<int, int>
                {
                    { (int)OperaType.stable, 0},
                    { (int)OperaType.downUpwithSlideDown, 0},
                    { (int)OperaType.downUpwithScalDown, 0},
                    { (int)OperaType.downUpwithRoate, 0},
                };
            }


            // While no switch is pending, a differing candidate becomes pending and the vote
            // counts restart.
            if (changeType == (int)OperaType.stable && curType != newtype)
            {
                changeType = newtype;
                operaDic = new Dictionary<int, int>
                {
                    { (int)OperaType.stable, 0},
                    { (int)OperaType.downUpwithSlideDown, 0},
                    { (int)OperaType.downUpwithScalDown, 0},
                    { (int)OperaType.downUpwithRoate, 0},
                };
            }

            operaDic[newtype]++;

            switch (curType)
            {
                case (int)OperaType.downUpwithSlideDown:
                case (int)OperaType.downUpwithScalDown:
                case (int)OperaType.downUpwithRoate:
                    // Leaving an active type needs the candidate's votes to exceed the current
                    // type's votes by more than 5. This damps flicker between pan and pinch.
                    if (newtype != (int)OperaType.stable && operaDic[newtype] - operaDic[curType] > 5)
                    {
                        curType = newtype;
                        changeType = (int)OperaType.stable;
                        operaDic = new Dictionary<int, int>
                        {
                            { (int)OperaType.stable, 0},
                            { (int)OperaType.downUpwithSlideDown, 0},
                            { (int)OperaType.downUpwithScalDown, 0},
                            { (int)OperaType.downUpwithRoate, 0},
                        };
                        //同一方向的还原，清空数据，重新开始统计
                        operaDatas.Clear();
                    }
                    break;
                case (int)OperaType.stable:
                    // From stable, any candidate above zero is taken at once.
                    if (newtype > 0)
                    {
                        curType = newtype;
                        operaDic = new Dictionary<int, int>
                        {
                            { (int)OperaType.stable, 0},
                            { (int)OperaType.downUpwithSlideDown, 0},
                            { (int)OperaType.downUpwithScalDown, 0},
                            { (int)OperaType.downUpwithRoate, 0},
                        };
                        operaDatas.Clear();
                    }
                    break;
            }

            return curType;
        }

        private OperaData GetVariationFromList(List<OperaData> tOperaDatas)
        {
            var distanceValue = 0d;
            var scallenValue = 0d;
            var roateValue = 0d;
            //数据之间的变化量
            var item = tOperaDatas.First();
            // Sums each sample's difference from the first. Dividing by Count - 1 gives the
            // average change: distances 0, 4 and 10 give 14 / 2 = 7. Callers pass at least
            // OperaDataCount samples.
            foreach (var temp in tOperaDatas)
            {
                distanceValue += (temp.distance - item.distance);
                scallenValue += (temp.scallen - item.scallen);
                roateValue += (temp.roate - item.roate);
            }
            //最近几组变量的平均值
            distanceValue = distanceValue / (tOperaDatas.Count - 1);
            scallenValue = scallenValue / (tOperaDatas.Count - 1);
            roateValue = roateValue / (tOperaDatas.Count - 1);
            return new OperaData(Math.Abs(distanceValue), Math.Abs(scallenValue), Math.Abs(roateValue));
        }
        private void ClearMaxOrMinVec()
        {
            // Zeroes the pan limits and clears all four allow flags.
            this.minVecY = 0;
            this.maxVecY = 0;
            this.minVecX = 0;
            this.maxVecX = 0;
            this.allowBottom = false;
            this.allowLeft = false;
            this.allowRight = false;
            this.allowTop = false;
        }

        private void CheckSlideScal(double slideScal = 2.4, double animationTime = 500)
        {
            // Zooms out only when above the threshold. Active tool and selection are cleared
            // first.
            if (this.SlideScal <= slideScal) return;
            SetActiveTool(null);
            var beginscal = this.SlideScal;
            var times = 0;
            var doEventNum = 0;

            Stopwatch s = new Stopwatch();
            // Estimated number of 0.01 steps down to a scale of 0.4. For example, 3.0 gives 260
            // steps.
            var animationScalCount = (beginscal - 0.4d) / (0.01d);
            double averageTime = 9999;
            List<long> times2 = new List<long>();

            isAddImgScaling = true;

            if (SelectAtom != null)
            {
                SelectAtom = null;
                RefleshSeletion();
            }
            while (SlideScal > slideScal)
            {
                lock (lockObject)
                {
                    if (IsPointer == false) SetActiveTool(null);
                    s.Start();
                    // An identity baseline makes CanvasScal scale the live page matrix, so each
                    // step builds on the previous one.
                    downMatrix = Matrix.Identity;
                    var beforeScal = this.SlideScal;
                    CanvasScal(new Point(this.ActualWidth / 2.0, this.ActualHeight / 2.0), this.SlideScal - 0.01);
                    // Stops when a step fails to lower the scale, for example when roaming is
                    // disabled or MinSlideScal is reached, which prevents an endless loop.
                    if (this.SlideScal >= beforeScal) break;

                    times++;
                    if (times2.Count != 0)
                    {
                        averageTime = times2.Average();
                    }
                    // Pumps the dispatcher so steps render, but only for the first two steps or
                    // while the average step time multiplied by the step count stays under
                    // animationTime. For example, 2 ms by 260 steps is 520, which ends the
                    // pumping.
                    if (times <= 2 || averageTime * animationScalCount < animationTime)
                    {
                        DispatcherHelper.DoEvents();
                        doEventNum++;
                    }
                    times2.Add(s.ElapsedMilliseconds);
                    s.Reset();
                }
            }
            s.Stop();
            s = null;
            isAddImgScaling = false;
            Console.WriteLine("End and doEventNum is " + doEventNum);
            // M11 of the page matrix is compared with SlideScal. If it is more than 0.2 larger,
            // the matrix is reset and the scale re-applied around the centre.
            var curSlideScal = CurPage.PagePara.Matrix.M11;
            if (curSlideScal - 0.2 > this.SlideScal)
            {
                log.Error("又出错了，缩放还是不对，需要再次排查");
                Console.WriteLine("!!!" + CurPage.PagePara.Matrix.M11);
                CurPage.PagePara.Matrix = new Matrix();
                CanvasScal(new Point(this.ActualWidth / 2.0, this.ActualHeight / 2.0), this.SlideScal);
            }
        }

        private TouchOpera Kalman(double scalx, double angle)
        {
            double[] inputdata = new double[2];
            double[] data = new double[2];

            // The filter is created lazily and warmed with the first sample, and it persists
            // across calls until set to null.
            if (kalman == null)
            {
                kalman = this.KalmanReset(new double[] { scalx, angle });
            }
            inputdata[0] = scalx;
            inputdata[1] = angle;
            kalman.GetValue(inputdata, ref data);

            var realsclx = scalx;
            var realData = data[0];
            // If raw and filtered scale lie on opposite sides of 1 and differ by more than 0.1,
            // the filter is re-warmed with the raw sample and run again.
            if ((scalx - 1) * (data[0] - 1) < 0 && Math.Abs(scalx - data[0]) > 0.1)
            {
                ResetKalmanValue(kalman, new double[] { scalx, angle });
                kalman.GetValue(inputdata, ref data);
            }
            else
            {
                // Below 1 both are inverted, so zoom-in and zoom-out are compared on the same
                // ratio scale. For example, raw 0.4 and filtered 0.8 become 2.5 and 1.25, a gap of
                // 1.25, which re-warms the filter.
                if (realsclx < 1)
                {
                    realsclx = 1.0 / realsclx;
                    realData = 1.0 / realData;
                }
                if (Math.Abs(realData - realsclx) > 1)
                {
                    ResetKalmanValue(kalman, new double[] { scalx, angle });
                    kalman.GetValue(inputdata, ref data);
                }
            }

            // The filtered scale is used for both width and height.
            return
            new TouchOpera()
            {
                Size = new Size(data[0], data[0]),
                Roate = data[1]
            };
        }

        private KalmanFacade KalmanReset(double[] values)
        {
            // The filter dimension equals the number of values. Three passes of the same sample
            // settle its output near that sample.
            KalmanFacade kalman = new KalmanFacade(values.Length, null, null);
            double[] kalValues = (double[])values.Clone();

            double[] rors = new double[values.Length];
            //对卡尔曼滤波器预热
            kalman.GetValue(kalValues, ref rors);
            kalman.GetValue(kalValues, ref rors);
            kalman.GetValue(kalValues, ref rors);
            return kalman;
        }

        private void ResetKalmanValue(KalmanFacade kalman, double[] values)
        {
            double[] kalValues = (double[])values.Clone();

            double[] rors = new double[values.Length];
            //对卡尔曼滤波器预热
            for (int i = 0; i < 5; i++)
            {
                kalman.GetValue(kalValues, ref rors);
            }
        }


        #region 漫游


        //处理触笔和伴随鼠标的情况
        private void RoamingDown(int stylusId, Point point)
        {
            log.Info("RoamingDown:" + stylusId);
            DownPoint = point;
            movePoints[stylusId] = point;
            // False marks a pending press: moves are measured, but nothing scrolls until
            // StartRoaming succeeds.
            InRoaming = false;

            if (Keyboard.IsKeyDown(Key.Space) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                this.Cursor = SpaceCursor;
        }

        private void RoamingMove(int stylusId, Point point)
        {
            // Moves without a preceding press are ignored.
            if (InRoaming == null)
            {
                Console.WriteLine("未触发进入画布漫游的Down 动作，此时不需要进行移动判断。");
                return;
            }
            if (InRoaming == false)
            {
                if (!DownPoint.HasValue) DownPoint = point;
                // Each move adds its full displacement from the fixed down point, not the step
                // length. Moving to (4,0) and then (7,0) gives 11, which passes 10 and tries
                // StartRoaming.
                distance += (point - DownPoint.Value).Length;

                if (distance > 10)
                {
                    StartRoaming(point);
                    distance = 0;
                }
            }
            // A contact not seen before re-baselines the gesture, so a second finger does not make
            // the centre jump.
            if (!movePoints.ContainsKey(stylusId))
            {
                StartRoaming(point);
            }
            movePoints[stylusId] = point;
            // When a driving stylus exists, only its moves drive the canvas, except while the
            // motion is still classified stable.
            if (curStylusDrive == null || curStylusDrive.Id == stylusId || curType == (int)OperaType.stable)
            {
                CanvasRoaming();
            }

        }

        private void RoamingUp(int stylusId, Point pt)
        {
            log.Info("RoamingUp:" + stylusId);
            movePoints.Remove(stylusId);
            // Unforced, so the gesture continues while other contacts remain over the canvas.
            this.EndRoming();
            if (Keyboard.IsKeyDown(Key.Space) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                this.Cursor = SpaceCursor;
        }
        #endregion
    }
}
