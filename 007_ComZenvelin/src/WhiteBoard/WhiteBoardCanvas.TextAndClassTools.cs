/*
 * Adds, updates, replaces and deletes items on the current page (CurPage): plain text atoms, pen
 * strokes, and classroom card tools for Chinese characters, four-line letters, physics, English
 * words, chemistry and poetry. Most add paths build the item against CurPage.PagePara, insert it
 * with AddIAtom, record an add undo object, set or clear selection and end with CloudUpdate,
 * though the undo step is skipped for several PPT paths and its position before or after the
 * insert varies. Update reconciles an incoming atom with the page atom of the same Id: class tools
 * are changed in place and moved with MoveTo, while other atoms are removed and re-inserted at the
 * same index. SelectAtom is the shared selection state; whenever the selected atom is removed or
 * replaced it is cleared and RefleshSeletion is called. Some paths apply selection about 100 ms
 * later through the application dispatcher instead of during the add.
 */
using EventCore;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using RG.WPF.Toolkit.Base;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Ink = System.Windows.Ink;
using Com.Zenvelin.Utils;
using Size = System.Windows.Size;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.AiApi;
using Com.Zenvelin.WhiteBoard.Enums;
using System.Windows.Shapes;
using Newtonsoft.Json;
using Com.Zenvelin.Constant;
using log4net;
using System.Runtime.CompilerServices;
using log4net.Util;
using RG.WPF.Chinese.Controls;
using RG.WPF.English.Controls;
using Com.Zenvelin.WhiteBoard.Tools;
using  RG.WPF.Math.Controls;
using Com.Zenvelin.Component.TipWindows;
using RG.WPF.Poetry.Controls.Model;
using RG.WPF.Poetry.Controls;
using RG.WPF.Poetry.Controls.Enum;
using System.Windows.Interop;
using UndoRedoList = Com.Zenvelin.WhiteBoard.UndoRedo.UndoRedoList;
using  RG.WPF.Toolkit.Utils;
using Newtonsoft.Json.Linq;
using RG.WPF.Physics.Controls.Model;
using RG.WPF.Physics.Controls;
using System.ComponentModel;
using System.Xml.Linq;
using System.Windows.Ink;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;

namespace Com.Zenvelin.WhiteBoard
{
    public partial class WhiteBoardCanvas : Canvas, IUnTurbo, INotifyPropertyChanged, IPageCanvas
    {
        #region 自定义图形图片

        /// <summary>
        /// 检查图片数量是否超出限定（50）
        /// </summary>
        /// <returns></returns>
        private bool CheckPhotoMaxOut()
        {
            // Counts the Image shapes among the page atoms and returns true once there are 50 or
            // more, after showing a warning tip; for example 49 images gives false and 50 gives
            // true, so the limit is reached as the fiftieth image is already on the page.
            if (CurPage.Atoms.Where(p => p.Shape is Com.Zenvelin.MateFiles.Shapes.Image).Count() >= 50)
            {
                log.Debug("当前白板页图片数量超过50...");
                TipStoryboardWindow.ShowMsg("无法插入图片，因为当前白板页图片数量达到上限（50）", Window.GetWindow(this), 2, "icon_warn");
                TipStoryboardWindow.SetColor(Brushes.White, Brushes.Black);
                return true;
            }
            return false;
        }

        #region 自定义文字

        public void AddText(string szText, Point point)
        {
            // Builds the text shape, wraps it in an Atom placed at the given point, inserts it,
            // then records an add undo entry and raises the shape-added event with the page id;
            // unlike the card tools this path does not call CloudUpdate.
            var text = CreateText(szText);
            Atom atom = new Atom(text)
            {
                Location = point,
            };
            AddIAtom(atom);
            PushNewUro2UndoList(CreateUndoObject(atom, ActionType.add));
            EventBus.GetInstance().AsycTriggerId(new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED, atom, this) { PageId = CurPage.Id });
        }

        #endregion

        #endregion

        #region 清理笔工具

