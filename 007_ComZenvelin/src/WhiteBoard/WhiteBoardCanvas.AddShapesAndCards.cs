/*
 * Adds cards and shapes to the whiteboard canvas and records each addition for undo. The poetry
 * path swaps between a page card and a single full-canvas PoemPreview: expanding a card deletes it
 * and its connector lines, builds a preview that reuses the card's control and audio player, and
 * hands the lines to the preview. Math, geometry, solid and chemistry cards are placed, usually at
 * a jittered spot near the canvas centre from GetRandomLocation, then go through AddIAtom.
 * AddIAtom puts an atom on the current page and in Children. Children order doubles as z-order for
 * eraser and visibility queries. CloudUpdate queues a sync event for ClassToolBase atoms once the
 * dispatcher is idle.
 */
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using RG.WPF.Poetry.Controls;
using RG.WPF.Poetry.Controls.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.WhiteBoard.Enums;
using EventCore;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Zenvelin.Internal.Ink;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using RG.WPF.Math.Controls.Enum;
using RG.WPF.Math.Controls;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using RG.WPF.Chemist;
using static System.Net.Mime.MediaTypeNames;
using Com.Zenvelin.SQLite;
using System.Diagnostics;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Controls.Helper;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Base;
using RG.WPF.Physics.Controls;
using RG.WPF.Physics.Controls.Model;
using System.Windows.Interop;

namespace Com.Zenvelin.WhiteBoard
{
    public partial class WhiteBoardCanvas : IPageCanvas
    {
        private void OnClickExpandCard(PoetryCard poetryCard)
        {
            // Clears the selection only when another atom is selected, so expanding the card that
            // is already selected keeps it selected.
            if (selectAtom != poetryCard)
            {
                CleanSelect();
            }
            // Every step of the expand goes into this batch, so one undo reverses the new preview,
            // the card deletion and the related line changes together.
            var expandUndoList = new UndoRedoList
            {
                EActionType = ActionType.batch
            };
            if (PoemPreview != null)
            {
                PoemPreview.PoemPreviewControl.TitleFlag = false;
                PoemPreview.PoemPreviewControl.PoetFlag = false;
                PoemPreview.PoemPreviewControl.OCheck = true;
                PoemPreview.PoemPreviewControl.ICheck = false;
            }
            if (poetryCard == null)
            {
                log.Error("卡片显示失败，卡片不存在");
                return;
            }

            if (poetryCard.PoemPreview == null)
            {
                log.Error("卡片的预览信息未初始化");
                return;
            }
            // Hides the card and points the shared audio player window at the card's player before
            // the preview is built from the same card.
            poetryCard.PoetryCardHiden();
            AudioPlayerWindow.Instance.UpdateMediaPlayer(poetryCard.AudioPlayer);
            // Builds the new preview from this card. Its undo steps are merged into the expand
            // batch.
            expandUndoList.Add(ShowPoetryControl(poetryCard, false, false, true, false));
            // Connector lines are found by their ParentId matching the card's Id. They are copied
            // to a separate list first, so the deletes below do not change the page's atom
            // collection while it is being enumerated.
            List<IAtom> lineAtoms = new List<IAtom>();
            foreach (var item in this.CurPage.Atoms)
            {
                LineShape line = item.Shape as LineShape;
                if (line is LineShape && line.ParentId == poetryCard.Id)
                {
                    lineAtoms.Add(item);
                }
            }

            foreach (var item in lineAtoms)
            {
                // Each connector line tied to the card is deleted from the page.
                OperaAtom(item, ActionType.delete);
            }

            // The card itself is removed. The undo object records the deletion so undo can bring
            // the card back.
            UpdateAtom(poetryCard, ActionType.delete);
            expandUndoList.Add(CreateUndoObject(poetryCard, ActionType.delete, false));
            //为展开的card中的联动动画创建selecttion
            if (poetryCard.UnionAtoms1 != null)
            {
                // The card's stored union atoms are added back through AddIAtom. AddIAtom skips
                // any atom whose Id is already on the page, so atoms still present are not added
                // twice.
                foreach (var item in poetryCard.UnionAtoms1)
                {
                    AddIAtom(item);
                }
            }

            //联动动画
            PoemPreview.UnionAtoms1 = lineAtoms;//将原始联动容器传入卡片中，删除卡片时依旧可以显示联动
            PoemPreview.PoetryCard = poetryCard;
            // An expand that recorded nothing adds no empty entry to the undo history.
            if (expandUndoList.Count > 0)
            {
                PushNewUro2UndoList(expandUndoList);
            }

            // Expanding a card always leaves split view.
            if (IsSplitView)
                IsSplitView = false;

        }

