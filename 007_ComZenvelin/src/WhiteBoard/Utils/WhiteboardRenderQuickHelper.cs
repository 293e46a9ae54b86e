/*
 * Speeds up panning and zooming of a whiteboard canvas by rendering the canvas once into a bitmap
 * on a Border, hiding the page's atoms and moving only that Border with a matrix transform while
 * the gesture lasts. Init must run first to store the canvas and read the thresholds from config.
 * Until then IsAtomsQuickRender returns null, and every gesture method except WhiteboardRoamingUp
 * returns at once. WhiteboardDown, WhiteboardRoaming and WhiteboardScrollScale take the snapshot
 * and update its transform from downMatrix. WhiteboardRoamingUp, called directly or by a 500 or
 * 600 ms timer, shows the atoms again and hides or removes the snapshot. The flags isCreatingImage
 * and IsCanvasStopRenderAtoms and the shared timer link these calls across one gesture.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Utils;
using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Visibility = System.Windows.Visibility;

namespace Com.Zenvelin.WhiteBoard.Utils
{
    /// <summary>
    /// 通过绘制看板，提高画布漫游或缩放时的性能，快速渲染，当然，这样会丢失画布上笔迹动画效果
    /// </summary>
    public class WhiteboardRenderQuickHelper
    {
        public static WhiteboardRenderQuickHelper Instance
        {
            get
            {
                // Created on first access with no lock.
                if (instance == null)
                {
                    instance = new WhiteboardRenderQuickHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// 通过绘制看板，提高画布漫游或缩放时的性能，快速渲染，当然，这样会丢失画布上笔迹动画效果，这里初始化的是关闭状态
        /// </summary>
        public void Init(WhiteBoardCanvas boardCanvas)
        {
            this.boardCanvas = boardCanvas;

            // The defaults are: enabled flag 1, a total point limit of 30000 and an atom limit of
            // 500. The config value has the form "flag-points-atoms", for example "1-30000-500".
            int _quickRenderIsStart = 1, _quickRenderAllCount = 30000, _quickRenderAtomsCount = 500;
            bool success = false;
            string renderQuick = GlobalConfig.GetConfigValue("RenderQuickFromConfig", $"{_quickRenderIsStart}-{_quickRenderAllCount}-{_quickRenderAtomsCount}");
            if (!string.IsNullOrEmpty(renderQuick))
            {
                var renderQuicks = renderQuick.Split('-');
                // Anything other than exactly three integer parts falls back to the defaults. For
                // example, "2-100" has only two parts.
                if (renderQuicks.Length == 3 && int.TryParse(renderQuicks[0], out int isStart) && int.TryParse(renderQuicks[1], out int allCount) && int.TryParse(renderQuicks[2], out int atomsCount))
                {
                    quickRenderIsStartFromConfig = isStart;
                    quickRenderAllCountFromConfig = allCount;
                    quickRenderAtomsCountFromConfig = atomsCount;
                    success = true;
                }
            }
            if (!success)
            {
                quickRenderIsStartFromConfig = _quickRenderIsStart;
                quickRenderAllCountFromConfig = _quickRenderAllCount;
                quickRenderAtomsCountFromConfig = _quickRenderAtomsCount;
            }

            LogUtil.Log.Debug($"RenderQuickFromConfig: {quickRenderIsStartFromConfig}-{quickRenderAllCountFromConfig}-{quickRenderAtomsCountFromConfig}");
        }

        /// <summary>
        /// 判断画布是否触发快速渲染（使用渲染图提高画布漫游或缩放时的性能）
        /// </summary>
        public bool? IsAtomsQuickRender
        {
            get
            {
                // A flag of 0 disables the helper. A flag of 1 yields true, which selects the
                // scaled-screenshot path. Any other flag yields false, which selects the plain
                // full-size snapshot path.
                if (quickRenderIsStartFromConfig == 0)
                {
                    return null;
                }
                if (boardCanvas == null ||
                    boardCanvas.CurPage == null ||
                    boardCanvas.CurPage.Atoms == null)
                {
                    return null;
                }
                // The totals are cached and recounted only when the child count changes. Points
                // added to an existing line are not seen until a child is added or removed. The
                // snapshot Border itself counts as one child.
                if (atomsCount != boardCanvas.Children.Count)
                {
                    atomsCount = boardCanvas.Children.Count;
                    atomsAndPointsCount = 0;
                    foreach (UIElement atom in boardCanvas.Children)
                    {
                        // A LineShape atom counts as its number of points. Every other child
                        // counts as one.
                        if (atom is Atom atomTmp &&
                            atomTmp.Shape is LineShape lineTmp)
                        {
                            atomsAndPointsCount += lineTmp.Points.Count;
                        }
                        else
                        {
                            atomsAndPointsCount++;
                        }
                    }
                    LogUtil.Log.Debug($"学科工具和笔迹点位数量：{atomsAndPointsCount}，学科工具和笔迹数量：{atomsCount}");
                }
                // Both limits must hold to skip quick rendering, so exceeding either one triggers
                // it. For example, 200 children whose lines total 40000 points exceed 30000, so
                // with flag 1 the result is true.
                if (atomsAndPointsCount <= quickRenderAllCountFromConfig && atomsCount <= quickRenderAtomsCountFromConfig)
                {
                    return null;
                }
                return quickRenderIsStartFromConfig == 1;
            }
        }

        /// <summary>
        /// 是否使用了快速渲染（使用渲染图提高画布漫游或缩放时的性能）
        /// </summary>
        public bool IsCanvasStopRenderAtoms { get; set; }

        /// <summary>
        /// 触摸按下
        /// </summary>
        public void WhiteboardDown()
        {
            if (IsAtomsQuickRender == null)
            {
                return;
            }
            LogUtil.Log.Debug("漫游卡顿解决-按下");

            if (boardCanvas.TouchesOver.Count() > 0)
            {
                StopScaleTimer();
                // If no move follows within 500 ms, this timer ends the mode. WhiteboardRoaming
                // cancels it through StopScaleTimer.
                roamingScaleTimer = BasicUtil.SetTimers(() =>
                {
                    // System.Timers.Timer callbacks run on a thread-pool thread, and the Border
                    // and atoms are UI elements, so the work is sent to the canvas dispatcher.
                    boardCanvas.Dispatcher.Invoke(() =>
                    {
                        WhiteboardRoamingUp();
                    });
                    StopScaleTimer();
                }, 500, false);
            }

            CreateBorderControlImage();

            // The transform at press time is kept so that the cumulative gesture offsets are
            // applied to it rather than added up on every move.
            downMatrix = borderRender.RenderTransform == null ? Matrix.Identity : borderRender.RenderTransform.Value;
        }
        /// <summary>
        /// 触摸漫游
        /// </summary>
        public void WhiteboardRoaming(double offsetX, double offsetY, double scaleX, double scaleY, double centerX, double centerY)
        {
            if (IsAtomsQuickRender == null)
            {
                return;
            }

            CreateBorderControlImage();
            // Set before the atoms are hidden so that WhiteboardRoamingUp knows it has something
            // to restore.
            IsCanvasStopRenderAtoms = true;
            ShowBorderControl();
            StopScaleTimer();

            // Matrix is a struct, so downMatrix stays unchanged. The translation comes first, then
            // the scale about the center. With the identity matrix, an offset of (10,0) and a
            // scale of 2 at (0,0), the point (5,0) goes to (15,0) and then to (30,0).
            var matrixTmp = downMatrix;
            matrixTmp.Translate(offsetX, offsetY);
            matrixTmp.ScaleAt(scaleX, scaleY, centerX, centerY);
            MatrixTransform translate = new MatrixTransform(matrixTmp);
            borderRender.RenderTransform = translate;
        }
        /// <summary>
        /// 鼠标滚轮漫游和放大
        /// </summary>
        public void WhiteboardScrollScale(double scaleX, double scaleY, double centerX, double centerY)
        {
            if (IsAtomsQuickRender == null)
            {
                return;
            }

            CreateBorderControlImage();
            IsCanvasStopRenderAtoms = true;
            ShowBorderControl();
            StopScaleTimer();

            // Each wheel step restarts this 600 ms timer, so the atoms come back only 600 ms after
            // the last step.
            roamingScaleTimer = BasicUtil.SetTimers(() =>
            {
                boardCanvas.Dispatcher.Invoke(() =>
                {
                    WhiteboardRoamingUp();
                });
                StopScaleTimer();
            }, 600, false);

            // Unlike touch, the scale is reapplied to the current transform, so successive steps
            // compound. Two steps of 1.1 give 1.21.
            downMatrix = borderRender.RenderTransform == null ? Matrix.Identity : borderRender.RenderTransform.Value;
            downMatrix.ScaleAt(scaleX, scaleY, centerX, centerY);

            MatrixTransform translate = new MatrixTransform(downMatrix);
            borderRender.RenderTransform = translate;
        }
        /// <summary>
        /// 缩放时变形临时重置
        /// </summary>
        public void WhiteboardTempReset()
        {
            // Clears the stored press transform, so the next WhiteboardRoaming or
            // WhiteboardScrollScale starts from identity.
            downMatrix = Matrix.Identity;
        }
        /// <summary>
        /// 触摸放开
        /// </summary>
        public void WhiteboardRoamingUp()
        {
            // If no move happened, only the creation flag is reset, so the next press takes a
            // fresh snapshot.
            if (!IsCanvasStopRenderAtoms)
            {
                isCreatingImage = false;
                return;
            }
            LogUtil.Log.Debug("漫游卡顿解决-放开");
            IsCanvasStopRenderAtoms = false;
            isCreatingImage = false;

            WhiteboardTempReset();
            borderRender.RenderTransform = null;
            borderRender.Background = null;
            // Reverses ShowBorderControl by setting each atom dirty and making it visible again.
            foreach (IAtom atom in boardCanvas.CurPage.Atoms)
            {
                atom.Dirty = true;
                atom.Visibility = Visibility.Visible;
            }
            borderRender.Visibility = Visibility.Collapsed;
            // The Border is removed only in the true mode. In the false mode it stays as a
            // collapsed child, so the next snapshot skips resetting its size.
            if (IsAtomsQuickRender == true)
            {
                boardCanvas.Children.Remove(borderRender);
            }
        }
        /// <summary>
        /// 移除变形延迟定时器
        /// </summary>
        private void StopScaleTimer()
        {
            // Stopping and nulling here means at most one delay timer is ever pending.
            roamingScaleTimer?.Stop();
            roamingScaleTimer?.Dispose();
            roamingScaleTimer = null;
        }
        /// <summary>
        /// 创建预难图（背景图）
        /// </summary>
        private void CreateBorderControlImage()
        {
            // The snapshot is taken once per gesture even though each move event calls this
            // method. The flag is cleared only in WhiteboardRoamingUp.
            if (isCreatingImage)
            {
                return;
            }
            isCreatingImage = true;
            if (IsAtomsQuickRender == true)
            {
                //背景：先移除工具栏和画布控件，再截图，以匹配画布大小
                //临时移除橡皮擦工具栏
                for (int i = boardCanvas.ToolCanvas.Children.Count - 1; i >= 0; i--)
                {
                    // Border children tagged "eraser" are passed to AddToolControl with false. The
                    // loop runs from the end so that the indices stay valid if a child leaves the
                    // collection.
                    if (boardCanvas.ToolCanvas.Children[i] is Border tmp &&
                        tmp.Tag != null &&
                        tmp.Tag.ToString() == "eraser")
                    {
                        boardCanvas.AddToolControl(tmp, false);
                    }
                }

                // The descendant bounds cover all content and can be larger than the visible
                // canvas.
                var bounds = VisualTreeHelper.GetDescendantBounds(boardCanvas);
                // If the content is 4000 wide and the canvas is 1000 wide, the scale is 4. The
                // bitmap is then 1000 wide, and the Border is set back to 4000 wide, which
                // stretches the image over it.
                var scale = bounds.Width / boardCanvas.ActualWidth;
                bounds = new Rect(bounds.Left / scale, bounds.Top / scale, bounds.Width / scale, bounds.Height / scale);//缩小画布再截图，避免内存过大
                DrawingVisual visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    // Drawing the canvas through a VisualBrush into the reduced rectangle shrinks
                    // the whole canvas into the bitmap.
                    VisualBrush brush = new VisualBrush(boardCanvas);
                    context.DrawRectangle(brush, null, new Rect(new Point(), bounds.Size));
                }
                RenderTargetBitmap renderTarget = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Pbgra32);
                renderTarget.Render(visual);
                bounds = new Rect(bounds.Left * scale, bounds.Top * scale, bounds.Width * scale, bounds.Height * scale);//恢复大小

                borderRender.Width = bounds.Width;
                borderRender.Height = bounds.Height;
                borderRender.Background = new ImageBrush(renderTarget);

                Matrix mt = Matrix.Identity;
                // The translation places the snapshot where the content starts, which can be at
                // negative coordinates.
                mt.Translate(bounds.Left, bounds.Top);
                borderRender.RenderTransform = new MatrixTransform(mt);
                if (!boardCanvas.Children.Contains(borderRender))
                {
                    boardCanvas.Children.Add(borderRender);
                }
                return;
            }

            // In the false mode the canvas is rendered at its actual size and 96 DPI.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)boardCanvas.ActualWidth, (int)boardCanvas.ActualHeight, 96, 96, PixelFormats.Default);
            rtb.Render(boardCanvas);

            borderRender.Background = new ImageBrush(rtb);
            // Size, margin and transform are reset only when the Border is first added.
            if (!boardCanvas.Children.Contains(borderRender))
            {
                borderRender.RenderTransform = null;
                borderRender.Width = boardCanvas.ActualWidth;
                borderRender.Height = boardCanvas.ActualHeight;
                borderRender.Margin = new Thickness();
                borderRender.BorderThickness = new Thickness();
                boardCanvas.Children.Add(borderRender);
            }
        }
        /// <summary>
        /// 显示预难图（背景图）
        /// </summary>
        private void ShowBorderControl()
        {
            // This early return avoids walking every atom again on each move event.
            if (borderRender.Visibility == Visibility.Visible)
            {
                return;
            }
            borderRender.Visibility = Visibility.Visible;
            // All atoms of the current page are hidden, so only the snapshot is drawn while the
            // canvas moves.
            foreach (IAtom atom in boardCanvas.CurPage.Atoms)
            {
                atom.Dirty = false;
                atom.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Init overwrites these values from config or with the same defaults.
        /// </summary>
        private int quickRenderIsStartFromConfig = 1;
        private int quickRenderAllCountFromConfig = 30000;
        private int quickRenderAtomsCountFromConfig = 500;

        public WhiteboardRenderQuickHelper() { }

        private static WhiteboardRenderQuickHelper instance = null;
        private WhiteBoardCanvas boardCanvas;

        /// <summary>
        /// Cached totals for IsAtomsQuickRender, kept valid by comparing the child count.
        /// </summary>
        private int atomsAndPointsCount = 0, atomsCount = 0;

        /// <summary>
        /// A single snapshot host, reused across gestures and created collapsed.
        /// </summary>
        private Border borderRender = new Border() { Visibility = Visibility.Collapsed };
        private Matrix downMatrix = Matrix.Identity;
        private bool isCreatingImage = false;

        /// <summary>
        /// A new timer is stored here only after StopScaleTimer has cleared the previous one.
        /// </summary>
        private Timer roamingScaleTimer = null;
    }
}