        /// <summary>
        /// Removes every LineShape atom from the page as one batch undo entry; fromCloud suppresses
        /// the outgoing event, the tool reset and the dot report.
        /// </summary>
        public void CleanPen(bool fromCloud = false)
        {
            var undoRedoList = new UndoRedoList { EActionType = ActionType.batch };
            // Undo objects are all created in a first pass, while each line atom is still on the
            // page, before any removal happens in the second pass.
            for (int i = CurPage.ShapeCount - 1; i >= 0; i--)
            {
                var atom = CurPage[i];
                if (atom.Shape is LineShape)
                {
                    undoRedoList.Add(CreateUndoObject(atom, ActionType.delete));
                }
            }
            // Walking from the last index down means that removing atom i does not shift the
            // indexes still to be visited.
            for (int i = CurPage.ShapeCount - 1; i >= 0; i--)
            {
                var atom = CurPage[i];
                if (atom.Shape is LineShape)
                {
                    RemoveIAtom(atom);
                }
            }

            // A page with no lines produces no undo entry and no event 114, but unless fromCloud
            // is set the active tool is still switched back to the pen.
            if (undoRedoList.Count > 0)
            {
                PushNewUro2UndoList(undoRedoList);
                if (!fromCloud)
                {
                    EventBus.GetInstance().AsycTriggerId(new ShapeEventData(114, null, this) { PageId = CurPage.Id });
                }
            }
            if (!fromCloud)
            {
                SetActiveTool(InkType.pen.ToString());
                GernerMethod.SendDotModel(DotOperaType.Drawingboard_ToolSelect);
            }
        }

        #endregion

        /// <summary>
        /// 删除对象
        /// </summary>
        /// <param name="shapeid"></param>
        /// <returns>删除索引</returns>
        public int Delete(string shapeid, bool byCloud = false)
        {
            // Returns -1 when no atom has this id; otherwise returns the index the atom held
            // before removal.
            var atom = CurPage.Find(x => x.Id == shapeid);
            if (atom == null)
            {
                return -1;
            }
            int i = CurPage.IndexOf(atom);
            // Selection is cleared and refreshed before the atom is taken off the page, so the
            // selection never points at a removed atom.
            if (SelectAtom == atom)
            {
                SelectAtom = null;
                RefleshSeletion();
            }

            RemoveIAtom(atom);

            return i;
        }