        /// <summary>
        /// Returns the atoms the eraser may act on. While the poem preview is visible, only line
        /// atoms stacked above it in Children are returned, so ink under the full-canvas preview
        /// cannot be erased through it. Otherwise every atom on the page is returned.
        /// </summary>
        public AtomCollection GetEraserAtoms()
        {
            if (PoemPreview != null && PoemPreview.IsVisible)
            {
                AtomCollection atoms = new AtomCollection();
                int poemPreviewIndex = Children.IndexOf(PoemPreview);
                System.Console.WriteLine($"           -------------PoetryCard: Index {poemPreviewIndex} -------------");
                foreach (var atom in CurPage.Atoms)
                {
                    // Children order is the z-order. An index greater than the preview's index
                    // means the line is drawn on top of the preview.
                    if (atom.Shape is LineShape && Children.IndexOf(atom as Atom) > poemPreviewIndex)
                    {
                        atoms.Add(atom);
                    }
                }
                return atoms;
            }
            return CurPage.Atoms;
        }
        /// <summary>
        /// Returns, per line atom, the points that no visible atom drawn above that line covers, in
        /// screen coordinates. The geometry's bounds are mapped back into page space to pick
        /// candidate atoms. Each point of a candidate line is tested against the inner rectangle of
        /// every visible atom above it. Only uncovered points are mapped forward again and kept,
        /// and lines with no uncovered point are dropped.
        /// </summary>
        public List<List<Point>> GetVisibleLinePoints(Geometry geometry)
        {
            // The geometry is cloned so the caller's object is left as it was.
            geometry = geometry.Clone();
            // The page transform maps page to screen, so its inverse brings the screen-space
            // bounds into the same space as atom.Bound and the line points.
            var rect = CurPage.PagePara.Transform.Inverse.TransformBounds(geometry.Bounds);
            List<List<Point>> visibles = new List<List<Point>>();
            var visibleAtoms = CurPage.Atoms.FindAll(atom => atom.Visible());
            foreach (var atom in CurPage.Atoms.FindAll(atom => rect.IntersectsWith(atom.Bound)))
            {
                var lineShape = atom.Shape as LineShape;
                if (lineShape != null)
                {
                    //可见连线所在的index
                    var relatedIndex = this.Children.IndexOf(atom as UIElement);
                    // Only visible atoms with a higher Children index than this line can hide its
                    // points. Atoms below the line never do.
                    var controlAtoms = visibleAtoms.FindAll(x => Children.IndexOf(x as Atom) > relatedIndex);
                    List<Point> items = new List<Point>();
                    foreach (var p in lineShape.Points)
                    {
                        var Isvisible = false;
                        foreach (var continer in controlAtoms)
                        {
                            // The cover area is the atom's Bound shrunk by MarginBound on each
                            // side. For example, Bound (100,100,200,150) with margins left 10, top
                            // 20, right 10, bottom 20 gives the rectangle (110,120,180,110).
                            Rect control = new Rect(continer.Bound.Location.X + continer.MarginBound.Left, continer.Bound.Location.Y + continer.MarginBound.Top,
                                continer.Bound.Width - continer.MarginBound.Left - continer.MarginBound.Right, continer.Bound.Height - continer.MarginBound.Top - continer.MarginBound.Bottom);
                            if (control.Contains(p))
                            {
                                Isvisible = true;
                                break;
                            }
                        }
                        if (!Isvisible)
                        {
                            // The point is tested in page space but returned in screen space.
                            items.Add(CurPage.PagePara.Transform.Transform(p));
                        }
                    }
                    if (items.Count > 0)
                    {
                        visibles.Add(items);
                    }
                }
            }
            return visibles;
        }

