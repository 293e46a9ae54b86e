/*
 * Keeps the whiteboard canvas in step with the current slide page. It can rebuild the canvas from
 * the local page model, or merge a cloud copy of the page into it, where the cloud copy wins
 * unless an item is still queued for upload. The shared state is CurFile, SlideIndex,
 * curPage/CurPage and the canvas Children, and OnCleanAtoms must run before curPage is cleared and
 * OnLoadAtoms runs. The file also sets up the file and ink layer, handles slide changes (pausing
 * or hiding poetry audio, uploading the page matrix) and builds image shapes scaled to fit the
 * canvas.
 */
using log4net;
using RG.WPF.Chemist.Controls;
using RG.WPF.English.Controls;
using RG.WPF.Math.Controls;
using RG.WPF.Physics.Controls;
using RG.WPF.Poetry.Controls;
using RG.WPF.Toolkit.Controls;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Internal;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using EventCore;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Windows.Point;
using Com.Zenvelin.Constant;
using RG.WPF.Toolkit.Base;
using System.ComponentModel;
using System.Windows.Markup;

namespace Com.Zenvelin.WhiteBoard {
    public partial class WhiteBoardCanvas : Canvas, IUnTurbo, INotifyPropertyChanged, IDisposable, IPageCanvas {
        /// <summary>
        /// Has two modes: with isFromHttp false it reloads the canvas from the local model, and
        /// with it true it merges page into CurPage. In the merge, Ids match cloud atoms to local
        /// ones, and items still being pushed keep their local state. Exceptions are logged and
        /// swallowed, but the finally block still marks loading done when the user is logged in and
        /// the call came from http.
        /// </summary>
        public void UpdatePageAtom (bool isFromHttp = false, SlidePage page = null, bool isForcedRefresh = false) {
            try {
                // An empty file gets a page through AddPage(-1) so the index below has a target,
                // unless pages are being deleted from the http side.
                if (CurFile.SlidePages.Count < 1 && !isDeletePagesFromHttp) {
                    AddPage(-1);
                    IsLoadAtom = true;
                    WaitLoadAtom = 0;
                }
                // Clamps the index to the last page, so 5 pages with SlideIndex 7 gives 4; with no
                // pages it becomes -1.
                if (SlideIndex >= CurFile.SlidePages.Count) {
                    SlideIndex = CurFile.SlidePages.Count - 1;
                }
                if (!isFromHttp) {
                    // The local reload is skipped when curPage is already the object at SlideIndex
                    // (reference comparison), unless isForcedRefresh asks for it.
                    if (!isForcedRefresh && SlideIndex > -1 && curPage == CurFile.SlidePages[SlideIndex]) {
                        return;
                    }
                    OnCleanAtoms();
                    // curPage is cleared only after OnCleanAtoms, because OnCleanAtoms reads it to
                    // decide on and build the thumbnail.
                    curPage = null;
                    if (curIndex > -1) {
                        OnLoadAtoms();
                    }
                    return;
                }
                // A cloud update for a page other than the one the canvas shows is ignored, as is
                // a null page.
                if (CurPage.Id != CurFile.SlidePages[SlideIndex].Id) return;
                var slidePage = page;
                if (slidePage == null) {
                    return;
                }
                // A cloud matrix is taken only when it differs and is not identity, so an identity
                // matrix from the cloud never resets local zoom and pan.
                if (slidePage.Ext.PageMatrix != CurPage.PagePara.Matrix && slidePage.Ext.PageMatrix != Matrix.Identity) {
                    CurPage.PagePara.Matrix = slidePage.Ext.PageMatrix;
                    this.SetPropretyChanged(this, "StrSlideScal");
                }
                // This cloud colour is set so it can be logged, and is replaced by CurPage.BgColor
                // before the canvas is redrawn.
                BgColor = slidePage.BgColor;
                log.Debug("赋值当前BgColor 为 " + BgColor.ToString()+" 云端页面的Ext ：  "+ JsonConvert.SerializeObject(page.Ext));


                //解决 云上图元的情况
                foreach (var iAtom in slidePage.Atoms) {
                    // Geometry atoms whose Geometry is null are skipped entirely and never added
                    // or compared; the casts assume such atoms are Atom with a GeometryShape.
                    if (iAtom.Name == "geometry" && ((GeometryShape)((Atom)iAtom).Shape).Geometry == null) {
                        log.Debug(string.Format("Atom ID：{0}：是一笔画 geometry　并且 BaseGeometry 为 null 脏数据无需加入。  ", iAtom.Id));
                        continue;
                    }
                    var localAtom = CurPage.Atoms.FirstOrDefault(x => x.Id == iAtom.Id);
                    //旧数据清理
                    if (localAtom == null) {
                        // A cloud atom with no local match is filtered out if it is a class tool
                        // with an empty Id, or if it is not a poetry item and its Id is still
                        // being pushed or appears in a MsgInterfaceDic key (substring match).
                        if (iAtom is ClassToolBase && string.IsNullOrEmpty(iAtom.Id)) {
                            log.Error("本地没有 发现一条脏数据，过滤该图元，当前页  pageID： " + CurPage.Id);
                            continue;
                        }
                        if (iAtom is not PoetryCard && iAtom is not Tools.ClassTools.PoemPreview && MsgInterfaces.Instances().CheckIsPushing(iAtom.Id)) {
                            log.Debug("本地没有 云端有，本地MQ队列里也有，应该是删除了。");
                            continue;
                        }
                        if (GlobalConfig.MsgInterfaceDic.Keys.Any() && iAtom is not PoetryCard && iAtom is not Tools.ClassTools.PoemPreview
                            && GlobalConfig.MsgInterfaceDic.Keys.Count(x => x.Contains(iAtom.Id)) > 0) //该步骤 在mqtt 队列中数据上传完毕后 关闭小诗回显时出现
                        { 
                            log.Debug("本地没有 但 Mate  队列数据还在上传中，应该是删除了");
                            continue;
                        }
                        // The element is detached from any panel it already sits in, because WPF
                        // throws when an element that already has a parent is added to Children.
                        iAtom.PagePara = CurPage.PagePara;
                        UIElement ui = iAtom as UIElement;
                        Panel parent = VisualTreeHelper.GetParent(ui) as Panel;
                        if (parent != null) {
                            parent.Children.Remove(ui);
                        }
                        UpdateCommentOwner(iAtom);
                        // A cloud PoemPreview is replaced by a new pp1 built from its controls and
                        // sized to DpiUtil.ActualWindowSize, with a fresh AudioPlayer for the same
                        // poetry. The shared audio window is placed from the parent window
                        // rectangle and DPI scale. Because ui now refers to pp1, pp1 is what goes
                        // into Children.
                        if (ui is PoemPreview pp) {
                            poetryCardControl = pp.PoetryCardControl;
                            Window parentWin = TreeHelper.TryFindParent<Window>(this);
                            Window vw = Window.GetWindow(this);
                            LRect rect = new LRect();
                            // The rectangle comes from the window handle of the canvas's parent
                            // window, so this needs the canvas to be hosted in a window.
                            NativeMethods.GetWindowRect(((HwndSource)PresentationSource.FromVisual(parentWin)).Handle, out rect);
                            Point scale = DpiUtil.GetScalingFactor(vw);
                            AudioPlayerWindow.Instance.Owner = vw;
                            AudioPlayerWindow.Instance.DataContext = DataContext;
                            AudioPlayerWindow.Instance.WindowStartupLocation = WindowStartupLocation.Manual;
                            AudioPlayerWindow.Instance.InitSizeAndPosition(scale, rect);
                            //预估float视窗大小(弹出诗词正文，给底角播放控件预留空间)
                            var pp1 = new PoemPreview(pp.PoetryCardControl, DpiUtil.ActualWindowSize.Width, DpiUtil.ActualWindowSize.Height, pp.TitleClick, pp.PoetClick, pp.OClick, pp.IClick, pp.OffsetX, pp.OffsetY);
                            pp1.IsCloud = true;
                            pp1.Id = pp.Id;
                            pp1.AudioPlayer = new AudioPlayer() {
                                PoetryInfo = poetryCardControl.Poetry
                            };
                            pp1.PoetryCard = pp.PoetryCard;
                            ui = pp1;
                            //为了开启播放
                            AudioPlayerWindow.Instance.UpdateMediaPlayer(pp1.AudioPlayer, true);
                            pp1.AudioPlayer.OnPlayTypeChangedEvent += pp1.OnPlayTypeChanged;
                            pp1.PoetryCard.ExpandButtonClick += OnClickExpandCard;
                            pp1.PoetryCard.Owner = this;
                            pp1.PoetryCard.PagePara = CurPage.PagePara;
                        }
                        // Poetry cards and math cards are owned by this canvas and share the
                        // page's PagePara, and poetry cards also get the expand-click handler.
                        if (ui is PoetryCard cp) {
                            poetryCardControl = cp.PoetryInfo;
                            cp.ExpandButtonClick += OnClickExpandCard;
                            cp.Owner = this;
                            cp.PagePara = CurPage.PagePara;
                        }
                        if (ui is MathCardWindow mc) {
                            mc.Owner = this;
                            mc.PagePara = CurPage.PagePara;
                        }
                        // The element added to Children is stored as the atom when it implements
                        // IAtom; otherwise the cloud atom is stored. Both paths are marked Dirty
                        // and invalidated so they render.
                        IAtom addedAtom = ui as IAtom ?? iAtom;
                        addedAtom.PagePara = CurPage.PagePara;
                        Children.Add(ui);
                        CurPage.Atoms.Add(addedAtom, -1);
                        addedAtom.Dirty = true;
                        addedAtom.InvalidateVisual();
                    }
                    //解决 本地filesControl数据删除 再撤销 再云上更新时 会多余多余出来一张图
                    else if (slidePage.Atoms.Where(x => x.Id == localAtom.Id).Count() != 1) {
                        log.DebugFormat("云端页面中 {0} 的ShapeID 数量大于1 ，不进行对比", iAtom.Id);
                        continue;
                    }
                    //已经添加了 并且没有改动 过滤
                    else if (localAtom.EqualAtom(iAtom)) {
                        if (GlobalConfig.MqttTextMsgs != null && GlobalConfig.MqttTextMsgs.Any()) {
                            var mateMqttHasAtoms = GlobalConfig.MqttTextMsgs.Where(m => m.Contains(iAtom.Id)).ToList();
                            if (mateMqttHasAtoms.Any()) {
                                GlobalConfig.MqttTextMsgs.Remove(mateMqttHasAtoms.First());
                                log.Debug("云端已经有了 ，清除对应Mate队列中的元素");
                            }
                        }
                        continue;
                        
                    }
                    //判断是否有发布监听触发
                    else if (MsgInterfaces.Instances().CheckIsPushing(iAtom.Id)) {
                        log.Debug("Mqtt 队列数据还在上传中，此时使用本地数据");
                        continue;
                    }
                    else if (GlobalConfig.MsgInterfaceDic.Keys.Any() && GlobalConfig.MsgInterfaceDic.Keys.Any(x => x.Contains(iAtom.Id))) {
                        log.Debug("Mate  队列数据还在上传中，此时使用本地数据");
                        continue;
                    }
                    //更新图元
                    else {
                        int index = Children.IndexOf(localAtom as UIElement);
                        index = CurPage.Atoms.IndexOf(localAtom);
                        Children.Remove(localAtom as UIElement);
                        localAtom.Dispose();
                        CurPage.Atoms.Remove(localAtom);
                        iAtom.PagePara = CurPage.PagePara;
                        UIElement ui = iAtom as UIElement;
                        DependencyObject parent = VisualTreeHelper.GetParent(ui);
                        if (parent != null) {
                            (parent as Panel).Children.Remove(ui);
                        }
                        UpdateCommentOwner(iAtom);
                        InsertIAtom(index, iAtom);
                        iAtom.Dirty = true;
                        iAtom.InvalidateVisual();
                    }
                }
                //删除 云端没有的图元 以云端 数据为准
                var deleteAtoms = new List<IAtom>();
                foreach (var iAtom in CurPage.Atoms) {
                    CheckDrawAbove(iAtom);
                    if (slidePage.Atoms.FirstOrDefault(x => x.Id == iAtom.Id) == null) {
                        // A local atom missing from the cloud is kept while it is being pushed, or
                        // when an MqttTextMsgs entry names it; that entry is consumed, so only one
                        // later sync is spared.
                        if (MsgInterfaces.Instances().CheckIsPushing(iAtom.Id)) {
                            log.Debug("Mqtt 队列数据还在上传中，云端还在处理？");
                            continue;
                        }
                        if (GlobalConfig.MqttTextMsgs != null && GlobalConfig.MqttTextMsgs.Any()) {
                            var mateMqttHasAtoms = GlobalConfig.MqttTextMsgs.Where(m => m.Contains(iAtom.Id)).ToList();
                            if (mateMqttHasAtoms.Any()) {
                                GlobalConfig.MqttTextMsgs.Remove(mateMqttHasAtoms.First());
                                log.Debug("云端没有但本地MQ马上上传了所以也不删除");
                                continue;
                            }
                        }
                        deleteAtoms.Add(iAtom);
                    }
                }

                foreach (var imageAtom in deleteAtoms) {
                    // App images are spared from deletion even when the cloud lacks them.
                    if (imageAtom.Shape is Com.Zenvelin.MateFiles.Shapes.Image image && image.IsAppImage) {
                        continue;
                    }
                    Children.Remove(imageAtom as UIElement);
                    imageAtom.Dispose();
                    CurPage.Atoms.Remove(imageAtom);
                    Console.WriteLine(string.Format("Atom ID：{0}：在Http中未找到，删除图元　  ", imageAtom.Id));
                }
                var list = new List<IAtom>();
                // Each app image that is left has its flag cleared, so a later sync can delete it,
                // and is moved to the last index in list order. For example, with app images A
                // then B, A is moved last first, then B, so B ends last.
                foreach (var imageAtom in CurPage.Atoms) {
                    if (imageAtom.Shape is Com.Zenvelin.MateFiles.Shapes.Image image && image.IsAppImage) {
                        list.Add(imageAtom);
                        image.IsAppImage = false;
                    }
                }

                foreach (var imageAtom in list) {
                    int newIndex = CurPage.Atoms.Count - 1;
                    OperaAtom(imageAtom, ActionType.move, newIndex);
                }
                // The colour is restored from the local page before the redraw, overriding the
                // cloud colour set earlier.
                BgColor = CurPage.BgColor;
                UpdateCanvas(true);
            } catch (Exception ex) {
                log.Error("UpdatePageAtom:" + ex.ToString());
            } finally {
                // Loading is marked done only on the http path with a logged-in user, and this
                // happens even when the merge threw.
                if (OwnerControl?.userHead.DataContext is UserModel { IsLogin: true } && isFromHttp) {
                    IsLoadAtom = true;
                    WaitLoadAtom = 0;
                }
            }
        }