        /// <summary>
        /// Merges an incoming atom into the page atom with the same Id and returns that atom's
        /// index, or -1 when no such atom exists; class tools and ordinary atoms follow separate
        /// branches.
        /// </summary>
        public int Update(IAtom atom, bool isCloudAsync = false)
        {
            int i = -1;
            var classToolBase = atom as ClassToolBase;
            if (classToolBase != null)
            {
                var ctb = CurPage.Find(x => x.Id == atom.Id) as ClassToolBase;
                if (ctb == null)
                {
                    Console.WriteLine("new id " + atom.Id);
                    return i;
                }

                // Size differences are taken between the page tool and the incoming tool, and they
                // decide further down whether this is a resize, a move or a data-only change.
                double deltaWidth = Math.Abs(ctb.RealWidth - classToolBase.RealWidth);
                double deltaHeight = Math.Abs(ctb.RealHeight - classToolBase.RealHeight);

                ctb.Rotate = atom.Rotate;

                if (ctb is PoetryCard ptcard)
                {
                    ptcard.Owner = this;
                    ptcard.PagePara = CurPage.PagePara;

                    // The expand handler is attached only while no handler is set, so repeated
                    // updates of the same card do not subscribe it again.
                    if (ptcard.ExpandButtonClick == null)
                    {
                        ptcard.ExpandButtonClick += OnClickExpandCard;
                    }
                }


                if (ctb is PoemPreview cardtool)
                {
                    // A poem preview is placed at the translation of the page's inverse matrix,
                    // sized to the canvas's actual size and flagged IsCloud.
                    cardtool.Location = new Point(CurPage.PagePara.MatrixInvert.OffsetX, CurPage.PagePara.MatrixInvert.OffsetY);
                    cardtool.IsCloud = true;
                    cardtool.Owner = this;
                    cardtool.PagePara = CurPage.PagePara;
                    cardtool.PoemPreviewControl.Width = this.ActualWidth;
                    cardtool.PoemPreviewControl.Height = this.ActualHeight;
                }
                if(ctb is ChemistCard chemistCard)
                {
                    // The chemistry card takes the incoming card's Document.Word and redraws its
                    // UI.
                    chemistCard.UpdateDocument((atom as ChemistCard).Document.Word);
                    chemistCard.UpdateUI(false);
                }
                

                // Chooses the MoveTo timing: a width or height change above 0.001 gives 9,
                // otherwise a location shift longer than 0.1 gives 5, otherwise only the data is
                // copied. For example, widths 300 and 300.0005 and locations (100,100) and
                // (100.05,100) give a data-only update.
                int time = -1;
                if (deltaWidth > 0.001 || deltaHeight > 0.001)
                {
                    time = 9;
                }
                else if ((classToolBase.Location - ctb.Location).Length > 0.1)
                {
                    time = 5;
                }
                else
                {
                    ctb.UpdateData(classToolBase.Info);
                }

                if (time != -1)
                {
                    var rect = new Rect(classToolBase.Location.X, classToolBase.Location.Y, classToolBase.RealWidth, classToolBase.RealHeight);

                    // Ordinary cards receive the new data before MoveTo, while
                    // BasePlainGeometryCard receives it after MoveTo further down.
                    bool isPost = true;
                    if (!(ctb is BasePlainGeometryCard))
                    {
                        ctb.UpdateData(classToolBase.Info);
                    }

                    if (ctb is WordCard myWordTool)
                    {
                        if (atom is WordCard tempWordTool)
                        {
                            // When a word card's Mode differs from the incoming one, it is moved
                            // with timing 999 instead of the chosen time, and the regular MoveTo
                            // is skipped.
                            if (myWordTool.Mode != tempWordTool.Mode)
                            {
                                ctb.MoveTo(rect, 999);
                                isPost = false;
                            }
                        }
                    }


                    if (isPost)
                    {
                        ctb.MoveTo(rect, time);
                    }

                    if (ctb is BasePlainGeometryCard)
                    {
                        ctb.UpdateData(classToolBase.Info);
                    }

                    // After a move or resize, the scale matrix is reset to identity and the card
                    // is marked dirty and redrawn so the new rectangle takes effect.
                    ctb.ScaleMatrix = System.Windows.Media.Matrix.Identity;
                    ctb.Dirty = true;
                    ctb.InvalidateVisual();
                    RefleshSeletion();
                    
                }

                // The index is looked up only after the update, and it is the position of the
                // existing tool on the page.
                i = CurPage.IndexOf(ctb);
            }
            else
            {
                // Non-class-tool branch: returns -1 if the Id is not on the page; otherwise the
                // index of the current atom is kept so a replacement can be inserted at the same
                // position.
                var curAtom = CurPage.Find(x => x.Id == atom.Id);
                if (curAtom == null)
                {
                    return i;
                }
                i = CurPage.IndexOf(curAtom);
                IAtom lineParent = null;
                // For a line, the parent is looked up by the old line's ParentId; this parent is
                // also handed to InsertIAtom if the atom is replaced below.
                if (atom.Shape is LineShape line)
                {
                    var geometry = curAtom.Shape;
                    if (geometry is LineShape oldLine)
                    {
                        lineParent = CurPage.Finds(p => p.Id == oldLine.ParentId).FirstOrDefault();
                        if (line.IsMove)  //线条移动  修改其父级图形
                        {
                            bool checkNotUnion = true;
                            if (lineParent != null)
                            {
                                // The parent container is the parent atom itself when it
                                // implements ICommentsFollow, and its Shape otherwise.
                                ICommentsFollow dc = (lineParent as ICommentsFollow) ?? lineParent.Shape; // 容器统一
                                // A moved line that still passes CheckUnion keeps its parent.
                                // Otherwise it is removed from the parent, the parent is updated,
                                // and the line is detached and passed to CheckDrawAbove; a line
                                // with no parent is detached the same way.
                                if (dc.CheckUnion(atom))
                                {
                                    checkNotUnion = false;
                                }
                                else
                                {
                                    dc.RemoveLineAtom(atom);
                                    UpdateAtom(lineParent, ActionType.update);
                                }
                            }
                            if (checkNotUnion)
                            {
                                line.ParentId = null;
                                CheckDrawAbove(atom, null, isCloudAsync);
                            }

                        }
                    }
                }
                // Replacement happens only when the incoming atom does not Equal the current one;
                // UpdateIAtom runs in both cases.
                if (!curAtom.Equals(atom))
                {
                    if (curAtom == SelectAtom)
                    {
                        SelectAtom.IsSelected = false;
                        SelectAtom = null;
                        RefleshSeletion();
                    }
                    //处理下载文件，日志显示不对的问题
                    Com.Zenvelin.MateFiles.Shapes.Image Vimage = atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image;
                    Com.Zenvelin.MateFiles.Shapes.Image ceimage = curAtom.Shape as Com.Zenvelin.MateFiles.Shapes.Image;
                    if (Vimage != null)
                    {
                        // While the current image is still downloading, its CloneImages entries
                        // are copied onto the incoming image so they are kept after the swap.
                        if (ceimage != null && ceimage.IsDownLoading)
                        {
                            foreach (var itemStr in ceimage.CloneImages)
                            {
                                Vimage.CloneImages.Add(itemStr);
                            }
                        }
                    }

                    // The old atom is removed, its UnionAtoms are carried over, and the new atom
                    // is inserted at the same index i, so an atom at index 3 stays at index 3 in
                    // the page order; the replaced atom is kept in curAtomClone.
                    RemoveIAtom(curAtom);
                    atom.Shape.UnionAtoms = curAtom.Shape.UnionAtoms;
                    InsertIAtom(i, atom, lineParent, isCloudAsync);
                    curAtomClone = curAtom;
                }

                UpdateIAtom(atom);
            }
            return i;
        }
        /// <summary>
        /// Returns the first PoemPreview among the page atoms, or null when there is none or Atoms
        /// is null.
        /// </summary>
        private PoemPreview GetCurrentPoemPreview()
        {
            if (CurPage.Atoms != null)
            {
                foreach (var item in CurPage.Atoms)
                {
                    var o = item as PoemPreview;

                    if (o != null)
                    {
                        return o;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first MathInsertWindow among the page atoms, or null when there is none or
        /// Atoms is null.
        /// </summary>
        private Com.Zenvelin.WhiteBoard.Tools.ClassTools.MathInsertWindow GetCurrentMathInsertWindow()
        {
            if (CurPage.Atoms != null)
            {
                foreach (var item in CurPage.Atoms)
                {
                    var o = item as Com.Zenvelin.WhiteBoard.Tools.ClassTools.MathInsertWindow;

                    if (o != null)
                    {
                        return o;
                    }
                }
            }
            return null;
        }




        #region 汉字卡片
        /// <summary>
        /// 设置汉字卡片界面
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isJson"></param>
        /// <param name="isSecondLine"></param>
        /// <returns></returns>
        public void AddHanziTool(string data = "", bool isJson = false, bool isSecondLine = false)
        {
            // The default position is 38% of the canvas width and height. Non-empty data is laid
            // out centred, using 270 for each character after the first plus 413; for example 3
            // characters on a 1920-wide canvas give x = (1920 − 540 − 413) / 2 = 483.5.
            double x = this.ActualWidth * 0.38;
            double y = this.ActualHeight * 0.38;
            if (data.Length >= 1)
            {     
                // More than 7 characters are split into two rows: the first 7 at 5% of the height
                // and up to 7 more at 48%, so any character past the fourteenth is not shown. The
                // first row is left unselected and the second row is selected.
                if (data.Length > 7) //双行
                {
                    x = (this.ActualWidth - 270 * 6 - 371) / 2;
                    y = this.ActualHeight * 0.05;
                    string strFirst = data.Substring(0, 7); ;
                    AddHanziTool(strFirst, new Point(x, y),false,false,CharacterMode.Two);
                    string strSecond = data.Substring(7, data.Length - 7 > 7 ? 7 : data.Length - 7);
                    x = (this.ActualWidth - 270 * (strSecond.Length - 1) - 413) / 2;
                    y = this.ActualHeight * 0.48;
                    AddHanziTool(strSecond, new Point(x, y), true, false, CharacterMode.Two);

                }
                else
                {
                    x = (this.ActualWidth - 270 * (data.Length - 1) - 413) / 2;
                    AddHanziTool(data, new Point(x, y), true, false, CharacterMode.Two);
                }
                
            }
            else
            {
                // Empty data creates one blank card in mode One at a random location for a 396×414
                // card, selected and focused, and sets IsHanziEditing.
                var randomPoint = GetRandomLocation(396,414,0.05f);
                AddHanziTool(data, randomPoint, true, true, CharacterMode.One);
                IsHanziEditing = true;

            }
        }

        private void AddHanziTool(string data,Point point,bool selected=true,bool focus=true,CharacterMode mode=CharacterMode.Two)
        {
            // Selection is cleared first; the new card is then inserted, given an add undo entry,
            // and either selected or marked FirstSelected = false before CloudUpdate.
            SelectAtom = null;
            HanziCard tool = new HanziCard(data, this, CurPage.PagePara, point, mode);
            AddIAtom(tool);
            PushNewUro2UndoList(CreateUndoObject(tool, ActionType.add));
            if (selected)
            {
                tool.IsSelected = selected;
                SelectAtom = tool;
                RefleshSeletion();
            }
            else
            {
                tool.FirstSelected = false;
            }
            CloudUpdate(tool);
            
        }


        /// <summary>
        /// 设置汉字卡片界面
        /// </summary>
        /// <param name="data"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public void PPTAddHanziTool(string data, Rect rect)
        {
            // PPT variant: the card takes the rect and its location, and no undo entry, selection
            // or CloudUpdate is made; the character control releases focus.
            HanziCard tool = new HanziCard(data, this, CurPage.PagePara, rect.Location, CharacterMode.Two, true, rect);
            
            AddIAtom(tool);

            tool.FirstSelected = false;
            tool.CharacterControl.ReleaseFocus();
        }
        #endregion

        #region 四线三格
        public void AddSiXianSanGe(string data = "", bool isJson = false, Rect rect = default, bool isSelected = true, bool isPPT = false)
        {
            // A random location for a 520×266 card is computed even when a rect is passed, and the
            // Letter receives both values.
            var randomPoint = GetRandomLocation(520, 266, 0.05f);//作用：生成随机位置
            Letter tool = new Letter(data, this, CurPage.PagePara, randomPoint, isJson, rect);
            // In PPT mode no undo entry is recorded; otherwise the entry is pushed before the card
            // is inserted.
            if (!isPPT)
            {
                PushNewUro2UndoList(CreateUndoObject(tool, ActionType.add));
            }
            AddIAtom(tool);
            if (isSelected)
            {
                
                // A selected letter card also turns IsKeyboardInput off, while an unselected one
                // is put into the Default edit mode.
                SelectAtom = tool;
                IsKeyboardInput = false;
            }
            else
            {
                tool.ClassToolEditMode = ClassToolEditMode.Default;
            }
            CloudUpdate(tool);
        }
        #endregion

        #region 字典工具
        /// <summary>
        /// 显示字典工具
        /// </summary>
        /// <returns></returns>
        public void ShowECDict()
        {
            // The dictionary window is obtained from GetInstance using the owning window's width,
            // attached to that window and to this canvas, and shown as not topmost.
            var window = TreeHelper.TryFindParent<Window>(this);
            var winDict = ECDictWindow.GetInstance(window.ActualWidth);
            winDict.Owner = window;
            winDict.MyOwner = this;
            winDict.Topmost = false;
            winDict.Show();
        }
        #endregion

        #region 添加物理平抛器材

        /// <summary>
        /// 显示物理平抛器材
        /// </summary>
        /// <returns></returns>
        public void AddPhysicsFlat(string data = "", Rect rect = default)
        {
            Point randomPoint;
            // A rect equal to default(Rect) means no rect was given, so a random location for a
            // 948×539 card is used; otherwise the rect's location is used. This path records no
            // undo entry.
            if (rect == default)
            {
                randomPoint = GetRandomLocation(948, 539, 0.05f);
            }
            else
            {
                randomPoint = rect.Location;
            }
            var physicsFlatThrowCard = new FlatThrowCard(this, CurPage.PagePara, randomPoint, data, rect);
            AddIAtom(physicsFlatThrowCard);
            physicsFlatThrowCard.IsSelected = false;
            CloudUpdate(physicsFlatThrowCard);
        }

        #endregion

        #region 添加物理划线工具

        public void ShowPhysicsLine()
        {
            // Uses all the defaults, which gives a selected line card at a random location.
            AddPhysicsLine();
        }

        /// <summary>
        /// 显示物理划线工具
        /// </summary>
        /// <returns></returns>
        public void AddPhysicsLine(string data = "", bool isJson = false, Rect rect = default,  bool isSelected = true)
        {
            Point randomPoint;          
            if (rect == default)
            {
                // A random location for an 800×640 card is used unless a rect is given; the undo
                // entry is pushed before the card is inserted.
                randomPoint = GetRandomLocation(800, 640, 0.05f);
            }
            else
            {
                randomPoint = rect.Location;
            }
            var physicsLineCard = new PhysicsLineCard(this, CurPage.PagePara, randomPoint, data, null, isJson, rect);
            PushNewUro2UndoList(CreateUndoObject(physicsLineCard, ActionType.add));
            AddIAtom(physicsLineCard);
            if(isSelected)
            {
                SelectAtom = physicsLineCard;
            }
            else
            {
                physicsLineCard.IsSelected = false;
            }
            CloudUpdate(physicsLineCard);
        }

        #endregion

        #region 添加物理平抛工具

        public void ShowPhysicsFlatThrow()
        {
            // The card is added unselected with an undo entry and synced; a background task then
            // waits 100 ms and selects it on the application dispatcher.
            var physicsFlatThrowCard = new FlatThrowCard(this, CurPage.PagePara, GetRandomLocation(800, 640, 0.05f), default(Rect));
            physicsFlatThrowCard.IsSelected = false;
            PushNewUro2UndoList(CreateUndoObject(physicsFlatThrowCard, ActionType.add));
            AddIAtom(physicsFlatThrowCard);
            CloudUpdate(physicsFlatThrowCard);
            _ = Task.Run(() =>
            {
                Thread.Sleep(100);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SelectAtom = physicsFlatThrowCard;
                    RefleshSeletion();
                });
            });
        }

        #endregion

        #region 添加ECDict工具

        public void AddECDict(string data = "", bool isJson = false, Rect rect = default,  bool isSelected = true)
        {
            // The trimmed text is built into a WordControl and forwarded with isPPT set to true,
            // so this path records no undo entry and passes no saved ecdict info.
            var ecdictControl = new WordControl(data.Trim(), isJson);
            AddECDict(ecdictControl, null, rect,isSelected, true);
        }

        public void AddECDict(WordControl ecdictControl, RG.WPF.English.Model.SaveECDictInfo ecdict = null, Rect rect = default,  bool isSelected = true, bool isPPT = false)
        {
            // A null control adds nothing. Saved info, when given, is applied to the control, and
            // its tab index is reset to 0 first unless this is a PPT insert.
            if (ecdictControl == null)
            {
                return;
            }
            {
                if (ecdict != null)
                {
                    if (!isPPT)
                    {
                        ecdict.TabSelectedIndex = 0;
                    }
                    ecdictControl.SetInfo(ecdict);
                }
            }

            var wordTool = new WordCard(ecdictControl, this, CurPage.PagePara, rect,isPPT);
            // The undo entry is pushed before the insert and only for non-PPT cards.
            if (!isPPT)
            {
                PushNewUro2UndoList(CreateUndoObject(wordTool, ActionType.add));
            }
            AddIAtom(wordTool);
            if (isSelected)
            {
                SelectAtom = wordTool;
            }
            else
            {
                wordTool.IsSelected = false;
            }
            CloudUpdate(wordTool);
        }
        #endregion

        #region 化学工具
        public void ShowChemist()
        {
            // Opening the chemistry tool is passed to ChemistCard.ShowWin with this canvas.
            ChemistCard.ShowWin(this);
        }
        #endregion

        #region 诗词工具
        #region 显示诗词card

        public void ShowPoetry()
        {
            // The shared PoetryWindow instance is reconfigured on every call: owner, target scene
            // and cleared bindings are set before OnInsertButton is attached. It is centred on the
            // owner, so x = win.Left + win.ActualWidth/2 − poetryWin.ActualWidth/2; for example,
            // left 0, width 1920 and a window 800 wide give 560.
            Window win = TreeHelper.TryFindParent<Window>(this);
            PoetryWindow poetryWin = PoetryWindow.Instance;
            poetryWin.Owner = win;
            poetryWin.MyOwner = this;
            poetryWin.Topmost = false;
            PoetryWindow.Instance.SetTargetScene(TARGETSCENE.插入诗词工具);
            PoetryWindow.Instance.ClearEventBinding();
            poetryWin.OnInsertButton += OnClickInsertPoetry;
            Point poetryPoint = new Point((win.ActualWidth / 2 - poetryWin.ActualWidth / 2), (win.ActualHeight / 2 - poetryWin.ActualHeight / 2));
            poetryPoint.X += win.Left;
            poetryPoint.Y += win.Top;
            poetryWin.Left = poetryPoint.X;
            poetryWin.Top = poetryPoint.Y;
            poetryWin.Show();
        }
        #endregion

        public void ShowPoetrys(List<PoetryCardControl> cards)
        {
            // Inserts one poetry card per entry, collecting every add into one batch undo entry
            // and every added shape into one ShapesEventData. An empty list pushes no undo entry,
            // but the event is still raised.
            CleanSelect();
            PoetryWindow.Instance.SetTargetScene(TARGETSCENE.插入诗词工具);
            var undoListPt = new UndoRedoList { EActionType = ActionType.batch };
            var shapEvent = new ShapesEventData(this);
            PoetryCard tempCard = null;
            foreach (PoetryCardControl tmpCard in cards)
            {
                PoetryCardControl card = new PoetryCardControl() { Poetry = tmpCard.Poetry, Author = tmpCard.Author };
                poetryCardControl = card;
                var randomPoint = GetRandomLocation(396, 414, 0.05f);
                // Each preview is built without its own undo entry so that only the batch records
                // the insert; the card field poetryCardControl ends up holding the copy made for
                // the last entry.
                PoemPreview tool = AddPoetryWindow(tmpCard, false);

                // The last card is found by reference against cards.LastOrDefault; only that card
                // stays eligible for selection, and every earlier card is set unselected.
                bool last = tmpCard == cards.LastOrDefault();
                PoetryCard ptc = new PoetryCard(tool.PoetryCardControl, this, CurPage.PagePara, randomPoint, tool.AudioPlayer, tool, new List<IAtom>());
                ptc.ExpandButtonClick += OnClickExpandCard;
                tool.PoetryCard = ptc;
                undoListPt.Add(CreateUndoObject(ptc, ActionType.add));

                if (last)
                {
                    tempCard = ptc;
                }
                else
                {
                    ptc.IsSelected = false;
                }
                shapEvent.PageId = CurPage.Id;
                UpdateAtoms(ref shapEvent, ptc, ActionType.add);
            }
            if (undoListPt.Count > 0)
            {
                PushNewUro2UndoList(undoListPt);
            }
            EventBus.GetInstance().AsycTriggerId(shapEvent);
            // The last card is selected after a 100 ms delay on the application dispatcher, after
            // the batch event has been triggered.
            if (tempCard != null)
            {
                Task.Run(() =>
                {
                    Thread.Sleep(100);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectAtom = tempCard;
                        RefleshSeletion();
                    });
                });
            }
        }
        /// <summary>
        /// Builds a PoemPreview from the given card, or from the poetryCardControl field when none
        /// is given. It first attaches the shared poetry and audio windows to the owner window and
        /// sizes the audio window from the native window rectangle and the DPI scaling factor.
        /// </summary>
        private PoemPreview AddPoetryWindow(PoetryCardControl card = null, bool isPushNew = true)
        {
            Window win = TreeHelper.TryFindParent<Window>(this);
            var window = Window.GetWindow(this);
            LRect rect = new LRect();
            NativeMethods.GetWindowRect(((HwndSource)PresentationSource.FromVisual(win)).Handle, out rect);
            var scalingFactor = DpiUtil.GetScalingFactor(window);
            MorePoetryWindow.Instance.Owner = win;
            AudioPlayerWindow.Instance.Owner = window;
            AudioPlayerWindow.Instance.DataContext = DataContext;
            AudioPlayerWindow.Instance.OwnerCanvas = this;
            AudioPlayerWindow.Instance.WindowStartupLocation = WindowStartupLocation.Manual;
            AudioPlayerWindow.Instance.InitSizeAndPosition(scalingFactor, rect);
            PoemPreview tool;

            if (card != null)
            {
                tool = new PoemPreview(card, new AudioPlayer() { PoetryInfo = card.Poetry }, this, CurPage.PagePara);
            }
            else
            {
                tool = new PoemPreview(poetryCardControl, new AudioPlayer() { PoetryInfo = poetryCardControl.Poetry }, this, CurPage.PagePara);
            }

            // Only while the PoemPreview property is null is the audio window bound to the new
            // tool's player.
            if (PoemPreview == null)
            {
                AudioPlayerWindow.Instance.UpdateMediaPlayer(tool.AudioPlayer, false);
            }

            tool.Owner = this;
            // Each preview gets a fresh Guid as its Id; the add undo entry is pushed only when
            // isPushNew is true.
            tool.Id = Guid.NewGuid().ToString();

            if (isPushNew)
            {
                PushNewUro2UndoList(CreateUndoObject(tool, ActionType.add));
            }
            return tool;

        }

        /// <summary>
        /// 插入诗词窗口
        /// </summary>
        /// <param name="poemPreview"></param>
        /// <returns></returns>
        public UndoRedoObject ShowPoetryCard(PoemPreview poemPreview, Point location, List<IAtom> unionAtom = null, bool isSelected = false)
        {
            // Wraps the preview in a PoetryCard at the given location with the given union atoms,
            // links the two both ways, and adds it through UpdateAtom. The add undo object is
            // created and returned but not pushed, so pushing it is left to the caller.
            var card = new PoetryCard(poemPreview.PoetryCardControl, this, CurPage.PagePara, location, poemPreview.AudioPlayer, poemPreview, unionAtom);
            card.ExpandButtonClick += OnClickExpandCard;
            poemPreview.PoetryCard = card;
            if (isSelected)
            {
                SelectAtom = card;
            }
            else
            {
                card.IsSelected = false;
            }
            UpdateAtom(card, ActionType.add);
            var undo = CreateUndoObject(card, ActionType.add);
            RefleshSeletion();
            return undo;
        }

        #endregion

    }
}