        /// <summary>
        /// Unsubscribes itself first, so each opening of the poetry window inserts once. It then
        /// shows the selected poems, hides the window and sends an insert usage event.
        /// </summary>
        private void OnClickInsertPoetry(object sender, RoutedEventArgs e)
        {
            PoetryWindow.Instance.OnInsertButton -= OnClickInsertPoetry;
            ShowPoetrys(PoetryWindow.Instance.poetryControl.Select_Items);
            PoetryWindow.Instance.Hide();
            GernerMethod.SendDotModel(DotOperaType.DotBoardOperation, "insert");
        }
        /// <summary>
        /// 显示诗词卡片(第一期的单个卡片模式)
        /// </summary>
        public UndoRedoList ShowPoetryControl(PoetryCard poetryCard, bool titleFlag = false, bool poetFlag = false, bool oCheck = true, bool iCheck = false)
        {
            // Returns a batch of undo objects for the caller to merge or push. This overload
            // builds the preview from an existing card, reusing its control, audio player and
            // click flags. The flag parameters are not read here.
            var undoList = new UndoRedoList
            {
                EActionType = ActionType.batch
            };
            var unionAtoms = new List<IAtom>();
            // Only union atoms whose shape is a LineShape are kept. They are moved onto the new
            // preview further down.
            if (poetryCard.UnionAtoms1 != null)
            {
                foreach (var linkAtom in poetryCard.UnionAtoms1)
                {
                    var line = linkAtom.Shape as LineShape;
                    if (line is LineShape)
                    {
                        unionAtoms.Add(linkAtom);
                    }
                }
            }
            // The location is only used when an existing preview is turned back into a card.
            Point randomLocation = GetRandomLocation(396, 414, 0.05f);
            var mainForm = RG.WPF.Toolkit.Controls.TreeHelper.TryFindParent<Window>(this);
            var window = Window.GetWindow(this);

            LRect rect = new LRect();
            // The audio player window is positioned from the owning window's screen rectangle,
            // obtained through the native window handle, and the DPI scaling factor. This makes it
            // line up with the main window on scaled displays.
            NativeMethods.GetWindowRect(((HwndSource)PresentationSource.FromVisual(mainForm)).Handle, out rect);
            Point factor = DpiUtil.GetScalingFactor(window);
            AudioPlayerWindow.Instance.Owner = window;
            AudioPlayerWindow.Instance.DataContext = DataContext;
            AudioPlayerWindow.Instance.WindowStartupLocation = WindowStartupLocation.Manual;
            AudioPlayerWindow.Instance.InitSizeAndPosition(factor, rect);

            // Only one preview exists at a time. A current preview is first turned back into a
            // card at the random location, then deleted with an undo record, and its audio player
            // is hidden.
            if (PoemPreview != null)
            {
                this.undoList.Add(ShowPoetryCard(PoemPreview, randomLocation, unionAtoms));
                undoList.Add(CreateUndoObject(PoemPreview, ActionType.delete, false));
                UpdateAtom(PoemPreview, ActionType.delete);
                AudioPlayerWindow.Instance.PlayerHiden();
            }
            var poemPreview = new PoemPreview(poetryCard.PoemPreview.PoetryCardControl, poetryCard.AudioPlayer, this, curPage.PagePara, poetryCard.PoemPreview.TitleClick, poetryCard.PoemPreview.PoetClick, poetryCard.PoemPreview.OClick, poetryCard.PoemPreview.IClick);
            // The card keeps a reference to its newest preview, so expanding the same card again
            // reuses the same control and flags.
            poetryCard.PoemPreview = poemPreview;
            UpdateAtom(poetryCard.PoemPreview, ActionType.add);

            AudioPlayerWindow.Instance.UpdateMediaPlayer(PoemPreview.AudioPlayer);
            // Each preview gets a fresh Guid. The line atoms below are re-parented to that Id so
            // later lookups by ParentId find them under the preview.
            PoemPreview.Id = Guid.NewGuid().ToString();
            foreach (var linkAtom in unionAtoms)
            {
                var line = linkAtom.Shape as LineShape;
                if (line is LineShape)
                {
                    line.ParentId = poemPreview.Id;
                    UpdateAtom(linkAtom, ActionType.add);
                }
            }
            poetryCard.PoemPreview.Owner = this;
            poetryCard.PoemPreview.PagePara = curPage.PagePara;
            undoList.Add(CreateUndoObject(poetryCard.PoemPreview, ActionType.add, false));
            RefleshSeletion();
            // Nothing is sent unless the preview is a ClassToolBase, because CloudUpdate ignores
            // every other atom.
            CloudUpdate(poetryCard.PoemPreview);
            return undoList;
        }
        /// <summary>
        /// 显示诗词卡片(第三方诗词卡片)
        /// </summary>
        public UndoRedoList ShowPoetryControl(PoetryInfo poetry = null, bool titleFlag = false, bool poetFlag = false, bool oCheck = true, bool iCheck = false)
        {
            // With a null poetry the method changes nothing and returns an empty batch.
            var undoList = new UndoRedoList
            {
                EActionType = ActionType.batch
            };

            Point randomLocation = GetRandomLocation(396, 414, 0.05f);
            if (poetry != null)
            {

                poetryCardControl = new PoetryCardControl();
                poetryCardControl.Poetry = poetry.poetryInfo;
                poetryCardControl.Author = poetry.poetryAuthor;

                var mainForm = RG.WPF.Toolkit.Controls.TreeHelper.TryFindParent<Window>(this);
                var window = Window.GetWindow(this);

                LRect rect = new LRect();
                NativeMethods.GetWindowRect(((HwndSource)PresentationSource.FromVisual(mainForm)).Handle, out rect);
                Point factor = DpiUtil.GetScalingFactor(window);
                AudioPlayerWindow.Instance.Owner = window;
                AudioPlayerWindow.Instance.DataContext = DataContext;
                AudioPlayerWindow.Instance.WindowStartupLocation = WindowStartupLocation.Manual;
                AudioPlayerWindow.Instance.InitSizeAndPosition(factor, rect);

                if (PoemPreview != null)
                {
                    // The current preview becomes a card again with no union atoms, because a poem
                    // that did not come from a card has no connector lines.
                    this.undoList.Add(ShowPoetryCard(PoemPreview, randomLocation, null));
                    undoList.Add(CreateUndoObject(PoemPreview, ActionType.delete, false));
                    UpdateAtom(PoemPreview, ActionType.delete);
                    AudioPlayerWindow.Instance.PlayerHiden();
                }
                var poemPreview = new PoemPreview(poetryCardControl, new AudioPlayer() { PoetryInfo = poetry.poetryInfo }, this, CurPage.PagePara, titleFlag, poetFlag, oCheck, iCheck);
                UpdateAtom(poemPreview, ActionType.add);
                AudioPlayerWindow.Instance.UpdateMediaPlayer(PoemPreview.AudioPlayer);

                PoemPreview.Id = Guid.NewGuid().ToString();
                undoList.Add(CreateUndoObject(PoemPreview, ActionType.add, false));
                RefleshSeletion();
                CloudUpdate(PoemPreview);
            }
            return undoList;
        }
        public void ShowMathBoard()
        {
            // The math editor is a singleton and only opens when the math preview window is not
            // showing.
            if (!MathPreviewWindow.Instance.IsShow)
            {
                mathWindow = MathWindow.Instance;

                // The editor is owned by the window that holds this canvas, both as a WPF owner
                // and by native handle, so it stays tied to that window without being topmost.
                mathWindow.Owner = RG.WPF.Toolkit.Controls.TreeHelper.TryFindParent<Window>(this);
                mathWindow.setOwner(WindowUtil.GetWindowHandle(mathWindow.Owner));
                WindowUtil.SetOwnerHandle(mathWindow, WindowUtil.GetWindowHandle(mathWindow.Owner));
                mathWindow.MyOwner = this;
                mathWindow.Topmost = false;
                // Removing and then adding the same handler leaves exactly one subscription,
                // however often the board is opened.
                mathWindow.OnInsertClick -= InsertMathInsertWindow;
                mathWindow.OnInsertClick += InsertMathInsertWindow;
                mathWindow.SetTargetScene(TARGETSCENE.WHITEBOARD); //指定场景公式使用
                // Clearing both actions makes insertion go through the OnInsertClick event, not a
                // callback left over from an earlier caller.
                mathWindow.InsertAction = null;
                mathWindow.CancelAction = null;
                mathWindow.Show();
            }
        }
        public void InsertMathInsertWindow(object sender, RoutedEventArgs args)
        {
            // Unsubscribes so one opening of the editor inserts one card.
            MathWindow.Instance.OnInsertClick -= InsertMathInsertWindow;
            Point randomLocation = GetRandomLocation(396, 414, 0.05f);
            List<IAtom> atomsList = new List<IAtom>();
            CleanSelect();
            // The card is built from the editor's current code, checked resource id and name at a
            // jittered spot near the canvas centre.
            MathCardWindow mathCard = new MathCardWindow(MathWindow.Instance.NowCode, MathWindow.Instance.CheckedResourceId, MathWindow.Instance.CheckedName, this, curPage.PagePara, randomLocation, atomsList);
            PushNewUro2UndoList(CreateUndoObject(mathCard, ActionType.add, false));
            AddIAtom(mathCard);
            RefleshSeletion();
            // The new card is selected and the active tool is cleared, so the user can move or
            // edit it right away.
            SelectAtom = mathCard;
            CloudUpdate(mathCard);
            SetActiveTool(null);
        }

