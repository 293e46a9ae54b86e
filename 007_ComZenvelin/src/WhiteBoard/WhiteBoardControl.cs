/*
 * Code-behind for the whiteboard toolbar and its context menus. It takes a WhiteBoardCanvas as its
 * DataContext, either through the constructor or through Init, and forwards button, popup and
 * stylus events to that canvas. It also keeps the context-menu buttons in step with the canvas's
 * current SelectAtom. Canvas PropertyChanged notifications for MenuType and ShowAtomMenu drive
 * UpdateMenu and the sub-menu popups, and each selection handler casts SelectAtom to the card or
 * shape type it acts on and does nothing when the cast fails. Window-level PreviewMouseDown,
 * Activated and Deactivated handlers are attached in Loaded and removed in Unloaded; they close
 * popups and clear the selection when the user clicks elsewhere. Side jobs include a timed
 * update-tip check, an Office licence check, download state for the math board button, page
 * turning with a short click lockout, and storyboards that slide the toolbar away and back.
 */
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.Extensions;
using static Com.Zenvelin.Internal.InkControl;
using Com.Zenvelin.Login;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UIControls;
using Com.Zenvelin.WhiteBoard.Utils;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.Utils;
using EventCore;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RG.WPF.Chemist;
using RG.WPF.English;
using RG.WPF.Math.Controls;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.Toolkit;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.Helper;
using ThreadTask = System.Threading.Tasks.Task;
using Size = System.Windows.Size;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.Component;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// WhiteBoardControl.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoardControl : UserControl
    {
        ILog log = LogManager.GetLogger("WhiteBoardControl");
        /// <summary>
        /// Together with LastAddTextPoint, remembers the page that received the last text box from
        /// InsertText; when the current page id differs, the cascade of new text positions starts
        /// over from the centre.
        /// </summary>
        public string LastSlidePageId = string.Empty;  //PPT第几页添加文本框
        /// <summary>
        /// Canvas-space point of the last text box added by InsertText; default(Point) means no
        /// text has been placed yet, and later additions on the same page shift it by 32,32.
        /// </summary>
        public Point LastAddTextPoint;
        /// <summary>
        /// Invoked by BtnWhiteBoardClick with the owner window captured in Loaded, which is null
        /// before Loaded runs and after Unloaded.
        /// </summary>
        public Action<Window> OpenWhiteBoardAction;

        private Style popupTopStyle;
        private Style popupBottomStyle;
        private Brush grayBrush;
        /// <summary>
        /// Assigned in HideSubMenu so that it ends up holding the canvas's current selection.
        /// </summary>
        private object lastAtom;
        /// <summary>
        /// Repeating timer created in Init that calls CheckVersion on the UI thread; once
        /// checkTimes reaches 10 it is stopped and set to null.
        /// </summary>
        private System.Timers.Timer showUpdateTipTimer;
        /// <summary>
        /// Canvas taken from DataContext in DataContextChanged and read again in Deactivated;
        /// nearly every handler dereferences it without a null check, so they assume a canvas has
        /// been set.
        /// </summary>
        private WhiteBoardCanvas boardCanvas;
        /// <summary>
        /// Optional navigation target; the PageCanvas property falls back to boardCanvas while this
        /// is null.
        /// </summary>
        private IPageCanvas pageCanvas;
        /// <summary>
        /// Host window found in Loaded; its mouse and activation events are hooked there and
        /// unhooked in Unloaded, which also resets this to null.
        /// </summary>
        private Window owner;
        /// <summary>
        /// Built once in Loaded to hold the page list and the split line inside thumbsThums;
        /// PopupOpen compares the popup content with this instance to tell that the page list is
        /// showing.
        /// </summary>
        private Grid contentGrid = new Grid();
        private PageListControl pageList = new PageListControl();
        private System.Windows.Shapes.Rectangle pageSplitLine = new System.Windows.Shapes.Rectangle();
        private OnlineDownloadHelper onlineDownloadHelper = new OnlineDownloadHelper();
        /// <summary>
        /// Name of the last control that passed the early-return filter in SetToolsClick.
        /// </summary>
        private string lastToolBtn = "";

        private static Application Application
        {
            get
            {
                return System.Windows.Application.Current;
            }
        }

        /// <summary>
        /// Hooks lifecycle events and the geometry and physics sub-panels' callbacks; the canvas
        /// arrives later through DataContext, so nothing here touches boardCanvas.
        /// </summary>
        public WhiteBoardControl()
        {
            InitializeComponent();
            this.DataContextChanged += WhiteBoardControl_DataContextChanged;
            this.Loaded += WhiteBoardControl_Loaded;
            this.Unloaded += WhiteBoardControl_Unloaded;
            this.IsVisibleChanged += WhiteBoardControl_IsVisibleChanged;
            Tools_GeometryTools.ReturnClickEvent += Tools_GeometryTools_ReturnButtonClick;
            Tools_PhysicsTools.ReturnClickEvent += Tools_PhysicsTools_ReturnButtonClick;
            Tools_PhysicsTools.LineToolClickEvent += btnphysicslinetool_click;
            Tools_PhysicsTools.FlatToolClickEvent += btnPhysicsFlatThrowTool_Click;
        }

        public WhiteBoardControl(WhiteBoardCanvas whiteBoard) : this()
        {
            // Setting DataContext raises DataContextChanged, which fills boardCanvas and
            // subscribes to its PropertyChanged.
            DataContext = whiteBoard;
        }

        /// <summary>
        /// Lazily looks up and caches the popup style. TryFindResource yields null when the key is
        /// missing, and a null result is not cached, so the lookup repeats on the next get until
        /// the resource exists.
        /// </summary>
        private Style PopupTopStyle
        {
            get
            {
                if (this.popupTopStyle == null)
                {
                    this.popupTopStyle = (Style)Application.TryFindResource("RG.ContentControl.PopupContent.Top.Big");
                }

                return this.popupTopStyle;
            }
        }

        /// <summary>
        /// Cached the same way as PopupTopStyle; PopStyleChange_PopupOpened applies this style when
        /// a popup is flipped above its anchor.
        /// </summary>
        private Style PopupBottomStyle
        {
            get
            {
                if (this.popupBottomStyle == null)
                {
                    this.popupBottomStyle = (Style)Application.TryFindResource("RG.ContentControl.PopupContent.Bottom.Big");
                }

                return this.popupBottomStyle;
            }
        }

        /// <summary>
        /// Cached brush used instead of the eighth colour button's own background to tint the
        /// line-style buttons.
        /// </summary>
        private Brush GrayBrush
        {
            get
            {
                if (this.grayBrush == null)
                {
                    this.grayBrush = (Brush)Application.TryFindResource("Brushes.Border.03");
                }

                return this.grayBrush;
            }
        }

        /// <summary>
        /// Called when the canvas's MenuType changes. None and CanAll close every stay-open
        /// sub-popup; any other value re-reads the selected atom's state into the menu buttons.
        /// </summary>
        private void UpdateMenu()
        {
            if (boardCanvas.MenuType == MenuType.None ||
                boardCanvas.MenuType == MenuType.CanAll)
            {
                HideSubMenu();
                return;
            }
            //显示菜单
            UpdateMenuStatus();
        }



        /// <summary>
        /// Clears the text radio button whenever a text colour is picked.
        /// </summary>
        private void TextColorClick(object sender, RoutedEventArgs e)
        {
            rbText.IsChecked = false;
        }

        /// <summary>
        /// For text atoms only, the canvas is first told about TextColor; then the shared
        /// bookkeeping in PopupOpen and the above/below flip in PopStyleChange_PopupOpened run.
        /// </summary>
        private void PopTextColor_PopupOpen(object sender, EventArgs e)
        {
            Console.WriteLine($"{BasicUtil.GetCurTime()}: PopTextColor_PopupOpen");
            Atom atom = boardCanvas.SelectAtom as Atom;

            if (atom != null && atom.Shape is Com.Zenvelin.MateFiles.Texts.Text)
            {
                boardCanvas.SetPropretyChanged(boardCanvas, "TextColor");
            }

            PopupOpen(sender, e);
            PopStyleChange_PopupOpened(sender, e);
        }

        /// <summary>
        /// Runs the shared geometry open handling, then chooses the horizontal offset by card type:
        /// -65 for a CircleCard and -123 for any other selection.
        /// </summary>
        private void PopupPlainGeometry_PopupOpened(object sender, EventArgs e)
        {
            PopGeometry_PopupOpened(sender, e);
            Popup popup = sender as Popup;

            if (popup != null)
            {
                if (boardCanvas.SelectAtom is CircleCard)
                {
                    popup.HorizontalOffset = -65.0D;
                    return;
                }

                popup.HorizontalOffset = -123.0D;
            }
        }

        /// <summary>
        /// Shared open handling for geometry popups: PopupOpen records the current popup, and
        /// PopStyleChange_PopupOpened may flip it above its anchor.
        /// </summary>
        private void PopGeometry_PopupOpened(object sender, EventArgs e)
        {
            PopupOpen(sender, e);
            PopStyleChange_PopupOpened(sender, e);
        }

        /// <summary>
        /// Places the solid-geometry colour popup below the fill button when it fits on screen, and
        /// otherwise pins it near the bottom of the screen. Window rectangles are read through
        /// Win32 because each popup is hosted in its own HwndSource.
        /// </summary>
        private void PopGeometryColor_PopupOpened(object sender, EventArgs e)
        {
            PopupOpen(sender, e);
            Popup popup = sender as Popup;

            if (popup != null)
            {
                ContentControl content = popup.Child as ContentControl;

                if (content != null)
                {
                    ControlsHelper.SetShowAdor(content, true);

                    if (ControlsExtension.TryFindPopupRoot(content, out DependencyObject obj))
                    {
                        // Height of the popup's visual root, used below so the popup can sit flush
                        // with the bottom of the primary screen.
                        double heightOfPopRoot = (obj as FrameworkElement).ActualHeight;
                        double screenHeight = SystemParameters.PrimaryScreenHeight;

                        NativeMethods.GetWindowRect((PresentationSource.FromVisual(content) as HwndSource).Handle, out LRect pptRect);
                        //获取"填充"的坐标
                        NativeMethods.GetWindowRect((PresentationSource.FromVisual(popAtom.Child) as HwndSource).Handle, out LRect fillRect);
                        // Height of the colour popup's own window. For example, with a screen
                        // height of 1080, a menu height of 200 and the fill popup's bottom at 900,
                        // the check gives 900 + 5 + 200 = 1105, which does not fit, so the else
                        // branch runs.
                        int heightOfmenu = pptRect.Bottom - pptRect.Top;
                        // The popup fits below the fill button with a 5-pixel gap, so it is
                        // anchored there with fixed offsets.
                        if (fillRect.Bottom + 5 + heightOfmenu < DpiUtil.ScreenSize.Height)
                        {
                            popSolidGeometryColor.PlacementTarget = rb3DFill;
                            popSolidGeometryColor.HorizontalOffset = -114;
                            popSolidGeometryColor.VerticalOffset = 5;
                            popSolidGeometryColor.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                        }
                        else
                        {
                            // When the vertical centre of the fill popup lies lower than the
                            // screen height minus the menu height, the adornment is switched off.
                            double middlePosY = (fillRect.Bottom + fillRect.Top) / 2;
                            if (middlePosY > DpiUtil.ScreenSize.Height - heightOfmenu)
                            {
                                ControlsHelper.SetShowAdor(content, false);
                            }

                            // Without a placement target, Relative placement positions the popup
                            // against the screen origin, so the offsets below act as screen
                            // coordinates.
                            popSolidGeometryColor.PlacementTarget = null;
                            popSolidGeometryColor.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                            bool showMoreBtn = false;
                            // Clears the MoreBtnOneModel bit from the menu type and compares what
                            // is left with that bit's own value; a smaller remainder shifts the
                            // popup 116 pixels left.
                            if ((boardCanvas.MenuType & ~MenuType.MoreBtnOneModel) < MenuType.MoreBtnOneModel)
                            {
                                showMoreBtn = true;
                            }
                            popSolidGeometryColor.HorizontalOffset = showMoreBtn ? -116 : 0;
                            // Puts the popup root's bottom edge on the bottom of the primary
                            // screen; for example, 1080 - 300 places a 300-high root at y = 780.
                            popSolidGeometryColor.VerticalOffset = screenHeight - heightOfPopRoot;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flips a popup above its anchor when the atom popup's window top is lower than this
        /// popup's top. The match requires the content's Tag to be a FrameworkElement.
        /// PopStyleChange_PopupClosed undoes the flip so the next open starts below again.
        /// </summary>
        private void PopStyleChange_PopupOpened(object sender, EventArgs e)
        {
            Popup popup = sender as Popup;

            if (popup != null)
            {
                ContentControl content = popup.Child as ContentControl;

                if (content != null && content.Tag is FrameworkElement root)
                {
                    //获取"填充"Rect
                    NativeMethods.GetWindowRect((PresentationSource.FromVisual(popup.Child) as HwndSource).Handle, out LRect rect1);

                    //获取popAtom Rect
                    NativeMethods.GetWindowRect((PresentationSource.FromVisual(popAtom.Child) as HwndSource).Handle, out LRect rect2);
                    log.Debug($"Calculator Popup Location==> RECT1:{rect1.Top} ***** RECT2:{rect2.Top} ***** VerticalOffset:{popAtom.VerticalOffset}");
                    // rect1 belongs to this popup's window and rect2 to popAtom's window; a larger
                    // Top value means lower on screen.
                    if (rect2.Top > rect1.Top)
                    {
                        popup.VerticalOffset = -5;
                        popup.Placement = PlacementMode.Top;
                        content.Style = this.PopupBottomStyle;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the default below-anchor placement, the +5 offset and the top style after a
        /// flipped popup closes; popups still placed at Bottom are left untouched.
        /// </summary>
        private void PopStyleChange_PopupClosed(object sender, EventArgs e)
        {
            Popup popup = sender as Popup;

            if (popup != null && popup.Placement != PlacementMode.Bottom)
            {
                ContentControl content = popup.Child as ContentControl;

                if (content != null)
                {
                    popup.VerticalOffset = 5;
                    popup.Placement = PlacementMode.Bottom;
                    content.Style = this.PopupTopStyle;
                }
            }
        }

        /// <summary>
        /// Only a solid (3D) geometry card reacts; any other selection is ignored.
        /// </summary>
        private void BtnGeometryRandomFill_Click(object sender, RoutedEventArgs e)
        {
            BaseSolidGeometryCard card = boardCanvas.SelectAtom as BaseSolidGeometryCard;

            if (card != null)
            {
                card.RandomFill();
            }
        }

        /// <summary>
        /// The check box is forced on before the math card expands, so its state matches the
        /// expansion.
        /// </summary>
        private void BtnCanOpen_Click(object sender, RoutedEventArgs e)
        {
            MathCardWindow math = boardCanvas.SelectAtom as MathCardWindow;

            if (math != null)
            {
                cbCanOpen.IsChecked = true;
                math.OnExpandButtonClick(sender, e);
            }
        }

        /// <summary>
        /// Only clicks that come from a Button close the stay-open geometry and line-colour popups;
        /// other menu items leave them open.
        /// </summary>
        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                this.CloseStayOpenedPopup();
                return;
            }
        }

        /// <summary>
        /// Toggles the line-colour popup, but only when the selection is a line shape or a
        /// multi-selection.
        /// </summary>
        private void BtnColorful_Click(object sender, RoutedEventArgs e)
        {
            IAtom atom;

            if ((atom = boardCanvas.SelectAtom) != null)
            {
                if (atom.Shape is LineShape || boardCanvas.SelectAtom is MultiAtoms)
                {
                    if (popLineShapeColor.IsOpen)
                    {
                        popLineShapeColor.IsOpen = false;
                        return;
                    }
                    popLineShapeColor.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Applies the clicked swatch's colour to the selected line shapes. A multi-selection is
        /// handled here with its own batched undo entry and one shape-changed event per line. A
        /// single selection goes through UpdateAtom and only when the colour actually differs.
        /// </summary>
        private void BtnLineShapeColor_Click(object sender, RoutedEventArgs e)
        {
            ShapesEventData eventData = new ShapesEventData(boardCanvas) { PageId = boardCanvas.CurPage.Id };
            // One batch entry holds every per-atom update, so a single undo reverts the colour
            // change on all lines.
            UndoRedoList undoRedoList = new UndoRedoList() { EActionType = ActionType.batch };
            MultiAtoms multiAtoms = boardCanvas.SelectAtom as MultiAtoms;

            if (multiAtoms != null)
            {
                Control ctrl = e.Source as Control;

                if (ctrl != null)
                {
                    SolidColorBrush brush = ctrl.Background as SolidColorBrush;

                    if (brush != null)
                    {
                        // Atoms in the multi-selection whose shape is not a LineShape are skipped
                        // and add nothing to the undo batch or the event list.
                        foreach (IAtom atom1 in multiAtoms.MultiAtom)
                        {
                            System.Windows.Media.Color color = brush.Color;
                            LineShape lineShape = atom1.Shape as LineShape;

                            if (lineShape != null)
                            {
                                // The clone taken before the colour change and the clone taken
                                // after it form the undo and redo states of this atom.
                                UndoRedoObject uro = boardCanvas.CreateUndoObject(atom1, ActionType.update, false);
                                uro.OUndoRedoData.OBeforeObject = atom1.Clone();

                                if (lineShape is HighLightPenWritingShape)
                                {
                                    // Highlighter strokes keep a fixed translucency instead of the
                                    // swatch's alpha: 256 × 0.6 = 153.6 rounds to 154, so alpha
                                    // becomes 255 - 154 = 101.
                                    int a = Convert.ToInt32(256 * 0.6);
                                    color.A = (byte)(255 - a); //PenWriting半透明
                                }

                                lineShape.LineColor = color;
                                atom1.Dirty = true;
                                atom1.InvalidateVisual();
                                uro.OUndoRedoData.OAfterObject = atom1.Clone();
                                undoRedoList.Add(uro);

                                ShapeEventData shapeEventData = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED, atom1, boardCanvas, null)
                                {
                                    ShapeIndex = boardCanvas.CurPage.IndexOf(atom1),
                                    PageId = boardCanvas.CurPage.Id
                                };
                                eventData.Add(shapeEventData);
                            }
                        }

                        // The undo batch is pushed and the event raised only when at least one
                        // line changed, so a selection without lines leaves the undo history
                        // unchanged.
                        if (eventData.Count > 0)
                        {
                            boardCanvas.PushNewUro2UndoList(undoRedoList);
                            EventBus.GetInstance().AsycTriggerId(eventData);
                        }
                        // The usage event is sent once per click for a brush-backed swatch,
                        // whether or not any line changed; its type depends on
                        // GlobalConfig.IsScreen.
                        GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.ObjectColor_GuideLine_PapaerClass_Click : DotOperaType.ObjectColor_GuideLine_DIYClass_Click, 1);
                        return;
                    }
                }
                return;
            }

            // Single selection: only an atom whose shape is a LineShape is recoloured.
            IAtom boardCanvasSelectAtom = boardCanvas.SelectAtom;

            if (boardCanvasSelectAtom != null)
            {
                LineShape lineShape1 = boardCanvasSelectAtom.Shape as LineShape;

                if (lineShape1 != null)
                {
                    Control ctrl = e.Source as Control;

                    if (ctrl != null)
                    {
                        SolidColorBrush brush = ctrl.Background as SolidColorBrush;

                        // Clicking the colour the line already has does nothing, so no undo entry
                        // is recorded.
                        if (brush != null && lineShape1.LineColor != brush.Color)
                        {
                            GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.ObjectColor_GuideLine_PapaerClass_Click : DotOperaType.ObjectColor_GuideLine_DIYClass_Click, 1);
                            var color = brush.Color;

                            if (lineShape1 is HighLightPenWritingShape)
                            {
                                int a = Convert.ToInt32(256 * 0.6);
                                color.A = (byte)(255 - a); //PenWriting半透明
                            }

                            lineShape1.LineColor = color;
                            boardCanvasSelectAtom.Dirty = true;
                            boardCanvasSelectAtom.InvalidateVisual();
                            // UpdateAtom receives the update action for the already recoloured
                            // atom; the multi-selection branch instead builds its undo entry by
                            // hand.
                            boardCanvas.UpdateAtom(boardCanvasSelectAtom, ActionType.update, null, false, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reflects a line colour in the two swatch rows. An empty string, as a mixed
        /// multi-selection may produce, leaves no swatch selected.
        /// </summary>
        private void UpdateMenuStatus_LineShape_Color(string color)
        {
            // Checking and then unchecking this radio button clears any other checked swatch in
            // its group, so no stale selection survives when nothing matches.
            rb2DLineColor1.IsChecked = true;
            rb2DLineColor1.IsChecked = false;

            if (string.IsNullOrEmpty(color))
            {
                return;
            }

            // Matching compares text: a SolidColorBrush prints the same #AARRGGBB string as
            // Color.ToString, so only exact ARGB matches count. The first row is searched before
            // the second, and the first match wins.
            foreach (RadioButton button1 in stpLineColors1.Children)
            {
                if (button1 != null && button1.Background.ToString() == color)
                {
                    button1.IsChecked = true;
                    return;
                }
            }

            foreach (RadioButton button2 in stpLineColors2.Children)
            {
                if (button2 != null && button2.Background.ToString() == color)
                {
                    button2.IsChecked = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Converts a selected circle card to its pie form; other selections are ignored.
        /// </summary>
        private void BtnCanPie_Click(object sender, RoutedEventArgs e)
        {
            CircleCard circleCard = boardCanvas.SelectAtom as CircleCard;

            if (circleCard != null)
            {
                circleCard.SwitchToPie(true);
            }
        }

        /// <summary>
        /// The swatch's Tag carries its colour index. Index 8 tints the solid and dotted line
        /// buttons with GrayBrush instead of the swatch's own background, matching
        /// UpdatePopupStatus_PlainGeometry.
        /// </summary>
        private void Btn2DGeometryColor_Click(object sender, RoutedEventArgs e)
        {
            BasePlainGeometryCard card = boardCanvas.SelectAtom as BasePlainGeometryCard;

            if (card != null)
            {
                Control ctrl = e.Source as Control;

                if (ctrl != null && int.TryParse(ctrl.Tag.ToString(), out int colorIndex))
                {
                    card.ColorBrush = ctrl.Background as SolidColorBrush;
                    Brush brush = ctrl.Background;
                    if (colorIndex == 8)
                    {
                        brush = GrayBrush;
                    }

                    rb2DLine.Foreground = rb2DDottedLine.Foreground = brush;

                }
            }
        }

        /// <summary>
        /// The button's Tag is parsed as a bool, where "True" selects a dotted outline and "False"
        /// a solid one.
        /// </summary>
        private void Btn2DGeometryLine_Click(object sender, RoutedEventArgs e)
        {
            BasePlainGeometryCard card = boardCanvas.SelectAtom as BasePlainGeometryCard;

            if (card != null)
            {
                Control ctrl = e.Source as Control;

                if (ctrl != null && bool.TryParse(ctrl.Tag.ToString(), out bool isDottedLine))
                {
                    card.LineStyle = isDottedLine;
                }
            }
        }

        /// <summary>
        /// Toggles the plain-geometry colour popup for 2D cards only.
        /// </summary>
        private void Btn2DLine_Click(object sender, RoutedEventArgs e)
        {
            if (boardCanvas.SelectAtom is BasePlainGeometryCard)
            {
                if (this.popPlainGeometryColor.IsOpen)
                {
                    this.popPlainGeometryColor.IsOpen = false;
                    return;
                }

                this.popPlainGeometryColor.IsOpen = true;
            }
        }

        /// <summary>
        /// Toggles stretch mode on a 3D card. Handling the preview event stops the radio button's
        /// own click handling from changing the check state set here, and the capture the button
        /// took on mouse down is released first.
        /// </summary>
        private void Btn3DStretch_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            rb3DStretch.ReleaseMouseCapture();
            BaseSolidGeometryCard card = boardCanvas.SelectAtom as BaseSolidGeometryCard;

            if (card != null)
            {
                if (card.IsStretchMode)
                {
                    rb3DStretch.IsChecked = false;
                    card.SetMode_Default();
                }
                else
                {
                    rb3DStretch.IsChecked = true;
                    card.SetMode_Stretch();
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Same toggle pattern as stretch, for rotate mode.
        /// </summary>
        private void Btn3DRotate_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            rb3DRotate.ReleaseMouseCapture();
            BaseSolidGeometryCard card = boardCanvas.SelectAtom as BaseSolidGeometryCard;

            if (card != null)
            {
                if (card.IsRotateMode)
                {
                    rb3DRotate.IsChecked = false;
                    card.SetMode_Default();
                }
                else
                {
                    rb3DRotate.IsChecked = true;
                    card.SetMode_Rotate();
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// The swatch's Tag is parsed as the index passed to SetBrush; a non-numeric Tag is
        /// ignored.
        /// </summary>
        private void BtnGeometryColor_Click(object sender, RoutedEventArgs e)
        {
            BaseSolidGeometryCard card = boardCanvas.SelectAtom as BaseSolidGeometryCard;

            if (card != null)
            {
                Control ctrl = e.Source as Control;

                if (ctrl != null && int.TryParse(ctrl.Tag.ToString(), out int index))
                {
                    card.SetBrush(index);
                }
            }
        }

        /// <summary>
        /// Unchecking the fill button closes its colour popup as well.
        /// </summary>
        private void Btn3DFill_Unchecked(object sender, RoutedEventArgs e)
        {
            popSolidGeometryColor.IsOpen = false;
        }

        /// <summary>
        /// Toggles fill mode: closing the popup returns the card to default mode, and opening it
        /// enters fill mode and checks the swatch that matches the card's current BrushIndex.
        /// </summary>
        private void Btn3DFill_Click(object sender, RoutedEventArgs e)
        {
            BaseSolidGeometryCard card = boardCanvas.SelectAtom as BaseSolidGeometryCard;

            if (card != null)
            {
                if (this.popSolidGeometryColor.IsOpen)
                {
                    this.popSolidGeometryColor.IsOpen = false;
                    card.SetMode_Default();
                }
                else
                {
                    this.popSolidGeometryColor.IsOpen = true;
                    rb3DFill.IsChecked = true;
                    card.SetMode_Fill();
                    UpdatePopupStatus_Geometry_Fill(card.BrushIndex);
                }
            }
        }

        /// <summary>
        /// The chosen layout button's Tag is the expand index; the popup closes and the expand
        /// button's content switches to its expanded look.
        /// </summary>
        private void BtnExpand_Click(object sender, RoutedEventArgs e)
        {
            BaseSolidGeometryCard card = boardCanvas.SelectAtom as BaseSolidGeometryCard;
            Control controlContent = e.Source as Control;

            if (card != null && controlContent != null && int.TryParse(controlContent.Tag.ToString(), out int index))
            {
                popSolidGeometryExpand.IsOpen = false;
                card.SetExpand(index);
                UpdateContext_Btn3DExpand_Expand();
            }
        }

        /// <summary>
        /// Only cubes offer a choice of layouts through the popup; other solids are expanded
        /// straight away with layout 1.
        /// </summary>
        private void Btn3DExpand_Click(object sender, RoutedEventArgs e)
        {
            BaseSolidGeometryCard card = boardCanvas.SelectAtom as BaseSolidGeometryCard;

            if (card != null)
            {
                card.SetMode_Expand();

                if (boardCanvas.SelectAtom is CubeCard)
                {
                    popSolidGeometryExpand.IsOpen = !popSolidGeometryExpand.IsOpen;
                    rb3DExpand.IsChecked = popSolidGeometryExpand.IsOpen;
                }
                else
                {
                    card.SetExpand(1);
                    UpdateContext_Btn3DExpand_Expand();
                }
            }
        }

        /// <summary>
        /// Unchecking the expand button also closes its layout popup.
        /// </summary>
        private void Btn3DExpand_Unchecked(object sender, RoutedEventArgs e)
        {
            popSolidGeometryExpand.IsOpen = false;
        }

        /// <summary>
        /// Folding clears the expand button and restores its folded content.
        /// </summary>
        private void Btn3DFold_Click(object sender, RoutedEventArgs e)
        {
            BaseSolidGeometryCard card = boardCanvas.SelectAtom as BaseSolidGeometryCard;

            if (card != null)
            {
                rb3DExpand.IsChecked = false;
                card.SetMode_Fold();
                UpdateContext_Btn3DExpand_Fold();
            }
        }

        /// <summary>
        /// These toolbar actions forward straight to the canvas, which acts on its own selection;
        /// no check is made here.
        /// </summary>
        private void BtnRotate_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.RotateAtom();
        }
        private void BtnBring_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.BringtofrontAtom();
        }
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.EditAtom();
        }
        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.SelAllText();
        }
        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.CopyAtom();
        }
        private void BtnClone_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.CloneAtom();
        }
        private void BtnPaste_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.Paste(false);
        }
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            boardCanvas.DeleteAtom();
        }

        /// <summary>
        /// However the comparison turns out, lastAtom ends up equal to the current selection, and
        /// all stay-open popups close.
        /// </summary>
        private void HideSubMenu()
        {
            if (boardCanvas.SelectAtom == null ||
                boardCanvas.SelectAtom != lastAtom)
            {
                lastAtom = boardCanvas.SelectAtom;
            }

            CloseStayOpenedPopup();
        }

        /// <summary>
        /// Closes the four popups that can stay open while the menu is in use; each of the
        /// close-on-click paths above calls this.
        /// </summary>
        private void CloseStayOpenedPopup()
        {
            this.popSolidGeometryColor.IsOpen = false;
            this.popSolidGeometryExpand.IsOpen = false;
            this.popPlainGeometryColor.IsOpen = false;
            this.popLineShapeColor.IsOpen = false;
        }

        private void ShowSubMenu()
        {
        }

        /// <summary>
        /// Refreshes the menu from the selection, tested in this order: a solid geometry card, then
        /// a plain geometry card, then an atom with a LineShape, then a multi-selection, which
        /// reports one shared line colour. The first match wins.
        /// </summary>
        private void UpdateMenuStatus()
        {
            BaseSolidGeometryCard solidGeometry = boardCanvas.SelectAtom as BaseSolidGeometryCard;

            if (solidGeometry != null)
            {
                UpdatePopupStatus_Geometry_Expand(solidGeometry.ShowIndex);
                UpdatePopupStatus_Geometry_Fill(solidGeometry.BrushIndex);
                UpdateMenuStatus_SolidGeometry(solidGeometry);
                return;
            }

            BasePlainGeometryCard plainGeometry = boardCanvas.SelectAtom as BasePlainGeometryCard;

            if (plainGeometry != null)
            {
                UpdatePopupStatus_PlainGeometry(plainGeometry);
                return;
            }

            Atom atom = boardCanvas.SelectAtom as Atom;

            if (atom != null)
            {
                LineShape lineShape = atom.Shape as LineShape;

                if (lineShape != null)
                {
                    var color = lineShape.LineColor;
                    UpdateMenuStatus_LineShape_Color(color.ToString());
                    return;
                }
            }

            MultiAtoms multiAtoms = boardCanvas.SelectAtom as MultiAtoms;

            if (multiAtoms != null)
            {
                UpdateMenuStatus_LineShape_Color(multiAtoms.GetLinesColor());
            }
        }

        /// <summary>
        /// Checks the button for the card's current mode; only an unlisted mode clears all four.
        /// The expand button's content follows IsExpandMode separately.
        /// </summary>
        private void UpdateMenuStatus_SolidGeometry(BaseSolidGeometryCard geometry)
        {
            switch (geometry.Mode)
            {
                case GeometryMode.Stretch:
                    rb3DStretch.IsChecked = true;
                    break;
                case GeometryMode.Rotate:
                    rb3DRotate.IsChecked = true;
                    break;
                case GeometryMode.Fill:
                    rb3DFill.IsChecked = true;
                    break;
                case GeometryMode.Expand:
                    rb3DExpand.IsChecked = true;
                    break;
                default:
                    rb3DStretch.IsChecked = false;
                    rb3DRotate.IsChecked = false;
                    rb3DFill.IsChecked = false;
                    rb3DExpand.IsChecked = false;
                    break;
            }

            if (geometry.IsExpandMode)
            {
                UpdateContext_Btn3DExpand_Expand();
            }
            else
            {
                UpdateContext_Btn3DExpand_Fold();
            }
        }

        /// <summary>
        /// Index 0 clears every layout button; values 1 to 11 check the matching one; anything
        /// else, including negatives, throws.
        /// </summary>
        private void UpdatePopupStatus_Geometry_Expand(int index)
        {
            switch (index)
            {
                case 0:
                    UpdatePopupStatus_Geometry_Expand_Default();
                    break;
                case 1:
                    expand01.IsChecked = true;
                    break;
                case 2:
                    expand02.IsChecked = true;
                    break;
                case 3:
                    expand03.IsChecked = true;
                    break;
                case 4:
                    expand04.IsChecked = true;
                    break;
                case 5:
                    expand05.IsChecked = true;
                    break;
                case 6:
                    expand06.IsChecked = true;
                    break;
                case 7:
                    expand07.IsChecked = true;
                    break;
                case 8:
                    expand08.IsChecked = true;
                    break;
                case 9:
                    expand09.IsChecked = true;
                    break;
                case 10:
                    expand10.IsChecked = true;
                    break;
                case 11:
                    expand11.IsChecked = true;
                    break;
                default:
                    throw new Exception("立体几何的展开方式不可能超过11项");
            }
        }

        private void UpdatePopupStatus_Geometry_Expand_Default()
        {
            expand01.IsChecked = false;
            expand02.IsChecked = false;
            expand03.IsChecked = false;
            expand04.IsChecked = false;
            expand05.IsChecked = false;
            expand06.IsChecked = false;
            expand07.IsChecked = false;
            expand08.IsChecked = false;
            expand09.IsChecked = false;
            expand10.IsChecked = false;
            expand11.IsChecked = false;
        }

        /// <summary>
        /// Indexes 1 to 9 check the matching fill swatch; any other value leaves the swatches as
        /// they are.
        /// </summary>
        private void UpdatePopupStatus_Geometry_Fill(int index)
        {
            switch (index)
            {
                case 1:
                    rb3dfill1.IsChecked = true;
                    break;
                case 2:
                    rb3dfill2.IsChecked = true;
                    break;
                case 3:
                    rb3dfill3.IsChecked = true;
                    break;
                case 4:
                    rb3dfill4.IsChecked = true;
                    break;
                case 5:
                    rb3dfill5.IsChecked = true;
                    break;
                case 6:
                    rb3dfill6.IsChecked = true;
                    break;
                case 7:
                    rb3dfill7.IsChecked = true;
                    break;
                case 8:
                    rb3dfill8.IsChecked = true;
                    break;
                case 9:
                    rb3dfill9.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Checks the swatch for ColorIndex 1 to 8 and tints both line-style buttons to match, with
        /// the same gray substitution for index 8 as Btn2DGeometryColor_Click. Any other index
        /// leaves the swatches unchanged, but the solid or dotted button is still checked from
        /// LineStyle.
        /// </summary>
        private void UpdatePopupStatus_PlainGeometry(BasePlainGeometryCard geometryCard)
        {
            int index = geometryCard.ColorIndex;
            RadioButton rb = null;

            switch (index)
            {
                case 1:
                    rb = this.rb2DColor1;
                    break;
                case 2:
                    rb = this.rb2DColor2;
                    break;
                case 3:
                    rb = this.rb2DColor3;
                    break;
                case 4:
                    rb = this.rb2DColor4;
                    break;
                case 5:
                    rb = this.rb2DColor5;
                    break;
                case 6:
                    rb = this.rb2DColor6;
                    break;
                case 7:
                    rb = this.rb2DColor7;
                    break;
                case 8:
                    rb = this.rb2DColor8;
                    break;
            }

            if (rb != null)
            {
                rb.IsChecked = true;
                Brush brush = rb.Background;

                if (index == 8)
                {
                    brush = GrayBrush;
                }
                //同时改变两个状态的前景色
                rb2DDottedLine.Foreground = this.rb2DLine.Foreground = brush;
            }

            if (geometryCard.LineStyle)
            {
                this.rb2DDottedLine.IsChecked = true;
            }
            else
            {
                this.rb2DLine.IsChecked = true;
            }
        }

        /// <summary>
        /// Swaps the expand button's content for the expanded-state resource; FindResource throws
        /// if the key is missing.
        /// </summary>
        private void UpdateContext_Btn3DExpand_Expand()
        {
            this.rb3DExpand.SetValue(ContentControl.ContentProperty, Application.FindResource("3DExpand.Ex"));
        }

        private void UpdateContext_Btn3DExpand_Fold()
        {
            this.rb3DExpand.SetValue(ContentControl.ContentProperty, Application.FindResource("3DExpand"));
        }

        /// <summary>
        /// True only when the hide-tool check box is checked; an indeterminate or unchecked box
        /// gives false.
        /// </summary>
        public bool IsHideTool
        {
            get
            {
                return cbHideTool.IsChecked == true;
            }
        }

        #region 样式设置
        /// <summary>
        /// A resource that is missing or not a SolidColorBrush leaves the property null.
        /// </summary>
        void SetForeground(Control control, string resourceName)
        {
            if (control == null)
                return;
            control.Foreground = TryFindResource(resourceName) as SolidColorBrush;
        }
        void SetBackground(Control control, string resourceName)
        {
            if (control == null)
                return;
            control.Background = TryFindResource(resourceName) as SolidColorBrush;
        }
        /// <summary>
        /// Applies a pen colour or the eraser from a split-view pen button. The split half comes
        /// from the button's GroupName prefix (Left or Right), otherwise from the button name.
        /// Nothing happens while any touch is over that half. An eraser stroke in progress on the
        /// input's half is ended instead of switching tools.
        /// </summary>
        void SetPenAttribute(RadioButton control, InputDevice input = null)
        {
            if (control == null)
                return;
            var tag = control.Tag;
            var name = control.Name;
            if ((control.GroupName).StartsWith("Left"))
            {
                name = "inkControlSplitView_1";
            }
            if ((control.GroupName).StartsWith("Right"))
            {
                name = "inkControlSplitView_2";
            }
            // When no split view with that name exists, splitViewInfo stays null and the touch
            // check is skipped.
            boardCanvas.TryGetSplitViewInfo(name, out SplitViewInfo splitViewInfo);

            if (splitViewInfo != null && splitViewInfo.SplitInkControl.TouchesOver.Count() >= 1)
            {
                return;
            }

            // The input device, a stylus from Grid_PreviewStylusUp or null from StackPanel_Click,
            // picks a split half; if that half is mid-erase, the stroke is closed and the button
            // click is ignored.
            if (boardCanvas.TryGetSplitViewInfo(input, out splitViewInfo))
            {
                if (splitViewInfo.SplitEraser != null && splitViewInfo.SplitEraser.IsErasering)
                {
                    splitViewInfo.SplitEraser.MouseUp(default(Point));
                    return;
                }
            }
            control.IsChecked = true;

            // A button tagged "Eraser" switches its half to eraser mode; any other button parses
            // its background brush text back into a Color and sets it with width 3.
            if ((tag?.ToString() ?? "") != "Eraser")
            {
                var color = (System.Windows.Media.Color)ColorConverter.ConvertFromString(control.Background.ToString());
                boardCanvas.SetAttributes(name, color, 3);
                boardCanvas.SetEraserMode(name, false);
            }
            else
            {
                boardCanvas.DisableEraserRender(name);
                boardCanvas.SetEraserMode(name, true);
            }
        }
        #endregion

        /// <summary>
        /// True while the canvas holds a pen setting window; false when no canvas is set.
        /// </summary>
        public bool IsPenSettingWindowOpened
        {
            get
            {
                if (boardCanvas == null)
                {
                    return false;
                }
                return boardCanvas.PenSetting != null;
            }
        }

        public bool CanRoaming
        {
            get
            {
                if (boardCanvas == null)
                {
                    return false;
                }
                return boardCanvas.CanRoaming;
            }
            set
            {
                if (boardCanvas != null)
                {
                    boardCanvas.CanRoaming = value;
                }
            }
        }

        public PageListControl PageList { get { return pageList; } }

        /// <summary>
        /// Reads IsOpen through the popup's dispatcher, so the property may be queried from any
        /// thread; a null popup gives false.
        /// </summary>
        public bool IsThumbsPopupOpen
        {
            get
            {
                bool isThumbOpen = false;

                thumbsPopup?.Dispatcher.Invoke(new Action(() =>
                {
                    isThumbOpen = thumbsPopup.IsOpen;
                }));
                return isThumbOpen;
            }
        }

        private string clientName { get; set; }

        /// <summary>
        /// Lazily resolved host process name. GetEntryAssembly returns null when unmanaged code
        /// started the process; the exception that follows falls into the catch. There one of two
        /// fixed names is chosen from Constants.IsMicrosoftOpenPPT, and the name stays unset when
        /// that flag has no value.
        /// </summary>
        public string ClientName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.clientName))
                {
                    try
                    {
                        this.clientName = Assembly.GetEntryAssembly().GetName().Name ?? "";
                    }
                    catch
                    {
                        if (Constants.IsMicrosoftOpenPPT.HasValue)
                        {
                            this.clientName = Constants.IsMicrosoftOpenPPT == true ? "OfficePPT" : "WPS";
                        }
                    }
                }
                return this.clientName;
            }
            set
            {
                if (clientName != value)
                {
                    clientName = value;
                }
            }
        }

        /// <summary>
        /// Page navigation target. Without an explicit value it resolves to boardCanvas; setting it
        /// also retargets the page list.
        /// </summary>
        public IPageCanvas PageCanvas
        {
            get
            {
                if (pageCanvas == null)
                {
                    return boardCanvas;
                }
                return pageCanvas;
            }
            set
            {
                pageCanvas = value;
                pageList.PageCanvas = value;
            }
        }

        /// <summary>
        /// The last popup recorded by PopupOpen, cleared by PopupClosed; PreviewDown and
        /// Deactivated close it when the user clicks away or the window loses focus.
        /// </summary>
        private Popup curentPop;
        private bool isInit = false;
        /// <summary>
        /// Runs only once until UnInit resets the flag. Assigning DataContext fills boardCanvas
        /// through DataContextChanged before the timer starts.
        /// </summary>
        public void Init(WhiteBoardCanvas whiteBoard = null)
        {
            if (this.isInit)
            {
                return;
            }
            this.isInit = true;
            DataContext = whiteBoard;
            userHead.OwnerCanvas = whiteBoard;
            // Only the altimeter subclass with a real canvas switches that canvas's ink control to
            // the whiteboard app type.
            if (this is AltimeterWhiteBoardControl && whiteBoard != null)
            {
                whiteBoard.SetInkControlType(AppTypeEnum.WhiteBoard);
            }

            // Every 3000 ms the tick calls CheckVersion on the UI thread while checkTimes is below
            // 10. After that the timer is stopped and dropped, so later checks come only from
            // IsVisibleChanged.
            showUpdateTipTimer = BasicUtil.SetTimers(() =>
            {
                if (this.isInit)
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (checkTimes < 10)
                        {
                            CheckVersion();
                        }
                        else
                        {
                            log.Info("showUpdateTipTimer: checkTimes > 10 ,Stop and set null");
                            if (showUpdateTipTimer != null)
                            {
                                showUpdateTipTimer.Stop();
                                this.showUpdateTipTimer = null;
                            }
                        }
                    });
                }
            }, 3000, true);
        }

        /// <summary>
        /// Only lowers the isInit flag; the timer callback tests this flag and does no work while
        /// it is false.
        /// </summary>
        public void UnInit()
        {
            if (!this.isInit)
            {
                return;
            }

            this.isInit = false;
        }

        #region 页面操作
        /// <summary>
        /// Shows or hides the add-page button, the page list's add slot and the split line
        /// together.
        /// </summary>
        public void CanAddPage(bool canAdd)
        {
            addPage.Visibility = canAdd ? Visibility.Visible : Visibility.Collapsed;
            pageList.pagesModel.CanAddPage = canAdd;
            pageSplitLine.Visibility = canAdd ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// An index outside the slide list, including the default -1, is logged and replaced by the
        /// canvas's current SlideIndex before the thumbnail path is stored.
        /// </summary>
        public void SetThums(string fileName, int index = -1)
        {
            if (index < 0 || index >= boardCanvas.CurFile.SlidePages.Count)
            {
                log.Fatal($"WhiteBoardControl SetThums index: {index};  fileName: {fileName};  boardCanvas.CurFile.SlidePages.Count: {boardCanvas.CurFile.SlidePages.Count};  boardCanvas.SlideIndex: {boardCanvas.SlideIndex}");
                index = boardCanvas.SlideIndex;
            }
            boardCanvas.CurFile.SlidePages[index].SnapThumbsFilePath = fileName;
        }

        /// <summary>
        /// Hiding the page list shows the canvas's loading indicator, and showing it hides the
        /// indicator again.
        /// </summary>
        public void HidePageList(bool isHide)
        {
            if (isHide)
            {
                pageList.pagesModel.ListViewVisibility = Visibility.Hidden;
                boardCanvas.LoadingVisibility = Visibility.Visible;
            }
            else
            {
                pageList.pagesModel.ListViewVisibility = Visibility.Visible;
                boardCanvas.LoadingVisibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region 扩展工具
        /// <summary>
        /// 扩展工具按钮
        /// </summary>
        /// <param name="content"></param>
        public void AddExtTool(UIElement content, bool overry = false)
        {
            // When overry is true, existing extension buttons are removed before the new one is
            // appended.
            if (overry)
            {
                extTools.Children.Clear();
            }
            extTools.Children.Add(content);
        }
        #endregion

        public void SetUserBinding(Binding binding)
        {
            userHead.SetBinding(DataContextProperty, binding);
        }

        public void SetCanShowDesktop(bool canShow = true)
        {
            userHead.btnDesktop.IsEnabled = canShow;
        }

        #region 前翻后翻屏蔽 ppt 右键选择第一页，第二页疯狂下一页
        /// <summary>
        /// Blocks rapid page turns by detaching both page buttons' Click handlers for the delay,
        /// 500 ms by default; clicks during that window are lost. Calculator-type canvases are
        /// exempt.
        /// </summary>
        public void WhtieBoardModePreventContinuousChangePage(int millsecondsDelay = 500)
        {
            if (boardCanvas.inkControl.AppType != AppTypeEnum.Calculator)
            {
                this.prePage.Click -= BtnPrePage;
                this.nextPage.Click -= BtnNextPage;
                // Removing each handler before adding it back keeps exactly one subscription, even
                // when several calls overlap within the delay.
                ThreadTask.Delay(millsecondsDelay).ContinueWith(t => Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.prePage.Click -= BtnPrePage;
                    this.prePage.Click += BtnPrePage;
                    this.nextPage.Click -= BtnNextPage;
                    this.nextPage.Click += BtnNextPage;
                })));
            }
        }
        #endregion

        #region 前翻后翻
        /// <summary>
        /// Each turn starts the click lockout before the page canvas moves, so a second click in
        /// quick succession is ignored.
        /// </summary>
        public virtual void Pre()
        {
            WhtieBoardModePreventContinuousChangePage();
            PageCanvas.Pre();
        }
        public virtual void Next()
        {
            WhtieBoardModePreventContinuousChangePage();
            PageCanvas.Next();
        }
        #endregion

        #region 气泡控制
        public void HideGesturePopup()
        {
            if (GridPenGuesture.IsVisible)
            {
                GridPenGuesture.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns true when any native slide shape's rectangle overlaps the toolbar strip; the
        /// hide tip opens only while cbShowTool is not visible. Any exception is logged and gives
        /// false.
        /// </summary>
        public bool CheckNeedShowToolbarHideTip(List<PPTNativeShapeInfo> shapeInfos)
        {
            try
            {
                Rect toolbarBound = GetToolbarBound();

                foreach (PPTNativeShapeInfo pptNativeShapeInfo in shapeInfos)
                {
                    Rect nativeShapeBound = new Rect(pptNativeShapeInfo.Left, pptNativeShapeInfo.Top,
                        pptNativeShapeInfo.Width, pptNativeShapeInfo.Height);

                    if (toolbarBound.IntersectsWith(nativeShapeBound))
                    {
                        if (cbShowTool.Visibility != Visibility.Visible)
                        {
                            toobarHideTip.IsOpen = true;
                        }

                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// The strip starts at the user head's top-left corner in this control's coordinates and
        /// spans this control's full width and the user head's height. With the head at (0, 1010),
        /// a width of 1920 and a height of 70, the bound is 0,1010 to 1920,1080.
        /// </summary>
        private Rect GetToolbarBound()
        {
            Rect bound = new Rect(userHead.TranslatePoint(new Point(0, 0), this),
                new Size(this.ActualWidth, userHead.ActualHeight));
            return bound;
        }
        #endregion

        #region 提示
        /// <summary>
        /// Check counter, starting at -1. Each CheckVersion pass adds 1, and a pass that reaches a
        /// decision adds 10 more, so one decided pass brings it to 10 or more and stops the timer.
        /// </summary>
        int checkTimes = -1;
        /// <summary>
        /// Posts the check to the UI dispatcher. A visible tip skips the pass without counting it.
        /// Outside screen mode it counts as done. An empty NewVersion hides the tip and counts only
        /// 1, so up to ten retries follow. Otherwise the tip shows only when NewVersion differs
        /// from IgnoreVersion and the tip has not been closed before.
        /// </summary>
        public void CheckVersion()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.gridUpdateTip.IsVisible)
                {
                    return;
                }
                checkTimes++;
                GlobalConfig.InitConfig();
                // GlobalConfig is reloaded first so that IsScreen, IgnoreVersion and
                // HadCloseShowTip hold current values.
                if (GlobalConfig.IsScreen != true)
                {
                    checkTimes += 10;
                    return;
                }
                if (string.IsNullOrEmpty(Constants.NewVersion))
                {
                    gridUpdateTip.Visibility = Visibility.Collapsed;
                    return;
                }
                string ver = Constants.NewVersion ?? "";
                //IgnoreVersion不存在，或者值和最新不一致时，则显示提示消息。
                if (ver != GlobalConfig.IgnoreVersion)
                {
                    if (GlobalConfig.HadCloseShowTip)
                    {
                        log.Info("WhiteBoardControl CheckVersion HadCloseShowTip = true ,Return ");
                        gridUpdateTip.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        log.Info($"WhiteBoardControl CheckVersion times {checkTimes} and GlobalConfig.IgnoreVersion = {GlobalConfig.IgnoreVersion} ,Constants.NewVersion = {ver} ");
                        gridUpdateTip.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    log.Info($"WhiteBoardControl CheckVersion times {checkTimes} and GlobalConfig.IgnoreVersion = {GlobalConfig.IgnoreVersion} ,Constants.NewVersion = {ver} ");
                    gridUpdateTip.Visibility = Visibility.Collapsed;
                }
                checkTimes += 10;
            }));

        }

        /// <summary>
        /// 立即更新按钮
        /// </summary>
        private void UpdateVersionClick(object sender, RoutedEventArgs e)
        {
            // Opens the about window through the pipe interface, placed outside and owned by this
            // window's handle, then hides the tip.
            var handle = WindowUtil.GetWindowHandle(Window.GetWindow(this));
            PipeInterfaces.Instances().ShowAboutWindow(null, AboutWindowStartLocation.Outside, (int)handle);
            gridUpdateTip.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 提示关闭按钮
        /// </summary>
        private void TipCloseClick(object sender, RoutedEventArgs e)
        {
            // Closing the tip stores the current version as ignored, so CheckVersion keeps the tip
            // hidden until a different version appears.
            GlobalConfig.UpdateConfig("IgnoreVersion", Constants.NewVersion);
            gridUpdateTip.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region 检查PPT是否授权，弹出提示
        /// <summary>
        /// 检查PPT是否授权，弹出提示
        /// </summary>
        /// <param name="isOffice"></param>
        public void CheckOfficeIsLicensed(bool isOffice)
        {
            // Runs on a worker thread. Any early return or exception leaves isShow false, and the
            // finally block always posts the result to the UI thread, so the tip is hidden unless
            // Office reports not activated or evaluation mode.
            Task.Run(() =>
            {
                bool isShow = false;

                try
                {
                    if (!isOffice) return;
                    if (!this.boardCanvas.IsPPT) return;
                    if (!PPTUtil.CheckIsInstallOffice()) return;
                    String str1 = "";
                    PPTUtil.OfficeLicenseStates licenseStates = PPTUtil.CheckOfficeIsLicensed(ref str1, "");
                    isShow = licenseStates == PPTUtil.OfficeLicenseStates.NoActivate ||
                        licenseStates == PPTUtil.OfficeLicenseStates.EvaluationMode;
                }
                catch (Exception ex)
                {
                    this.log.Error("CheckOfficeIsLicensed Error: " + ex.GetBaseException());
                }
                finally
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                        this.gridLicensedTip.Visibility = isShow ? Visibility.Visible : Visibility.Collapsed), new object[0]);
                }
            });
        }

        /// <summary>
        /// 隐藏授权提示
        /// </summary>
        public void HideLicensedTip()
        {
            gridLicensedTip.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 授权提示关闭按钮
        /// </summary>
        private void LicensedTipCloseClick(object sender, RoutedEventArgs e)
        {
            gridLicensedTip.Visibility = Visibility.Collapsed;
        }
        #endregion

        /// <summary>
        /// Positions the atom popup centred under the selected atom. Single atoms have their bound
        /// passed through the atom's scale matrix and then the page transform; a multi-selection's
        /// bound is used as given.
        /// </summary>
        public void ShowPopAtom(IAtom atom)
        {
            if (atom == null)
            {
                return;
            }
            Rect bound = atom.Bound;
            if (!(atom is MultiAtoms))
            {
                //根据原件大小和旋转角度计算控件的外接矩形
                bound = new System.Windows.Media.MatrixTransform(atom.ScaleMatrix).TransformBounds(bound);
                bound = boardCanvas.CurPage.PagePara.Transform.TransformBounds(bound);
            }

            // Example: a bound at (100,100) of size 200×100 with a 300×50 popup grid gives x = 100
            // + (200 - 300) / 2 = 50 and y = 100 + 100 + 50 - 18 = 232 in this control's space.
            Point location = boardCanvas.TranslatePoint(bound.Location, this) + new Vector((bound.Width - gridPopupText.ActualWidth) / 2, bound.Height + gridPopupText.ActualHeight - 18);
            popAtom.HorizontalOffset = location.X;
            int distance = 0;

            BasePlainGeometryCard plane = boardCanvas.SelectAtom as BasePlainGeometryCard;
            // Plain geometry cards that are not simple lines get an extra 42 pixels of vertical
            // drop.
            if (plane != null && !plane.IsPlainLine())
            {
                distance = 42;
            }

            popAtom.VerticalOffset = location.Y + distance;
            popAtom.PlacementTarget = null;
            popAtom.Placement = PlacementMode.Relative;
            //白板画布区域被菜单遮挡的问题
            UpdatePopupPosition();

            // Changing the offset and then setting it back makes the popup recompute its position;
            // setting an unchanged value would not.
            hanziNetErrorPopup.HorizontalOffset = 0;
            hanziNetErrorPopup.HorizontalOffset = -123;
        }

        /// <summary>
        /// Clamps an open atom popup inside this control: left edge at 0 or more, right edge no
        /// further than ActualWidth, and the top no lower than ActualHeight. A closed popup is left
        /// alone.
        /// </summary>
        public void UpdatePopupPosition()
        {
            if (popAtom.IsOpen)
            {
                if (popAtom.HorizontalOffset < 0)
                {
                    popAtom.HorizontalOffset = 0;
                }
                if (popAtom.HorizontalOffset + gridPopupText.ActualWidth > this.ActualWidth)
                {
                    popAtom.HorizontalOffset = this.ActualWidth - gridPopupText.ActualWidth;
                }
                if (popAtom.VerticalOffset > this.ActualHeight)
                {
                    popAtom.VerticalOffset = this.ActualHeight;
                }
            }
        }

        #region PopupClosed
        public event System.EventHandler ControlToolHide;

        /// <summary>
        /// Hooks the host window, builds the page thumbnail panel the first time, adapts the
        /// toolbar for PPT and document files, and resets split view. Any exception is only written
        /// to the console, so later steps are skipped silently.
        /// </summary>
        private void WhiteBoardControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                owner = Window.GetWindow(this);

                if (owner != null)
                {
                    owner.PreviewMouseDown += new MouseButtonEventHandler(WhiteBoardControl_PreviewMouseDown);
                    owner.Deactivated += new System.EventHandler(WhiteBoardControl_Deactivated);
                    owner.Activated += new System.EventHandler(WhiteBoardControl_Activated);
                }

                // The page list and the split line are added to contentGrid only while thumbsThums
                // is empty, so repeated Loaded events do not add them twice.
                if (thumbsThums.Content == null)
                {
                    pageList.Width = (918);
                    pageList.Height = (538);
                    pageSplitLine.Height = (1);
                    pageSplitLine.Margin = new Thickness(0.5, 49, 0.5, 0);
                    pageSplitLine.VerticalAlignment = VerticalAlignment.Top;
                    pageSplitLine.Fill = TryFindResource("Brushes.Border.04") as SolidColorBrush;
                    pageList.SetFile(boardCanvas.CurFile);

                    if (boardCanvas.IsPPT)
                    {
                        pageList.SetVerticalOrHorizontalShow(false, false, true, Stretch.UniformToFill, "");
                    }
                    else if (boardCanvas.IsDocument)
                    {
                        pageList.SetVerticalOrHorizontalShow(true, true, true, Stretch.UniformToFill, "#F5F5F5");
                    }
                    else
                    {
                        pageList.SetVerticalOrHorizontalShow(false, false, false, Stretch.UniformToFill, "");
                    }

                    contentGrid.Children.Add(pageList);
                    contentGrid.Children.Add(pageSplitLine);
                    thumbsThums.Content = contentGrid;
                }

                if (boardCanvas.IsPPT || boardCanvas.IsDocument)
                {
                    insertShape.Visibility = PART_Popup.Visibility = Visibility.Collapsed;

                    // Half the total width of the page count and the previous and next buttons,
                    // margins included, becomes right padding. For example, three 40-pixel buttons
                    // with 4-pixel margins on each side give 144, so the padding is 72.
                    double twoPageBtnWidth = cbPages.ActualWidth + cbPages.Margin.Left + cbPages.Margin.Right +
                        prePage.ActualWidth + prePage.Margin.Left + prePage.Margin.Right +
                        nextPage.ActualWidth + nextPage.Margin.Left + nextPage.Margin.Right;

                    double right = twoPageBtnWidth / 2;
                    thumbsThums.SetValue(ControlsHelper.ContentThicknessProperty, new Thickness(0, 0, right, 0));
                }

                // Assigning these properties their own values runs their setters again with the
                // current numbers.
                boardCanvas.SlideIndex = boardCanvas.SlideIndex;
                boardCanvas.SlidesCount = boardCanvas.SlidesCount;
                log.Info("WhiteBoardControl Loaded Success");
                boardCanvas.IsSplitView = false; //每次都关闭

                //加载化学式明细库，更新资源
                ChemistWindow.InitFormulaLibs();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void WhiteBoardControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Delegates are equal when their target and method match, so the new delegate
            // instances here do remove the handlers added in Loaded.
            if (owner != null)
            {
                owner.PreviewMouseDown -= new MouseButtonEventHandler(WhiteBoardControl_PreviewMouseDown);
                owner.Deactivated -= new System.EventHandler(WhiteBoardControl_Deactivated);
                owner.Activated -= new System.EventHandler(WhiteBoardControl_Activated);
                owner = null;
            }
        }

        /// <summary>
        /// Maps usability to a button state: usable clears the download badge, and unusable shows
        /// the download prompt.
        /// </summary>
        private void InitialControlsStateAction(Constants.OnlineDownloadTypes type, bool isCanUse)
        {
            DisableButton.DownloadStates state = isCanUse ? DisableButton.DownloadStates.None : DisableButton.DownloadStates.Download;
            AdjustOnlineDownloadClassToolState(type, state, 0);
        }

        /// <summary>
        /// Called with the download types that timed out. Each type's usability is read on the
        /// calling thread and its button is updated on the UI thread; one network-failure message
        /// follows for the whole batch.
        /// </summary>
        private void OnlineDownloadTimerOutAction(List<Constants.OnlineDownloadTypes> timeroutTypes)
        {
            foreach (var item in timeroutTypes)
            {
                bool isCanUse = Constants.CheckOnlineDownloadDataIsCanUse(item);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    DisableButton.DownloadStates state = isCanUse ? DisableButton.DownloadStates.None : DisableButton.DownloadStates.Download;
                    AdjustOnlineDownloadClassToolState(item, state, 0);
                }));
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                Window window = Window.GetWindow(this);
                TipStoryboardWindow.ShowMsg("网络不给力，请稍后再试！", window);
            }));
        }

        /// <summary>
        /// Progress below 100 shows a downloading state with that value. At 100 the button becomes
        /// usable, or reverts to the download prompt with a message that depends on whether the
        /// unzip step was reached.
        /// </summary>
        private void OnlineDownladProgressAction(OnlineDownloadHelper.OnlineDownloadInfo info)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (info.ProgressValue < 100)
                {
                    AdjustOnlineDownloadClassToolState(info.DownloadType, DisableButton.DownloadStates.Downloading, info.ProgressValue);
                }
                else
                {
                    if (info.IsCanUse)
                    {
                        AdjustOnlineDownloadClassToolState(info.DownloadType, DisableButton.DownloadStates.None, 0);
                    }
                    else
                    {
                        Window window = Window.GetWindow(this);

                        if (info.DownloadStep == Constants.OnlineDownloadSteps.UnZip)
                        {
                            TipStoryboardWindow.ShowMsg("网络不给力，请稍后再试！", window);
                            AdjustOnlineDownloadClassToolState(info.DownloadType, DisableButton.DownloadStates.Download, 0);
                        }
                        else
                        {
                            TipStoryboardWindow.ShowMsg("加载失败，请稍后再试！", window);
                            AdjustOnlineDownloadClassToolState(info.DownloadType, DisableButton.DownloadStates.Download, 0);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Re-enters itself on the UI thread when called from another thread. Only the Mathboard
        /// type has a button here; other types change nothing.
        /// </summary>
        private void AdjustOnlineDownloadClassToolState(Constants.OnlineDownloadTypes downloadType, DisableButton.DownloadStates downloadState, double progressValue)
        {
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AdjustOnlineDownloadClassToolState(downloadType, downloadState, progressValue);
                }));

                return;
            }

            if (downloadType == Constants.OnlineDownloadTypes.Mathboard)
            {
                btnmathboard.DownloadState = downloadState;
                btnmathboard.ProgressValue = progressValue;
            }
        }

        /// <summary>
        /// Reloads the global config whenever the host window is activated after loading.
        /// </summary>
        private void WhiteBoardControl_Activated(object sender, EventArgs e)
        {
            if (!this.IsLoaded) return;
            GlobalConfig.InitConfig();
        }

        /// <summary>
        /// On becoming visible, the edit tip flag is reset, the update check repeats if the timer
        /// has already finished, and the download helper is started. On becoming hidden, the helper
        /// is disposed.
        /// </summary>
        private void WhiteBoardControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if ((bool)e.NewValue)
                {
                    if (boardCanvas != null)
                    {
                        boardCanvas.IsShowSixiansangeEditTipShown = false;
                    }

                    // checkTimes of 10 or more means the timer has stopped, so each later show
                    // triggers a check directly.
                    if (checkTimes >= 10)
                    {
                        CheckVersion();
                    }

                    GlobalConfig.InitConfig();
                }

                if ((bool)e.NewValue)
                {
                    onlineDownloadHelper.Initial(OnlineDownladProgressAction, OnlineDownloadTimerOutAction);
                    onlineDownloadHelper.InitialControlsState(InitialControlsStateAction, Constants.OnlineDownloadTypes.All);
                }
                else
                {
                    onlineDownloadHelper.Dispose();
                }
            }
            catch (Exception ex)
            {
                log.Error("WhiteBoardControl_IsVisibleChanged", ex);
            }
        }

        /// <summary>
        /// Window-level preview handler, so it runs before any toolbar control sees the press. It
        /// drops Topmost, sends a host-specific event, closes notifications and then applies the
        /// popup and selection rules in PreviewDown.
        /// </summary>
        public void WhiteBoardControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsLoaded) return;
            if (this.owner != null)
            {
                owner.Topmost = false;
            }

            // The host process name is compared with an executable's base name; only that host
            // receives the global mask layer event with a fixed JSON payload, and every other host
            // closes the resource window instead.
            if (ClientName == System.IO.Path.GetFileNameWithoutExtension("VelriVan.exe")) //客户端
            {
                string strValue = "{\"Handle\":{\"value\":0},\"Type\":1,\"Point\":\"0,0\",\"HandWriteStatus\":false,\"IsPPT\":false,\"ParentSize\":\"1920,1080\",\"IsLoginOpen\":false}";
                ModuleEventData eventData = new ModuleEventData((long)MsgCore.ModuleMsgEvents.AddGlobalMaskLayerEvent, strValue); //触发开启背景层的事件
                EventBus.GetInstance().AsycTriggerId(eventData);
            }
            else
            {
                UserLeftPanel.OnBeforeCloseAndCloseMyResourceWindow(boardCanvas.IsPPT);
            }

            log.Debug(string.Format("WhiteBoardControl_PreviewMouseDown: Captured:{0} OriginalSource:{1}", Mouse.Captured, e.OriginalSource));
            log.Debug(string.Format("WhiteBoardControl_PreviewMouseDown: Window:{0} this:{1}", sender.GetHashCode(), this.GetHashCode()));

            //根据点击位置判断是否需要将Popup窗口关闭
            CloseAllNotification();
            PreviewDown(e, e.GetPosition(this));
        }

        /// <summary>
        /// 关闭白板里面所有气泡
        /// </summary>
        public void CloseAllNotification()
        {
            // The exception's stack trace is logged and the exception swallowed, so a failing
            // notification close never interrupts the mouse-down handling.
            try
            {
                boardCanvas.IsNeedShowGestureTip = false; //隐藏手势引导
                NotificationManager.Close(null, nameof(WindowArea));
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Decides what a press outside the current context closes or clears. The steps run in
        /// order, and several of them can stop the press by marking it handled.
        /// </summary>
        private void PreviewDown(InputEventArgs e, Point curPoint)
        {
            if (boardCanvas.IsSplitView)
            {
                // In split view, a press on a class tool inside a half that is in eraser mode is
                // swallowed, so tools cannot be used while that half erases.
                var clickTool = TreeHelper.TryFindParent<ClassToolBase>(e.OriginalSource as DependencyObject);

                if (clickTool != null)
                {
                    if (boardCanvas.TryGetSplitViewInfo(curPoint, out SplitViewInfo info))
                    {
                        if (info.IsEraserMode)
                        {
                            e.Handled = true; //阻止事件冒泡
                            return;
                        }
                    }
                }
            }

            // While panning is held with space or Alt, any press not on the canvas itself is
            // marked handled, but the remaining steps still run.
            if (boardCanvas.IsRomingKeydown)
            {
                if (!(e.OriginalSource is WhiteBoardCanvas))
                {
                    log.Debug($"按下空格或alt漫游中，禁止按工具栏按钮 ...");
                    e.Handled = true;
                }
            }

            // A press outside any CheckBox closes every CustomPopup that is not under the pointer
            // and is set to close on lost focus; a press on a CheckBox instead closes the toolbar
            // hide tip.
            var ccTryFindParent = TreeHelper.TryFindParent<CheckBox>(e.OriginalSource as DependencyObject);

            if (ccTryFindParent == null)
            {
                this.FindPopupAndClose(this, curPoint);
            }
            else
            {
                toobarHideTip.IsOpen = false;
            }

            Popup popup = ControlsTool.FindVisualParent<Popup>(e.OriginalSource as Visual, false);

            // The last non-CustomPopup popup closes unless the press landed inside some popup.
            if (curentPop != null && !(curentPop is CustomPopup))
            {
                //点击的是popup不关闭
                if (popup != null) return;
                curentPop.IsOpen = false;
            }

            // Presses on 3D content are walked up through the Visual3D tree, because those
            // elements are not Visual instances.
            WhiteBoardCanvas whiteBoardCanvase;
            Visual visual1 = e.OriginalSource as Visual;

            if (visual1 != null)
            {
                whiteBoardCanvase = ControlsTool.FindVisualParent<WhiteBoardCanvas>(visual1, true);
            }
            else
            {
                System.Windows.Media.Media3D.Visual3D visual3D = e.OriginalSource as System.Windows.Media.Media3D.Visual3D;
                whiteBoardCanvase = visual3D != null ? ControlsTool.FindVisualParent<WhiteBoardCanvas>(visual3D, true) : null;
            }
            //如果有选中的Atom，点击之后，就会被取消刷抹
            if (whiteBoardCanvase == null && popup == null)
            {
                // A press that lands neither on the canvas nor inside a popup clears the canvas
                // selection.
                boardCanvas.CleanSelect();
            }

            LassoControl canvase;
            Visual visual2 = e.OriginalSource as Visual;

            if (visual2 != null)
            {
                canvase = ControlsTool.FindVisualParent<LassoControl>(visual2, true);
            }
            else
            {
                System.Windows.Media.Media3D.Visual3D visual3D = e.OriginalSource as System.Windows.Media.Media3D.Visual3D;
                canvase = visual3D != null ? ControlsTool.FindVisualParent<LassoControl>(visual3D, true) : null;
            }

            // A lasso tool in keep mode gets the press first, and if it consumes the press,
            // handling stops. Otherwise an active lasso clears its selection when the press falls
            // outside a LassoControl and the lasso's own popup is not under the mouse.
            if (boardCanvas.CurrentLassoTool.IsKeep)
            {

                //点击画布部分被处理了，防止CleanBox清楚了图形
                if (boardCanvas.CurrentLassoTool?.MouseDown(curPoint,true) ==true)
                {
                    e.Handled = true;
                    return;
                }
            }
            //选中组件后再次点击空白区域自动取消
            else if (boardCanvas.IsLasso && canvase == null)
            {
                if (boardCanvas.CurrentLassoTool?.IsPopupMouseOver() == false)
                {
                    boardCanvas.CurrentLassoTool?.Clear(true);
                }
            }
        }

        /// <summary>
        /// Walks the whole visual subtree depth-first, closing each open CustomPopup that has
        /// LostFocusClose set and has neither mouse nor stylus over it.
        /// </summary>
        private void FindPopupAndClose(Visual myVisual, Point point)
        {
            if (myVisual == null)
            {
                return;
            }

            for (int index = 0; index < VisualTreeHelper.GetChildrenCount(myVisual); index++)
            {
                Visual visual = VisualTreeHelper.GetChild(myVisual, index) as Visual;

                if (visual != null)
                {
                    CustomPopup customPopup = visual as CustomPopup;

                    if (customPopup != null && !customPopup.IsMouseOver && !customPopup.IsStylusOver)
                    {
                        if (customPopup.LostFocusClose && customPopup.IsOpen)
                        {
                            customPopup.IsOpen = false;
                        }
                    }
                    FindPopupAndClose(visual, point);
                }
            }
        }

        /// <summary>
        /// Host window lost focus: the current popup closes, the thumbnail popup closes only when
        /// it is showing photos, an open poem popup closes, and the selection and atom menu are
        /// cleared.
        /// </summary>
        public void WhiteBoardControl_Deactivated(object sender, EventArgs e)
        {
            if (!this.IsLoaded) return;

            if (curentPop != null)
            {
                curentPop.IsOpen = false;
            }

            if (thumbsPopup.IsOpen)
            {
                if (((ContentControl)thumbsPopup.Child).Content?.GetType().Name == "PhotoThums")
                {
                    thumbsPopup.IsOpen = false;
                }
            }
            // boardCanvas is read again from DataContext here, and the poem check below uses it
            // without a null check.
            this.boardCanvas = this.DataContext as WhiteBoardCanvas;

            if (boardCanvas.PoemPreview != null && boardCanvas.PoemPreview.PoemPreviewControl.CheckedPopup != null &&
                boardCanvas.PoemPreview.PoemPreviewControl.CheckedPopup.IsOpen)
            {
                boardCanvas.PoemPreview.PoemPreviewControl.ClosePotryPopupWindow();
            }
            boardCanvas.CleanSelect();
            boardCanvas.ShowAtomMenu = false;
            this.FindPopupAndClose(this, new Point(0, 0));

        }
        #endregion

        #region 属性变化
        /// <summary>
        /// Keeps boardCanvas and the geometry tool panel pointed at the new DataContext. A
        /// non-canvas context sets both to null, and the page list receives that value too.
        /// </summary>
        private void WhiteBoardControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.boardCanvas = this.DataContext as WhiteBoardCanvas;
            this.Tools_GeometryTools.WhiteBoardCanvas = this.boardCanvas;

            if (this.boardCanvas != null)
            {
                if (GlobalConfig.IsZenvelin)
                {
                    //智能跟手
                    boardCanvas.EnableTurbo = true;
                }

                // Each canvas assigned as DataContext gets this subscription, which feeds MenuType
                // and ShowAtomMenu changes into the menu code.
                boardCanvas.PropertyChanged += BoardCanvas_PropertyChanged;
            }
            this.pageList.SetFile(this.boardCanvas);
        }

        /// <summary>
        /// MenuType refreshes the whole menu; ShowAtomMenu becoming false closes the stay-open
        /// popups.
        /// </summary>
        private void BoardCanvas_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MenuType")
            {
                this.UpdateMenu();
                return;
            }

            if (e.PropertyName == "ShowAtomMenu")
            {
                if (this.boardCanvas.ShowAtomMenu)
                {
                    this.ShowSubMenu();
                    return;
                }

                this.HideSubMenu();
            }
        }
        #endregion

        #region 缩放宽度更新
        /// <summary>
        /// Aligns the thumbnail popup with the page button. With thumbsThums 600 wide and cbPages
        /// 40 wide, x = 600 - 131 - 14 - 20 = 435, so the offset becomes -435.
        /// </summary>
        private void ThumbsSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double x = thumbsThums.ActualWidth - 131 - 14 - cbPages.ActualWidth / 2;
            thumbsPopup.HorizontalOffset = -x;
        }
        #endregion

        #region 按钮操作
        /// <summary>
        /// 点击开启触控批注
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnBeginSplit(object sender, RoutedEventArgs e)
        {
            // Turns on split view and resets both halves to the black pen button tinted with the
            // canvas's default pen colour.
            log.Debug("WhiteBoardControl BtnSplitViewClick");
            this.insertMore.IsChecked = false;
            this.boardCanvas.IsSplitView = true;
            LeftPenBlack.IsChecked = true;
            RightPenBlack.IsChecked = true;
            RightPenBlack.Background = boardCanvas.DefalutPenColor;
            LeftPenBlack.Background = boardCanvas.DefalutPenColor;
            boardCanvas.ShowSplitGestureTip();
        }
        /// <summary>
        /// Stylus lifts on a radio button apply that pen or eraser, with the stylus device passed
        /// along to pick the split half. A lift elsewhere ends that device's erase stroke, if one
        /// is running.
        /// </summary>
        private void Grid_PreviewStylusUp(object sender, StylusEventArgs e)
        {
            Control control = e.Source as Control;

            if (control != null)
            {
                RadioButton toggleButton = control as RadioButton;

                if (toggleButton != null)
                {
                    SetPenAttribute(toggleButton, e.Device);
                    return;
                }
            }

            if (boardCanvas.TryGetSplitViewInfo(e.Device, out SplitViewInfo info))
            {
                if (info.SplitEraser != null && info.SplitEraser.IsErasering)
                {
                    info.SplitEraser.MouseUp(default(Point));
                    return;
                }
            }
        }
        /// <summary>
        /// A logged-in user sets IsLoadAtom before the page is added; AddPage receives -1 and null.
        /// </summary>
        private void BtnAddPage(object sender, RoutedEventArgs e)
        {
            if ((userHead.DataContext as UserModel)?.IsLogin == true)
            {
                boardCanvas.IsLoadAtom = true;
            }
            boardCanvas.AddPage(-1, null);
        }

        /// <summary>
        /// 下一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNextPage(object sender, RoutedEventArgs e)
        {
            Next();
        }
        /// <summary>
        /// 上一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPrePage(object sender, RoutedEventArgs e)
        {
            Pre();
        }

        /// <summary>
        /// Double clicks on the page buttons are swallowed.
        /// </summary>
        private void BtnPage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Marked handled so the click does not bubble to enclosing handlers.
        /// </summary>
        private void BtnUndoClick(object sender, RoutedEventArgs e)
        {
            boardCanvas.Undo();
            e.Handled = true;
        }

        private void BtnReDoClick(object sender, RoutedEventArgs e)
        {
            boardCanvas.Redo();
            e.Handled = true;
        }

        /// <summary>
        /// Swallows mouse presses on the pen grid so they go no further.
        /// </summary>
        private void GridPen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// 添加文本
        /// </summary>
        private void InsertText(object sender, RoutedEventArgs e)
        {
            // Activates the text tool through SetToolsClick; only when the active tool is then a
            // TxtTool is a text box added.
            SetToolsClick(sender, e);
            TxtTool txtTool = boardCanvas.ToolManager.ActiveTool as TxtTool;

            if (txtTool != null)
            {
                // Centre of this control minus half of a 248×96 box, converted to canvas space; on
                // 1920×1080 that is (836, 492) before conversion.
                Point position = new Point((this.ActualWidth - 248) / 2, (this.ActualHeight - 96) / 2);
                position = TranslatePoint(position, boardCanvas);

                // The first text box, a new page, or an empty stored page id starts over at the
                // centre point.
                if (LastAddTextPoint == default(Point) || LastSlidePageId != boardCanvas.CurPage.Id || String.IsNullOrEmpty(LastSlidePageId))
                {
                    LastAddTextPoint = position;
                    LastSlidePageId = boardCanvas.CurPage.Id;
                }
                else
                {
                    if (txtTool.IsAddNew)
                    {
                        // On the same page each new box steps 32 pixels right and down from the
                        // previous one, for example (836,492), then (868,524), then (900,556), in
                        // canvas space; the step applies only when the tool reports IsAddNew.
                        LastAddTextPoint += new Vector(32, 32);
                    }
                }
                txtTool.AddNewText(position, LastAddTextPoint);
            }

            GernerMethod.SendDotModel(DotOperaType.Text_BlankPage_Click);
        }

        /// <summary>
        /// Chooses the control from the event's OriginalSource when there is one, otherwise from
        /// sender. Unnamed controls and the geometry, pinning, altimeter, chemistry and physics
        /// buttons return at once, keeping the previous tool.
        /// </summary>
        public void SetToolsClick(object sender, RoutedEventArgs e = null)
        {
            var senderControl = e != null ? e.OriginalSource as FrameworkElement : sender as FrameworkElement;

            //当选择左侧工具按钮时，保留上次选择的工具按钮状态（右侧分组上的按钮不保留）
            //保留绘图工具，几何工具，设备工具以及化学类与画板上的工具
            if (senderControl.Name == "" || senderControl.Name == "btnGeometry" || senderControl.Name == "btnZhiDing"
                || senderControl.Name == "btnAltimeter" || senderControl.Name == "btnChemist" || senderControl.Name == "btnphysics")
            {
                return;
            }
            lastToolBtn = senderControl.Name;
            if (senderControl != null)
            {
                // Names of the form "btnXxx" outside the exclusion list become a tool name by
                // dropping "btn" and lowering the case: "btnPen" gives "pen" and "btnPointer"
                // gives "pointer".
                if (senderControl.Name != null &&
                    senderControl.Name.Length >= 4 &&
                    senderControl.Name.StartsWith("btn") &&
                    senderControl.Name.ToLower() != "btnAddECDict".ToLower() &&
                    senderControl.Name.ToLower() != "btnTimer".ToLower() &&
                    senderControl.Name != "btnTakePhoto" &&
                    senderControl.Name != "btnWhiteBoard")
                {
                    var toolName = senderControl.Name.Replace("btn", "").ToLower();
                    boardCanvas.SetActiveTool(toolName);
                }
            }
        }

        /// <summary>
        /// Closes the shape popup before the chosen shape tool is activated.
        /// </summary>
        private void BtnShapeClick(object sender, RoutedEventArgs e)
        {
            this.PART_Popup.IsOpen = false;
            SetToolsClick(sender, e);
        }

        /// <summary>
        /// Common open handler for toolbar popups. It forces a position refresh, refuses the pen
        /// popup while the pen setting window is open, and closes competing menus when the
        /// thumbnail popup opens. Every popup that gets past the early returns is recorded in
        /// curentPop.
        /// </summary>
        public void PopupOpen(object sender, EventArgs e)
        {
            Popup popup = sender as Popup;

            if (popup != null)
            {
                // Changing the offset and setting it back makes the popup recompute its position
                // against its target.
                double x = popup.HorizontalOffset;
                popup.HorizontalOffset = popup.HorizontalOffset + 1;
                popup.HorizontalOffset = x;

                if (popup.Name == "PART_PopupPen" && this.IsPenSettingWindowOpened)
                {
                    (sender as Popup).IsOpen = false;
                    return;
                }

                // A photo thumbnail view returns early and is not recorded in curentPop. A
                // page-list view first asks the canvas to regenerate the current page's thumbnail.
                if (popup.Name == "thumbsPopup")
                {
                    object content = ((ContentControl)popup.Child).Content;
                    if (content?.GetType().Name == "PhotoThums") return;

                    if (content == contentGrid)
                    {
                        var boardCanvas = this.DataContext as WhiteBoardCanvas;
                        boardCanvas.CreateThumbNow(boardCanvas.CurPage);
                    }

                    this.insertShape.IsChecked = false;
                    this.insertMore.IsChecked = false;
                    this.userHead.showHead.IsChecked = false;
                    this.userHead.PopupHead.IsOpen = false;
                }
                if (popup.Name == "PART_Popup")
                {
                    this.userHead.PopupHead.IsOpen = false;
                }
                if (popup.Name == "Tools_Popup")
                {
                    this.userHead.PopupHead.IsOpen = false;
                }

                this.curentPop = popup;
            }
        }

        /// <summary>
        /// Clears curentPop when the closing popup is the recorded one. The gesture-guide popup
        /// additionally consults the stored user and the per-user one-stroke flag before hiding the
        /// guide.
        /// </summary>
        public void PopupClosed(object sender, EventArgs e)
        {
            log.Debug("WhiteBoardControl PopupClosed:" + (sender != null ? sender.ToString() : null));
            if (object.Equals(this.curentPop, sender))
            {
                this.curentPop = null;
            }

            Popup popup = sender as Popup;
            if (popup == null)
                return;

            if (popup.Name == "PART_PopupPenGuesture" && this.GridPenGuesture.Visibility == Visibility.Visible)
            {
                object param = GlobalConfig.GetParams("UserInfo", null);
                if (param != null)
                {
                    UserModel model = param as UserModel;
                    if (model == null || model.IsEmpty())
                    {
                        return;
                    }

                    object value = GlobalConfig.GetParams("oneStroke" + model.Id.ToString(), null);
                    if (value != null || (bool)value == false)
                    {
                        this.GridPenGuesture.Visibility = Visibility.Hidden;
                        this.PenPoint.StopPlay();

                        ModuleEventData eventData = new ModuleEventData((long)MsgTypeDef.ClientMsgType_ShowOneStroke, "oneStroke");
                        EventBus.GetInstance().AsycTriggerId(eventData);
                    }
                }
            }
        }

        /// <summary>
        /// 关闭页面缩览图时，关闭pageListControl的批量删除模式，恢复默认删除按钮图标
        /// </summary>
        public void ThumsPopupClosed(object sender, EventArgs e)
        {
            // Leaves the page list's batch selection mode before the shared close handling.
            pageList.CbSel.IsChecked = false;
            PopupClosed(sender, e);
        }

        /// <summary>
        /// 橡皮操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void BtnEraser_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 添加图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void InsertImage(object sender, RoutedEventArgs e)
        {
            // Multiple images can be picked. After OK, the pointer tool is activated before the
            // images are added, so the inserted images are not drawn over by a pen.
            System.Windows.Forms.OpenFileDialog openFile = new System.Windows.Forms.OpenFileDialog()
            {
                Filter = "图片文件|*.jpg;*.jpeg;*.gif;*.bmp;*.tif;*.tiff;*.png",
                Multiselect = true
            };
            if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.SetToolsClick(btnPointer, null);
                boardCanvas.AddImages(false, false, openFile.FileNames);
                GernerMethod.SendDotModel(DotOperaType.Image_InsertImage_Click, 1);
            }
        }

        /// <summary>
        /// Toggle buttons here carry their popup in Tag, and checking opens it, unchecking closes
        /// it. While the pen setting window is open, the small pen button is refused, and the main
        /// pen button instead selects the matching pen type in that window.
        /// </summary>
        public void PART_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleButton = sender as ToggleButton;

            if (this.IsPenSettingWindowOpened && toggleButton.Name == "PART_BtnPen")
            {
                toggleButton.IsChecked = false;
                return;
            }

            if (this.IsPenSettingWindowOpened && toggleButton.Name == "btnPen")
            {
                PenSettingWindow window = boardCanvas.PenSetting;

                if (window != null)
                {
                    // The current pen type's integer value is matched against the Tag text of the
                    // window's pen type radio buttons, and the first match is checked.
                    int type = (int)InkConstants.PenType;

                    foreach (RadioButton item in window.penSettingControl.StkPenType.Children.OfType<RadioButton>())
                    {
                        if (item.Tag != null)
                        {
                            if (item.Tag.ToString() == (type.ToString() ?? ""))
                            {
                                item.IsChecked = true;
                                break;
                            }
                        }
                    }
                }

                return;
            }

            Popup popup = ((FrameworkElement)sender).Tag as Popup;

            if (popup != null)
            {
                Console.WriteLine("Popup:" + popup.IsOpen.ToString());
                popup.IsOpen = toggleButton.IsChecked == true;
            }
        }

        /// <summary>
        /// cbShowTool collapsed means the toolbar is on screen, so the toolbar slides away;
        /// otherwise the show-tool button slides away first. Either way, ControlToolHide is raised
        /// at once, before the animations finish.
        /// </summary>
        public void BtnHideClick(object sender, RoutedEventArgs e)
        {
            if (this.cbShowTool.Visibility == Visibility.Collapsed)
            {
                HideToolByStoryboard();
                GernerMethod.SendDotModel(DotOperaType.HideTools);
            }
            else
            {
                HideToolCheckBtnByStoryboard();
                GernerMethod.SendDotModel(DotOperaType.UnHideTools);
            }

            ControlToolHide?.Invoke(sender, e);
        }

        /// <summary>
        /// Slides the toolbar down by 70 pixels over 120 ms with an ease-in. Completion makes the
        /// show-tool button visible and then slides it in.
        /// </summary>
        public void HideToolByStoryboard()
        {
            // FillBehavior.Stop drops the animated value when the animation ends, so the Completed
            // handler sets the final offsets on each element itself.
            Storyboard sb = new Storyboard() { FillBehavior = FillBehavior.Stop };

            MatrixTransform matrix;
            // A MatrixTransform is installed first so the start value can be read as a matrix.
            if (!(StkAllTool.RenderTransform is MatrixTransform))
            {
                matrix = new MatrixTransform(StkAllTool.RenderTransform.Value);
                StkAllTool.RenderTransform = matrix;
            }
            var fromMatrix = StkAllTool.RenderTransform.Value;
            var toMatrix = new Matrix();
            toMatrix.OffsetY = 70;

            var ma1 = new MatrixAnimation(fromMatrix, toMatrix, TimeSpan.FromMilliseconds(120));

            var cub1 = new CubicEase();
            cub1.EasingMode = EasingMode.EaseIn;
            ma1.EasingFunction = cub1;

            var splineDoubleKeyFrame = new SplineDoubleKeyFrame() { KeyTime = KeyTime.FromPercent(1.0), Value = 70 };
            var keySpline = new KeySpline() { ControlPoint1 = new Point(0.40, 0.0), ControlPoint2 = new Point(1.0, 1.0) };
            splineDoubleKeyFrame.KeySpline = keySpline;
            // The tool stack, the user head, the right grid and the show-tool button all receive
            // the 70-pixel offset directly.
            ma1.Completed += (s, e) =>
            {
                this.cbShowTool.Visibility = Visibility.Visible;
                this.UnlockProperty(toMatrix, StkAllTool);
                this.UnlockProperty(toMatrix, userHead);
                this.UnlockProperty(toMatrix, gridRight);
                this.UnlockProperty(toMatrix, cbShowTool);

                ShowToolCheckBtnByStoryboard();

            };


            Storyboard.SetTargetProperty(ma1, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            Storyboard.SetTargetProperty(splineDoubleKeyFrame, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));

            Storyboard.SetTarget(ma1, this);
            sb.Children.Add(ma1);

            sb.Begin();
        }

        /// <summary>
        /// Reverse of HideToolByStoryboard. This control is first moved to a 70-pixel offset while
        /// its children return to identity, then this control animates back to 0 over 280 ms with
        /// an ease-out.
        /// </summary>
        public void ShowToolByStoryboard()
        {
            var fromMatrix = Matrix.Identity;
            fromMatrix.OffsetY = 70;
            this.UnlockProperty(fromMatrix, this);
            this.UnlockProperty(Matrix.Identity, StkAllTool);
            this.UnlockProperty(Matrix.Identity, gridRight);
            this.UnlockProperty(Matrix.Identity, userHead);

            Storyboard sb = new Storyboard() { FillBehavior = FillBehavior.Stop };

            MatrixTransform matrix;
            if (!(this.RenderTransform is MatrixTransform))
            {
                matrix = new MatrixTransform(this.RenderTransform.Value);
                this.RenderTransform = matrix;
            }

            var srcMatrix = this.RenderTransform.Value;
            Matrix destMatrix = new Matrix();

            destMatrix.OffsetY = 0;


            var ma1 = new MatrixAnimation(srcMatrix, destMatrix, TimeSpan.FromSeconds(.28));
            var cub1 = new CubicEase();
            cub1.EasingMode = EasingMode.EaseOut;
            ma1.EasingFunction = cub1;


            var splineDoubleKeyFrame = new SplineDoubleKeyFrame() { KeyTime = KeyTime.FromPercent(1.0), Value = 70 };
            var keySpline = new KeySpline() { ControlPoint1 = new Point(0.0, 0.0), ControlPoint2 = new Point(0.20, 1.0) };
            splineDoubleKeyFrame.KeySpline = keySpline;
            // The show-tool button is collapsed again, and this control's offset is pinned to
            // identity once the animation stops holding it.
            ma1.Completed += (s, e) =>
            {
                this.cbShowTool.Visibility = Visibility.Collapsed;
                this.UnlockProperty(Matrix.Identity, this);
            };

            Storyboard.SetTarget(ma1, this);
            Storyboard.SetTargetProperty(ma1, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            Storyboard.SetTargetProperty(splineDoubleKeyFrame, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));

            sb.Children.Add(ma1);
            sb.Begin();

        }

        /// <summary>
        /// Slides the show-tool button up from 68 pixels to 0 over 280 ms and pins it at 0 when
        /// done.
        /// </summary>
        public void ShowToolCheckBtnByStoryboard()
        {
            Matrix mat = new Matrix(1.0, 0.0, 0.0, 1.0, 0, 68);
            Storyboard sb = new Storyboard() { FillBehavior = FillBehavior.Stop };

            Matrix toMatrix = new Matrix();
            toMatrix.OffsetY = 0;

            var ma1 = new MatrixAnimation(mat, toMatrix, TimeSpan.FromSeconds(.28));
            var cub1 = new CubicEase();
            cub1.EasingMode = EasingMode.EaseOut;
            ma1.EasingFunction = cub1;


            var splineDoubleKeyFrame = new SplineDoubleKeyFrame() { KeyTime = KeyTime.FromPercent(1.0), Value = 68 };
            var keySpline = new KeySpline() { ControlPoint1 = new Point(0.0, 0.0), ControlPoint2 = new Point(0.20, 1.0) };
            splineDoubleKeyFrame.KeySpline = keySpline;
            ma1.Completed += (s, e) =>
            {
                this.UnlockProperty(toMatrix, cbShowTool);
            };

            Storyboard.SetTarget(ma1, this.cbShowTool);
            Storyboard.SetTargetProperty(ma1, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            Storyboard.SetTargetProperty(splineDoubleKeyFrame, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));

            sb.Children.Add(ma1);
            sb.Begin();
        }

        /// <summary>
        /// Slides the show-tool button down from 0 to 68 pixels over 120 ms, pins it there, and
        /// then starts the toolbar's return animation.
        /// </summary>
        public void HideToolCheckBtnByStoryboard()
        {
            Matrix mat = new Matrix(1.0, 0.0, 0.0, 1.0, 0, 0);
            Storyboard sb = new Storyboard() { FillBehavior = FillBehavior.Stop };

            Matrix toMatrix = new Matrix();
            toMatrix.OffsetY = 68;

            var ma1 = new MatrixAnimation(mat, toMatrix, TimeSpan.FromSeconds(.12));
            var cub1 = new CubicEase();
            cub1.EasingMode = EasingMode.EaseIn;
            ma1.EasingFunction = cub1;


            var splineDoubleKeyFrame = new SplineDoubleKeyFrame() { KeyTime = KeyTime.FromPercent(1.0), Value = 68 };
            var keySpline = new KeySpline() { ControlPoint1 = new Point(0.0, 0.0), ControlPoint2 = new Point(0.20, 1.0) };
            splineDoubleKeyFrame.KeySpline = keySpline;
            ma1.Completed += (s, e) =>
            {
                this.UnlockProperty(toMatrix, cbShowTool);

                this.ShowToolByStoryboard();
            };

            Storyboard.SetTarget(ma1, this.cbShowTool);
            Storyboard.SetTargetProperty(ma1, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            Storyboard.SetTargetProperty(splineDoubleKeyFrame, new PropertyPath("(UIElement.RenderTransform).(MatrixTransform.Matrix)"));
            sb.Children.Add(ma1);
            sb.Begin();
        }

        /// <summary>
        /// Applies only the matrix's offsets to the element; its scale and rotation are kept.
        /// </summary>
        public void UnlockProperty(Matrix toMatrix, FrameworkElement element)
        {
            if (element != null)
            {
                this.SetLocation(toMatrix.OffsetX, toMatrix.OffsetY, element);
            }
        }

        /// <summary>
        /// Copies the element's current matrix, replaces OffsetX and OffsetY, and assigns a new
        /// MatrixTransform with the result.
        /// </summary>
        void SetLocation(double x, double y, FrameworkElement element)
        {
            MatrixTransform matrix;
            if (!(element.RenderTransform is MatrixTransform))
            {
                matrix = new MatrixTransform(element.RenderTransform.Value);
                element.RenderTransform = matrix;
            }
            var m = ((MatrixTransform)element.RenderTransform).Matrix;
            m.OffsetX = x;
            m.OffsetY = y;
            element.RenderTransform = new MatrixTransform(m);
        }

        /// <summary>
        /// With the pen setting window open, selecting the eraser clears every pen type choice in
        /// that window.
        /// </summary>
        private void BtnEraser_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsPenSettingWindowOpened && this.IsLoaded)
            {
                PenSettingWindow window = boardCanvas.PenSetting;

                if (window != null)
                {

                    foreach (RadioButton item in window.penSettingControl.StkPenType.Children.OfType<RadioButton>())
                    {
                        item.IsChecked = false;
                    }
                }
            }
        }

        private void BtnGeometry_Click(object sender, RoutedEventArgs e)
        {
            this.Tools_Tools.Visibility = Visibility.Collapsed;
            this.Tools_GeometryTools.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides both sub-panels and shows the main tools panel again.
        /// </summary>
        private void BtnReturnClick(object sender, RoutedEventArgs e)
        {
            this.Tools_GeometryTools.Visibility = Visibility.Collapsed;
            this.Tools_PhysicsTools.Visibility = Visibility.Collapsed;
            this.Tools_Tools.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// When the popup closes because the more button itself is being pressed, the panel is not
        /// reset.
        /// </summary>
        private void ToolsPopupClosed(object sender, EventArgs e)
        {
            if (this.insertMore.IsPressed)
            {
                return;
            }
            this.BtnReturnClick(null, null);
        }

        /// <summary>
        /// Starts the clear-all slider drag. The grab point is recorded relative to eraserMove, so
        /// the handle keeps the same offset from the pointer.
        /// </summary>
        public void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.img.CaptureMouse();
                eraserPt = e.GetPosition(eraserMove);
            }
        }

        public void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!eraserPt.HasValue)
                    return;
                var p = e.GetPosition(eraserMove);
                double x = p.X - eraserPt.Value.X;
                // The handle's left margin is clamped to 19..133. Example: grabbed at x = 10 and
                // dragged to x = 140, the margin becomes 130, which clears everything on release.
                x = Math.Max(19, x);
                x = Math.Min(133, x);
                this.img.Margin = new Thickness(x, 0, 0, 0);
            }
        }

        /// <summary>
        /// Grab offset of the current slider drag; null when no drag is in progress, and ignored by
        /// MouseMove while null.
        /// </summary>
        private Point? eraserPt;
        public void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.img.IsMouseCaptured)
                this.img.ReleaseMouseCapture();

            // Releasing beyond 120 clears turbo strokes and pen content, closes the popup, resets
            // the handle and switches to the pen tool. Any shorter release slides the handle back
            // to 19.
            if (this.img.Margin.Left > 120)//全部擦除
            {
                boardCanvas.ClearTurbo();
                this.popEraserMove.IsOpen = false;
                this.img.Margin = new Thickness(19, 0, 0, 0);
                this.boardCanvas.CleanPen();
                this.SetToolsClick(this.btnPen, null);
            }
            else
            {
                // FillBehavior.Stop ends the margin animation, so the Completed handler writes the
                // final margin itself.
                var ani = new ThicknessAnimation()
                {
                    To = new Thickness(19, 0, 0, 0),
                    Duration = TimeSpan.FromMilliseconds(300),
                    FillBehavior = FillBehavior.Stop,
                };
                ani.Completed += (a, b) =>
                {
                    this.img.Margin = new Thickness(19, 0, 0, 0);
                };
                this.img.BeginAnimation(FrameworkElement.MarginProperty, ani);
            }
            this.eraserPt = null;
            // Raised after every release, whether or not anything was cleared.
            boardCanvas.RaiseAtomAdded(boardCanvas.CurPage, null);
        }

        /// <summary>
        /// Updates the canvas text colour and records an update for the selected atom, but only
        /// when the brush text differs.
        /// </summary>
        public void ToggleButton_ColorChecked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = e.Source as RadioButton;

            if (rb != null)
            {
                IAtom atom = boardCanvas.SelectAtom;
                if (atom != null)
                {
                    if (boardCanvas.TextColor.ToString() != rb.Background.ToString())
                    {
                        boardCanvas.TextColor = rb.Background;
                        boardCanvas.OperaAtom(atom, ActionType.update, null);
                        atom.InvalidateVisual();
                    }
                }
            }
        }

        /// <summary>
        /// Repositions the atom popup on open and on every size change, since its size is part of
        /// the centring math.
        /// </summary>
        public void AtomPopupOpen(object sender, EventArgs e)
        {
            log.Debug("AtomPopupOpen");

            if (this.boardCanvas != null)
            {
                this.ShowPopAtom(this.boardCanvas.SelectAtom);
                this.boardCanvas.SetPropretyChanged(this.boardCanvas, "TextColor");
            }
        }
        public void PopAtomSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.boardCanvas != null)
            {
                this.ShowPopAtom(this.boardCanvas.SelectAtom);
            }
        }

        #region 汉字卡
        /// <summary>
        /// Each insert-menu action closes the more menu, asks the canvas to show the tool, and
        /// sends a usage event.
        /// </summary>
        private void btnAddHanziCard_Click(object sender, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            boardCanvas.AddHanziTool("");
            GernerMethod.SendDotModel(DotOperaType.HanziTool_Click);
        }
        #endregion

        #region 六线三格

        private void btnsixiansange_Click(object sender, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            boardCanvas.AddSiXianSanGe("", false, new Rect(), true);
            GernerMethod.SendDotModel(DotOperaType.LineTools_Click);
        }
        #endregion

        #region 汉语词典
        private void btnAddECDict_Click(object sender, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            boardCanvas.ShowECDict();
            GernerMethod.SendDotModel(DotOperaType.ECDict_Click);
        }
        #endregion

        #region 一笔成诗
        private void BtnPoetryCard_Click(object sender, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            boardCanvas.ShowPoetry();
            GernerMethod.SendDotModel(DotOperaType.ShowPoetry, "click");
        }
        #endregion

        #region 
        private void btnChemist_Click(object sender, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            boardCanvas.ShowChemist();
            GernerMethod.SendDotModel(DotOperaType.Chemist_Click, "click");
        }
        #endregion

        #region
        /// <summary>
        /// Switches the tools popup to the physics sub-panel, as BtnGeometry_Click does for
        /// geometry.
        /// </summary>
        private void btnphysics_Click(object sender, RoutedEventArgs e)
        {
            this.Tools_Tools.Visibility = Visibility.Collapsed;
            this.Tools_PhysicsTools.Visibility = Visibility.Visible;
            GernerMethod.SendDotModel(DotOperaType.physics_Click);
        }
        #endregion

        /// <summary>
        /// Called from the physics panel's line tool event hooked in the constructor.
        /// </summary>
        private void btnphysicslinetool_click()
        {
            this.insertMore.IsChecked = false;
            boardCanvas.ShowPhysicsLine();
            GernerMethod.SendDotModel(DotOperaType.physics_LineTool_Click);
        }

        private void btnPhysicsFlatThrowTool_Click()
        {
            this.insertMore.IsChecked = false;
            boardCanvas.ShowPhysicsFlatThrow();
            GernerMethod.SendDotModel(DotOperaType.physics_Flat_LineTool_Click);
        }

        #region 数学画板
        /// <summary>
        /// While the math board still needs downloading, a click shows the downloading state and
        /// requests the download instead of opening the board.
        /// </summary>
        private void btnmathboard_Click(object sender, RoutedEventArgs e)
        {
            if (btnmathboard.DownloadState == DisableButton.DownloadStates.Download)
            {
                AdjustOnlineDownloadClassToolState(Constants.OnlineDownloadTypes.Mathboard, DisableButton.DownloadStates.Downloading, 0);
                onlineDownloadHelper.SendStartDownloadMsg(Constants.OnlineDownloadTypes.Mathboard);
            }
            else
            {
                this.insertMore.IsChecked = false;
                boardCanvas.ShowMathBoard();
                GernerMethod.SendDotModel(DotOperaType.mathboard_Click);
            }
        }
        #endregion

        /// <summary>
        /// Clicks on geometry tools switch to the pointer tool.
        /// </summary>
        private void GeometryTools_Click(object sender, RoutedEventArgs e)
        {
            this.SetToolsClick(btnPointer, null);
        }

        private void BtnAddLine_Click(object sender, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            boardCanvas.AddLineSegment();
        }

        private void BtnAddCube_Click(object sender, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            boardCanvas.AddCube();
            GernerMethod.SendDotModel(DotOperaType.Geometry3D_Click, 1);
        }

        private void BtnAddCone_Click(object sender, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            boardCanvas.AddCone();
            GernerMethod.SendDotModel(DotOperaType.Geometry3D_Click, 2);
        }

        private void BtnAddCylinder_Click(object sener, RoutedEventArgs e)
        {
            this.insertMore.IsChecked = false;
            boardCanvas.AddCylinder();
            GernerMethod.SendDotModel(DotOperaType.Geometry3D_Click, 3);
        }

        /// <summary>
        /// Delete command binding target; it removes the canvas's current selection.
        /// </summary>
        public void DeleteExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            boardCanvas.DeleteAtom();
        }

        private void BtnTimer_Click(object sender, RoutedEventArgs e)
        {
            log.Debug("WhiteBoardControl BtnTimer_Click");
            this.insertMore.IsChecked = false;
            boardCanvas.ShowTimer();
        }

        /// <summary>
        /// Opens the whiteboard, then on a worker thread waits up to 5 s, polling every 100 ms, for
        /// its window title. It then spends up to 5 more seconds forcing that window to the
        /// foreground once it is visible.
        /// </summary>
        private void BtnWhiteBoardClick(object sender, RoutedEventArgs e)
        {
            log.Debug("WhiteBoardControl BtnWhiteBoardClick");
            if (boardCanvas != null && boardCanvas.IsNotWhteBoard)
            {
                UtilTools.StartMainSourceWindow(StartType.whiteboard.ToString(), true);

                //切换白板暂停播放的ppt媒体
                boardCanvas.PausePlayerOnWhitebordChanged();
            }
            LoginAppTask.GetLoginTaskInt().StartLoginApp();
            OpenWhiteBoardAction?.Invoke(owner);
            ThreadTask.Run(() =>
            {
                IntPtr wbHandle = NativeMethods.FindWindow(null, SR.GetString("WindowTitle.WhiteBoard"));
                DateTime beginWaitTime = DateTime.Now;

                // The window is looked up by its localized title; if it never appears within the
                // limit, the handle stays zero and the second loop is skipped.
                while (wbHandle == IntPtr.Zero)
                {
                    if ((DateTime.Now - beginWaitTime).TotalSeconds >= 5) break;

                    wbHandle = NativeMethods.FindWindow(null, SR.GetString("WindowTitle.WhiteBoard"));
                    Thread.Sleep(100);
                }

                beginWaitTime = DateTime.Now;

                if (wbHandle != IntPtr.Zero)
                {
                    IntPtr frontWindow = NativeMethods.GetForegroundWindow();
                    bool isVisable = NativeMethods.IsWindowVisible(wbHandle.ToInt32());

                    // The loop exits once the whiteboard is both visible and the foreground
                    // window, or when its own 5-second limit runs out.
                    while (frontWindow != wbHandle || !isVisable)
                    {
                        if ((DateTime.Now - beginWaitTime).TotalSeconds >= 5) break;

                        isVisable = NativeMethods.IsWindowVisible(wbHandle.ToInt32());

                        if (isVisable)
                        {
                            log.Debug("辅助置顶白板");
                            NativeMethods.SetForegroundWindow(wbHandle);
                            frontWindow = NativeMethods.GetForegroundWindow();
                        }

                        Thread.Sleep(100);
                    }
                }
            });
        }

        /// <summary>
        /// The gesture-guide popup closes at once unless a non-empty user is stored whose
        /// one-stroke flag exists and is false. Every popup that stays open plays the shared pop-in
        /// storyboard and goes through PopupOpen.
        /// </summary>
        private void StoryPopupOpen(object sender, EventArgs e)
        {
            Popup pop = sender as Popup;

            if (pop == null)
                return;
            if (pop.Name == "PART_PopupPenGuesture")
            {
                object param = GlobalConfig.GetParams("UserInfo", null);
                if (param == null)
                {
                    pop.IsOpen = false;
                    return;
                }

                UserModel model = param as UserModel;
                if (model == null || model.IsEmpty())
                {
                    pop.IsOpen = false;
                    return;
                }

                object value = GlobalConfig.GetParams("oneStroke" + model.Id.ToString(), null);
                if (value == null || (bool)value == true)
                {
                    pop.IsOpen = false;
                    return;
                }

                this.GridPenGuesture.Visibility = Visibility.Visible;
                this.PenPoint.Play();

                ModuleEventData eventData = new ModuleEventData((long)MsgTypeDef.ClientMsgType_ShowOneStroke, "oneStrokeShow");
                EventBus.GetInstance().AsycTriggerId(eventData);
            }

            // The shared storyboard resource is cloned, so Completed handlers and running state
            // are not attached to the resource itself.
            Storyboard sb = (SR.GetValue("RG.Storyboard.MateWindow.Popup.Pop") as Storyboard).Clone();

            // Removing the finished storyboard drops its animated opacity, so opacity is set to 1
            // to keep the child visible.
            sb.Completed += (sender1, e1) =>
            {
                FrameworkElement root = pop.Child as FrameworkElement;
                sb.Remove(root);
                root.Opacity = 1;
            };

            // Begun as controllable, which Remove in the Completed handler requires.
            sb.Begin(pop.Child as FrameworkElement, true);
            PopupOpen(sender, e);
        }

        /// <summary>
        /// A mouse-up on the surrounding grid is turned into a click on the undo button, but only
        /// while that button is enabled.
        /// </summary>
        private void gridUndo_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released && btnUndo.IsEnabled)
            {
                btnUndo.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

        private void gridRecover_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released && btnRecover.IsEnabled)
            {
                btnRecover.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called from the geometry panel's return event hooked in the constructor.
        /// </summary>
        private void Tools_GeometryTools_ReturnButtonClick()
        {
            this.Tools_GeometryTools.Visibility = Visibility.Collapsed;
            this.Tools_Tools.Visibility = Visibility.Visible;
        }

        private void Tools_PhysicsTools_ReturnButtonClick()
        {
            this.Tools_PhysicsTools.Visibility = Visibility.Collapsed;
            this.Tools_Tools.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Detaches its own handler for 500 ms so repeated clicks cannot flip the background twice
        /// in a row.
        /// </summary>
        private void BtnChangeColor_Click(object sender, RoutedEventArgs e)
        {
            this.BtnChangeColor.Click -= BtnChangeColor_Click;
            ThreadTask.Delay(500).ContinueWith(t => Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.BtnChangeColor.Click += BtnChangeColor_Click;
            })));

            // Toggles the current page background between the two colour values named here, based
            // on the page's current colour text.
            boardCanvas.ChangeCurPageBackground(boardCanvas.CurPage.BgColor.ToString() == "#FF1B2920" ? "FFF5F5F5" : "FF1B2920", false);
        }

        /// <summary>
        /// Seconds left before the Hanzi network error popup auto-closes; 0 means no countdown is
        /// running.
        /// </summary>
        private int hanziNetErrorPopupShowTime = 0;
        /// <summary>
        /// The first open starts a 3-second countdown on a worker thread; reopening while it runs
        /// only resets the count to 3, extending the display.
        /// </summary>
        private void hanziNetErrorPopup_Opened(object sender, EventArgs e)
        {
            if (this.hanziNetErrorPopupShowTime == 0)
            {
                this.hanziNetErrorPopupShowTime = 3;

                Task.Run(() =>
                {
                    while (this.hanziNetErrorPopupShowTime > 0)
                    {
                        hanziNetErrorPopupShowTime--;
                        Thread.Sleep(1000);
                    }

                    // Once the countdown ends, the popup is closed on the UI thread and the
                    // counter is reset to 0 only if the popup was still open.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (this.hanziNetErrorPopup.IsOpen)
                        {
                            this.hanziNetErrorPopup.IsOpen = false;
                            this.hanziNetErrorPopupShowTime = 0;
                        }
                    }));
                });
            }
            else
            {
                this.hanziNetErrorPopupShowTime = 3;
            }
        }

        private void BtnEndSplitView(object sender, RoutedEventArgs e)
        {
            this.boardCanvas.IsSplitView = false;
        }

        /// <summary>
        /// The click source is cast straight to RadioButton, and SetPenAttribute receives no input
        /// device.
        /// </summary>
        private void StackPanel_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)(Control)e.Source;
            SetPenAttribute(rb);
        }
        #endregion
    }
}
