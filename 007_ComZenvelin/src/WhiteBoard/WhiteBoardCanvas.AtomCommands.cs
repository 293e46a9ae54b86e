/*
 * Implements the whiteboard canvas's commands on atoms: switching tools, clearing and refreshing
 * the selection, copy and paste, in-place cloning, rotation, bring-to-front, edit and delete. It
 * also persists a few per-user settings through DataLayer. Most commands act on SelectAtom within
 * CurPage and route single-atom changes through OperaAtom. Multi-selections instead build one
 * batch UndoRedoList, push it with PushNewUro2UndoList and raise one ShapesEventData on the
 * EventBus. LastClipObject is the shared clip state: CopyAtom and PasteAtom write it, and
 * PasteAtom reads it before falling back to the system clipboard. RefleshSeletion keeps the resize
 * grips and atom menu in step after selection changes.
 */
using Com.Zenvelin.AiApi;
using Com.Zenvelin.Component;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MateFiles.Texts;
using Com.Zenvelin.Login;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Features;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Utils;
using EventCore;
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RG.WPF.Chemist;
using RG.WPF.Chinese;
using RG.WPF.Chinese.Controls;
using RG.WPF.English;
using RG.WPF.Letter;
using RG.WPF.Math.Controls;
using RG.WPF.Physics.Controls;
using RG.WPF.PlainGeometry;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.Poetry.Controls;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Resources;
using System.Web;
using Com.Zenvelin.SQLite;
using System.Speech.Synthesis;
using System.Runtime;
namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// Interaction logic for WhiteBoardCanvas.xaml
    /// </summary>
    public partial class WhiteBoardCanvas : Canvas, RG.WPF.Toolkit.Base.IUnTurbo, INotifyPropertyChanged, IDisposable, IPageCanvas
    {
        /// <summary>
        /// Persists the current pen color and size under a key built from the SavePenMode prefix,
        /// the user id and the numeric pen type. For user 42 with pen type 1 the key is prefix +
        /// "42_1", and the value is the color string plus "_" plus the size. The user id comes from
        /// the user head's UserModel, else from the "UserId" global parameter, else "-1".
        /// </summary>
        public void SavePenKindMode()
        {
            // The pen type enters the key as its integer value, not its enum name.
            String type = ((int)InkConstants.PenType).ToString() ?? "";
            string color = this.PenColor.ToString();
            string px = this.PenSize.ToString();
            string userId = "";
            if (this.UserHead?.DataContext is UserModel)
                userId = (this.UserHead.DataContext as UserModel).Id.ToString() ?? "";
            else
                userId = GlobalConfig.GetParams("UserId")?.ToString() ?? "";
            // Users whose id cannot be resolved all share the "-1" key.
            if (string.IsNullOrEmpty(userId))
                userId = "-1";
            string save = Constants.SavePenMode;
            string key = save + userId + "_" + type;
            string value = color + "_" + px;
            // lastSavePenMode and lastSavePenModeValue cache the last written pair. Calling again
            // with unchanged settings skips both the config write and the log line. The cache is
            // updated only after SetConfig returns.
            if (key == lastSavePenMode && value == lastSavePenModeValue)
                return;
            DataLayer.Instance.SetConfig(key, value);
            LogUtil.Log.Info(string.Format("记住笔迹选择:   " + save + userId + "_" + type + "  :  " + color + "_" + px));
            lastSavePenMode = key;
            lastSavePenModeValue = value;
        }

        /// <summary>
        /// Two paths select a tool. If the current active target offers a share tool whose name
        /// parses (ignoring case) as a ShareToolName, that target handles it and only the
        /// tool-state notifications are raised. Otherwise the name is looked up in
        /// ToolManager.Tools. A null, empty or unknown name recurses with "pointer", and "set" is
        /// ignored.
        /// </summary>
        public void SetActiveTool(string name)
        {
            ShareToolName toolName;
            // ignoreCase is true, so "Pen" and "pen" resolve to the same ShareToolName.
            if (this.CurActiveTarget != null && Enum.TryParse(name, true, out toolName) && this.CurActiveTarget.ShareToolNames.Contains(toolName))
            {
                this.CurActiveTarget.ShareToolInvoke(toolName);
                this.SetPropretyChanged(this, "ToolType");
                this.SetPropretyChanged(this, "IsPointer");
                this.SetPropretyChanged(this, "IsPen");
                this.SetPropretyChanged(this, "IsLasso");
                this.SetPropretyChanged(this, "IsEraser");
                return;
            }

            if (ToolManager != null)
            {
                // A null or empty name re-enters this method with "pointer", so passing null is
                // how callers such as UpdateEnd reset to the pointer tool.
                if (string.IsNullOrEmpty(name))
                {
                    name = "pointer";
                    this.SetActiveTool(name);
                    return;
                }
                else if (name == ("set"))
                    return;
                else if (ToolManager.Tools.ContainsKey(name))
                {
                    ToolManager.ActiveTool = ToolManager.Tools[name];
                    // 可以使用 .StylusDown或TouchDown 禁止笔长按的橡皮反馈
                    this.canvas.SetValue(Stylus.IsPressAndHoldEnabledProperty, !(name == InkType.pen.ToString() || name == InkType.eraser.ToString()));
                    // While IsRomingKeydown is set, the tool switches without raising the
                    // IsPointer/IsPen/IsEraser/IsLasso notifications.
                    if (!this.IsRomingKeydown)
                    {
                        this.SetPropretyChanged(this, "IsPointer");
                        this.SetPropretyChanged(this, "IsPen");
                        this.SetPropretyChanged(this, "IsEraser");
                        this.SetPropretyChanged(this, "IsLasso");
                    }

                    // Switching to any tool other than the pointer clears canvas.SelectAtom.
                    if (!this.IsPointer)
                        canvas.SelectAtom = null;
                }
                else
                {
                    name = "pointer";
                    this.SetActiveTool(name);
                    return;
                }

                if (ToolManager.ActiveTool != null)
                {
                    this.InkType = ToolManager.ActiveTool.InkType;
                    // Atom hit testing is turned off only for the eraser and turned back on for
                    // every other ink type.
                    if (InkType == InkType.eraser)
                        this.SetAtomMouseHitTest(false);
                    else
                        this.SetAtomMouseHitTest(true);

                    // When the tool allows window mouse penetration, or this canvas is a
                    // whiteboard (IsNotWhteBoard false), the rectangle shows only for documents.
                    // Otherwise it is always visible.
                    if (ToolManager.ActiveTool.WindowMousePenetration || !IsNotWhteBoard)
                        this.rectangle.Visibility = this.IsDocument ? Visibility.Visible : Visibility.Collapsed;
                    else
                        this.rectangle.Visibility = Visibility.Visible;
                }
                // Every successful switch reports the chosen ink type. A pen switch additionally
                // sends NewInkSiteType.
                GernerMethod.SendDotModel(DotOperaType.ChooseInkKind, ToolManager.ActiveTool.InkType);
                if (IsPen)
                    GernerMethod.SendDotModel(DotOperaType.NewInkSiteType);
                // Releasing mouse and stylus capture prevents an element captured under the
                // previous tool from keeping input after the switch.
                Mouse.Capture(null);
                Stylus.Capture(null);
            }
        }


        /// <summary>
        /// 清除选择
        /// </summary>
        public void CleanSelect()
        {
            if (CurPage == null)
                return;
            // sel records whether anything was selected, so SelectAtom is reset only when a
            // selection actually existed. Every shape still loses its multi-select flag.
            bool sel = false;
            // The active tool is released before the selection flags are cleared.
            this.ActiveTool.Release();
            for (int i = 0; i < CurPage.ShapeCount; i++)
            {
                sel |= CurPage[i].IsSelected;
                CurPage[i].IsMultiSelected = false;
                if (CurPage[i].IsSelected)
                {
                    CurPage[i].IsSelected = false;
                    // On deselect, text and image atoms drop back to z-index 0. So do the line
                    // shapes in their UnionAtoms, so they are no longer drawn above other atoms.
                    if ((CurPage[i].Shape is Text) || (CurPage[i].Shape is Com.Zenvelin.MateFiles.Shapes.Image))
                    {
                        Panel.SetZIndex(CurPage[i] as UIElement, 0);
                        foreach (IAtom child in CurPage[i].Shape.UnionAtoms)
                        {
                            if (child.Shape is LineShape)
                                Panel.SetZIndex(child as UIElement, 0);
                        }
                    }
                }
            }
            if (sel)
            {
                this.SelectAtom = null;
            }
            // The grips are refreshed even when nothing was selected.
            this.RefleshSeletion(true);
        }
        /// <summary>
        /// 完成Ink绘制，选择Ink
        /// </summary>
        /// <param name="atom"></param>
        internal void UpdateEnd(IAtom atom, bool resetTool = false)
        {
            // Refreshes the grips first and optionally resets the tool to the pointer through
            // SetActiveTool(null). It then clears the selection only if the finished atom is still
            // the selected one.
            this.RefleshSeletion(true);
            if (resetTool)
                SetActiveTool(null);
            if (SelectAtom == atom)
                SelectAtom = null;
        }

        /// <summary>
        /// 刷新选择框
        /// </summary>
        public void RefleshSeletion(bool captureMouse = true)
        {
            // Does nothing until a resizing context exists. A context owned by another canvas, or
            // by none, is logged and re-bound to this canvas before use.
            if (resizingContext == null)
                return;
            if (resizingContext.OwnerCanvas == null || resizingContext.OwnerCanvas != this)
            {
                log.Error("RefleshSelection Owner Is Null:" + resizingContext.OwnerCanvas);
                resizingContext.OwnerCanvas = this;
            }
            // Plane-geometry cards draw their own selection frame. The shared grips are cleared
            // and SizeGrip is given the page matrix so it lines up with the zoomed page.
            if (SelectAtom is BasePlainGeometryCard)
            {
                log.Debug("选中的Atom是 平面几何");
                //平面几何控件自己的选中框
                this.resizingContext.ClearSizeGrip();
                SizeGrip.Instance.Matrix = CurPage.PagePara.Matrix;
                SizeGrip.Instance.UpdateLayout();
            }
            else
                this.resizingContext.OnSelectionChanged(captureMouse);
            // Assigning false and then true makes ShowAtomMenu pass through a false-to-true
            // transition on every refresh, even when it was already true.
            this.ShowAtomMenu = false;
            this.ShowAtomMenu = true;
        }
        /// <summary>
        /// 粘贴
        /// </summary>
        public void Paste(bool isCtrlV = false, KeyEventArgs e = null)
        {
            // Paste is blocked when the first WhiteBoardControl found in this window is an
            // AltimeterWhiteBoardControl.
            var board = TreeHelper.FindChildren<WhiteBoardControl>(Window.GetWindow(this), false).FirstOrDefault();
            if (board is AltimeterWhiteBoardControl)
            {
                log.Info("展台下屏蔽粘贴");
                return;
            }
            // While the text tool is active, TxtTool handles the paste itself and the selection is
            // left alone.
            if (this.ToolManager.ActiveTool is TxtTool)
            {
                (this.ToolManager.ActiveTool as TxtTool).Paste();
            }
            else
            {
                // A class tool held in LastClipObject is never pasted.
                if (LastClipObject is ClassToolBase)
                {
                    log.Info("学科工具屏蔽粘贴");
                    return;
                }
                else
                {
                    // The selection is cleared before pasting so the new atom can become the only
                    // selection.
                    this.CleanSelect();
                    this.PasteAtom(isCtrlV, e);
                }
            }
        }
        /// <summary>
        /// 粘贴
        /// </summary>
        public void PasteAtom(bool isCtrlV = false, KeyEventArgs e = null)
        {
            // Sources are tried in order: first LastClipObject (an atom, a single existing file
            // path, or an array of paths), then the system clipboard as an image, a file list, or
            // text. Ctrl+V places at the canvas center, other pastes at the mouse. Either point is
            // mapped into page coordinates through the inverse page matrix.
            try
            {
                // For example, a 1600×900 canvas gives (800, 450) for Ctrl+V before the inverse
                // transform.
                Point po = isCtrlV ? new Point(this.ActualWidth / 2, this.ActualHeight / 2) : Mouse.GetPosition(this);
                po = this.CurPage.PagePara.MatrixInvert.Transform(po);
                if (LastClipObject != null)
                {
                    if (LastClipObject is IAtom)
                    {
                        //粘贴上次剪切或复制的Atom
                        var lastClip = (IAtom)LastClipObject;
                        if (isCtrlV)
                        {
                            // At SlideScal above 2.4, the key event's timestamp is stored in
                            // lastKeyVTime.
                            if (SlideScal > 2.4 && e != null)
                                lastKeyVTime = e.Timestamp;
                            // CopyAtom parks the clip at (300000, 300000), which fails this test,
                            // so the first Ctrl+V centers it on po. The stored clip then keeps the
                            // new location, so each further Ctrl+V shifts it by 16: (100,100) →
                            // (116,116) → (132,132).
                            if (lastClip.Location.X < this.ActualWidth && lastClip.Location.Y < this.ActualHeight)
                            {
                                //将剪切复制控件移动16像素
                                lastClip.Location = lastClip.Location + new Vector(16, 16);
                            }
                            else
                            {
                                //将控件移到白板中点
                                lastClip.Location = po - new Vector(lastClip.Bound.Width / 2, lastClip.Bound.Height / 2);
                            }
                            lastClip.Shape.UpdateGeometry();
                        }
                        else
                            lastClip.Location = po;

                        if (lastClip.Shape is Com.Zenvelin.MateFiles.Shapes.Image)
                        {
                            CheckSlideScal(2.4, 500);
                        }
                        // A clone is added rather than the stored clip, so the same clip can be
                        // pasted repeatedly. The clone starts with an empty UnionAtoms list, so
                        // attached atoms of the source are not linked to it.
                        IAtom atom = lastClip.Clone() as IAtom;
                        atom.Shape.UnionAtoms = new List<IAtom>();
                        atom.IsFirstDraw = false;///不显示描述窗
                        OperaAtom(atom, ActionType.add);
                        // The pasted atom becomes the selection only under the pointer tool.
                        if (this.IsPointer)
                            this.SelectAtom = atom;
                        return;
                    }
                    else if (LastClipObject is string)
                    {
                        // A string is used only if it names an existing file. Otherwise control
                        // falls through to the system clipboard checks.
                        if (File.Exists(LastClipObject + "") == true)
                        {
                            this.PastImages(isCtrlV, new string[] { LastClipObject?.ToString() ?? "" });
                            return;
                        }
                    }
                    else if (LastClipObject is string[])
                    {
                        this.PastImages(isCtrlV, LastClipObject as string[]);
                        return;
                    }
                }
                //判断是图片还是文件;
                if (Clipboard.ContainsImage())
                {

                    // The clipboard bitmap is written to a new GUID-named file in DownloadFolder
                    // with a JPEG encoder at quality 100. That file is then pasted like a dropped
                    // image.
                    var img = (BitmapSource)Clipboard.GetDataObject().GetData(DataFormats.Bitmap);
                    BitmapEncoder encoder = new JpegBitmapEncoder { QualityLevel = 100 };
                    encoder.Frames.Add(BitmapFrame.Create(img));
                    String path = Constants.DownloadFolder + Guid.NewGuid().ToString() + ".png";
                    using (FileStream fs = new FileStream(path, System.IO.FileMode.Create))
                    {
                        encoder.Save(fs);
                    }
                    this.PastImages(isCtrlV, new string[] { path });

                }
                else if (Clipboard.ContainsFileDropList())
                {
                    // Only files whose lower-cased extension is in this list are kept. "A.PNG"
                    // passes as ".png", while "notes.txt" is dropped.
                    List<string> list = new List<string>();
                    List<string> fileExt = ".jpg;.jpeg;.gif;.bmp;.tif;.tiff;.png".Split(';').CloneToList();
                    foreach (string item in Clipboard.GetFileDropList())
                    {
                        if (fileExt.Contains(System.IO.Path.GetExtension(item).ToLower()))
                            list.Add(item);
                    }
                    if (SlideScal > 2.4 && e != null)
                        lastKeyVTime = e.Timestamp;
                    this.PastImages(isCtrlV, list.ToArray());
                    // 1 << 1 is 2. With fewer than two files, LastClipObject becomes a clone of
                    // SelectAtom. With two or more, it keeps the path array, so the next paste
                    // goes through PastImages again.
                    if (list.Count < (1 << 1))
                        LastClipObject = SelectAtom.Clone();
                    else
                        LastClipObject = list.ToArray();
                }
                else if (Clipboard.ContainsText())
                {
                    // The text is wrapped in an Atom so its Bound can be measured after
                    // UpdateGeometry and then centered on po. A 200×40 bound at po (500, 300)
                    // lands at (400, 280).
                    Text shape = CreateText(Clipboard.GetText());
                    Atom atom_dummy = new Atom { Shape = shape };
                    shape.UpdateGeometry();
                    shape.Location = po - new Vector(atom_dummy.Bound.Width / 2, atom_dummy.Bound.Height / 2);
                    OperaAtom(atom_dummy, ActionType.add);
                    LastClipObject = atom_dummy.Clone();
                }
                else
                    log.Info("PasteAtom Is Null");
            }
            catch (Exception ex)
            {
                // Failures are only logged. The finally block still refreshes the grips.
                log.Error("PasteAtom", ex);
            }
            finally
            {
                this.RefleshSeletion(true);
            }
        }
        /// <summary>
        /// 复制
        /// </summary>
        public void CopyAtom()
        {
            // Multi-selections are ignored. Images and text are also placed on the system
            // clipboard, each followed by a 300 ms sleep on the calling thread. LastClipObject
            // then becomes a clone parked at (300000, 300000), which makes PasteAtom center the
            // first Ctrl+V copy.
            try
            {
                if (SelectAtom == null || SelectAtom is MultiAtoms)//组内几个元素
                    return;              
                if (SelectAtom.Name == "image")
                {
                    Clipboard.SetImage((SelectAtom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).ImageSource);
                    Thread.Sleep(300);
                }
                if (SelectAtom.Name == "text")
                {
                    LastClipObject = null;
                    Clipboard.SetText((SelectAtom.Shape as Text).StrText);
                    Thread.Sleep(300);
                }
                LastClipObject = SelectAtom.Clone();
                (LastClipObject as IAtom).Location = new Point(300000, 300000);
            }
            catch (Exception ex)
            {
                log.Error("CopyAtom:", ex);
            }
        }

        /// <summary>
        /// 就地复制,克隆
        /// </summary>
        public void CloneAtom()
        {
            // Three strategies, chosen in order. Atoms implementing ICloneFeature go through
            // ProxyClone. Poetry cards use ClonePoetryCard, and their attached atoms are shifted
            // by the same offset as the card. MultiAtoms use ProxyBatchClone. Any other atom is
            // not cloned. Line shapes send an operation report before cloning.
            try
            {
                if (SelectAtom == null)
                    return;
                if (SelectAtom.Shape != null && SelectAtom.Shape is LineShape)
                {
                    GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.DesktopControlOperation : DotOperaType.WhiteboardControlOperation, 5);
                }
                var proxy = this.SelectAtom as ICloneFeature;
                if (proxy != null)
                {
                    var clone = new ProxyClone(proxy, this);
                    // The target location comes from GetRandomLocationGapInAtom with ProxyClone's
                    // DivBase and DivAtom, while poetry cards pass 0.1 and 0.04.
                    clone.Clone(SelectAtom, GetRandomLocationGapInAtom(SelectAtom.Location, ProxyClone.DivBase, ProxyClone.DivAtom));
                }
                else
                {
                    if (selectAtom is PoetryCard poetry)
                    {
                        var clone = ClonePoetryCard(GetRandomLocationGapInAtom(poetry.Location, 0.1f,0.04f), poetry);
                        // The attached atoms receive the vector between the clone's and the
                        // original's locations, so they keep their placement relative to the card.
                        CloneUnionAtoms(poetry, clone, clone.Location - poetry.Location);
                    }
                    else
                    {
                        var multi = selectAtom as MultiAtoms;
                        if (multi != null)
                        {
                            if (multi.MultiAtom.Exists(m => m.Shape != null && m.Shape is LineShape))
                            {
                                GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.DesktopControlOperation : DotOperaType.WhiteboardControlOperation, 5);
                            }

                            // The batch clone receives an offset vector (target minus the
                            // selection's location), not a target point.
                            ProxyBatchClone.Clone(multi.MultiAtom, this, GetRandomLocationGapInAtom(SelectAtom.Location, ProxyClone.DivBase, ProxyClone.DivAtom) - SelectAtom.Location);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("CloneAtom: ", ex);
            }
        }
        /// <summary>
        /// 旋转
        /// </summary>
        internal void RotateAtom(double? angle = null)
        {
            // The angle is incremented by 90 and then overwritten when angle is given, so a
            // supplied angle is absolute. A 90° atom becomes 180° without an argument, and becomes
            // 45° with 45. The scale matrix is reset to identity before the update is recorded.
            var o = SelectAtom;
            if (o != null)
            {
                o.Rotate += 90;
                if (angle.HasValue)
                    o.Rotate = angle.Value;
                RotateAtomUnionAtoms(o);

                o.ScaleMatrix = Matrix.Identity;
                OperaAtom(o, ActionType.update);
                RefleshSeletion(true);
                o.InvalidateVisual();
            }
        }
        internal void RotateAtomUnionAtoms(IAtom atom)
        {
            // Followers are rotated about the atom's bound center with a zero translation and
            // scale 1. The atom itself is checked first. If it implements ICommentsFollow, its
            // shape is not checked.
            var poetry = atom as ICommentsFollow;
            if (poetry != null)
            {
                Point center = atom.Bound.Center();
                poetry.Translate(new Vector(0, 0), 1, center, center, 9, atom.Rotate);
                return;
            }
            var com = atom.Shape as ICommentsFollow;
            if (com != null)
            {
                Point center = atom.Bound.Center();
                com.Translate(new Vector(0, 0), 1, center, center, 9, atom.Rotate);
            }
        }
        /// <summary>
        /// 置顶
        /// </summary>
        internal void BringtofrontAtom()
        {
            try
            {
                if (SelectAtom == null)
                    return;

                // Each undo entry stores that member's own index just before its move as "before"
                // and the last slot as "after".
                int min = CurPage.IndexOf(SelectAtom);
                // max is the index of the topmost slot on the page.
                int max = CurPage.Atoms.Count - 1;
                var multi = SelectAtom as MultiAtoms;
                if (multi != null)
                {
                    UndoRedoList uros = new UndoRedoList { EActionType = ActionType.batch };
                    ShapesEventData shapes = new ShapesEventData(this) { PageId = CurPage.Id };
                    // Original indexes are collected first, and members are moved in ascending
                    // order, so their relative stacking survives. Take 8 atoms with members at 2
                    // and 5: moving 2 to 7 shifts the other member to 4, then moving it to 7
                    // leaves them at 6 and 7.
                    Dictionary<IAtom, int> dic = new Dictionary<IAtom, int>();
                    foreach (var atom in multi.MultiAtom)
                    {
                        int oldIndex = CurPage.IndexOf(atom);
                        dic.Add(atom, oldIndex);
                    }
                    foreach (var item in dic.OrderBy(pair => pair.Value))
                    {
                        UndoRedoObject uro = CreateUndoObject(item.Key, ActionType.move, false);
                        uro.OUndoRedoData.OBeforeObject = CurPage.IndexOf(item.Key);
                        uro.OUndoRedoData.OAfterObject = max;
                        uros.Add(uro);
                        Move(item.Key, max);
                        ShapeEventData msg = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_MOVED, item.Key, this)
                        {
                            ShapeIndex = CurPage.IndexOf(item.Key),
                            PageId = CurPage.Id
                        };
                        shapes.Add(msg);
                    }
                    // The undo batch and events are emitted only when at least one member was
                    // moved.
                    if (uros.Count > 0)
                    {
                        PushNewUro2UndoList(uros);
                        EventBus.GetInstance().AsycTriggerId(shapes);
                    }
                    if (multi.MultiAtom.Exists(m => m.Shape != null && m.Shape is LineShape))
                    {
                        GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.DesktopControlOperation : DotOperaType.WhiteboardControlOperation, 6);
                    }
                }
                else
                {
                    if (SelectAtom.Shape != null && SelectAtom.Shape is LineShape)
                    {
                        GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.DesktopControlOperation : DotOperaType.WhiteboardControlOperation, 6);
                    }
                    // A single atom goes through OperaAtom as a move to the top slot.
                    OperaAtom(SelectAtom, ActionType.move, max);

                }
            }
            catch (Exception ex)
            {
                log.Error("BringtofrontAtom:", ex);
            }
        }
        /// <summary>
        /// 编辑
        /// </summary>
        internal void EditAtom()
        {
            // Chemistry cards open their own editor and bypass the tool path.
            if (this.SelectAtom is ChemistCard card)
            {
                card.Edit();
                return;
            }
            // The atom's center is mapped through its ScaleMatrix and then through the page matrix
            // when that is not identity. The result is the screen point handed to the active
            // tool's MouseDown.
            Point p = SelectAtom.Bound.Center();
            var mat = SelectAtom.ScaleMatrix;
            if (!CurPage.PagePara.Matrix.IsIdentity)
                mat.Append(CurPage.PagePara.Matrix);
            p = mat.Transform(p);
            IAtom atom = CurPage.Hit(p, ShapeType.none);
            atom = this.SelectAtom;
            if (atom != null)
            {
                // Text atoms switch to the text tool first, keeping the selection, so MouseDown
                // reaches TxtTool. Other atoms get MouseDown on whatever tool is already active.
                if (atom.Name == InkType.text.ToString() && ToolManager.Tools.ContainsKey(atom.Name))
                {
                    SelectAtom = atom;
                    SetActiveTool(InkType.text.ToString());
                }
                ToolManager.ActiveTool.MouseDown(p, true);
                SetPropretyChanged(this, "MenuType");
            }
        }

        /// <summary>
        /// 删除Atom
        /// </summary>
        internal void DeleteAtom()
        {
            if (SelectAtom != null)
            {
                // For a multi-selection, each member is deselected and has hit testing re-enabled.
                // It then gets a delete undo entry and a delete event, plus events for its
                // attached atoms, and is removed. The attached atoms come from
                // ICommentsFollow.UnionAtoms when the atom implements it, else from
                // Shape.UnionAtoms.
                var multiAtoms = SelectAtom as MultiAtoms;
                if (multiAtoms != null)
                {
                    // Whether any line shape is present is captured before the loop, because
                    // MultiAtom is cleared afterwards.
                    bool hasLineShape = multiAtoms.MultiAtom.Exists(m => m.Shape != null && m.Shape is LineShape);
                    var msg = new ShapesEventData(this) { PageId = CurPage.Id };
                    UndoRedoList uros = new UndoRedoList { EActionType = ActionType.batch };
                    foreach (var atom in multiAtoms.MultiAtom)
                    {
                        if (AtomHelper.IsFollowedLineShape(atom.Shape as LineShape, this))//是依赖线的不需要删除
                        {
                            atom.IsSelected = false;
                            atom.IsMultiSelected = false;
                            continue;
                        }
                        atom.IsSelected = false;
                        atom.IsMultiSelected = false;
                        var uie = atom as UIElement;
                        if (uie != null) uie.IsHitTestVisible = true;
                        uros.Add(CreateUndoObject(atom, ActionType.delete, false));
                        // The event indexes are read before RemoveIAtom, so they are the positions
                        // the atoms held before deletion.
                        var shapeEvent = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_DELETED, atom, this) { ShapeIndex = CurPage.IndexOf(atom), PageId = CurPage.Id };
                        msg.Add(shapeEvent);
                        if (atom is ICommentsFollow)
                        {
                            foreach (var atom_temp in (atom as ICommentsFollow).UnionAtoms)
                            {
                                shapeEvent = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_DELETED, atom_temp, this) { ShapeIndex = CurPage.IndexOf(atom_temp), PageId = CurPage.Id };
                                msg.Add(shapeEvent);
                            }
                        }
                        else
                        {
                            if (atom.Shape != null)
                            {
                                foreach (var atom_temp in atom.Shape.UnionAtoms)
                                {
                                    shapeEvent = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_DELETED, atom_temp, this) { ShapeIndex = CurPage.IndexOf(atom_temp), PageId = CurPage.Id };
                                    msg.Add(shapeEvent);
                                }
                            }
                        }
                        RemoveIAtom(atom);
                    }
                    // CleanSelect runs only after all removals, so its loop sees just the
                    // remaining shapes.
                    CleanSelect();
                    if (uros.Count > 0)
                    {
                        PushNewUro2UndoList(uros);
                        EventBus.GetInstance().AsycTriggerId(msg);
                    }

                    // Emptying MultiAtom leaves the container holding none of the removed atoms.
                    multiAtoms.MultiAtom.Clear();

                    if (hasLineShape)
                    {
                        GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.DesktopControlOperation : DotOperaType.WhiteboardControlOperation, 7);
                    }
                }
                else
                {
                    if (SelectAtom.Shape != null && SelectAtom.Shape is LineShape)
                    {
                        GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.DesktopControlOperation : DotOperaType.WhiteboardControlOperation, 7);
                    }
                    OperaAtom(SelectAtom, ActionType.delete);

                }
                // In both branches, the selection is cleared, the grips refreshed and Flush
                // called.
                this.SelectAtom = null;
                this.RefleshSeletion(true);
                this.Flush();
            }
        }

        /// <summary>
        /// 文字全选
        /// </summary>
        internal void SelAllText()
        {
            // Select-all applies only while the text tool is active. Otherwise it does nothing.
            if (this.ActiveTool is TxtTool)
                (this.ActiveTool as TxtTool).SelAllText();
        }

        internal void AddToolControl(UIElement toolElement, bool isAdd = true)
        {
            // isAdd false removes the element from ToolCanvas instead of adding it.
            if (isAdd)
                ToolCanvas.Children.Add(toolElement);
            else
                ToolCanvas.Children.Remove(toolElement);
        }

        public void SaveEditTipFirstShow()
        {
            // Marks the edit tip as shown by storing "1" under "EditTipFirshShow_" plus the user
            // id. Nothing is stored for an empty or "-1" id, so GetEditTipCanShow keeps returning
            // true for such users. Errors are only logged.
            try
            {
                string userId = string.Empty;
                if (this.UserHead?.DataContext is UserModel)
                    userId = (this.UserHead.DataContext as UserModel).Id.ToString();
                else
                {
                    userId = GlobalConfig.GetParams("UserId")?.ToString() ?? "";
                }
                if (string.IsNullOrEmpty(userId) || userId == "-1")
                {
                    return;
                }
                string key = "EditTipFirshShow_" + userId;
                DataLayer.Instance.SetConfig(key, "1");
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
        }
        /// <summary>
        /// 是否应该显示光标编辑提示
        /// 同一个用户只显示一次
        /// true 显示
        /// </summary>
        /// <returns></returns>
        public bool GetEditTipCanShow()
        {
            // Returns false only when a value is stored for a resolved user id. Returns true when
            // the user is unknown, no value exists, or any exception occurs.
            try
            {
                string userId = string.Empty;
                if (this.UserHead?.DataContext is UserModel)
                    userId = (this.UserHead.DataContext as UserModel).Id.ToString();
                else
                {
                    var UserId = GlobalConfig.GetParams("UserId");
                    if (UserId != null)
                    {
                        userId = UserId.ToString();
                    }
                }
                if (string.IsNullOrEmpty(userId) || userId == "-1")
                {
                    return true;
                }
                string key = "EditTipFirshShow_" + userId;
                string value = DataLayer.Instance.GetConfig(key);
                if (string.IsNullOrEmpty(value))
                {
                    //说明没有显示过
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
                return true;
            }
        }
        /// <summary>
        /// 是否开启一笔画体验
        /// </summary>
        /// <param name="value"></param>
        public void SaveIsEnableOneStroke(bool value)
        {
            try
            {
                // Keyed by Constants.UserID, not by the user-head lookup the other settings here
                // use. The value is stored as "1" or "0".
                string key = "EnableOneStroke_" + Constants.UserID;
                DataLayer.Instance.SetConfig(key, value ? "1" : "0");
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
        }


        public bool GetIsEnableOneStroke()
        {
            try
            {
                // Read through GlobalConfig.GetConfigValue with a default of "0", not
                // DataLayer.GetConfig.
                string key = "EnableOneStroke_" + Constants.UserID;
                string value = "0";
                value = GlobalConfig.GetConfigValue(key, "0").ToString();
                // Only an exact "1" enables one-stroke. Any other value, or an exception, yields
                // false.
                if (value == "1")
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// 改变画笔颜色
        /// </summary>
        /// <param name="changeColor"></param>
        public void ChangeChoosePenColor(Color changeColor)
        {
            // Only swaps between white and black. A white pen asked for black turns black, and a
            // black pen asked for white turns white. Every other pair is ignored, so a red pen
            // asked for black stays red. Each swap checks the matching radio button when
            // PenSetting exists and persists the color through SavePenKindMode.
            if (this.PenColor == Colors.White && changeColor == Colors.Black)
            {
                if (this.PenSetting != null)
                    this.PenSetting.penSettingControl.rbtnBlack.IsChecked = true;
                if (this.PenColor != Colors.Black)
                {
                    this.PenColor = Colors.Black;
                    this.SavePenKindMode();
                }
            }
            else if (this.PenColor == Colors.Black && changeColor == Colors.White)
            {
                if (this.PenSetting != null)
                    this.PenSetting.penSettingControl.rbtnWhite.IsChecked = true;
                if (this.PenColor != Colors.White)
                {
                    this.PenColor = Colors.White;
                    this.SavePenKindMode();
                }
            }
        }
    }
}