        /// <summary>
        /// 插入数学公式卡片，添加定位(PPT模式下会插入到指定位置)
        /// 20211201修改，卡片的定位问题接收一个Rect，这个坐标数据是基于白板在1920*1080的坐标体系的
        /// </summary>
        public void InsertMathInsertWindowToPPT(Rect rect = default(Rect), string cardId = null)
        {
            // The default Rect means no position was given. For example, a passed rect at
            // (200,150) puts the card's location at (200,150), while the default falls back to
            // GetRandomLocation.
            Point randomLocation = new Point(0, 0);
            if (rect != default(Rect))
            {
                randomLocation = rect.Location;
            }
            else
            {
                randomLocation = GetRandomLocation(396, 414, 0.05f);
            }
            List<IAtom> atomsList = new List<IAtom>();
            MathCardWindow mathCard = new MathCardWindow(MathWindow.Instance.NowCode, MathWindow.Instance.CheckedResourceId, MathWindow.Instance.CheckedName, this, curPage.PagePara, randomLocation, atomsList, false, rect);
            //20220223恢复卡片id,由于出现操作时移动或者等其他操作会将卡片c盘，出现两份卡片，则使用旧id来实现替换功能
            if (cardId != null)
            {
                mathCard.Id = cardId;
            }
            PushNewUro2UndoList(CreateUndoObject(mathCard, ActionType.add, false));
            AddIAtom(mathCard);
            RefleshSeletion();
            CloudUpdate(mathCard);
        }