        /// <summary>
        /// The atom and its shape can each implement ICommentsFollow, and each one that does gets
        /// this canvas as owner.
        /// </summary>
        private void UpdateCommentOwner(IAtom atom) {
            if (atom is ICommentsFollow ifw) {
                ifw.Owner = this;
            }
            if (atom.Shape is ICommentsFollow sf) {
                sf.Owner = this;
            }
        }

        /// <summary>
        /// Creates a file only when CurFile is null, with at least one page (a count of 0 gives 1).
        /// All pages get the current background colour, and the thumbnail canvas has ZIndex -99, so
        /// it sorts beneath elements left at the default 0 once it is in a panel.
        /// </summary>
        private void InitFile(int count = 0) {
            try {
                bgColor = Colors.Transparent;
                thumbCanvas = new Canvas();
                System.Windows.Controls.Panel.SetZIndex(thumbCanvas, -99);
                if (CurFile == null) {
                    if (count < 1) {
                        count = 1;
                    }
                    CurFile = new FileContent();
                    for (var i = 0; i < count; i++) {
                        CurFile.SlidePages.Add(new SlidePage() { BgColor = BgColor });
                    }
                    SlideIndex = 0;
                }
            } catch (Exception ex) {
                log.Error("InitFile", ex);
            }
        }
        /// <summary>
        /// The main ink layer follows the canvas's actual size through bindings and is region 0,
        /// with the split views as regions 1 and 2. inkDA refers to the layer's default drawing
        /// attributes, so later pen changes go through it. The chained assignment sets the same pen
        /// type on InkConstants and on inkDA.
        /// </summary>
        private void InitInk() {
            inkControl.EnableGesture = true;
            inkControl.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = this });
            inkControl.SetBinding(HeightProperty, new Binding("ActualHeight") { Source = this });
            inkControl.RegionId = 0;
            inkControl.IsNotMainInk = false;
            inkControlSplitView_1.RegionId = 1;
            inkControlSplitView_2.RegionId = 2;
            inkControl.PenBound = new Rect(0, 0, 1920, 1080);
            inkDA = inkControl.DefaultDrawingAttributes;
            inkDA.UseQuad = false;
            PenSize = 2;
            inkDA.Color = (Color)SR.GetValue("Color.Pen.Red");
            inkDA.PenType = InkConstants.PenType = PenType.Rough;
            inkDA.StylusTipTransform = new Matrix(1.0, 0.7, 0, 1.0, 0, 0);
            // ReleaseInkControl is registered for event id 304 on the shared EventBus.
            EventBus.GetInstance().Register(304L, ReleaseInkControl);
        }
        void OnSlideChanged(int curIndex) {
            // Collapsing first means a visible ink layer goes through Collapsed before it is shown
            // again, rather than staying unchanged.
            inkControl.Visibility = Visibility.Collapsed;
            inkControl.Visibility = IsPen ? Visibility.Visible : Visibility.Collapsed;
            // The new index is published asynchronously as page event 103.
            EventBus.GetInstance().AsycTriggerId(new PageEventMsg(103L, null) { PageIndex = curIndex });
        }

        /// <summary>
        /// Maps the control's own rectangle, from (0,0) to its ActualWidth and ActualHeight, into
        /// the other control's coordinates; TransformToVisual throws when the two controls share no
        /// visual ancestor.
        /// </summary>
        System.Windows.Rect GetBounds(FrameworkElement transformControl, FrameworkElement realtiveControl) {
            return transformControl.TransformToVisual(realtiveControl).TransformBounds(new Rect(0, 0, transformControl.ActualWidth, transformControl.ActualHeight));
        }

        /// <summary>
        /// Needs a current page with PagePara. It pauses every poetry player, hides the audio
        /// window for each PoemPreview, and sends an update for each PoemPreview and PoetryCard.
        /// </summary>
        public void HidenAudioPlayerONSlideChanged() {
            if (this.CurPage == null) return;
            if (this.CurPage.PagePara == null) return;
            if (this.CurPage.Atoms != null) {
                PoetryMediaPlayerManager.PauseOthers(null);
                foreach (var atom in this.CurPage.Atoms) {
                    if (atom is PoemPreview) {
                        AudioPlayerWindow.Instance.PlayerHiden();
                    }
                    if (atom is PoemPreview || atom is PoetryCard) {
                        this.UpdateAtom(atom, ActionType.update);
                    }
                }
            }
        }
        /// <summary>
        /// Same guards as above, but it only pauses the poetry players and leaves atoms unchanged.
        /// </summary>
        public void PausePlayerOnWhitebordChanged() {
            if (this.CurPage == null) return;
            if (this.CurPage.PagePara == null) return;
            if (this.CurPage.Atoms != null) {
                PoetryMediaPlayerManager.PauseOthers(null);
            }
        }

        #region 缩小进入课件关闭诗词弹窗
        /// <summary>
        /// Closes the popup of each PoemPreview on the current page.
        /// </summary>
        private void ClosePoetyPopupWindow() {
            if (this.CurPage == null) return;
            if (this.CurPage.PagePara == null) return;
            if (this.CurPage.Atoms != null) {
                foreach (var atom in this.CurPage.Atoms) {
                    if (atom is PoemPreview p) {
                        p.PoemPreviewControl.ClosePotryPopupWindow();
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Uploads the page's zoom and pan matrix before a slide change. Nothing is sent for an
        /// ownerless file (Owner null or "-1") or for an identity matrix. A matrix whose text
        /// contains NaN is reset to identity and also not sent. UpFiles maps the page Id to the
        /// matrix string.
        /// </summary>
        public void OnBeforeSlideChanged() {
            if (this.CurPage == null) return;
            if (this.CurPage.PagePara == null) return;
            if (CurFile.Owner == null || CurFile.Owner == "-1")
                return;
            if (this.CurPage.PagePara.Matrix == Matrix.Identity) {

                log.Debug(string.Format("当前缩放漫游值 pageID: {0}  Matrix is Matrix.Identity  不上传了", this.CurPage.Id));
                return;
            }
            var s = this.CurPage.PagePara.Matrix.ToString();
            if (s.Contains("NaN")) {
                this.CurPage.PagePara.Matrix = Matrix.Identity;
                log.Debug(string.Format("当前缩放漫游值 错误， 已恢复为 Matrix.Identity pageID: {0} 原 Matrix: {1}", this.CurPage.Id, s));
                return;
            }
            PageEventMsg pageEventMsg = new PageEventMsg(119L, CurPage, this, null) {
                PageIndex = this.SlideIndex
            };
            pageEventMsg.UpFiles.Add(CurPage.Id, s);
            log.Debug(string.Format("上传当前缩放漫游值 pageID: {0}  Matrix: {1}", this.CurPage.Id, s));
            EventBus.GetInstance().AsycTriggerId(pageEventMsg);
        }
        public void OnCleanAtoms() {
            if (curPage == null) return;
            // The loop runs backwards so removals do not shift the indexes still to be visited.
            // Only IBaseAtom children are removed, and the ink layer and other children stay.
            for (var a = this.Children.Count - 1; a >= 0; a--) {
                UIElement element = this.Children[a];
                if (element is IBaseAtom && Children.IndexOf(element) > -1) {
                    Children.Remove(element);
                }
            }
            // A full garbage collection is forced except when the canvas shows a document or PPT.
            if (!IsDocument && !IsPPT) {
                GC.Collect();
            }
            // A thumbnail of the outgoing page is created after a slide change, or when the page
            // has no snapshot path yet.
            if (isSlideChanged || (curPage != null && string.IsNullOrEmpty(curPage.SnapThumbsFilePath))) {
                isSlideChanged = false;
                CreateThumb(curPage);
            }

        }

        /// <summary>
        /// With isFromLoading the curPage field must already be set; otherwise only the CurPage
        /// property is checked. Atoms are added to Children in page order, from 0 to ShapeCount-1,
        /// each detached from any earlier panel first.
        /// </summary>
        void OnLoadAtoms(bool isFromLoading = false) {
            if (isFromLoading && curPage == null) return;
            if (CurPage == null) return;
            for (int i = 0; i < CurPage.ShapeCount; i++) {
                var atom = CurPage[i];
                atom.PagePara = CurPage.PagePara;
                UIElement ui = atom as UIElement;
                DependencyObject parent = VisualTreeHelper.GetParent(ui);
                if (parent != null) {
                    (parent as Panel).Children.Remove(ui);
                }
                Children.Add(ui);
                // A PoemPreview's player is handed back to the shared audio window when it has
                // one.
                if (ui is PoemPreview pp && pp.AudioPlayer != null) {
                    AudioPlayerWindow.Instance.UpdateMediaPlayer(pp.AudioPlayer, true);
                }
                if (ui is ICommentsFollow audio) {
                    List<string> ids = audio.UnionAtom;
                    // In Film mode, each Id in UnionAtom that belongs to an Atom with a LineShape
                    // is linked: the line gets this atom's Id as ParentId and is added to
                    // UnionAtoms once. Owner is set only in this branch.
                    if (inkControl.AppType == InkControl.AppTypeEnum.Film && ids != null) {
                        foreach (var id in ids)
                        {
                            var atom2 = CurPage.Atoms.Where(x => x.Id == id).FirstOrDefault();

                            if (atom2 is Atom)
                            {
                                var geometry = atom2.Shape;
                                if (geometry is LineShape)
                                {
                                    (geometry as LineShape).ParentId = atom.Id;
                                    if (!audio.UnionAtoms.Contains(atom2))
                                    {
                                        audio.UnionAtoms.Add(atom2);
                                    }
                                }
                            }
                        }

                        audio.Owner = this;
                    }
                }
            }
            log.Debug(string.Format("Atom Count：{0}：本地加载  ", CurPage.ShapeCount));
            BgColor = CurPage.BgColor;
            UpdateCanvas(true);
        }
        /// <summary>
        /// Default limits are 56% of the canvas, truncated: a 1920x1080 canvas gives 1075x604. A
        /// missing file gives null.
        /// </summary>
        private Com.Zenvelin.MateFiles.Shapes.Image CreateImage(string fileName, int maxWidth = -1, int maxHeight = -1, bool isAppPic = false) {
            try {
                if (maxWidth < 0)
                    maxWidth = (int)(ActualWidth * 0.56);
                if (maxHeight < 0)
                    maxHeight = (int)(ActualHeight * 0.56);

                if (!File.Exists(fileName))
                    return null;
                ImageInfo imageInfo = new ImageInfo(fileName, (int)Com.Zenvelin.MateFiles.Shapes.Image.PixelMaxSize.Width, (int)Com.Zenvelin.MateFiles.Shapes.Image.PixelMaxSize.Height);
                BitmapImage bitmapSource = null;
                try {
                    // Ordinary images go through GetLimitBitmap. App pictures add the detected
                    // rotation to Angle and are fitted to MaxWidth by MaxHeight with one ratio hr.
                    // For example, 4000x3000 into 2000x2000 gives hr 2 and 2000x1500, and a ratio
                    // below 1 enlarges the image.
                    if (!isAppPic) {
                        bitmapSource = ImageUtil.GetLimitBitmap(imageInfo);
                    }
                    else {
                        var degree = GetRotation(imageInfo);
                        imageInfo.Angle += degree;
                        bitmapSource = ImageUtil.GetBitmap(imageInfo);

                        var size = ImageUtil.GetSize(imageInfo);
                        var wr = (double)size.Width / imageInfo.MaxWidth;
                        var hr = Math.Max((double)size.Height / imageInfo.MaxHeight, wr);

                        imageInfo.Height = (int)Math.Round(size.Height / hr);
                        imageInfo.Width = (int)Math.Round(size.Width / hr);
                    }
                } catch (Exception ex) {
                    // If decoding throws, the plain source is tried and its pixel size is used,
                    // and null is returned when that also fails.
                    log.Error("CreateImage", ex);
                    bitmapSource = ImageUtil.GetSource(fileName);
                    if (bitmapSource == null) {
                        log.Error("CreateImage GetSource Is Null");
                        return null;
                    }
                    imageInfo.Width = bitmapSource.PixelWidth;
                    imageInfo.Height = bitmapSource.PixelHeight;
                }
                if (bitmapSource == null)
                    return null;
                string extension = Path.GetExtension(fileName);
                // App pictures with no extension or a .plist extension are saved with a .jpg name.
                if (isAppPic) {
                    if (string.IsNullOrEmpty(extension)) {
                        extension = ".jpg";
                    }
                    else if (extension.ToLower() == ".plist") {
                        extension = ".jpg";
                    }
                }

                // The copy gets a new GUID name in "N" form under TempFolder\images, and Href
                // points to that copy while FileMd5 is taken from the source file.
                string bak = Path.Combine(Guid.NewGuid().ToString("N") + extension);

                string tempFolder = Path.Combine(FileConstants.TempFolder, "images");
                string file = Path.Combine(tempFolder, bak);
                SaveImage(bitmapSource, fileName, file);
                // The ratio fits both limits and is capped at 1, so the image is never enlarged.
                // For example, 2000x1000 with limits 1075x604 gives 0.5375 and 1075x537.5.
                var radio = Math.Min((double)maxWidth / imageInfo.Width, (double)maxHeight / imageInfo.Height);
                radio = Math.Min(1, radio);
                return new Com.Zenvelin.MateFiles.Shapes.Image() {
                    BakFile = bak,
                    IsDownLoading = false,
                    Href = file,
                    FileMd5 = FileUtil.GetFileMD5(fileName),
                    Width = imageInfo.Width * radio,
                    Height = imageInfo.Height * radio,
                    ImageSource = bitmapSource,
                    Owner = this
                };
            } catch (Exception ex) {
                // Any other failure is logged and the method returns null.
                log.Error("CreateImage", ex);
            }
            return null;
        }


        #region 图片旋转角度及显示
        /// <summary>
        /// 检测图片90度 180度 270度
        /// </summary>
        /// <returns></returns>
        private double GetRotation(ImageInfo imageInfo) {
            // Orientation 3, 6 and 8 map to 180, 90 and 270 degrees, and any other value or a read
            // error gives 0. The caller adds this to the existing Angle rather than replacing it.
            double degree = 0;
            try
            {
                var orientation = ImageUtil.GetImageOrientation(imageInfo.Filename);
                switch (orientation)
                {
                    case 3:
                        degree += 180;
                        break;
                    case 6:
                        degree += 90;
                        break;
                    case 8:
                        degree += 270;
                        break;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            log.Debug("图片旋转角度：" + degree);
            return degree;
        }

        #endregion
    }
}
