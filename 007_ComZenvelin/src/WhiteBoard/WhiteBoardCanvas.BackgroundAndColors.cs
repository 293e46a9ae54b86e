/*
 * Changes the current page's background colour and then recolours the page's content to contrast
 * with it. It also holds helpers for cloning follower strokes and poetry cards, reordering atoms,
 * setting up tools and routing board mouse presses. A colour change resets shared state through
 * ReadyForChangeColor, recolours each kind of atom and collects change events, then pushes an undo
 * record and raises page and shape events. It then schedules a timer whose callback saves the
 * subject-tool cards on the UI thread. UpdateThumbAfterChangeColor waits until changeShapeNum
 * matches the card list, then builds the page thumbnail. changeShapeNum, lastChangeColorPageId,
 * changeBackgroundThumbTimer and changeBackgroundSubjectCardList are shared between these steps
 * and the delayed callbacks, so a new colour change clears them first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using RG.WPF.Toolkit.Base;

namespace Com.Zenvelin.WhiteBoard
{
    public partial class WhiteBoardCanvas : Canvas, IUnTurbo, INotifyPropertyChanged, IDisposable, IPageCanvas, IComponentConnector
    {
        /// <summary>
        /// Normalises text into a Color and hands it to the Color overload. For example, "FFFFFFFF"
        /// becomes "#FFFFFFFF" before parsing. A string that fails to parse is logged and the page
        /// is left unchanged.
        /// </summary>
        public void ChangeCurPageBackground(string color, bool isRedoWay = false)
        {
            // Null or empty input falls back to the same value that the Color overload treats as
            // the one background that keeps shapes white.
            if (string.IsNullOrEmpty(color))
            {
                color = "#FF1B2920";
            }

            // Only a leading '#' is checked, so input that already has one is passed on as it is.
            if (!color.StartsWith("#"))
            {
                color = "#" + color;
            }

            Color value;
            // ConvertFromString throws on malformed text rather than returning null, so bad input
            // is caught here.
            try
            {
                value = (Color)ColorConverter.ConvertFromString(color);
            }
            catch (FormatException)
            {
                log.ErrorFormat("传入的color有误{0}", color);
                return;
            }

            // The parsed value goes through the Color overload, which refuses a page that is null
            // or already has this colour.
            ChangeCurPageBackground(value, isRedoWay);
        }

        /// <summary>
        /// Picks a random point in one of the eight zones around location, as in a 3x3 grid with
        /// the centre left out. Cases 0 to 2 lie above, 3 and 4 at the same height, and 5 to 7
        /// below. An outer offset has a magnitude in [atom, base) of the canvas size, and a
        /// middle-band offset lies in [-atom, atom). For example, ActualWidth 1000, divBase 0.3 and
        /// divAtom 0.1 give case 4 a left offset in [100, 300). divAtom must not exceed divBase,
        /// because Random.Next(min, max) throws when min is greater than max.
        /// </summary>
        private Point GetRandomLocationGapInAtom(Point location, float divBase, float divAtom)
        {
            Random random = new Random();
            // Next(8) yields 0 to 7, so each value has its own case.
            int index = random.Next(8);
            double left;
            double top;
            // Sizes are cast to int because Random.Next takes integer bounds.
            int baseWidth = (int)(divBase * ActualWidth);
            int baseHeight = (int)(divBase * ActualHeight);
            int atomWidth = (int)(divAtom * ActualWidth);
            int atomHeight = (int)(divAtom * ActualHeight);
            switch (index)
            {
                case 0:
                    left = -random.Next(atomWidth, baseWidth);
                    top = -random.Next(atomHeight, baseHeight);
                    break;
                case 1:
                    left = random.Next(-atomWidth, atomWidth);
                    top = -random.Next(atomHeight, baseHeight);
                    break;
                case 2:
                    left = random.Next(atomWidth, baseWidth);
                    top = -random.Next(atomHeight, baseHeight);
                    break;
                case 3:
                    left = -random.Next(atomWidth, baseWidth);
                    top = random.Next(-atomHeight, atomHeight);
                    break;
                case 4:
                    left = random.Next(atomWidth, baseWidth);
                    top = random.Next(-atomHeight, atomHeight);
                    break;
                case 5:
                    left = -random.Next(atomWidth, baseWidth);
                    top = random.Next(atomHeight, baseHeight);
                    break;
                case 6:
                    left = random.Next(-atomWidth, atomWidth);
                    top = random.Next(atomHeight, baseHeight);
                    break;
                case 7:
                    left = random.Next(atomWidth, baseWidth);
                    top = random.Next(atomHeight, baseHeight);
                    break;
                default:
                    left = 0.0;
                    top = 0.0;
                    break;
            }

            Console.WriteLine($"baseSize={baseWidth}x{baseHeight} atomSize={atomWidth}x{atomHeight}");
            // The offsets are in canvas pixels, taken from ActualWidth and ActualHeight, and
            // dividing by the page scale turns them into page units. For example, a 200 px offset
            // at a scale of 2 adds 100 to location.X.
            left /= CurPage.PagePara.Scal.Width;
            top /= CurPage.PagePara.Scal.Height;
            Console.WriteLine($"index:{index} left:{left} top:{top}");
            return new Point(location.X + left, location.Y + top);
        }

        /// <summary>
        /// Copies the source's follower strokes onto a cloned atom. Only union atoms whose shape is
        /// a LineShape are copied; each copy is moved with offset, re-parented to the clone's Id,
        /// added to the canvas and announced with a shape-added event. cloneAtom is cast to IAtom
        /// for its Id, so it is expected to be one.
        /// </summary>
        private void CloneUnionAtoms(ICommentsFollow srcAtom, ICommentsFollow cloneAtom, Vector offset)
        {
            // With no source followers, the clone's own UnionAtoms is left as it was.
            if (srcAtom == null || cloneAtom == null || (srcAtom.UnionAtoms?.Count ?? 0) == 0)
            {
                return;
            }

            // The clone gets a new list before it is filled, so it ends up holding only the copies
            // made below.
            cloneAtom.UnionAtoms = new List<IAtom>();
            foreach (IAtom unionAtom in srcAtom.UnionAtoms)
            {
                if (unionAtom.Shape is LineShape)
                {
                    if (unionAtom.Clone() is IAtom iAtom)
                    {
                        if (iAtom.Shape is LineShape lineShape)
                        {
                            // The copy's angle is reset before it is moved and given its new
                            // parent.
                            lineShape.BaseAngle = 0.0;
                            lineShape.MoveTo(offset.X, offset.Y);
                            lineShape.ParentId = (cloneAtom as IAtom).Id;
                            // IsFirstDraw is cleared because the copy is an existing stroke, not
                            // one being drawn.
                            iAtom.IsFirstDraw = false;
                        }

                        cloneAtom.AddLineAtom(iAtom);
                        AddIAtom(iAtom, false);
                        // ShapeIndex is taken as the last page slot, read right after AddIAtom has
                        // added the line.
                        EventCore.EventBus.GetInstance().AsycTriggerId(new Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED, iAtom, this)
                        {
                            PageId = CurPage.Id,
                            ShapeIndex = CurPage.ShapeCount - 1
                        });
                        iAtom.InvalidateVisual();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new poetry card at location from the source card's Poetry info and returns it,
        /// or returns null when that info is missing. The new card shares the source's UnionAtoms1
        /// reference. It is then added to the canvas, selected, synced and recorded for undo.
        /// </summary>
        private PoetryCard ClonePoetryCard(Point location, PoetryCard poetryCard)
        {
            if (poetryCard?.Info is Com.Zenvelin.SQLite.Model.Poetry poetry)
            {
                RG.WPF.Poetry.Controls.PoetryCardControl cardControl = new RG.WPF.Poetry.Controls.PoetryCardControl
                {
                    Author = poetry.Author,
                    Poetry = poetry.Info
                };
                RG.WPF.Poetry.Controls.AudioPlayer audioPlayer = new RG.WPF.Poetry.Controls.AudioPlayer
                {
                    PoetryInfo = cardControl.Poetry
                };
                PoemPreview poemPreview;
                // The display flags from the source preview are kept when its info can be read.
                // Otherwise a preview is built with only the third flag set.
                if (poetryCard.PoemPreview?.Info is Com.Zenvelin.SQLite.Model.Poetry previewPoetry)
                {
                    poemPreview = new PoemPreview(cardControl, audioPlayer, canvas, CurPage.PagePara, previewPoetry.TitleFlag, previewPoetry.PoetFlag, previewPoetry.OFlag, previewPoetry.IFlag);
                }
                else
                {
                    log.Error("克隆卡片未带有预览信息或预览卡片Info未正确获取，重新创建预览");
                    poemPreview = new PoemPreview(cardControl, audioPlayer, canvas, CurPage.PagePara, false, false, true, false);
                }

                // The card is built from the new preview's control, so the card and its preview
                // show the same poem.
                PoetryCard clonedCard = new PoetryCard(poemPreview.PoetryCardControl, canvas, CurPage.PagePara, location, audioPlayer, poemPreview, poetryCard.UnionAtoms1, false, default(Rect));
                // The back-link is set only now because the preview had to exist before the card
                // could be constructed.
                poemPreview.PoetryCard = clonedCard;
                clonedCard.ExpandButtonClick += OnClickExpandCard;
                // The undo entry is pushed before AddIAtom, so undoing the add refers to this same
                // card instance.
                PushNewUro2UndoList(CreateUndoObject(clonedCard, Com.Zenvelin.WhiteBoard.UndoRedo.ActionType.add, false));
                AddIAtom(clonedCard, false);
                SelectAtom = clonedCard;
                CloudUpdate(clonedCard);
                GernerMethod.SendDotModel(DotOperaType.CLICK_FUNCTION_CARD, 2);
                return clonedCard;
            }

            return null;
        }

        /// <summary>
        /// Turns mouse hit testing on or off for every atom on the current page that is a UIElement
        /// and is not a LineShape, so strokes keep their setting. With the default argument it
        /// disables hit testing, and with no page it does nothing.
        /// </summary>
        private void SetAtomMouseHitTest(bool isHitTestVisible = false)
        {
            if (CurPage == null)
            {
                return;
            }

            foreach (IAtom atom in CurPage.Atoms)
            {
                if (!(atom.Shape is LineShape) && atom is UIElement)
                {
                    (atom as UIElement).IsHitTestVisible = isHitTestVisible;
                }
            }
        }

        /// <summary>
        /// Runs once per IsShowSixiansangeEditTipShown flag. The first time a Letter is selected,
        /// it decides whether to show the edit tip and saves the first-show state. Setting the flag
        /// stops later selections from repeating this.
        /// </summary>
        private void CheckEditTipCanShow()
        {
            if (!IsShowSixiansangeEditTipShown && SelectAtom is Letter)
            {
                IsShowSixiansangeEditTip = GetEditTipCanShow();
                SaveEditTipFirstShow();
                IsShowSixiansangeEditTipShown = true;
            }
        }

        /// <summary>
        /// Moves an atom to newIndex in both the page list and the canvas Children, then puts its
        /// follower atoms in the slots just above it. If the atom is a line that follows a parent,
        /// it is attached to that parent again.
        /// </summary>
        private void Move(IAtom atom, int newIndex)
        {
            // The atom is looked up again by Id so the instance that is really on the page is the
            // one moved; an unknown Id makes the call do nothing.
            if ((atom = CurPage.Find((IAtom x) => x.Id == atom.Id)) == null)
            {
                return;
            }

            bool isFollowLine = false;
            ICommentsFollow parentFollow = null;
            Shape shape;
            // The parent is resolved before RemoveIAtom so the line can be added back to the
            // parent's followers after it is re-inserted.
            if ((shape = atom.Shape) is LineShape lineShape && lineShape.ParentId != null)
            {
                IAtom parentAtom = CurPage.Find((IAtom x) => x.Id == lineShape.ParentId);
                if (parentAtom != null)
                {
                    isFollowLine = true;
                    parentFollow = (parentAtom as ICommentsFollow) ?? parentAtom.Shape;
                }
            }

            RemoveIAtom(atom);
            ICommentsFollow follow = null;
            // The target is clamped to the end of the page list. For example, with 5 atoms a
            // newIndex of 9 becomes 5.
            newIndex = Math.Min(CurPage.Atoms.Count, newIndex);
            CurPage.InsertShape(atom, newIndex);
            // A Children index is the page index plus baseCount. For example, with baseCount 2,
            // page slot 3 becomes child slot 5, clamped to Children.Count.
            newIndex = Math.Min(base.Children.Count, newIndex + baseCount);
            base.Children.Insert(newIndex, atom as UIElement);
            if (isFollowLine && parentFollow != null)
            {
                parentFollow.AddLineAtom(atom);
            }

            if ((follow = (atom as ICommentsFollow) ?? atom.Shape) != null)
            {
                // A copy of the follower list is kept and assigned back after the loop, so the
                // list ends up as it was whatever the removes and inserts do to it.
                List<IAtom> unionAtoms = follow.UnionAtoms.Clone();
                // Working from the last follower to the first, each one goes one slot above the
                // previous insert, starting just above the moved atom.
                for (int i = follow.UnionAtoms.Count - 1; i >= 0; i--)
                {
                    IAtom unionAtom = follow.UnionAtoms[i];
                    RemoveIAtom(unionAtom);
                    newIndex++;
                    // The clamp keeps Children.Insert within 0 to Count, the range it accepts.
                    newIndex = ((newIndex <= base.Children.Count) ? newIndex : base.Children.Count);
                    // newIndex is the Children index, raised by baseCount; the page list takes
                    // it without that offset.
                    CurPage.InsertShape(unionAtom, newIndex - baseCount);
                    base.Children.Insert(newIndex, unionAtom as UIElement);
                }

                follow.UnionAtoms = unionAtoms;
            }

            // A forced redraw is needed because the z-order changed even though no atom's look
            // did.
            UpdateCanvas(force: true);
            UpdateComments(atom, 116L);
        }

        /// <summary>
        /// Creates the tool manager and resize context only on the first call. It then activates
        /// "pen" when GlobalConfig.IsScreen is true, and no tool otherwise. Any exception is logged
        /// and not rethrown.
        /// </summary>
        private void InitTools()
        {
            try
            {
                if (ToolManager == null)
                {
                    ToolManager = new Com.Zenvelin.WhiteBoard.Tools.ToolManager
                    {
                        OwnerElement = this
                    };
                    resizingContext = new Com.Zenvelin.WhiteBoard.Tools.SizeGripContext();
                }

                bool? isScreen = Com.Zenvelin.Constant.GlobalConfig.IsScreen;
                // IsScreen is a bool?, so both null and false clear the active tool.
                SetActiveTool(isScreen == true ? "pen" : null);
            }
            catch (Exception exception)
            {
                log.Error("InitTools", exception);
            }
        }

        /// <summary>
        /// Clears the active tool and disposes the current file when one is open.
        /// </summary>
        private void UnInitTool()
        {
            SetActiveTool(null);
            CurFile?.Dispose();
        }

        /// <summary>
        /// Resets the state shared with the delayed thumbnail work of the previous colour change.
        /// It stops that change's timer and clears its card list, so a quick second change cannot
        /// finish the first one's thumbnail.
        /// </summary>
        private void ReadyForChangeColor()
        {
            changeShapeNum = 0;
            lastChangeColorPageId = CurPage.Id;
            changeBackgroundThumbTimer?.Stop();
            changeBackgroundThumbTimer = null;
            changeBackgroundSubjectCardList.Clear();
        }

        /// <summary>
        /// Applies a background colour to the current page. It does nothing when there is no page
        /// or the colour is unchanged; either case logs a stack trace. Shapes turn white only on
        /// the default background and black on any other. Each recoloured atom adds an event to
        /// shapes, and the subject cards also add their Ids to the thumbnail list. The undo record
        /// is skipped when isRedoWay is true. Thumbnail work is scheduled through a timer.
        /// </summary>
        private void ChangeCurPageBackground(Color color, bool isRedoWay = false)
        {
            if (CurPage == null)
            {
                log.Error("ChangeCurPageBackground Error :CurPage is null");
                log.Error(new StackTrace().ToString());
                return;
            }

            // Color equality compares the ARGB channels, so repeating the current colour returns
            // before any undo record or event is created.
            if (CurPage.BgColor == color)
            {
                log.Error("ChangeCurPageBackground Error :颜色相同 不用改，肯定是哪里出问题了传进来两次");
                log.Error(new StackTrace().ToString());
                return;
            }

            ReadyForChangeColor();
            BgColor = color;
            Color shapeColor = Colors.White;
            // Color.ToString gives the "#AARRGGBB" form, so only the exact default value keeps
            // white shapes. For example, "#FFFFFFFF" gives black shapes.
            if (color.ToString() != "#FF1B2920")
            {
                shapeColor = Colors.Black;
                GernerMethod.SendDotModel(DotOperaType.SET_FUNCTION, 2);
            }

            GernerMethod.SendDotModel(DotOperaType.SET_FUNCTION, 1);
            Com.Zenvelin.WhiteBoard.Msgs.ShapesEventData shapes = new Com.Zenvelin.WhiteBoard.Msgs.ShapesEventData(this)
            {
                PageId = CurPage.Id
            };
            int changeNum = 0;
            // Geometry and chemistry cards record their Ids in changeBackgroundSubjectCardList
            // because their thumbnails must be saved again. Text and strokes only add change
            // events.
            ChangeSolidGeometryColor(shapeColor, ref shapes, ref changeBackgroundSubjectCardList, ref changeNum);
            ChangePlainGeometryColor(shapeColor, ref shapes, ref changeBackgroundSubjectCardList, ref changeNum);
            ChangeChemistColor(shapeColor, ref shapes, ref changeBackgroundSubjectCardList, ref changeNum);
            ChangeTextElementColor(shapeColor, ref shapes, ref changeNum);
            ChangeStrokeColor(shapeColor, ref shapes, ref changeNum);
            ChangeChoosePenColor(shapeColor);
            // A redo replays the colour change, so it must not push a second undo record. The
            // record holds only the action and object types, not the colour.
            if (!isRedoWay)
            {
                Com.Zenvelin.WhiteBoard.UndoRedo.UndoRedoObject undoObject = new Com.Zenvelin.WhiteBoard.UndoRedo.UndoRedoObject
                {
                    EActionType = Com.Zenvelin.WhiteBoard.UndoRedo.ActionType.ChangePageDeepMode,
                    EObjectType = Com.Zenvelin.WhiteBoard.UndoRedo.ObjectType.Page
                };
                PushNewUro2UndoList(undoObject);
            }

            log.InfoFormat("ChangeCurPageColor :Change Shape Count is {0}", changeNum);
            // The canvas is redrawn only when at least one shape reported a colour change.
            if (changeNum > 0)
            {
                UpdateCanvas(force: false);
            }

            Com.Zenvelin.WhiteBoard.Msgs.PageEventMsg pageEventMsg = new Com.Zenvelin.WhiteBoard.Msgs.PageEventMsg(131L, CurPage, this)
            {
                PageIndex = SlideIndex
            };
            // UpFiles maps the page Id to the new colour string carried by this page event.
            pageEventMsg.UpFiles.Add(CurPage.Id, BgColor.ToString());
            EventCore.EventBus.GetInstance().AsycTriggerId(pageEventMsg);
            EventCore.EventBus.GetInstance().AsycTriggerId(shapes);
            // The timer handle is kept in changeBackgroundThumbTimer so a later
            // ReadyForChangeColor can stop it. The body goes through Dispatcher.BeginInvoke
            // because it reads page atoms and saves controls.
            changeBackgroundThumbTimer = Com.Zenvelin.Utils.BasicUtil.SetTimers(() =>
            {
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    // A snapshot is taken so the loop is not affected if the shared list changes
                    // while saves are queued.
                    List<string> cardIds = changeBackgroundSubjectCardList.ToList();
                    foreach (string changeBackGroundId in cardIds)
                    {
                        // Only Ids that are still on the page as ClassToolBase atoms get a save
                        // queued.
                        if (CurPage.Atoms.FirstOrDefault((IAtom x) => x.Id == changeBackGroundId && x is ClassToolBase) is ClassToolBase classTool)
                        {
                            Action Dele = delegate
                            {
                                log.Info("生成缩略图: 学科工具  : " + changeShapeNum + "   " + classTool.Id + " " + classTool.SecondType);
                                classTool.SaveFile(classTool.ClassToolControl);
                                changeShapeNum++;
                            };
                            // Each save runs at Render priority and increments changeShapeNum, the
                            // counter UpdateThumbAfterChangeColor waits on.
                            Dispatcher.BeginInvoke(DispatcherPriority.Render, Dele);
                        }
                    }

                    // With no subject cards there are no files to wait for, so the thumbnail is
                    // made at once with an empty file map, unless the main window is hidden.
                    if (cardIds.Count == 0)
                    {
                        if (Window.GetWindow(this) != null && Window.GetWindow(this).Visibility == Visibility.Hidden)
                        {
                            log.Info("主窗体隐藏了,这里不用上传了~~");
                        }
                        else
                        {
                            CreateThumbNow(CurPage, isFirst: false, new Dictionary<string, string>());
                        }
                    }
                    else
                    {
                        UpdateThumbAfterChangeColor();
                    }
                }));
            }, 2000L, false);
        }

        /// <summary>
        /// Waits until every queued subject-card save has been counted, then maps each geometry
        /// card's href to its saved PNG and builds the page thumbnail. It stops when the list is
        /// empty, for example after ReadyForChangeColor cleared it, or when the user has moved to
        /// another page.
        /// </summary>
        private void UpdateThumbAfterChangeColor()
        {
            if (changeBackgroundSubjectCardList.Count == 0)
            {
                log.InfoFormat("Stop Update Thumb Stop Update Count is 0");
                return;
            }

            // A page switch since the colour change ends the wait, so no thumbnail is built from
            // the wrong page.
            if (lastChangeColorPageId != CurPage.Id)
            {
                log.InfoFormat("Stop Update Thumb ID Changed");
                return;
            }

            // For example, with 3 Ids listed and changeShapeNum at 2, the else branch retries
            // after 500 ms until the third save is counted.
            if (changeShapeNum >= 0 && changeShapeNum == changeBackgroundSubjectCardList.Count)
            {
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    log.Info("Begin Update Thumb  Begin Update");
                    List<string> cardIds = changeBackgroundSubjectCardList.ToList();
                    Dictionary<string, string> thumbFiles = new Dictionary<string, string>();
                    foreach (string changBackId in cardIds)
                    {
                        IAtom iAtom = CurPage.Atoms.FirstOrDefault((IAtom x) => x.Id == changBackId && x is ClassToolBase);
                        if (iAtom is BaseSolidGeometryCard baseSolidGeometryCard)
                        {
                            string href = ((ClassToolSyncShape)baseSolidGeometryCard.Shape).Href ?? string.Empty;
                            // The saved image is expected at TempFolder/images/<href>.png. For
                            // example, href "abc" maps to images/abc.png.
                            string thumbPath = System.IO.Path.Combine(FileConstants.TempFolder, "images", href) + ".png";
                            if (File.Exists(thumbPath))
                            {
                                // Two cards with the same href produce one entry, because the path
                                // depends only on the href.
                                if (thumbFiles.ContainsKey(href))
                                {
                                    thumbFiles[href] = thumbPath;
                                }
                                else
                                {
                                    thumbFiles.Add(href, thumbPath);
                                }
                            }
                            else
                            {
                                log.ErrorFormat("SolidGeometry 未生成缩略图");
                            }
                        }
                        else if (iAtom is BasePlainGeometryCard basePlainGeometryCard)
                        {
                            string href = ((ClassToolSyncShape)basePlainGeometryCard.Shape).Href ?? string.Empty;
                            string thumbPath = System.IO.Path.Combine(FileConstants.TempFolder, "images", href) + ".png";
                            if (File.Exists(thumbPath))
                            {
                                if (thumbFiles.ContainsKey(href))
                                {
                                    thumbFiles[href] = thumbPath;
                                }
                                else
                                {
                                    thumbFiles.Add(href, thumbPath);
                                }
                            }
                            else
                            {
                                log.ErrorFormat("PlainGeometry 没生成缩略图 ");
                            }
                        }
                    }

                    // No thumbnail is created while the main window is hidden.
                    if (Window.GetWindow(this) != null && Window.GetWindow(this).Visibility == Visibility.Hidden)
                    {
                        log.Info("主窗体隐藏了,这里不用上传了");
                    }
                    else
                    {
                        CreateThumbNow(CurPage, isFirst: false, thumbFiles);
                    }
                }));
            }
            else
            {
                // The retry is chained on Task.Delay and calls this method again, which re-checks
                // the list, the page and the count.
                Task.Delay(500).ContinueWith(delegate
                {
                    log.InfoFormat("changeShapeNum is {0} and ListCount is {1} wait", changeShapeNum, changeBackgroundSubjectCardList.Count);
                    UpdateThumbAfterChangeColor();
                });
            }
        }

        /// <summary>
        /// For each BaseSolidGeometryCard on the page, a true result from ChangeColor means the
        /// card was recoloured. That card then adds a shape-changed event carrying its current
        /// index, adds its Id to files (the thumbnail card list) and increments changeNum. ToList
        /// takes a snapshot of the matching atoms before any are recoloured.
        /// </summary>
        private void ChangeSolidGeometryColor(Color color, ref Com.Zenvelin.WhiteBoard.Msgs.ShapesEventData shapes, ref List<string> files, ref int changeNum)
        {
            foreach (IAtom item in CurPage.Atoms.Where((IAtom x) => x is BaseSolidGeometryCard).ToList())
            {
                if (item.ChangeColor(color))
                {
                    Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData shapeEventData = new Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED, item, this)
                    {
                        ShapeIndex = CurPage.IndexOf(item),
                        PageId = CurPage.Id
                    };
                    shapes.Add(shapeEventData);
                    files.Add(item.Id);
                    changeNum++;
                }
            }
        }

        /// <summary>
        /// Same pattern as the solid-geometry pass, for BasePlainGeometryCard atoms; their Ids also
        /// enter the thumbnail list.
        /// </summary>
        private void ChangePlainGeometryColor(Color color, ref Com.Zenvelin.WhiteBoard.Msgs.ShapesEventData shapes, ref List<string> files, ref int changeNum)
        {
            foreach (IAtom item in CurPage.Atoms.Where((IAtom x) => x is BasePlainGeometryCard).ToList())
            {
                if (item.ChangeColor(color))
                {
                    Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData shapeEventData = new Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED, item, this)
                    {
                        ShapeIndex = CurPage.IndexOf(item),
                        PageId = CurPage.Id
                    };
                    files.Add(item.Id);
                    shapes.Add(shapeEventData);
                    changeNum++;
                }
            }
        }

        /// <summary>
        /// Same pattern for ChemistCard atoms, whose Ids also enter the thumbnail list and so count
        /// toward the wait in UpdateThumbAfterChangeColor.
        /// </summary>
        private void ChangeChemistColor(Color color, ref Com.Zenvelin.WhiteBoard.Msgs.ShapesEventData shapes, ref List<string> files, ref int changeNum)
        {
            foreach (IAtom item in CurPage.Atoms.Where((IAtom x) => x is ChemistCard).ToList())
            {
                if (item.ChangeColor(color))
                {
                    Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData shapeEventData = new Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED, item, this)
                    {
                        ShapeIndex = CurPage.IndexOf(item),
                        PageId = CurPage.Id
                    };
                    files.Add(item.Id);
                    shapes.Add(shapeEventData);
                    changeNum++;
                }
            }
        }

        /// <summary>
        /// Recolours atoms whose shape is Text. No Id is recorded, because text needs no thumbnail
        /// file.
        /// </summary>
        private void ChangeTextElementColor(Color color, ref Com.Zenvelin.WhiteBoard.Msgs.ShapesEventData shapes, ref int changeNum)
        {
            foreach (IAtom item in CurPage.Atoms.Where((IAtom x) => x.Shape is Com.Zenvelin.MateFiles.Texts.Text).ToList())
            {
                if (item.ChangeColor(color))
                {
                    Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData shapeEventData = new Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED, item, this)
                    {
                        ShapeIndex = CurPage.IndexOf(item),
                        PageId = CurPage.Id
                    };
                    shapes.Add(shapeEventData);
                    changeNum++;
                }
            }
        }

        /// <summary>
        /// Recolours strokes, except lines that follow a hanzi, letter, word, poetry, poem preview,
        /// physics line or flat throw card, which keep their colour. A line with no parent, or
        /// whose parent is not found or is of another type, is recoloured. The page's Atoms are
        /// enumerated directly, so ChangeColor must not add or remove atoms.
        /// </summary>
        private void ChangeStrokeColor(Color color, ref Com.Zenvelin.WhiteBoard.Msgs.ShapesEventData shapes, ref int changeNum)
        {
            foreach (IAtom item in CurPage.Atoms.Where((IAtom x) => x.Shape is LineShape))
            {
                Shape shape;
                if ((shape = item.Shape) is LineShape lineShape && !string.IsNullOrEmpty(lineShape.ParentId))
                {
                    IAtom parentAtom = CurPage.Finds((IAtom p) => p.Id == lineShape.ParentId).FirstOrDefault();
                    if (parentAtom is HanziCard || parentAtom is Letter || parentAtom is WordCard || parentAtom is PoetryCard || parentAtom is PoemPreview || parentAtom is PhysicsLineCard || parentAtom is FlatThrowCard)
                    {
                        log.InfoFormat("ChangeStrokeColor :切换颜色跳过，因为他跟随在一个 {0} 上", parentAtom.GetType().ToString());
                        continue;
                    }
                }

                if (item.ChangeColor(color))
                {
                    Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData shapeEventData = new Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED, item, this)
                    {
                        ShapeIndex = CurPage.IndexOf(item),
                        PageId = CurPage.Id
                    };
                    shapes.Add(shapeEventData);
                    changeNum++;
                }
            }
        }

        /// <summary>
        /// Handles a board press. It needs an active tool unless a split view is given, and it is
        /// ignored while roaming or inserting. The hit test prefers the current selection when the
        /// press lands on it and otherwise asks the page. The press is then forwarded to the tool
        /// or the split eraser, and the selection, roaming point, PPT point and eraser range are
        /// updated.
        /// </summary>
        private void BoardMouseDown(Point point, SplitViewInfo splitView = null)
        {
            if (ActiveTool == null && splitView == null)
            {
                log.Error("BoardMouseDown ActiveTool is Null");
                return;
            }

            log.DebugFormat("BoardMouseDown:{1}-{0}", point, ActiveTool?.InkType);
            if (InRoaming == true || InInserting)
            {
                log.DebugFormat("BoardMouseDown 未生效：【inRoaming:{0}， InInserting:{1}】", InRoaming, InInserting);
                return;
            }

            CurPage.UpdateMostBound();
            ClearMaxOrMinVec();
            // HitShape returns -1 or less for a miss, and then the page's own hit test decides.
            IAtom iAtom = ((SelectAtom == null || SelectAtom.HitShape(point) <= -1) ? CurPage?.Hit(point) : SelectAtom);
            if (iAtom != null)
            {
                // The clone is taken before the tool handles the press, so the atom's state before
                // the gesture is kept.
                curAtomClone = iAtom.Clone() as IAtom;
            }

            if (splitView == null)
            {
                ActiveTool.MouseDown(point, isDouble: false);
            }
            else
            {
                OnSplitEraserMouseDown(splitView, point);
            }

            if (iAtom != null)
            {
                Console.WriteLine($"{DateTime.Now:T}  WhiteBoardTools - BoardMouseDown");
                ShowAtomMenu = false;
            }
            else if (Keyboard.Modifiers != ModifierKeys.Shift)
            {
                SelectAtom = null;
            }

            // The roaming start point is recorded only when nothing is selected after the press.
            if (CanRoaming && SelectAtom == null)
            {
                DownPoint = point;
            }

            if (AdvanceOnClick && (SelectAtom == null || iAtom == null))
            {
                PPTModePoemPreviewDownPoint = point;
            }

            // The eraser size range depends on whether a temporary eraser tool is set.
            SetEraserSizeRange(tempEraTool != null, splitView);
        }

        /// <summary>
        /// Handles a double press while the left button is still down. When it hits a text atom,
        /// the text tool is registered and the selection is not a MultiAtoms, the atom is selected
        /// and the text tool activated first. The double press then goes to the active tool, so in
        /// that case the text tool receives it.
        /// </summary>
        private void BoardMouseDoubleDown(Point point)
        {
            if (Mouse.LeftButton == MouseButtonState.Released || InInserting)
            {
                return;
            }

            IAtom iAtom = CurPage?.Hit(point);
            if (iAtom != null && iAtom.Name == (InkType.text.ToString() ?? "") && ToolManager.Tools.ContainsKey(iAtom.Name) && !(SelectAtom is MultiAtoms))
            {
                SelectAtom = iAtom;
                SetActiveTool(InkType.text.ToString() ?? "");
            }

            ActiveTool?.MouseDown(point, isDouble: true);
            // MenuType is raised after the tool may have changed, so bindings showing the menu
            // refresh.
            SetPropretyChanged(this, "MenuType");
        }
    }
}