        #region 其他
        /// <summary>
        /// 针对32位操作系统释放内存
        /// </summary>
        public void Flush()
        {
            // Collects garbage and waits for finalizers before trimming, so memory freed by
            // finalizers is released too.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both sizes to SetProcessWorkingSetSize asks Windows to trim as
                // much of the process working set as it can.
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
            }
        }
        #endregion

        #region 新添加卡片统一处理
        /// <summary>
        /// 获取随机一个坐标点
        /// </summary>
        /// <param name="divValue">随机数范围：-divValue ~ divValue</param>
        /// <returns>随机坐标点</returns>
        public Point GetRandomLocation(double width, double height, float divValue = 0.05f)
        {
            // Centres the item on the canvas's actual size with the same jitter on both axes.
            return GetRandomLocation(ActualWidth, ActualHeight, width, height, divValue);
        }

        /// <summary>
        /// 获取随机一个坐标点
        /// </summary>
        /// <param name="divValue">随机数范围：-divWidth ~ divWidth;-divHeigth ~ divHeigth</param>
        /// <returns>随机坐标点</returns>
        public Point GetRandomLocation(double width, double height, float divWidth, float divHeight)
        {
            return GetRandomLocation(ActualWidth, ActualHeight, width, height, divWidth, divHeight);
        }

