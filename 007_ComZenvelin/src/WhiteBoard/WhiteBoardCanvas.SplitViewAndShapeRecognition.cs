/*
 * Holds the inking state of each split view, and turns a recognized one-stroke shape into a real
 * canvas shape. SplitViewInfo pairs a split view's InkControl with its pen attributes and eraser.
 * Turning IsEraserMode on hides that control, releases input capture, records the mode in a
 * Constants flag picked by the control's name, and starts a new EraserTool on the enclosing
 * WhiteBoardCanvas. On the WhiteBoardCanvas side, the recognition-end handler removes the freehand
 * path. It then maps the recognized hot points into page space with the inverse page matrix,
 * switches to the pointer tool, adds the matching shape, and reports the operation through
 * GernerMethod.SendDotModel.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.MsgModel;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using log4net;
using RG.WPF.Toolkit.Base;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Com.Zenvelin.WhiteBoard.Utils;
using System.IO;
using Com.Zenvelin.Internal.Event;
using System.Windows.Automation.Peers;
using System.ComponentModel;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.Plugin;
using Newtonsoft.Json;
using Path = System.Windows.Shapes.Path;
using Microsoft.Win32;
using Com.Zenvelin.Internal;
using Rectangle = System.Windows.Shapes.Rectangle;
using ShapeType = Com.Zenvelin.Internal.Ink.ShapeType;

namespace Com.Zenvelin.WhiteBoard {
    /// <summary>
    /// Per-split-view state. SplitInkControl must be set before IsEraserMode or SetConstantsEraser
    /// is used, because both dereference it. DefaultDrawingAttributes must be set before PenSize is
    /// used.
    /// </summary>
    public class SplitViewInfo {
        private InkControl splitInkControl;
        private bool isEraserMode;
        private PenDrawingAttributes defaultDrawingAttributes;
        private EraserTool splitEraser;

        public InkControl SplitInkControl { get => splitInkControl; set => splitInkControl = value; }
        public bool IsEraserMode {
            get => isEraserMode; set {
                isEraserMode = value;
                if (isEraserMode) {
                    // The enclosing WhiteBoardCanvas is what the new eraser is started on. When no
                    // such ancestor exists, eraser mode is still recorded but no eraser runs.
                    WhiteBoardCanvas parent =
                     splitInkControl.TryFindParent<WhiteBoardCanvas>();
                    splitInkControl.Visibility = Visibility.Collapsed;
                    Console.WriteLine("设置splitInkControl.Visibility = Visibility.Collapsed;");
                    // Releasing mouse and stylus capture means later pointer input is no longer
                    // routed to whichever element held the capture.
                    Mouse.Capture(null);
                    Stylus.Capture(null);
                    this.SetConstantsEraser();
                    // Each time eraser mode is switched on, any previous eraser is stopped and
                    // replaced, so at most one EraserTool per split view is kept in SplitEraser.
                    if (SplitEraser != null) {
                        this.SplitEraser.Stop();
                        this.SplitEraser = null;
                    }
                    this.SplitEraser = new EraserTool();
                    // The eraser carries the ink control's name, which ties it to this split view.
                    this.SplitEraser.EraserName = this.splitInkControl.Name;
                    if (parent != null) {
                        this.SplitEraser.Start(parent);
                    } else {
                        Console.WriteLine("parent 为空");
                    }
                } else {
                    // Leaving eraser mode stops the eraser but keeps the reference; it is replaced
                    // the next time eraser mode is switched on.
                    this.SplitEraser?.Stop();
                    splitInkControl.Visibility = Visibility.Visible;
                    this.SetConstantsEraser();
                }
            }
        }

        private void SetConstantsEraser() {
            // Picks the flag by substring, so a name like "ink1" sets only IsSplitInEraser1. A
            // name containing both digits sets both flags, and a name with neither digit sets
            // none.
            if (splitInkControl.Name.Contains("1")) {
                Constants.IsSplitInEraser1 = isEraserMode;
            }
            if (splitInkControl.Name.Contains("2")) {
                Constants.IsSplitInEraser2 = isEraserMode;
            }
        }

        public PenDrawingAttributes DefaultDrawingAttributes { get => defaultDrawingAttributes; set => defaultDrawingAttributes = value; }
        public EraserTool SplitEraser { get => splitEraser; set => splitEraser = value; }
        public StylusDevice InputDevice { get; set; }
        /// <summary>
        /// Converts between a user-facing size level and the stroke width, which is a double. Width
        /// and Height are always set together.
        /// </summary>
        public double PenSize {
            get {
                // Water pens use an offset of 12. For example, width 20 gives (20 - 12) / 2 = 4,
                // and setting 4 gives 4 * 2 + 12 = 20.
                if (this.DefaultDrawingAttributes.PenType == PenType.Water) {
                    return (this.DefaultDrawingAttributes.Width - 12) / 2;
                }
                // Widths 3, 4 and 5 are fixed steps for levels 1, 2 and 3. They are not covered by
                // the general formula below.
                if (this.DefaultDrawingAttributes.Width == 3) {
                    return 1;
                }
                if (this.DefaultDrawingAttributes.Width == 4) {
                    return 2;
                }
                if (this.DefaultDrawingAttributes.Width == 5) {
                    return 3;
                }
                // General case: for example, width 8 gives 8 / 2 + 1 = 5, and setting 5 gives 2 *
                // (5 - 1) = 8. From level 4 up, the setter and getter round-trip.
                return this.DefaultDrawingAttributes.Width / 2 + 1;
            }
            set {
                if (this.DefaultDrawingAttributes.PenType == PenType.Water) {
                    this.DefaultDrawingAttributes.Width = value * 2 + 12;
                    this.DefaultDrawingAttributes.Height = value * 2 + 12;
                } else {
                    if (value == 1) {
                        this.DefaultDrawingAttributes.Width = this.DefaultDrawingAttributes.Height = 3;
                    } else if (value == 2) {
                        this.DefaultDrawingAttributes.Width = this.DefaultDrawingAttributes.Height = 4;
                    } else if (value == 3) {
                        this.DefaultDrawingAttributes.Width = this.DefaultDrawingAttributes.Height = 5;
                    } else {
                        // Levels 1 to 3 are caught above, so this branch runs for level 4 and
                        // higher (4 gives width 6). It also runs for values of zero or less, which
                        // give a width of -2 or smaller.
                        this.DefaultDrawingAttributes.Width = this.DefaultDrawingAttributes.Height = 2 * (value - 1);
                    }
                }
            }
        }
        /// <summary>
        /// 是否是笔点击橡皮
        /// </summary>
        public bool IsStylusClickEraser {
            get;
            set;
        }

        /// <summary>
        /// 触点按下的准备值
        /// </summary>
        public int TouchDownId {
            get {
                return touchDownId;
            }
            set {
                touchDownId = value;
            }
        }
        /// <summary>
        /// 是否为笔嗅探到笔的橡皮
        /// </summary>
        public bool IsEraserInPen { get; set; }
        /// <summary>
        /// 触点按下的准备值
        /// </summary>
        private int touchDownId = -1;

    }

    /// <summary>
    /// WhiteBoardCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoardCanvas : Canvas, IUnTurbo, INotifyPropertyChanged, IDisposable, IPageCanvas {
        #region
        /// <summary>
        /// Bundles three doubles: distance, scallen and roate. ToString prints them as
        /// "(distance,scallen,roate)", and each constructor argument defaults to 0.
        /// </summary>
        struct OperaData {
            public double distance;
            public double scallen;

            public double roate;

            public OperaData(double distance = 0, double scallen = 0, double roate = 0) {
                this.distance = distance;
                this.scallen = scallen;
                this.roate = roate;
            }
            public override string ToString() {
                return string.Format("({0},{1},{2})", distance, scallen, roate);
            }
        }
        #endregion

        #region static funciton

        /// <summary>
        /// Defaults to false. Every change to the value is passed to OnIsSupportTurboChanged.
        /// </summary>
        public static readonly DependencyProperty IsSupportTurboProperty =
           DependencyProperty.Register("IsSupportTurbo", typeof(bool), typeof(WhiteBoardCanvas), new PropertyMetadata(false, OnIsSupportTurboChanged));
        private void inkControl_ShapeRecognizedEndEvent(object sender, EventArgs e) {
            // Runs only when both a freehand path and a recognition result are present. Otherwise
            // the event is ignored and the path stays on the canvas.
            if (this.currentPath != null && this.recognizedShape != null) {
                // Invoke runs the conversion synchronously on the canvas's UI thread, so Children
                // can be changed whichever thread raised the event.
                this.Dispatcher.Invoke(() => {
                    try {
                        // The stroke brush is read before the path is removed, so the new shape
                        // keeps the colour of the hand-drawn stroke.
                        Brush stroke = this.currentPath.Stroke;
                        this.Children.Remove(this.currentPath);

                        List<Point> points = null;
                        // Circles and ellipses take their points from GetEllipseHotPoints; every
                        // other type uses the raw HotPoints.
                        if (this.recognizedShape.Type == ShapeType.Circle || this.recognizedShape.Type == ShapeType.Ellipse) {
                            points = recognizedShape.GetEllipseHotPoints();
                        } else {
                            points = recognizedShape.HotPoints;

                        }
                        // The inverse of the page matrix maps the points back into page
                        // coordinates. For example, with a uniform scale of 2, the point (100,50)
                        // becomes (50,25).
                        if (!CurPage.PagePara.Matrix.IsIdentity) {
                            Matrix matrix = CurPage.PagePara.Matrix;
                            matrix.Invert();
                            for (int i = 0; i < points.Count; i++) {
                                points[i] = matrix.Transform(points[i]);
                            }
                        }
                        if (points == null) {
                            log.Info("一笔画 关键点为空");
                            // This return exits only the dispatched lambda. By this point the
                            // freehand path has already been removed.
                            return;
                        }
                        // The pointer tool is activated before the shape is added, including when
                        // the type turns out to be NONE.
                        this.SetActiveTool("pointer");
                        switch (recognizedShape.Type) {
                            // Each group of shape types maps to one Add method and one
                            // DotOperaType, and each case sends a count of 1.
                            case ShapeType.Right:
                            case ShapeType.Acute:
                            case ShapeType.Obtuse:
                            case ShapeType.Isoceles:
                            case ShapeType.Equilateral:
                                AddTriangle(points, stroke);
                                GernerMethod.SendDotModel(DotOperaType.draw_triangle, 1);
                                break;
                            case ShapeType.Square:
                            case ShapeType.Quadrangle:
                            case ShapeType.Rhomboid:
                            case ShapeType.Parallelogram:
                            case ShapeType.Isosceles:
                            case ShapeType.Rectangle:
                            case ShapeType.Rhombus:
                            case ShapeType.Rectangle2:
                                AddRectangle(points, stroke);
                                GernerMethod.SendDotModel(DotOperaType.draw_rectangle, 1);
                                break;
                            case ShapeType.ConcavePentagon:
                            case ShapeType.Pentagon:
                                AddPentagon(points, stroke);
                                GernerMethod.SendDotModel(DotOperaType.draw_pentagon, 1);
                                break;
                            case ShapeType.Hexagon:
                            case ShapeType.Hexagon2:
                                AddHexagon(points, stroke);
                                GernerMethod.SendDotModel(DotOperaType.draw_hexagon, 1);
                                break;
                            case ShapeType.Heptagon:
                            case ShapeType.Octagon:
                            case ShapeType.Heptagon2:
                            case ShapeType.Star:
                            case ShapeType.Star2:
                            case ShapeType.ConcaveStar:
                            case ShapeType.Star3:
                            case ShapeType.Star4:
                                AddPolygon(points, stroke);
                                GernerMethod.SendDotModel(DotOperaType.draw_polygon, 1);
                                break;
                            case ShapeType.Ellipse:
                                AddEllipse(points, stroke);
                                GernerMethod.SendDotModel(DotOperaType.draw_ellipse, 1);
                                break;
                            case ShapeType.Circle:
                                AddCircle(points, stroke);
                                GernerMethod.SendDotModel(DotOperaType.draw_circle, 1);
                                break;
                            case ShapeType.Linesegment:
                                AddLineSegment(points, stroke);
                                GernerMethod.SendDotModel(DotOperaType.draw_line, 1);
                                break;
                            // NONE adds no shape and sends nothing, yet the freehand path is
                            // already gone and the pointer tool is active.
                            case ShapeType.NONE:
                                break;
                        }
                    } catch (Exception ex) {
                        // Only the stack trace is logged, and the exception is not rethrown, so a
                        // failure leaves the canvas without either the path or the shape.
                        log.Error(ex.StackTrace);
                    }
                });

            }

        }
        #endregion
        /// <summary>
        /// Empty handler: a data context change on the canvas has no effect here.
        /// </summary>
        private void WhiteBoardCanvas_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }
    }
}
