/*
 * Erases ink strokes from a panel with a round cursor whose radius grows with pointer speed. Start
 * binds the tool to a panel, clips the adorner layer to the panel's geometry when one is found and
 * hooks per-frame rendering. MouseDown begins a stroke, and each MouseMove erases the segment from
 * the previous point to the new one. MouseUp and Stop end the stroke. Each erase removes every
 * stroke that was hit and adds back the pieces the eraser left. When an outline is set, only
 * pieces touching it are kept. The mouse methods do nothing until Start has set an owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Com.Zenvelin;
using Com.Zenvelin.Internal;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.Utils;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;

namespace RG.WPF.Chemist.Controls
{
    public class EraserTool
    {
        /// <summary>
        /// These bound the eraser radius. The cursor border is drawn at twice the radius, so its
        /// diameter runs from 42 to 72.
        /// </summary>
        private const double MinSize = 21;
        private const double MaxSize = 36;
        /// <summary>
        /// _curSize is the radius for the current segment and _lastSize the radius used for the
        /// previous one. UpdateCurSize blends between them, and EraserLine widens both by half the
        /// stroke width.
        /// </summary>
        private double _curSize = -1;
        private double _lastSize = MinSize;
        /// <summary>
        /// Only Start reads this, to show the cursor at the minimum radius when a press is already
        /// in progress.
        /// </summary>
        private int _radius = 21;
        private AdornerLayer _adornerLayer;

        private AdornerLayer AdornerLayer
        {
            get
            {
                // The layer is looked up once and cached. UpdateCursor clears the cache when it
                // moves the cursor border into a different owner, so the next read finds that
                // owner's layer.
                if (_adornerLayer == null)
                {
                    _adornerLayer = AdornerLayer.GetAdornerLayer(Owner);
                }

                return _adornerLayer;
            }
        }
        
        /// <summary>
        /// A decaying running total of segment lengths, used to smooth the radius. ResetMouseStatus
        /// leaves it untouched, so it carries over from one stroke to the next.
        /// </summary>
        private double _moveDistance = 0;
        private Point? _downPoint;
        private Border _bdrCursor;
        private Ellipse _ellipseCursor;
        private Geometry _outline;
        private DragDropAdorner _adorner;
        public Panel Owner { get; private set; }
        public bool InErasering { get; private set; } = false;
        public EraserTool()
        {
            _ellipseCursor = new Ellipse()
            {
                Fill = new SolidColorBrush((Color)SR.GetValue("Color.Basic.White")) { Opacity = 0.6 },
                StrokeThickness = 1,
                Stroke = SR.GetValue("Brushes.Brand.Main") as Brush,
                Cursor = Cursors.None
            };

            _bdrCursor = new Border() { Child = _ellipseCursor };
            // Inside a panel, a Z index of -1 draws the border beneath children left at the
            // default of 0, such as the ink lines.
            Panel.SetZIndex(_bdrCursor, -1);
            //初始ui光标装饰器偏移量设到最远处，
            _bdrCursor.Margin = new Thickness(-9999999, -9999999, 0, 0);
        }

        public void Start(Panel panel)
        {
            Owner = panel ?? throw new ArgumentNullException(nameof(panel));
            var window = Window.GetWindow(Owner);
            var pos = Owner.TranslatePoint(new Point(0, 0), window);
            
            // The owner's geometry, when one is obtained, does two jobs. It clips the adorner
            // layer so the cursor is not drawn outside it, and it becomes the outline that
            // surviving fragments must touch.
            if(ElementUtil.TryGetGeometry(Owner,out var geometry))
            {
                AdornerLayer.Clip = geometry;
                _outline = geometry;
            }
            else
            {
                AdornerLayer.Clip = null;
                _outline = null;
            }
            if(Owner!=null) 
            {
                try
                {
                    // If the left button is already down when the tool starts, the cursor appears
                    // at once at the minimum radius. Any exception here falls back to a SizeAll
                    // cursor.
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        UpdateCursor(_radius);
                    }
                }
                catch(Exception)
                {
                    Owner.Cursor = Cursors.SizeAll;
                }
                // Each Start adds one handler and each Stop removes one, so calls should be
                // paired.
                CompositionTarget.Rendering += OnCompositionTargetRendering;
            }
        }

        public void Stop()
        {
            if (Owner != null)
            {
                // This runs before Owner is cleared, because it releases capture on the owner and
                // may need the owner to find the adorner layer.
                ResetMouseStatus();
                AdornerLayer.Clip = null;
                Owner.Cursor = Cursors.Arrow;
                Owner = null;
            }

            CompositionTarget.Rendering -= OnCompositionTargetRendering;
        }


        /// <summary>
        /// Returns false in every case: when the stroke starts, when there is no owner and when
        /// erasing throws. Exceptions are logged, not propagated.
        /// </summary>
        public bool MouseDown(Point point)
        {
            {
                try
                {
                    if (Owner == null)
                    {
                        return false;
                    }
                    InErasering = true;
                    // The radius restarts at MinSize. The down point equals the press point, so
                    // the first erase is a zero-length sweep at the press point.
                    _curSize = MinSize;
                    _downPoint = point;
                    Eraser(point);
                 
                  
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error(ex);

                }
                return false;
            }
        }

        public void MouseMove(Point point)
        {
            if (Owner == null)
            {
                return;
            }

            if (!InErasering)
            {
                return;
            }

            // A missing start point is replaced by the current one, which turns this call into a
            // zero-length erase instead of a null dereference in Eraser.
            if (_downPoint == null)
            {
                _downPoint = point;
            }

            //绘制过程
            Eraser(point);

            // Saving the radius and position after erasing makes the next move sweep from this
            // point, with widths running from this radius to the next.
            _lastSize = _curSize;

            _downPoint = point;
        }

        public void MouseUp(Point point)
        {
            ResetMouseStatus();
        }


        public void SetCurDevice(StylusDevice curDevice)
        {
            // Without an adorner there is no cursor to retarget. Otherwise the start point is
            // reset to the new device's position, so the next segment starts where that device is.
            if (_adorner != null)
            {
                _adorner.InputDevice = curDevice;
                _downPoint = curDevice.GetPosition(Owner);
            }
        }

        private void Eraser(Point point)
        {
            UpdateCurSize(point);

            UpdateCursor(_curSize);

            // The children are copied first because EraserLine removes and adds children during
            // the loop. Fragments added in this pass are not erased again in it, and the type
            // filter skips the cursor border.
            var lines = Owner.Children.OfType<InkLine>().ToList();
            for (var i = 0; i < lines.Count; i++)
            {
                EraserLine(point, lines[i]);
            }
        }

        private void EraserLine(Point point, InkLine line)
        {
            //点的宽度默认为点的Width除以2
            var lastW = _lastSize + 0.5 * line.LineSize;
            var curW = _curSize + 0.5 * line.LineSize;

            // The previous width is passed twice and the current width last. Example: radii 21 and
            // 25 with the default stroke width of 3 give widths 22.5 and 26.5.
            var commandEraser = InkOperation.SubPointForArea(line.StylusPoints, new EraserInfo(_downPoint.Value, point, lastW, lastW, EraserType.Normal, curW), out var isErasered);

            var isOutlined = _outline != null;
            if (isErasered)
            {
                // A hit stroke is replaced by the point collections returned for it. New lines get
                // only points, so they use the shared drawing attributes and build their geometry
                // when first drawn.
                Owner.Children.Remove(line);

                foreach (var stylusPoints in commandEraser)
                {
                    if(!isOutlined || IsContain(stylusPoints,_outline))
                    {
                        var template = new InkLine()
                        {
                            StylusPoints = stylusPoints
                        };

                        Owner.Children.Add(template);
                    }
                }
            }
        }

        private bool IsContain(StylusPointCollection points,Geometry geometry)
        {
            if (geometry == null || points == null || points.Count == 0)
            {
                return false;
            } 

            // The points form an open polyline. Any result other than NotCalculated or Empty
            // counts as contained, so a piece that only crosses the outline is kept along with one
            // fully inside.
            var fig = new PathFigure();
            //自由线域
            fig.StartPoint = points[0].ToPoint();
            var pointCollection = new PointCollection();
            for (var j = 1; j < points.Count; j++)
            {
                pointCollection.Add(points[j].ToPoint());
            }
            fig.Segments.Add(
                        new PolyLineSegment
                        {
                            Points = pointCollection
                        });
            var path = new PathGeometry();
            path.Figures.Add(fig);

            var isContain = geometry.FillContainsWithDetail(path);
           
            if(isContain==IntersectionDetail.NotCalculated || isContain == IntersectionDetail.Empty)
            {
                return false;
            }

            return true;
        }
       
        /// <summary>
        /// 更新可变尺寸大小
        /// </summary>
        /// <param name="point"></param>
        private void UpdateCurSize(Point point)
        {
            //橡皮擦尺寸增长越快，幅度越大
            var ve = point - _downPoint.Value;
            // Example from rest (_lastSize 21, _moveDistance 0): a 10-unit move targets 31, the
            // total becomes 10 and the weight is 1, so the radius is 31. A following 5-unit move
            // raises the total to 15, decays it to 14.25 and targets 26. It then blends to about
            // 0.65*31 + 0.35*26 ≈ 29.2.
            var distance = ve.Length;
            _moveDistance += distance;
            // The target grows linearly with segment length, from MinSize at length 0 to MaxSize
            // (21 + 15) at 15 units or more.
            _curSize = MinSize + (15) * Math.Min(1, distance / (15));

            if (_moveDistance > 0)
            {
                //橡皮擦的尺寸伴随距离总计越大，而越（趋近直线平均速度）
                _moveDistance = Math.Max(_moveDistance * 0.95, distance);
                // _moveDistance is never below the current distance, so the weight stays within
                // 0..1. The result lies between the previous radius and the target, and a long,
                // steady stroke raises the total and damps sudden jumps.
                _curSize = (1 - distance / _moveDistance) * _lastSize + distance / _moveDistance * _curSize;
            }
            else
            {
                // Reached only while no movement has been recorded, that is, while every segment
                // so far had zero length. The blend then uses the fixed InkConstants weights.
                _curSize = _lastSize * InkConstants.PreWeightRatio + _curSize * InkConstants.WeightRatio;
            }

            _curSize = Math.Max(_curSize, MinSize);
            _curSize = Math.Min(_curSize, MaxSize);
        }

        private void UpdateCursor(double size)
        {
            if (Application.Current == null)
            {
                return;
            }

            // Calls from another thread are queued on the UI thread and return at once, so the
            // update happens later.
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { UpdateCursor(size); }));
                return;
            }

            // If the cursor border belongs to another panel, it is moved into the current owner.
            // The cached layer is dropped so it is looked up again for this owner.
            if (_bdrCursor.Parent != Owner)
            {
                if (_bdrCursor.Parent != null)
                {
                    if (_bdrCursor.Parent is Panel panel)
                    {
                        panel.Children.Remove(_bdrCursor);
                    }
                }

                _adornerLayer = null;
                Owner.Children.Add(_bdrCursor);
            }

            // Sizes below MinSize are raised to it.
            size = Math.Max(size, MinSize);

            // The adorner is created once per stroke, because ResetMouseStatus removes it. It is
            // bound to the stylus device current at that moment, and SetCurDevice can retarget it
            // later.
            if (_adorner == null)
            {
                _adorner = new DragDropAdorner(_bdrCursor) { InputDevice = Stylus.CurrentStylusDevice };
                AdornerLayer.Add(_adorner);
            }

            // The border is sized to the diameter; a radius of 29 gives a 58 by 58 box.
            _bdrCursor.Width = size * 2;
            _bdrCursor.Height = size * 2;

            AdornerLayer.Update();
        }

        private void ResetMouseStatus()
        {
            InErasering = false;
            _downPoint = null;

            // Both radii return to MinSize so the next stroke starts small. Removing the adorner
            // makes the next UpdateCursor create a fresh one.
            _lastSize = _curSize = MinSize;

            Owner?.ReleaseMouseCapture();

            if (_adorner != null)
            {
                AdornerLayer.Remove(_adorner);
                _adorner = null;
            }
        }
        /// <summary>
        /// 避免<精细适配>情况下鼠标没有产生事件，那么画框尺寸将不会随鼠标而动;
        ///
        /// the WPF main thread
        /// </summary>
        void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            // Each frame, while erasing with the left button held, the cursor is refreshed at the
            // last computed radius.
            if (InErasering)
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    UpdateCursor(_curSize);
                }
            }
        }
    }
}