        /// <summary>
        /// 获取随机一个坐标点
        /// </summary>
        /// <param name="divValue">随机数范围：-divValue ~ divValue</param>
        /// <returns>随机坐标点</returns>
        public Point GetRandomLocation(double baseWidth, double baseHeigth, double width, double height, float divValue = 0.05f)
        {
            return GetRandomLocation(baseWidth, baseHeigth, width, height, divValue, divValue);
        }

        /// <summary>
        /// 获取当前可插入位置
        /// </summary>
        /// <param name="divWeight">宽度随机占比因子</param>
        /// <param name="divHeight">长度随机占比因子</param>
        /// <returns>插入的坐标</returns>
        public Point GetRandomLocation(double baseWidth, double baseHeigth, double width, double height, float divWeight = 0.05f, float divHeight = 0.05f)
        {
            // Starts at the base centre and scales each axis by a factor in [1 - div, 1 + div),
            // then subtracts half the item size so the item's centre falls there. For example,
            // base 1920 x 1080, item 396 x 414, div 0.05, with draws giving arg 0.5 and -0.2: x =
            // 960 * 1.025 - 198 = 786 and y = 540 * 0.99 - 207 = 327.6.
            var argX = baseWidth * 0.5;
            var argY = baseHeigth * 0.5;
            // NextDouble is in [0,1), so arg is in [-1,1). A fresh draw is taken for each axis, so
            // X and Y vary on their own.
            var arg = random.NextDouble() * 2 - 1;
            argX = argX * (1 + arg * divWeight);
            arg = random.NextDouble() * 2 - 1;
            argY = argY * (1 + arg * divHeight);
            return new Point(argX - width * 0.5, argY - height * 0.5);
        }
        /// <summary>
        /// Only ClassToolBase atoms are synced. The event is queued at ApplicationIdle, so the
        /// insert runs after pending layout and input work, not inside the caller's call.
        /// </summary>
        public void CloudUpdate(IAtom atom)
        {
            //云同步
            if (!(atom is ClassToolBase))
            {
                return;
            }
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                {
                    // ShapeIndex -1 is passed rather than the atom's position on the page.
                    ShapeEventData eventData = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_INSERTED, atom, this)
                    {
                        PageId = CurPage.Id,
                        ShapeIndex = -1
                    };

                    var synshape = atom.Shape as ClassToolSyncShape;
                    // The sync shape's Href is attached as a file to upload, keyed by the atom's
                    // Id.
                    eventData.UpFiles.Add(atom.Id, synshape.Href);

                    EventBus.GetInstance().AsycTriggerId(eventData);
                }
            }));
        }

        #endregion
        #region 线段

        public void AddLineSegment()
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.LineCard(this, CurPage.PagePara));
        }

        /// <summary>
        /// 添加线条
        /// </summary>
        /// <param name="hotPoints">画线数据</param>
        /// <param name="brush">颜色和粗细</param>
        public void AddLineSegment(List<Point> hotPoints, Brush brush)
        {
            // Cards built from recognised points take the hot points and brush and use (0,0) as
            // their base point. The parameterless overloads leave placement to the card.
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.LineCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }
        #endregion
        #region 几何图形

        #region 一般几何图形

        public void AddTriangle()
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.TriangleCard(this, CurPage.PagePara));
        }

        /// <summary>
        /// 添加三角形
        /// </summary>
        /// <param name="hotPoints">画线数据</param>
        /// <param name="brush">颜色和粗细</param>
        public void AddTriangle(List<Point> hotPoints, Brush brush)
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.TriangleCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }

        public void AddRightTriangle()
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.RightTriangleCard(this, CurPage.PagePara));
        }

        public void AddRectangle()
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.RectangleCard(this, CurPage.PagePara));
        }

        /// <summary>
        /// 添加矩形
        /// </summary>
        /// <param name="hotPoints">画线数据</param>
        /// <param name="brush">颜色和粗细</param>
        public void AddRectangle(List<Point> hotPoints, Brush brush)
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.RectangleCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }

        public void AddPentagon()
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.PentagonCard(this, CurPage.PagePara));
        }

        /// <summary>
        /// 添加五边形
        /// </summary>
        /// <param name="hotPoints">画线数据</param>
        /// <param name="brush">颜色和粗细</param>
        public void AddPentagon(List<Point> hotPoints, Brush brush)
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.PentagonCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }

        public void AddHexagon()
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.HexagonCard(this, CurPage.PagePara));
        }

        /// <summary>
        /// 添加六边形
        /// </summary>
        /// <param name="hotPoints">画线数据</param>
        /// <param name="brush">颜色和粗细</param>
        public void AddHexagon(List<Point> hotPoints, Brush brush)
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.HexagonCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }

        /// <summary>
        ///  添加多边形
        /// </summary>
        public void AddPolygon(List<Point> hotPoints, Brush brush)
        {
            // The polygon card takes its points as an array, so the list is copied.
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.PolygonCard(this, CurPage.PagePara, new Point(0, 0), hotPoints.ToArray(), brush));
        }

        public void AddCircle()
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.CircleCard(this, CurPage.PagePara));
        }

        /// <summary>
        /// 添加圆
        /// </summary>
        /// <param name="hotPoints">画线数据</param>
        /// <param name="brush">颜色和粗细</param>
        public void AddCircle(List<Point> hotPoints, Brush brush)
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.CircleCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }

        /// <summary>
        /// 添加椭圆
        /// </summary>
        /// <param name="hotPoints">画线数据</param>
        /// <param name="brush">颜色和粗细</param>
        public void AddEllipse(List<Point> hotPoints, Brush brush)
        {
            AddClassTool(new Com.Zenvelin.WhiteBoard.Tools.ClassTools.EllipseCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }
        #endregion

        /// <summary>
        /// Shared add path for class tools. A null card is ignored. The undo entry is pushed before
        /// the atom is added, then the cloud sync is queued.
        /// </summary>
        internal void AddClassTool(ClassToolBase card)
        {
            if (card == null) return;

            PushNewUro2UndoList(CreateUndoObject(card, ActionType.add, false));
            AddIAtom(card);
            CloudUpdate(card);
        }
        #endregion
        #region 化学实验器材
        public void AddChemist(ChemistCard chemist, bool isPPTPlay = false)
        {
            // Adding a chemistry card clears the active target. Outside PPT playback it also
            // switches back to the pointer tool.
            AddClassTool(chemist);
            CurActiveTarget = null;
            if (!isPPTPlay)
                SetActiveTool("pointer");
        }
        #endregion
        #region 三维图形
        public void AddCube()
        {
            // Solid shapes are pushed to undo and added directly, without the CloudUpdate call
            // that AddClassTool makes.
            CubeCard cube = new CubeCard(this, CurPage.PagePara);
            PushNewUro2UndoList(CreateUndoObject(cube, ActionType.add, false));
            AddIAtom(cube);
        }
        public void AddCone()
        {
            ConeCard cube = new ConeCard(this, CurPage.PagePara);
            PushNewUro2UndoList(CreateUndoObject(cube, ActionType.add, false));
            AddIAtom(cube);
        }
        public void AddCylinder()
        {
            CylinderCard cube = new CylinderCard(this, CurPage.PagePara);
            PushNewUro2UndoList(CreateUndoObject(cube, ActionType.add, false));
            AddIAtom(cube);
        }

        public void AddSolidGeometry(string json, Rect rect)
        {
            // The card type is read from the saved JSON. Any type other than Cone or Cylinder is
            // rebuilt as a cube. This path adds no undo entry.
            var saveInfo = Com.Zenvelin.WhiteBoard.Tools.ClassTools.BaseSolidGeometryCard.GetSaveInfo(json);
            BaseSolidGeometryCard solid;
            switch (saveInfo.Type)
            {
                case RG.WPF.SolidGeometry.Constans.GeometryType.Cone:
                    solid = new ConeCard(json, saveInfo, this, CurPage.PagePara, rect);
                    break;
                case RG.WPF.SolidGeometry.Constans.GeometryType.Cylinder:
                    solid = new CylinderCard(json, saveInfo, this, CurPage.PagePara, rect);
                    break;
                case RG.WPF.SolidGeometry.Constans.GeometryType.Cube:
                default:
                    solid = new CubeCard(json, saveInfo, this, CurPage.PagePara, rect);
                    break;
            }

            AddIAtom(solid);
        }
        #endregion
        /// <summary>
        /// 改变当前classtool
        /// </summary>
        public void ChangeClassToolMode(ClassToolEditMode mode)
        {
            // A no-op unless the selected atom implements IClassTool.
            if (SelectAtom != null)
            {
                if (SelectAtom is IClassTool)
                {
                    var iClassTool = SelectAtom as IClassTool;
                    iClassTool.ClassToolEditMode = mode;
                }
            }
        }

        /// <summary>
        /// 添加一块板书
        /// </summary>
        public int AddIAtom(IAtom atom, bool isCloudAsync = false)
        {
            // The preview always covers the whole canvas, and the shared audio player window is
            // switched to the preview's player.
            if (atom is PoemPreview) //诗词的需要特殊处理
            {
                var pemoPreview = atom as PoemPreview;
                pemoPreview.Width = ActualWidth;
                pemoPreview.Height = ActualHeight;
                pemoPreview.Owner = this;
                AudioPlayerWindow.Instance.UpdateMediaPlayer(pemoPreview.AudioPlayer);
            }
            if (atom is PoetryCard) {
                var poetryCard = atom as PoetryCard;
                poetryCard.Visibility = Visibility.Visible;
            }
            // The atom is added only if no atom with the same Id is on the current page. The
            // duplicate case returns -1, but the preview and card settings above have already been
            // applied.
            if (CurPage.Find(x => x.Id == atom.Id) == null)
            {

                CurPage.AddShape(atom);
                Children.Add(atom as UIElement);
                // The draw-above check runs twice, both times with the cloud flag passed in.
                CheckDrawAbove(atom, isCloudAsync: isCloudAsync);
                CheckDrawAbove(atom, isCloudAsync: isCloudAsync);
                RaiseAtomAdded(curPage, atom);
                // The returned index is the new atom's position, the last slot on the page.
                return CurPage.ShapeCount - 1;
            }
            return -1;
        }
    }
}
