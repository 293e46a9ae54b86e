/*
 * Hosts a plane-geometry control (line, triangle, right triangle, rectangle, pentagon, hexagon,
 * polygon, circle, ellipse or pie) as a whiteboard atom. It rebuilds the control from saved JSON,
 * pushes its edits to the owner and draws a selection highlight. The static factories normalise
 * the JSON's Type field and correct the shape type from the point count or the corner angles. They
 * also reject point data that is all zeros, then pick the matching card subclass. Init wires the
 * geometry's callbacks so that line atoms joined to the shape through CheckUnion move, scale,
 * mirror and rotate with it. Scale and rotate gestures return snapshots of those lines so that
 * undo and redo can restore them.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Features;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using EventCore;
using Newtonsoft.Json;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class BasePlainGeometryCard : ClassToolBase, IPlainGeometryContainer, ICloneFeature
    {
        /// <summary>
        /// Palette that ColorIndex searches, compared against the string form of the geometry's
        /// line brush; the order sets the index each colour reports.
        /// </summary>
        private static readonly List<string> sBrushes = new List<string>
        {
            "#FFFF5252", "#FFFF8B00", "#FFC4CCD8", "#FF000000", "#FF0D63B4", "#FF6A33A0", "#FF0E6D37", "#FFFFFFFF"
        };

        /// <summary>
        /// 第一次创建 
        /// </summary>
        private readonly bool _isDefaultCreate;

        /// <summary>
        /// 是否需要选中
        /// </summary>
        private readonly bool _isNeedSelected;

        private System.Windows.Point _showPoint;

        /// <summary>
        /// 缩小之后的倍数
        /// </summary>
        private double _scale = 1;

        /// <summary>
        /// Margin added on every side of the bound to build the hit and highlight rectangle in
        /// GetWiddenRect. Scale divides the base value by the page zoom.
        /// </summary>
        private double ScaledWidth { get; set; } = 42;

        /// <summary>
        /// The geometry viewed as a WPF control. Init places it as Content and as ClassToolControl,
        /// and SaveFile, CloudAsync and the hit-test binding receive it.
        /// </summary>
        private System.Windows.Controls.Control _control;

        /// <summary>
        /// One-shot flag read by OnMirrorChangedForAdjustLocation: the union lines are moved only
        /// while it is set, and the handler clears it.
        /// </summary>
        private bool _isMirrorChanged;

        /// <summary>
        /// Centre that OnScaling scales the union lines about. OnScaleStart sets it to the normal
        /// centre, OnMirrorTypeChanged switches it among the four centres, and OnScaleEnd resets it
        /// to (0,0).
        /// </summary>
        private System.Windows.Point _scaleCenter;

        /// <summary>
        /// The four centres below are captured in page coordinates by OnScaleStart as Location plus
        /// the offsets the geometry reports, one per mirror mode.
        /// </summary>
        private System.Windows.Point _normalScaleCenter;

        private System.Windows.Point _horizontalScaleCenter;

        private System.Windows.Point _verticalScaleCenter;

        private System.Windows.Point _hierarichicalScaleCenter;

        /// <summary>
        /// Marker of the current mirror mode. It always points at one of the four ellipses below,
        /// and the previous one is hidden before switching.
        /// </summary>
        private System.Windows.Shapes.Ellipse _ellipse;

        /// <summary>
        /// Markers for the four mirror modes, each created hidden.
        /// </summary>
        private System.Windows.Shapes.Ellipse _normalEllipse = new System.Windows.Shapes.Ellipse
        {
            Width = 5,
            Height = 5,
            Fill = Brushes.Green,
            Visibility = Visibility.Hidden
        };

        private System.Windows.Shapes.Ellipse _horizontalEllipse = new System.Windows.Shapes.Ellipse
        {
            Width = 5,
            Height = 5,
            Fill = Brushes.Blue,
            Visibility = Visibility.Hidden
        };

        private System.Windows.Shapes.Ellipse _verticalEllipse = new System.Windows.Shapes.Ellipse
        {
            Width = 5,
            Height = 5,
            Fill = Brushes.Orange,
            Visibility = Visibility.Hidden
        };

        private System.Windows.Shapes.Ellipse _hierarchicalEllipse = new System.Windows.Shapes.Ellipse
        {
            Width = 5,
            Height = 5,
            Fill = Brushes.Red,
            Visibility = Visibility.Hidden
        };

        /// <summary>
        /// Geometry control this card wraps. Almost every member reads it without a null check, so
        /// Init must have run first.
        /// </summary>
        protected IBasePlainGeometry _geometry;

        #region Prop
        /// <summary>
        /// Pivot received from OnRotateStart and used by OnRotating for the union lines; it is
        /// reset to (0,0) when rotation ends.
        /// </summary>
        private System.Windows.Point _rotateCenter;

        public int ColorIndex
        {
            get
            {
                // IndexOf gives -1 when the brush string is not in sBrushes, so the result is 0
                // for an unknown colour and 1 to 8 for the palette entries in order.
                var index = sBrushes.IndexOf(ColorBrush.ToString()) + 1;


                return index;
            }
        }

        public Brush ColorBrush
        {
            get { return _geometry.LineBrush; }
            set
            {
                // Writes through only on a change, so assigning the same brush does not touch the
                // geometry.
                if (_geometry.LineBrush != value ) {
                    _geometry.LineBrush = value;
                }
            }
        }

        public bool LineStyle
        {
            get { return _geometry.LineStyle; }
            set
            {
                if (_geometry.LineStyle != value)
                {
                    _geometry.LineStyle = value;
                }
            }
        }
        /// <summary>
        /// 缩放比例
        /// </summary>
        public double Scale
        {
            // Page zoom this card was last given. PagePara_ChangeBefore and
            // PagePara_PropertyChanged set it from PagePara.Scal.Width.
            get { return _scale; }
            set
            {
                // Returns early on an equal value, so the geometry and ScaledWidth are only
                // recomputed when the zoom really changes.
                if (_scale == value)
                {
                    return;
                }
                _scale = value;
                // Without a geometry only _scale is stored. Init assigns _geometry before PagePara
                // for this reason, so the first real zoom reaches the control.
                if (_geometry == null)
                {
                    return;
                }

                // The inverse keeps handles and margins the same size on screen. For example, zoom
                // 2 gives the geometry 0.5 and ScaledWidth 42 / 2 = 21.
                _geometry.Scale = 1 / _scale;
                ScaledWidth = 42 / _scale;
            }
        }

        public override bool CanRotate { get; set; } = true;

        /// <summary>
        /// Adds the delete, plain-geometry and clone entries to this atom's menu.
        /// </summary>
        public override MenuType MenuType { get; set; } = MenuType.Delete | MenuType.PlainGeometry | CloneMenuType;
        #endregion

        #region construct and initlizate

        /// <summary>
        /// Bare constructor used by Clone. The public constructors chain to it and then call Init.
        /// </summary>
        private BasePlainGeometryCard()
        {
            InitializeComponent();
            SecondType = ShapeType.plaingeometry;
            // Clears selection when the card leaves the visual tree; see
            // BasePlainGeometryCard_Unloaded.
            Unloaded += BasePlainGeometryCard_Unloaded;
        }

        /// <summary>
        /// Used for a brand-new shape: both flags are set, so Loaded places the card at a random
        /// free spot on the page and selects it.
        /// </summary>
        public BasePlainGeometryCard(BasePlainGeometry geometry, WhiteBoardCanvas owner, PageParameter parameter) : this()
        {
            _isDefaultCreate = true;
            _isNeedSelected = true;
            Init(geometry, owner, parameter);

            // Only this constructor copies deep-colour mode here; SetOwner also copies it from the
            // owner whenever an owner is set.
            if (Owner.IsDeepColorMode)
            {
                geometry.IsDeepColorMode = true;
            }
        }

        /// <summary>
        /// Restores a saved shape: the saved state is applied after Init and Location, and the card
        /// is neither auto-placed nor auto-selected.
        /// </summary>
        public BasePlainGeometryCard(BasePlainGeometry geometry, BasePlainSaveInfo info, WhiteBoardCanvas owner,
            PageParameter parameter, System.Windows.Point location) : this()
        {

            Init(geometry, owner, parameter);

            Location = location;

            geometry.SetSaveInfo(info);
        }

        /// <summary>
        /// Places a shape at a given point without saved state and without selecting it.
        /// </summary>
        public BasePlainGeometryCard(BasePlainGeometry geometry, WhiteBoardCanvas owner, PageParameter parameter, System.Windows.Point location) : this()
        {
            Init(geometry, owner, parameter);

            Location = location;
        }

        /// <summary>
        /// Places a shape at a point with a starting brush and selects it once loaded, but does not
        /// auto-place it.
        /// </summary>
        public BasePlainGeometryCard(BasePlainGeometry geometry, WhiteBoardCanvas owner, PageParameter parameter, System.Windows.Point location, Brush brush) : this()
        {
            _isNeedSelected = true;
            Init(geometry, owner, parameter);

            Location = location;
            geometry.SetDefaultBrush(brush);
        }


        /// <summary>
        /// Any failure, including a malformed Type field in HandleJson, is logged and yields null
        /// instead of throwing.
        /// </summary>
        public static BasePlainSaveInfo GetSaveInfo(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<BasePlainSaveInfo>(HandleJson(json));
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the concrete card for a saved JSON string. The Type value is first normalised to
        /// an integer, the type is corrected from the point data, and null is returned when the
        /// points are all zero or the type has no card.
        /// </summary>
        public static BasePlainGeometryCard Create(string json, WhiteBoardCanvas owner, PageParameter pagePara, Point location)
        {
            json = HandleJson(json);
            BasePlainSaveInfo info = JsonConvert.DeserializeObject<BasePlainSaveInfo>(json);

            switch (info.Type)
            {
                // A Poly with two points is stored as a Line and gets a LineCard.
                case PlainGeometryType.Poly:
                    {
                        if (info.Points?.Count == 2)
                        {
                            info.Type = PlainGeometryType.Line;
                        }
                    }
                    break;
                // A saved right triangle stays one only if some corner, rounded to the nearest
                // degree, is 90. Otherwise it falls back to Poly and becomes a TriangleCard.
                case PlainGeometryType.RightTriangle:
                    {
                        if (info.Points?.Count == 3)
                        {
                            #region
                            // For example, A(0,0), B(4,0), C(0,3) gives A-B = (-4,0) and A-C =
                            // (0,-3); the angle is 90, so the first check passes.
                            var pointA = info.Points[0];
                            var pointB = info.Points[1];
                            var pointC = info.Points[2];

                            var vectorA = pointA - pointB;
                            Vector vector = pointA - pointC;
                            var check1 = Math.Abs(Vector.AngleBetween(vectorA, vector));
                            // Adding 0.5 before the int cast rounds to the nearest degree, so 89.6
                            // counts as 90 while 89.4 does not.
                            if ((int)(check1 + 0.5) != 90)
                            {
                                // Repeats the test at corner B and then at corner C. Each later
                                // test runs only when the earlier corner failed.
                                var VectorB = pointB - pointA;
                                vector = pointB - pointC;
                                var check2 = Math.Abs(Vector.AngleBetween(VectorB, vector));
                                if ((int)(check2 + 0.5) != 90)
                                {
                                    var VectorC = pointC - pointA;
                                    vector = pointC - pointB;
                                    var check3 = Math.Abs(Vector.AngleBetween(VectorC, vector));
                                    if ((int)(check3 + 0.5) != 90)
                                    {
                                        info.Type = PlainGeometryType.Poly;
                                    }
                                }
                            }
                            #endregion

                        }
                    }
                    break;
                // A Rect holding only three points is treated as a right triangle. Being in the
                // same switch, it is not rechecked by the angle test above.
                case PlainGeometryType.Rect:
                    {
                        if (info.Points?.Count == 3)
                        {
                            info.Type = PlainGeometryType.RightTriangle;
                        }
                    }
                    break;
            }

            BasePlainGeometryCard card = null;
            if (info.Type == PlainGeometryType.Pie)
            {
                // Pie data carries extra fields, so it is parsed again as PieSaveInfo from the
                // normalised JSON; the earlier corrections never produce or change Pie.
                info = JsonConvert.DeserializeObject<PieSaveInfo>(json);
            }
            // HasDirtyData is true only when every point is (0,0), and then no card is built and
            // null is returned.
            if (!HasDirtyData(info))
            {
                switch (info.Type)
                {
                    case PlainGeometryType.Line:
                        card = new LineCard(info, owner, pagePara, location);
                        break;
                    case PlainGeometryType.Poly:
                        card = new TriangleCard(info, owner, pagePara, location);
                        break;
                    case PlainGeometryType.RightTriangle:
                        card = new RightTriangleCard(info, owner, pagePara, location);
                        break;
                    case PlainGeometryType.Rect:
                        card = new RectangleCard(info, owner, pagePara, location);
                        break;
                    case PlainGeometryType.Pentagon:
                        card = new PentagonCard(info, owner, pagePara, location);
                        break;
                    case PlainGeometryType.Hexagon:
                        card = new HexagonCard(info, owner, pagePara, location);
                        break;
                    case PlainGeometryType.Circle:
                        card = new CircleCard(info, owner, pagePara, location);
                        break;
                    case PlainGeometryType.Ellipse:
                        card = new EllipseCard(info, owner, pagePara, location);
                        break;
                    case PlainGeometryType.Pie:
                        card = new PieCard(info, owner, pagePara, location);
                        break;
                    case PlainGeometryType.Polygon:
                        card = new PolygonCard(info, owner, pagePara, location);
                        break;
                    // Types with no card also leave card null.
                    default:
                        break;
                }
            }

            return card;
        }

        /// <summary>
        /// Chooses the save-info class from a known type rather than from the JSON. Pie gets
        /// PieSaveInfo, the listed shapes get the base class, and anything else or any parse
        /// failure returns null.
        /// </summary>
        public static BasePlainSaveInfo GetSaveInfo(string json, PlainGeometryType type)
        {
            try
            {
                switch (type)
                {
                    case PlainGeometryType.Line:
                    case PlainGeometryType.Poly:
                    case PlainGeometryType.RightTriangle:
                    case PlainGeometryType.Rect:
                    case PlainGeometryType.Circle:
                    case PlainGeometryType.Polygon:
                    case PlainGeometryType.Pentagon:
                    case PlainGeometryType.Hexagon:
                    case PlainGeometryType.Ellipse:
                        return JsonConvert.DeserializeObject<BasePlainSaveInfo>(HandleJson(json));
                    case PlainGeometryType.Pie:
                        return JsonConvert.DeserializeObject<PieSaveInfo>(HandleJson(json));
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
                Console.WriteLine(ex);
            }

            return null;
        }

        /// <summary>
        /// Rejects only NaN coordinates; infinities pass.
        /// </summary>
        private static bool IsValidPoint(Point point)
        {
            if (double.IsNaN(point.X) || double.IsNaN(point.Y))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reports whether the point list holds nothing but (0,0) entries. Null info, an empty
        /// list, or a NaN point reached before any non-zero point give false.
        /// </summary>
        public static bool HasDirtyData(BasePlainSaveInfo info)
        {
            if (info == null)
            {
                return false;
            }

            if (info.Points == null || info.Points.Count == 0)
            {
                return false;
            }

            bool hasDirtyData = true;
            // The scan stops at the first point that decides the answer. For [(0,0),(3,4)] the
            // second point clears the flag and gives false. For [(0,0),(0,0)] the flag stays true.
            // For [(NaN,1)] it returns false at once.
            foreach (var point in info.Points)
            {
                if (!IsValidPoint(point))
                {
                    return false;
                }

                if (point == default(Point))
                {
                    continue;
                }

                hasDirtyData = false;
                break;
            }

            return hasDirtyData;
        }

        /// <summary>
        /// Rewrites the first "Type": value as a truncated integer so enum parsing accepts it. For
        /// example, "Type":3.0, becomes "Type":3, while the rest is kept unchanged.
        /// </summary>
        private static string HandleJson(string json)
        {
            string type = "\"Type\":";
            // Precondition: the JSON contains "Type": and a comma somewhere after the value. The
            // text between them must parse as an invariant-culture double.
            int index = json.IndexOf(type);
            string head = json.Substring(0, index);
            string rest = json.Substring(index + type.Length);
            int lastIndex = rest.IndexOf(",");
            string tail = rest.Substring(lastIndex);
            string typeText = rest.Substring(0, lastIndex);
            double value = Double.Parse(typeText, System.Globalization.CultureInfo.InvariantCulture);
            // The cast truncates toward zero, so 2.9 becomes 2.
            json = head + type + ((int)value).ToString() + tail;
            return json;
        }

        public bool IsPlainLine()
        {
            return _geometry.Type == PlainGeometryType.Line;
        }

        /// <summary>
        /// Steps back the geometry's own history. The callback restores what the geometry cannot
        /// restore by itself: moving the union lines for a drag, or reloading their snapshot for a
        /// scale or rotate. It then redraws, refreshes selection and publishes the change.
        /// </summary>
        public void Undo()
        {
            _geometry.Undo(o =>
            {
                switch (o.Type)
                {
                    case OperationType.DragGeometry:
                        // New and old are swapped relative to Redo, so the card moves from the new
                        // location back to the old one.
                        UndoRedo_DragGeometry(o.DragGeometry.New.Location, o.DragGeometry.Old.Location);
                        break;
                    case RG.WPF.PlainGeometry.Utils.OperationType.Scale:
                    case RG.WPF.PlainGeometry.Utils.OperationType.Rotate:
                        UndoRedoPostil(o.ChangeControlPoints.Old.AddinObject);
                        break;
                }
                InvalidateVisual();
                Owner.RefleshSeletion();
                // The card's position in the current page is sent as the shape index.
                Upload(Owner.CurPage.IndexOf(this));
            });
        }

        /// <summary>
        /// Mirror of Undo: a drag moves from old to new, and scale or rotate restores the snapshot
        /// taken after the gesture.
        /// </summary>
        public void Redo()
        {
            _geometry.Redo(o =>
            {
                switch (o.Type)
                {
                    case OperationType.DragGeometry:
                        UndoRedo_DragGeometry(o.DragGeometry.Old.Location, o.DragGeometry.New.Location);
                        break;
                    case RG.WPF.PlainGeometry.Utils.OperationType.Scale:
                    case RG.WPF.PlainGeometry.Utils.OperationType.Rotate:
                        UndoRedoPostil(o.ChangeControlPoints.New.AddinObject);
                        break;
                }
                InvalidateVisual();
                Owner.RefleshSeletion();
                Upload(Owner.CurPage.IndexOf(this));
            });
        }
        #endregion

        #region IClassTool Member
        /// <summary>
        /// Hides the geometry's control points; BeforeSaveFile calls this so that they are not
        /// written out.
        /// </summary>
        public void SetDefault()
        {
            _geometry.HidePoints();
        }
        /// <summary>
        /// Shows the control points again, but only for a single selection, so multi-selected
        /// shapes stay without handles.
        /// </summary>
        public void Restore()
        {
            if (IsSelected && !IsMultiSelected)
            {
                _geometry.ShowPoints();
            }
        }

        /// <summary>
        /// Saves the control through SaveFile, then raises the shape-changed event asynchronously
        /// with the card, its owner, the given index and the current page id.
        /// </summary>
        public void Upload(int shapeIndex)
        {
            SaveFile(_control);

            var data = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED, this, _owner) { ShapeIndex = shapeIndex, PageId = Owner.CurPage.Id };
            EventBus.GetInstance().AsycTriggerId(data);
        }

        /// <summary>
        /// Applies an undo or redo record whose atom holds this card's state. A circle and pie pair
        /// is handed to CircleCard. Inner operations replay the geometry's own history. Otherwise
        /// the snapshot card's lines and save info are copied onto this card.
        /// </summary>
        public void ExecuteUndoRedo(MateFiles.Pages.IAtom undoAtom, UndoRedoObject uro, bool isUndo)
        {
            var undoClassTool = undoAtom as BasePlainGeometryCard;

            // Records for other atom kinds are ignored.
            if (undoClassTool == null)
            {
                return;
            }

            // A circle-to-pie conversion is undone or redone by CircleCard in both directions,
            // whichever side this card is on.
            if (this is CircleCard && undoClassTool is PieCard)
            {
                (this as CircleCard).Redo(undoClassTool as PieCard, true);
                return;
            }

            if (this is PieCard && undoClassTool is CircleCard)
            {
                (undoClassTool as CircleCard).Undo(this as PieCard, true);
                return;
            }

            if (uro.IsInnerOperation)
            {
                if (isUndo)
                {
                    Undo();
                }
                else
                {
                    Redo();
                }
            }
            else
            {
                // Union lines are matched by Id. A line missing on either side, or a non-line
                // atom, is skipped rather than added or removed.
                foreach (IAtom otherItem in undoClassTool.UnionAtoms)
                {
                    if (otherItem == null)
                    {
                        continue;
                    }
                    LineShape otherLine = otherItem.Shape as LineShape;
                    if (otherLine == null)
                    {
                        continue;
                    }
                    IAtom thisItem = UnionAtoms.Find(x =>
                    {
                        return x.Id == otherItem.Id;
                    });
                    if (thisItem == null)
                    {
                        continue;
                    }
                    LineShape thisLine = thisItem.Shape as LineShape;

                    if (thisLine != null)
                    {
                        // Copies the points, size and location of the snapshot line. Dirty and
                        // UpdateGeometry then rebuild its drawing before the redraw.
                        thisLine.StylusPoints = otherLine.StylusPoints.Clone();
                        thisLine.Width = otherLine.Width;
                        thisLine.Height = otherLine.Height;
                        thisLine.Location = otherLine.Location;
                        thisLine.Dirty = true;
                        thisLine.UpdateGeometry();

                        thisItem.InvalidateVisual();
                    }
                }

                // Restores the shape from the snapshot's save info and location. The rotation and
                // transform are then cleared, since the saved geometry itself carries the shape's
                // state.
                Geometry.SetSaveInfo(undoClassTool.Info as BasePlainSaveInfo);
                Location = undoClassTool.Location;
                Rotate = 0;
                ScaleMatrix = Matrix.Identity;
            }
        }
        #endregion

        /// <summary>
        /// Binds the card to a geometry control and subscribes to every geometry callback. It must
        /// run before any other member is used, and it ends by choosing the clone behaviour from
        /// the geometry type.
        /// </summary>
        private void Init(IBasePlainGeometry geometry, WhiteBoardCanvas owner, PageParameter parameter)
        {
            _geometry = geometry;
            _control = geometry as System.Windows.Controls.Control;

            Owner = owner;
            Content = _control;
            ClassToolControl = _control;

            // Assigned after _geometry so that PagePara_ChangeBefore can push the current zoom
            // into the geometry through Scale.
            PagePara = parameter;

            if (Owner != null)
            {
                // The shared resize grip is drawn on the owner's tool canvas.
                SizeGrip.Instance.Owner = Owner.ToolCanvas;
            }

            #region 图形基本事件
            // While the user drags a handle, the card and its line atoms are raised to z-index 10
            // so that they draw above other atoms, and the board selection is cleared.
            geometry.OnOperating += (sender, e) =>
            {
                SetValue(Panel.ZIndexProperty, 10);
                foreach (var item in UnionAtoms)
                {
                    if (item.Shape is LineShape)
                    {
                        Panel.SetZIndex(item as UIElement, 10);
                    }
                }
                Owner.CleanSelect();
            };

            // Once the gesture ends the card selects itself without another sync, because
            // OnModified has already sent the change.
            geometry.OnOperated += (sender, e) =>
            {
                Select(false, true);
            };

            geometry.OnRelease += (sender, e) =>
            {
                Owner.CleanSelect();
            };

            // Applies a move offset that the geometry reports.
            geometry.AdjustLocationAction = p =>
            {
                // In Line mode the offset is converted by the page scale before it moves the card
                // and each union line. Other modes move only the card's Location.
                if (geometry.Mode == PlainGeometryMode.Line)
                {
                    p = new Point(p.X / PagePara.Scal.Height, p.Y / PagePara.Scal.Width);
                    Location = new Point(Location.X + p.X, Location.Y + p.Y);
                    foreach (var atom in UnionAtoms)
                    {
                        LineShape line = atom.Shape as LineShape;
                        if (line != null)
                        {
                            line.MoveTo(p.X, p.Y);
                            atom.Dirty = true;
                            // The lines' cached hit geometry is dropped so that selection tests
                            // use the new position; the scale, mirror and rotate handlers do the
                            // same.
                            line.UpdateGeometry();//重新设置几何图形
                            line.ClickGeometry = null;//清空原线条选择区                                     
                            atom.InvalidateVisual();
                        }
                    }
                }
                else
                {
                    Console.WriteLine($"{Location} {p} {Location.X + p.X} {Location.Y + p.Y}");
                    Location = new Point(Location.X + p.X, Location.Y + p.Y);
                }
                InvalidateVisual();
            };
            // Each finished geometry step is sent to the cloud and the owner's comments are
            // updated. A position adjustment on an unselected card also clears the board
            // selection.
            geometry.OnModified = step =>
            {
                //传送修改
                CloudAsync(_control, true, true, true);
                Owner.UpdateComments(this, 113L);
                if (step.Type == OperationType.AdjustLocation)
                {
                    if (!IsSelected)
                        Owner.CleanSelect();
                }
            };

            // Captures the four possible scale centres in page coordinates. It starts in normal
            // mode and returns a snapshot of the union lines for the undo record.
            geometry.OnScaleStart = (offset, horizontalOffset, verticalOffset, hierarchicalOffset) =>
            {
                _normalScaleCenter = Location + offset;
                _horizontalScaleCenter = Location + horizontalOffset;
                _verticalScaleCenter = Location + verticalOffset;
                _hierarichicalScaleCenter = Location + hierarchicalOffset;
                _scaleCenter = _normalScaleCenter;
                _ellipse = _normalEllipse;
                return LogUnionAtoms();
            };
            // Clears the centre, hides the current marker and returns the post-gesture snapshot of
            // the union lines.
            geometry.OnScaleEnd = () =>
            {
                _scaleCenter = default(Point);
                _ellipse.Visibility = Visibility.Hidden;
                return LogUnionAtoms();
            };
            // Scales every union line about the centre of the current mirror mode. Each line keeps
            // its own CurrentAngle, so rotated lines scale along their own axes.
            geometry.OnScaling = (scaleX, scaleY) =>
            {
                foreach (var atom in UnionAtoms)
                {
                    LineShape line = atom.Shape as LineShape;
                    if (line != null)
                    {
                        line.Scale(scaleX, scaleY, _scaleCenter, _scaleCenter, default(Vector), line.CurrentAngle, true);
                        atom.Dirty = true;
                        line.UpdateGeometry();
                        line.ClickGeometry = null;
                        atom.InvalidateVisual();
                    }
                }
            };

            // Switches the marker and the scale centre to the new mirror mode. The union lines are
            // then flipped by the given factors about the mirror centre, which the geometry
            // reports in its own coordinates and which adding Location converts to page
            // coordinates.
            geometry.OnMirrorTypeChanged = (mirrorType, mirrorX, mirrorY, mirrorCenter) =>
            {
                _ellipse.Visibility = Visibility.Hidden;
                switch (mirrorType)
                {
                    case MirrorType.Horizonte:
                        _ellipse = _horizontalEllipse;
                        _scaleCenter = _horizontalScaleCenter;
                        break;
                    case MirrorType.Vertical:
                        _ellipse = _verticalEllipse;
                        _scaleCenter = _verticalScaleCenter;
                        break;
                    case MirrorType.Hierarchical:
                        _ellipse = _hierarchicalEllipse;
                        _scaleCenter = _hierarichicalScaleCenter;
                        break;
                    case MirrorType.Normal:
                    default:
                        _ellipse = _normalEllipse;
                        _scaleCenter = _normalScaleCenter;
                        break;
                }
                Point mirrorCenterInParent = new Vector(mirrorCenter.X, mirrorCenter.Y) + Location;

                foreach (var atom in UnionAtoms)
                {
                    LineShape line = atom.Shape as LineShape;
                    if (line != null)
                    {
                        line.Scale(mirrorX, mirrorY, mirrorCenterInParent, mirrorCenterInParent, default(Vector), line.CurrentAngle, true);
                        atom.Dirty = true;
                        line.UpdateGeometry();
                        line.ClickGeometry = null;
                        atom.InvalidateVisual();
                    }
                }
            };
            // Moves the union lines by the geometry's offset, at most once after each time
            // _isMirrorChanged is set.
            geometry.OnMirrorChangedForAdjustLocation = offset =>
            {
                if (_isMirrorChanged)
                {
                    _isMirrorChanged = false;

                    foreach (var atom in UnionAtoms)
                    {
                        LineShape line = atom.Shape as LineShape;
                        if (line != null)
                        {
                            line.MoveTo(offset.X, offset.Y);
                            atom.Dirty = true;
                            line.UpdateGeometry();
                            line.ClickGeometry = null;
                            atom.InvalidateVisual();
                        }
                    }
                }
            };
            // Stores the pivot for OnRotating and returns the union-line snapshot taken before the
            // rotation.
            geometry.OnRotateStart = rotateCenter =>
            {
                _rotateCenter = rotateCenter;
                return LogUnionAtoms();
            };
            // Rotates each union line about the stored pivot, at unit scale. The target angle
            // passed is angle plus that line's CurrentAngle.
            geometry.OnRotating = angle =>
            {
                foreach (var atom in UnionAtoms)
                {
                    LineShape line = atom.Shape as LineShape;
                    if (line != null)
                    {
                        Console.WriteLine($"OnRotating: {angle} {angle + line.CurrentAngle}");
                        line.Scale(1, 1, _rotateCenter, _rotateCenter, default(Vector), angle + line.CurrentAngle, true);
                        atom.Dirty = true;
                        line.UpdateGeometry();
                        line.ClickGeometry = null;
                        atom.InvalidateVisual();
                    }
                }
            };
            // Clears the pivot and returns the snapshot taken after the rotation.
            geometry.OnRotateEnd = () =>
            {
                _rotateCenter = default(Point);
                return LogUnionAtoms();
            };
            #endregion

            // Runs last, after _geometry is set, because the clone choice depends on the geometry
            // type.
            DetectCloneType();
            // Deferred to Loaded because placement needs ActualWidth and ActualHeight.
            Loaded += BasePlainGeometryCard_Loaded;
        }
        /// <summary>
        /// Snapshots the joined line atoms as a map from atom Id to a cloned LineShape, which
        /// UndoRedoPostil later reads back. It returns null when there are no union atoms.
        /// Dictionary.Add throws if two atoms share an Id.
        /// </summary>
        private object LogUnionAtoms()
        {
            if (UnionAtoms?.Count > 0)
            {
                var data = new Dictionary<string, object>();
                foreach (var item in UnionAtoms)
                {
                    LineShape shape = item.Shape as LineShape;
                    if (shape != null)
                    {
                        // The hit geometry is cleared before cloning, so the snapshot carries no
                        // cached hit area.
                        shape.ClickGeometry = null;
                        data.Add(item.Id, shape.Clone());
                    }
                }
                return data;
            }
            return null;
        }

        /// <summary>
        /// Makes this card the owner's selected atom and refreshes the selection visuals. It sends
        /// the control to the cloud first only when needToSync is true.
        /// </summary>
        private void Select(bool needToSync = true, bool isInnerOperating = true)
        {
            if (needToSync)
            {
                CloudAsync(_control, true, isInnerOperating, true);
            }

            Owner.SelectAtom = this;
            Owner.RefleshSeletion();
        }

        /// <summary>
        /// Places a new card at a random spot on the visible page. The size passed is the on-screen
        /// size (actual size times the page matrix scale), and a Line gets an extra argument. The
        /// result is mapped back to page coordinates through the inverse matrix.
        /// </summary>
        private void SetCenter()
        {
            Point point;
            if (_geometry.Type == PlainGeometryType.Line)
            {
                point = Owner.GetRandomLocation(ActualWidth * PagePara.Matrix.M11, ActualHeight * PagePara.Matrix.M22, 0.05f, 0.1f);
            }
            else
            {
                point = Owner.GetRandomLocation(ActualWidth * PagePara.Matrix.M11, ActualHeight * PagePara.Matrix.M22, 0.05f);
            }

            point = PagePara.MatrixInvert.Transform(point);
            Location = point;
            SizeGrip.Instance.UpdateLayout();
        }

        /// <summary>
        /// Sets the card's Location and shifts the union lines by the difference between the two
        /// points, keeping the current rotation.
        /// </summary>
        private void UndoRedo_DragGeometry(Point oldLocation, Point newLocation)
        {
            Location = newLocation;
            Translate(newLocation - oldLocation, 1, Bound.Center(), Bound.Center(), 5, Rotate);
            Owner.UpdateComments(this, 113L);
        }

        /// <summary>
        /// Restores the union lines from a snapshot made by LogUnionAtoms, copying points, line
        /// size and angle by Id. Anything that is not a Dictionary&lt;string, object&gt; is
        /// ignored.
        /// </summary>
        private void UndoRedoPostil(object snapshot)
        {
            if (snapshot is Dictionary<string, object>)
            {
                Dictionary<string, object> data = snapshot as Dictionary<string, object>;
                foreach (var key in data.Keys)
                {
                    var atom = UnionAtoms.First(a => { return a.Id == key; });
                    if (atom != null)
                    {
                        LineShape line = atom.Shape as LineShape;
                        if (line != null)
                        {
                            LineShape shape = data[key] as LineShape;
                            if (shape != null)
                            {
                                line.StylusPoints = shape.StylusPoints.Clone();
                                line.LineSize = shape.LineSize;
                                line.CurrentAngle = shape.CurrentAngle;
                                atom.Dirty = true;
                                atom.Shape.UpdateGeometry();

                                atom.InvalidateVisual();
                            }
                        }
                    }
                }
                Owner.UpdateComments(this, 113L);
            }
        }

        /// <summary>
        /// Unsubscribes first, so placement and selection happen only on the first load even if the
        /// card is reloaded.
        /// </summary>
        private void BasePlainGeometryCard_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= BasePlainGeometryCard_Loaded;
            if (_isDefaultCreate)
            {
                SetCenter();
                InvalidateVisual();
            }

            if (_isNeedSelected)
            {
                Select(false, false);
            }
        }

        /// <summary>
        /// Drops the selection when the card is removed, so the board does not keep showing handles
        /// for a detached shape.
        /// </summary>
        private void BasePlainGeometryCard_Unloaded(object sender, RoutedEventArgs e)
        {
            if (IsSelected)
            {
                IsSelected = false;
                Owner.RefleshSeletion();
            }
        }

        /// <summary>
        /// Follows zoom changes: only Matrix changes on the current PagePara update Scale, and
        /// events from an older parameter object are ignored.
        /// </summary>
        private void PagePara_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!sender.Equals(PagePara))
            {
                return;
            }

            if (e.PropertyName == nameof(PagePara.Matrix))
            {
                Scale = PagePara.Scal.Width;
            }
        }

        /// <summary>
        /// NaN signals that no geometry is bound yet. The width comes from the geometry's bound,
        /// not from the layout size.
        /// </summary>
        protected override double GetRealWidth()
        {
            if (_geometry != null)
            {
                return _geometry.Bound.Width;
            }

            return double.NaN;
        }

        protected override double GetRealHeight()
        {
            if (_geometry != null)
            {
                return _geometry.Bound.Height;
            }

            return double.NaN;
        }

        protected override string GetId()
        {
            return _geometry.Id;
        }

        /// <summary>
        /// Save info is produced by the geometry on each call, so it always reflects the current
        /// state, or null when no geometry is bound.
        /// </summary>
        protected override object GetInfo()
        {
            return _geometry?.GetSaveInfo();
        }

        /// <summary>
        /// Two cards count as equal when their Info serialises to the same JSON text.
        /// </summary>
        protected override bool Compare(ClassToolBase classTool)
        {
            var newJson = JsonConvert.SerializeObject(classTool.Info);
            var oldJson = JsonConvert.SerializeObject(Info);

            return newJson == oldJson;
        }

        /// <summary>
        /// Points the geometry at the new owner and its deep-colour mode. It binds the control's
        /// hit testing to the owner's IsPointer, so the shape only takes input while the pointer
        /// tool is active.
        /// </summary>
        protected override void SetOwner(bool inSet = true)
        {
            if (_geometry == null)
            {
                LogUtil.Log.Debug("BasePlainGeometryCard.SetOwner: geometry is null!!!");
            }
            else
            {
                _geometry.Container = _owner;
                _geometry.IsDeepColorMode = _owner.IsDeepColorMode;
            }

            _control.SetBinding(IsHitTestVisibleProperty, new System.Windows.Data.Binding(nameof(WhiteBoardCanvas.IsPointer))
            {
                Source = _owner,
            });
            SizeGrip.Instance.Owner = _owner.ToolCanvas;
        }

        /// <summary>
        /// Applies incoming save info unless it is null or equal to the stored _info. The isLocal
        /// and isRedoUndo flags are not read here.
        /// </summary>
        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            if (info == null)
            {
                return;
            }

            if (info.Equals(_info))
            {
                return;
            }

            _geometry.SetSaveInfo(info as BasePlainSaveInfo);
        }

        /// <summary>
        /// Keeps the geometry's Location equal to the card's after every move.
        /// </summary>
        protected override void Location_ChangeAfter(System.Windows.Point value)
        {
            base.Location_ChangeAfter(value);

            if (_geometry != null)
            {
                _geometry.Location = value;
            }
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old page parameter to the new one, so
        /// only the current one drives zoom, and applies the new zoom at once.
        /// </summary>
        protected override void PagePara_ChangeBefore(PageParameter field, PageParameter value)
        {
            if (field != null)
            {
                field.PropertyChanged -= PagePara_PropertyChanged;
            }

            if (value != null)
            {
                Scale = value.Scal.Width;
                value.PropertyChanged += PagePara_PropertyChanged;
            }
        }

        /// <summary>
        /// Mirrors selection into the geometry and syncs the grip's matrix with the page. A card
        /// being deselected drops back to z-index 0 only when no gesture is running, so a dragged
        /// shape stays on top until it is released.
        /// </summary>
        protected override void OnIsSelectedChanged(bool isSelected)
        {
            SizeGrip.Instance.Matrix = PagePara.Matrix;
            _geometry.IsSelected = isSelected;

            if (isSelected)
            {
                ChangeZIndex(10);
            }
            else
            {
                if (!_geometry.IsOperating)
                {
                    ChangeZIndex(0);
                }
            }
        }

        /// <summary>
        /// Hides the handles before saving; AfterSaveFile shows them again through Restore.
        /// </summary>
        protected override object BeforeSaveFile()
        {
            SetDefault();
            return null;
        }

        protected override void AfterSaveFile(object param)
        {
            Restore();
        }

        /// <summary>
        /// The card's location combined with the geometry's size; a zero-size rect at Location is
        /// returned while no geometry is bound.
        /// </summary>
        public override Rect Bound
        {
            get
            {
                if (_geometry == null)
                {
                    return new Rect(Location, new Size(0, 0));
                }

                return new Rect(Location, _geometry.Bound.Size);
            }
        }

        /// <summary>
        /// Stored modulo 360 with the sign kept, so 450 becomes 90 and -30 stays -30.
        /// </summary>
        public override double Rotate
        {
            get
            {
                return AtomAttr.ShapeTransform.Rotate;
            }
            set
            {
                AtomAttr.ShapeTransform.Rotate = value % 360;
            }
        }

        /// <summary>
        /// The getter also updates the stored matrix: an identity matrix with a non-zero angle is
        /// replaced by a rotation about the bound's centre, and any matrix is reset when the angle
        /// is 0.
        /// </summary>
        public override Matrix ScaleMatrix
        {
            get
            {


                // For example, Rotate 90 with a bound of (10,10,20,20) builds RotateAt(90, 20,
                // 20). A matrix that is already non-identity is returned as stored, even if Rotate
                // changed since.
                if (AtomAttr.ShapeTransform.Matrix.IsIdentity && Rotate != 0)
                {
                    var newMatrix = Matrix.Identity;
                    if (!Bound.IsEmpty)
                    {
                        var center = Bound.Center();
                        newMatrix.RotateAt(Rotate, center.X, center.Y);
                    }
                    else
                    {
                        // With an empty bound there is no centre, so the rotation is about the
                        // origin.
                        newMatrix.Rotate(Rotate);
                    }

                    AtomAttr.ShapeTransform.Matrix = newMatrix;
                }
                else if (!AtomAttr.ShapeTransform.Matrix.IsIdentity && Rotate == 0)
                {
                    AtomAttr.ShapeTransform.Matrix = Matrix.Identity;
                }
                return AtomAttr.ShapeTransform.Matrix;
            }
            set
            {
                AtomAttr.ShapeTransform.Matrix = value;
            }
        }

        /// <summary>
        /// Copies the card's placement, transform and current save info into a bare card. Each
        /// union atom is cloned with its original Id, so undo records can match lines by Id. No
        /// geometry control is attached to the copy.
        /// </summary>
        public override IBaseAtom Clone()
        {
            BasePlainGeometryCard card = new BasePlainGeometryCard()
            {
                Location = Location,
                PagePara = PagePara,
                EditType = EditType,
                RealWidth = RealWidth,
                RealHeight = RealHeight,
                Rotate = Rotate,
                Shape = Shape,
                ClassToolControl = ClassToolControl,
                Info = Geometry?.GetSaveInfo(),
            };
            card.UnionAtoms = new List<MateFiles.Pages.IAtom>();
            foreach (var a in UnionAtoms)
            {
                MateFiles.Pages.IAtom atom = a.Clone() as MateFiles.Pages.IAtom;
                atom.Id = a.Id;
                card.UnionAtoms.Add(atom);
            }

            return card;
        }

        /// <summary>
        /// Moves and resizes the card to fit newRect. Despite their names, oldLocation holds the
        /// target position and oldCenter the current Location. Nothing happens before the card is
        /// loaded or for Rect.Empty.
        /// </summary>
        public override void MoveTo(Rect newRect, int index = 0)
        {
            if (!IsLoaded || newRect == Rect.Empty)
            {
                return;
            }

            Point oldLocation = newRect.Location;
            Point oldCenter = Location;
            Point center = newRect.Center();

            Vector distance = oldLocation - Location;
            // Location is updated before the size checks, so a NaN-sized target still moves the
            // card.
            Location = oldLocation;

            if (double.IsNaN(newRect.Width) || double.IsNaN(newRect.Height))
            {
                return;
            }
            // The factor is found from the widths and, when that is NaN or 0, from the heights.
            // For example, a 100-wide bound and a 150-wide target give 1.5, while a zero-width
            // vertical line uses the height ratio instead.
            double scale = newRect.Width / Bound.Width;
            if (double.IsNaN(scale) || scale == 0)
            {
                scale = newRect.Height / Bound.Height;
            }

            if (double.IsNaN(scale) || scale == 0)
            {
                return;
            }

            // The geometry is shifted and scaled by the same distance and factor, and Translate
            // carries the union lines along about the old and new centres.
            Geometry.MoveTo(distance);
            Geometry.ScaleTo(scale);
            Translate(distance, scale, oldCenter, center, index, Rotate);
        }

        /// <summary>
        /// Folds the rotation into the geometry itself. It saves the angle, clears the card's
        /// rotation, matrix and render transform, then rotates the geometry by the saved angle
        /// before the base refresh.
        /// </summary>
        public override void RefleshOpera()
        {
            double rotateOld = Rotate;
            Rotate = 0;
            ScaleMatrix = Matrix.Identity;
            RenderTransform = System.Windows.Media.Transform.Identity;
            Geometry.RotateTo(rotateOld);
            base.RefleshOpera();
        }

        /// <summary>
        /// Multi-selection state lives on the geometry, and Restore reads it to decide whether to
        /// show handles.
        /// </summary>
        public override bool IsMultiSelected
        {
            get { return _geometry.IsMultiSelected; }
            set { _geometry.IsMultiSelected = value; }
        }

        public override bool IsMouseDownBeforSelect { get; set; }

        /// <summary>
        /// Only swaps between black and white. Targeting white needs the current line brush to be
        /// black, and any other target needs it to be white. Otherwise it logs and returns false.
        /// </summary>
        public override bool ChangeColor(Color color)
        {
            BasePlainSaveInfo info = Info as BasePlainSaveInfo;

            SolidColorBrush brush = new SolidColorBrush(color);

            string needChangeColor = color == Colors.White ? Colors.Black.ToString() : Colors.White.ToString();

            if (info?.LineBrush != needChangeColor)
            {
                LogUtil.Log.InfoFormat("info.LineBrush ！= needChangeColor ,{0}, {1}",
                                       info?.LineBrush.ToString(), needChangeColor);
                return false;
            }
            _geometry.SetDefaultBrush(brush);
            return true;
        }

        /// <summary>
        /// Joins a line atom to this shape when its geometry overlaps any of the shape's outlines,
        /// so that later gestures carry it along. Every result except Empty counts, and an atom
        /// already joined by Id is not added twice but still returns true.
        /// </summary>
        public override bool CheckUnion(IAtom atom)
        {
            LineShape shape = atom.Shape as LineShape;
            if (shape != null)
            {
                IEnumerable<Geometry> outlines = _geometry.Outlines;
                // Returns false when the geometry has no outlines to test against.
                if (outlines == null)
                {
                    return false;
                }
                foreach (var outline in outlines)
                {
                    IntersectionDetail intersectionDetail = outline.FillContainsWithDetail(shape.Geometry);

                    switch (intersectionDetail)
                    {
                        case IntersectionDetail.NotCalculated:
                        case IntersectionDetail.FullyInside:
                        case IntersectionDetail.FullyContains:
                        case IntersectionDetail.Intersects:
                            if (UnionAtoms.Find(p => { return p.Id == atom.Id; }) == null)
                            {
                                AddLineAtom(atom);
                            }
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Grows the bound by ScaledWidth on each side. The inner form is in the card's own
        /// coordinates, starting at the origin, for drawing; the outer form is at Location in page
        /// coordinates, for hit tests. For example, a 100x50 bound with ScaledWidth 21 gives a
        /// 142x92 rect starting at (-21,-21).
        /// </summary>
        private Rect GetWiddenRect(bool inner = false)
        {
            Point point;
            if (inner)
            {
                point = new Point(-ScaledWidth, -ScaledWidth);
            }
            else
            {
                point = new Point(Location.X - ScaledWidth, Location.Y - ScaledWidth);
            }
            Size size = new Size(Bound.Width + 2 * ScaledWidth, Bound.Height + 2 * ScaledWidth);
            return new Rect(point, size);
        }

        /// <summary>
        /// The widened rect is transformed by ScaleMatrix so that rotation is taken into account.
        /// Any overlap at all with the selection rectangle selects the card.
        /// </summary>
        public override bool HasMultisSelect(Rect rect)
        {
            RectangleGeometry geo = new RectangleGeometry();
            geo.Rect = GetWiddenRect();
            geo.Transform = new MatrixTransform(ScaleMatrix);
            RectangleGeometry rectGeo = new RectangleGeometry(rect);
            IntersectionDetail interDetail = rectGeo.FillContainsWithDetail(geo);
            return !(interDetail == IntersectionDetail.Empty);
        }

        /// <summary>
        /// Tests an arbitrary selection shape against the untransformed widened rect. With isFill
        /// the rect must fall inside that shape's fill; otherwise that shape's outline must touch
        /// it.
        /// </summary>
        public override bool HasMultisSelect(Geometry geometry, bool isFill = false)
        {
            RectangleGeometry rectGeo = new RectangleGeometry(GetWiddenRect());
            IntersectionDetail interDetail;
            if (isFill)
            {
                interDetail = rectGeo.FillContainsWithDetail(geometry);
            }
            else
            {
                interDetail = geometry.StrokeContainsWithDetail(new Pen(), rectGeo);
            }

            return !(interDetail == IntersectionDetail.Empty);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Refreshes the atom's state on every render, before the selection check.
            Update();

            if (!IsSelected)
            {
                return;
            }

            // The dashed highlight is drawn only for a selected, highlighted card, around the
            // inner widened rect.
            if (IsHighlight)
            {
                var highlightPen = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC933")), 2);
                highlightPen.DashStyle = new DashStyle(new List<double> { 2, 2 }, 0);
                // Dividing by the page zoom keeps the border about one unit thick on screen at any
                // zoom; this replaces the width given to the constructor.
                highlightPen.Thickness = 1d / PagePara.Scal.Width;
                drawingContext.DrawRoundedRectangle(null, highlightPen, GetWiddenRect(true), 0, 0);
            }
        }

        /// <summary>
        /// Position among the owner's children, or -1 without an owner.
        /// </summary>
        public int Index
        {
            get
            {
                if (Owner == null)
                {
                    return -1;
                }

                return Owner.Children.IndexOf(this);
            }
        }

        public Matrix Matrix
        {
            get
            {
                return PagePara.Matrix;
            }
        }

        public IBasePlainGeometry Geometry
        {
            get { return _geometry; }
        }

        /// <summary>
        /// Bound of the owner's selected atom, or a zero rect at (0,0) when there is no owner or no
        /// selection.
        /// </summary>
        public Rect TargetBound
        {
            get
            {
                if (Owner != null && Owner.SelectAtom != null)
                {
                    return Owner.SelectAtom.Bound;
                }
                return new Rect();
            }
        }

        /// <summary>
        /// Set by DetectCloneType to match the geometry type; it stays null for a type with no
        /// card.
        /// </summary>
        public DotOperaType? DotType { get; private set; }

        #region 点击(钢笔)操作

        /// <summary>
        /// Ignores srcAtom and builds a new card of the same type at location, using the current
        /// save info without its Id.
        /// </summary>
        public IAtom Clone(IAtom srcAtom, Point location)
        {
            return cloneFunc(location);
        }

        private Func<Point, IAtom> cloneFunc;

        /// <summary>
        /// Chooses DotType and the clone factory from the geometry type. The factories read Info
        /// each time they run, so a clone takes the shape's state at that moment, and unknown types
        /// clone to null.
        /// </summary>
        private void DetectCloneType()
        {
            switch (_geometry.Type)
            {
                case PlainGeometryType.Line:
                    DotType = DotOperaType.ADD_PLAIN_LINE;
                    cloneFunc = p => { return new LineCard((Info as BasePlainSaveInfo).CloneWithOutID(), Owner, PagePara, p); };
                    break;
                case PlainGeometryType.Poly:
                    DotType = DotOperaType.ADD_PLAIN_TRIANGLE;
                    cloneFunc = p => { return new TriangleCard((Info as BasePlainSaveInfo).CloneWithOutID(), Owner, PagePara, p); };
                    break;
                case PlainGeometryType.RightTriangle:
                    DotType = DotOperaType.ADD_PLAIN_RECTANGLETRIANGLE;
                    cloneFunc = p => { return new RightTriangleCard((Info as BasePlainSaveInfo).CloneWithOutID(), Owner, PagePara, p); };
                    break;
                case PlainGeometryType.Rect:
                    DotType = DotOperaType.ADD_PLAIN_QUADRANGLE;
                    cloneFunc = p => { return new RectangleCard((Info as BasePlainSaveInfo).CloneWithOutID(), Owner, PagePara, p); };
                    break;
                case PlainGeometryType.Pentagon:
                    DotType = DotOperaType.ADD_PLAIN_PENTAGON;
                    cloneFunc = p => { return new PentagonCard((Info as BasePlainSaveInfo).CloneWithOutID(), Owner, PagePara, p); };
                    break;
                case PlainGeometryType.Hexagon:
                    DotType = DotOperaType.ADD_PLAIN_HEXAGON;
                    cloneFunc = p => { return new HexagonCard((Info as BasePlainSaveInfo).CloneWithOutID(), Owner, PagePara, p); };
                    break;
                case PlainGeometryType.Ellipse:
                    DotType = DotOperaType.ADD_PLAIN_ELLIPSE;
                    cloneFunc = p => { return new EllipseCard((Info as BasePlainSaveInfo).CloneWithOutID(), Owner, PagePara, p); };
                    break;
                case PlainGeometryType.Circle:
                    DotType = DotOperaType.ADD_PLAIN_CIRCLE;
                    cloneFunc = p => { return new CircleCard((Info as BasePlainSaveInfo).CloneWithOutID(), Owner, PagePara, p); };
                    break;
                case PlainGeometryType.Pie:
                    DotType = DotOperaType.ADD_PLAIN_FAN;
                    cloneFunc = p => { return new PieCard((Info as BasePlainSaveInfo).CloneWithOutID(), Owner, PagePara, p); };
                    break;
                case PlainGeometryType.Polygon:
                    DotType = DotOperaType.ADD_PLAIN_POLYGON;
                    cloneFunc = p => { return new PolygonCard((Info as BasePlainSaveInfo).CloneWithOutID(), Owner, PagePara, p); };
                    break;
                default:
                    cloneFunc = p => { return null; };
                    break;
            }
        }
        #endregion
    }
}
