using Com.Zenvelin.Internal;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using EventCore;
using RG.WPF.Toolkit.Controls.CommonTool;
using RG.WPF.Toolkit.Controls.Helper;
using RG.WPF.Toolkit.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// 页面与撤销引擎: 翻页、增删页, 撤销/恢复记录, 图元的插入、移除与跟随
    /// </summary>
    public partial class WhiteBoardCanvas
    {
        /// <summary>
        /// 手势分类前至少要有的采样数
        /// </summary>
        private const int OperaDataCount = 5;

        /// <summary>
        /// 画布缩放范围
        /// </summary>
        public const double MinSlideScal = 0.4;
        public const double MaxSlideScal = 5;

        /// <summary>
        /// 深色与默认浅色页面背景
        /// </summary>
        private const string DeepPageColor = "#FF1B2920";
        private const string LightPageColor = "#FFF6F6F6";

        public void SetPropretyChanged(object sender, string propertyName)
        {
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        #region 页

        /// <summary>
        /// 分屏的书写区
        /// </summary>
        public Dictionary<string, SplitViewInfo> SplitViews => splitViews;

        /// <summary>
        /// 切换到指定页 (页须在当前文件中)
        /// </summary>
        private void UpdatePage(SlidePage page)
        {
            if (page == null || CurFile == null)
            {
                return;
            }
            int index = CurFile.IndexOf(page);
            if (index > -1)
            {
                SlideIndex = index;
            }
        }

        public void Pre()
        {
            if (SlideIndex > 0)
            {
                SlideIndex--;
            }
        }

        public void Next()
        {
            if (SlideIndex < SlidesCount - 1)
            {
                SlideIndex++;
            }
        }

        public void GotoPage(int index)
        {
            if (CurFile == null || CurFile.SlidePages.Count == 0)
            {
                return;
            }
            SlideIndex = Math.Max(0, Math.Min(index, CurFile.SlidePages.Count - 1));
        }

        public void AddPage(int index = -1)
        {
            AddPage(index, null);
        }

        /// <summary>
        /// 在 index 处插入一页 (越界或 -1 时加在最后), 然后转到该页; page 为空时新建
        /// </summary>
        public void AddPage(int index, SlidePage page)
        {
            if (CurFile == null)
            {
                return;
            }
            page = page ?? new SlidePage();
            index = AddPageAt(index, page);
            SlideIndex = index;
            EventBus.GetInstance().AsycTriggerId(new PageEventMsg(101L, page, this) { PageIndex = index });
        }

        /// <summary>
        /// 加一页但仍留在当前页 (如拍照页)
        /// </summary>
        public void AddPageWithoutGoto(int index = -1)
        {
            if (CurFile == null)
            {
                return;
            }
            var page = new SlidePage();
            index = AddPageAt(index, page);
            if (curPage != null && CurFile.IndexOf(curPage) != SlideIndex)
            {
                SlideIndex = CurFile.IndexOf(curPage);
            }
            EventBus.GetInstance().AsycTriggerId(new PageEventMsg(101L, page, this) { PageIndex = index });
        }

        /// <summary>
        /// 在 index 处插入 (越界或 -1 时加在最后), 返回页的序号
        /// </summary>
        private int AddPageAt(int index, SlidePage page)
        {
            if (index > -1 && index < CurFile.SlidePages.Count)
            {
                CurFile.SlidePages.InsertPage(index, page);
            }
            else
            {
                CurFile.SlidePages.AddPage(page);
                index = CurFile.SlidePages.Count - 1;
            }
            SlidesCount = CurFile.SlidePages.Count;
            return index;
        }

        /// <summary>
        /// 删除页 (越界与重复的序号忽略); 删空时补一页。当前页还在就留在该页, 否则转到被删的第一页之前的一页
        /// </summary>
        public void DeletePages(params int[] index)
        {
            if (CurFile == null || index == null)
            {
                return;
            }
            var removed = index.Distinct().Where(i => i > -1 && i < CurFile.SlidePages.Count).OrderBy(i => i)
                .Select(i => new KeyValuePair<int, SlidePage>(i, CurFile.SlidePages[i])).ToList();
            if (removed.Count == 0)
            {
                return;
            }
            string curId = curPage?.Id;
            var pagesMsg = new PagesEventMsg(this);
            foreach (var item in removed)
            {
                CurFile.SlidePages.RemovePage(item.Value);
                pagesMsg.Add(new PageEventMsg(102L, item.Value, this) { PageIndex = item.Key });
            }
            CleanUro2UndoList();
            if (CurFile.SlidePages.Count == 0)
            {
                CurFile.SlidePages.AddPage(new SlidePage());
            }
            int newIndex = CurFile.SlidePages.ToList().FindIndex(p => p.Id == curId);
            if (newIndex < 0)
            {
                newIndex = Math.Max(0, Math.Min(removed[0].Key - 1, CurFile.SlidePages.Count - 1));
            }
            SlidesCount = CurFile.SlidePages.Count;
            curPage = null;
            SlideIndex = newIndex;
            UpdatePageAtom(isForcedRefresh: true);
            EventBus.GetInstance().AsycTriggerId(pagesMsg);
        }

        /// <summary>
        /// 插入别处来的页 (不发同步事件); goToPage 时转到该页, 否则仍留在当前页
        /// </summary>
        public void InsertPage(SlidePage page, int index, bool goToPage)
        {
            if (CurFile == null || page == null)
            {
                return;
            }
            index = Math.Max(0, Math.Min(index, CurFile.SlidePages.Count));
            CurFile.SlidePages.InsertPage(index, page);
            SlidesCount = CurFile.SlidePages.Count;
            if (goToPage)
            {
                SlideIndex = index;
            }
            else if (curPage != null)
            {
                SlideIndex = CurFile.IndexOf(curPage);
            }
        }

        /// <summary>
        /// 跟随文档 (PPT 等) 的页数补足或删去末尾的页; 小于 1 时为白板模式, 页数不变
        /// </summary>
        public void SetPageCount(int count)
        {
            if (CurFile == null)
            {
                CurFile = new FileContent();
            }
            if (count < 1)
            {
                return;
            }
            while (CurFile.SlidePages.Count < count)
            {
                CurFile.SlidePages.AddPage(new SlidePage());
            }
            while (CurFile.SlidePages.Count > count)
            {
                CurFile.SlidePages.RemovePageAt(CurFile.SlidePages.Count - 1);
            }
            SlidesCount = CurFile.SlidePages.Count;
            if (SlideIndex < 0 || SlideIndex >= count)
            {
                GotoPage(Math.Max(0, Math.Min(SlideIndex, count - 1)));
            }
        }

        /// <summary>
        /// 清空本地所有页 (关闭或退出登录时, 不同步到云端); addBlankPage 时留一张空白页。
        /// quitMode 为退出登录时的调用
        /// </summary>
        public void ClearAllPages(bool addBlankPage, bool quitMode = false)
        {
            CleanSelect();
            CleanUro2UndoList();
            if (CurFile == null)
            {
                return;
            }
            log.Info($"ClearAllPages addBlankPage:{addBlankPage} quitMode:{quitMode}");
            OnCleanAtoms();
            CurFile.SlidePages.Clear();
            curPage = null;
            if (addBlankPage)
            {
                CurFile.SlidePages.AddPage(new SlidePage());
                SlidesCount = CurFile.SlidePages.Count;
                SlideIndex = 0;
                UpdatePageAtom(isForcedRefresh: true);
            }
            else
            {
                // 不经过 SlideIndex, 以免空文件时又自动补页
                SlidesCount = 0;
                OnlyChangeSlideIndexForPPT = -1;
            }
        }

        /// <summary>
        /// 记下该用户最后看的页, 下次打开时转到这一页 (配置项 "lastPage" + 用户 Id)
        /// </summary>
        public void SetLastPageID(string userId, string pageId)
        {
            DataLayer.Instance.SetConfig("lastPage" + userId, pageId);
        }

        #endregion

        #region 撤销与恢复

        /// <summary>
        /// 建立一条图元撤销记录 (当前页序号、图元序号); update 时以之前的快照为操作前状态
        /// </summary>
        public UndoRedoObject CreateUndoObject(IAtom atom, ActionType type, bool isInnerOperation = false)
        {
            var uro = new UndoRedoObject
            {
                EActionType = type,
                EObjectType = ObjectType.Atom,
                IsInnerOperation = isInnerOperation,
                IPageIndex = SlideIndex,
                IShapeIndex = curPage == null || atom == null ? -1 : curPage.IndexOf(atom),
                OActionObject = atom,
                OUndoRedoData = new UndoData()
            };
            if (type == ActionType.update)
            {
                uro.OUndoRedoData.OBeforeObject = curAtomClone;
            }
            return uro;
        }

        /// <summary>
        /// 记录一次操作: 超出 MaxUndoListCount 时丢弃最早的, 并清空恢复列表
        /// </summary>
        public void PushNewUro2UndoList(UndoRedoObject uro)
        {
            if (uro == null)
            {
                return;
            }
            UndoRedoStack.Push(undoList, redoList, uro, MaxUndoListCount);
            CanUndo = true;
            CanRedo = false;
        }

        public UndoRedoObject PushNewUro2UndoList(IAtom atom, ActionType type, bool isInnerOperation = false)
        {
            var uro = CreateUndoObject(atom, type, isInnerOperation);
            PushNewUro2UndoList(uro);
            return uro;
        }

        public void CleanUro2UndoList()
        {
            undoList.Clear();
            redoList.Clear();
            CanUndo = false;
            CanRedo = false;
        }

        public void Undo(object sender = null)
        {
            MoveUndoRedo(undoList, redoList, true);
        }

        public void Redo(object sender = null)
        {
            MoveUndoRedo(redoList, undoList, false);
        }

        /// <summary>
        /// 把 from 的最后一条移到 to 并执行, 变化一并同步到云端
        /// </summary>
        private void MoveUndoRedo(IList<UndoRedoObject> from, IList<UndoRedoObject> to, bool isUndo)
        {
            if (CurFile == null)
            {
                return;
            }
            var uro = UndoRedoStack.Move(from, to);
            if (uro == null)
            {
                return;
            }
            if (uro.IPageIndex > -1 && uro.IPageIndex != SlideIndex && uro.IPageIndex < SlidesCount)
            {
                GotoPage(uro.IPageIndex);
            }
            CleanSelect();
            var shapes = new ShapesEventData(this) { PageId = CurPage.Id };
            try
            {
                ExecuteUndoRedo(uro, isUndo, ref shapes);
            }
            catch (Exception ex)
            {
                log.Error("ExecuteUndoRedo", ex);
            }
            CanUndo = true;
            CanRedo = true;
            UpdateCanvas(true);
            if (shapes.Count > 0)
            {
                EventBus.GetInstance().AsycTriggerId(shapes);
            }
        }

        private void ExecuteUndoRedo(UndoRedoObject uro, bool isUndo, ref ShapesEventData shapes)
        {
            // 一组记录: 撤销时倒序, 恢复时顺序
            if (uro is UndoRedoList list)
            {
                var items = isUndo ? list.UndoRedoObjects.AsEnumerable().Reverse() : list.UndoRedoObjects;
                foreach (var item in items.ToList())
                {
                    ExecuteUndoRedo(item, isUndo, ref shapes);
                }
                return;
            }
            if (uro.EObjectType == ObjectType.Page)
            {
                if (uro.EActionType == ActionType.ChangePageDeepMode)
                {
                    ChangeCurPageBackground(IsDeepColorMode ? LightPageColor : DeepPageColor, true);
                }
                return;
            }
            var atom = uro.OActionObject as IAtom;
            if (atom == null)
            {
                return;
            }
            var data = uro.OUndoRedoData;
            switch (uro.EActionType)
            {
                case ActionType.add:
                case ActionType.insert:
                    if (isUndo)
                    {
                        UpdateAtoms(ref shapes, atom, ActionType.delete, null, uro.IsInnerOperation, false);
                    }
                    else
                    {
                        UpdateAtoms(ref shapes, atom, ActionType.insert, uro.IShapeIndex, uro.IsInnerOperation, false);
                    }
                    break;
                case ActionType.delete:
                    if (isUndo)
                    {
                        UpdateAtoms(ref shapes, atom, ActionType.insert, uro.IShapeIndex, uro.IsInnerOperation, false);
                    }
                    else
                    {
                        UpdateAtoms(ref shapes, atom, ActionType.delete, null, uro.IsInnerOperation, false);
                    }
                    break;
                case ActionType.move:
                    if (data?.OBeforeObject is int before && data.OAfterObject is int after)
                    {
                        UpdateAtoms(ref shapes, atom, ActionType.move, isUndo ? before : after, uro.IsInnerOperation, false);
                    }
                    break;
                case ActionType.update:
                    UndoRedoUpdate(uro, atom, isUndo, ref shapes);
                    break;
            }
        }

        /// <summary>
        /// 把页上的图元换回操作前 (撤销) 或操作后 (恢复) 的状态
        /// </summary>
        private void UndoRedoUpdate(UndoRedoObject uro, IAtom atom, bool isUndo, ref ShapesEventData shapes)
        {
            var data = uro.OUndoRedoData;
            if (data == null)
            {
                return;
            }
            var live = CurPage.Find(x => x.Id == atom.Id)
                ?? CurPage.Find(x => x.Id == (data.OAfterObject as IAtom)?.Id)
                ?? CurPage.Find(x => x.Id == (data.OBeforeObject as IAtom)?.Id);
            if (live == null)
            {
                return;
            }
            // 记录时没有操作后状态的, 撤销前把当前状态记下, 以便恢复
            if (isUndo && data.OAfterObject == null)
            {
                data.OAfterObject = live.Clone();
            }
            var state = (isUndo ? data.OBeforeObject : data.OAfterObject) as IAtom;
            if (state == null)
            {
                return;
            }
            if (live is BasePlainGeometryCard plainCard)
            {
                plainCard.ExecuteUndoRedo(state, uro, isUndo);
                UpdateAtoms(ref shapes, CurPage.Find(x => x.Id == state.Id) ?? live, ActionType.update, null, uro.IsInnerOperation, false);
                return;
            }
            if (live is BaseSolidGeometryCard solidCard)
            {
                solidCard.ExecuteUndoRedo(state, uro, isUndo);
                UpdateAtoms(ref shapes, live, ActionType.update, null, uro.IsInnerOperation, false);
                return;
            }
            // 卡片在原处按状态更新; 其它图元用状态的副本 (保留原 Id) 替换
            IAtom apply = state;
            if (!(state is ClassToolBase))
            {
                apply = state.Clone() as IAtom ?? state;
            }
            apply.Id = live.Id;
            UpdateAtoms(ref shapes, apply, ActionType.update, null, uro.IsInnerOperation, false);
        }

        #endregion

        #region 图元

        /// <summary>
        /// 从页与画布上移除图元 (图元随之释放, 跟随线脱离原容器)
        /// </summary>
        public void RemoveIAtom(IAtom atom)
        {
            if (atom == null)
            {
                return;
            }
            CurPage.RemoveShape(atom);
            Children.Remove(atom as UIElement);
        }

        /// <summary>
        /// 在 index 处插入图元; parent 为跟随的容器 (批注), 为空时按绘制位置检查
        /// </summary>
        public void InsertIAtom(int index, IAtom atom, IAtom parent = null, bool isCloudAsync = false)
        {
            if (atom == null || CurPage.Find(x => x.Id == atom.Id) != null)
            {
                return;
            }
            index = Math.Max(0, Math.Min(index, CurPage.ShapeCount));
            CurPage.InsertShape(atom, index);
            var ui = atom as UIElement;
            if (ui != null)
            {
                (VisualTreeHelper.GetParent(ui) as Panel)?.Children.Remove(ui);
                Children.Insert(Math.Min(Children.Count, index + baseCount), ui);
            }
            CheckDrawAbove(atom, parent, isCloudAsync);
            RaiseAtomAdded(CurPage, atom);
        }

        public void UpdateIAtom(IAtom atom)
        {
            if (atom == null)
            {
                return;
            }
            CurPage.UpdateShape(atom);
            atom.InvalidateVisual();
        }

        /// <summary>
        /// 粘贴的图元归属本画布后加入, 返回序号; 已在页上时返回 -1
        /// </summary>
        public int AddCopyIAtom(IAtom atom)
        {
            if (atom == null)
            {
                return -1;
            }
            if (atom is ICommentsFollow follow)
            {
                follow.Owner = this;
            }
            if (atom.Shape != null)
            {
                atom.Shape.Owner = this;
            }
            return AddIAtom(atom);
        }

        /// <summary>
        /// 线条画在卡片或图形之上时, 把线交给该容器管理, 随之移动。已记录父级的 (云端来的) 直接接回父级;
        /// 新画的线在其下方的图元中从上往下找第一个包含它的容器
        /// </summary>
        public void CheckDrawAbove(IAtom atom, IAtom parent = null, bool isCloudAsync = false)
        {
            if (!(atom?.Shape is LineShape line))
            {
                return;
            }
            if (parent == null && !string.IsNullOrEmpty(line.ParentId))
            {
                parent = CurPage.Find(x => x.Id == line.ParentId);
            }
            if (parent != null)
            {
                var container = (parent as ICommentsFollow) ?? parent.Shape;
                line.ParentId = parent.Id;
                container?.AddLineAtom(atom);
                return;
            }
            if (isCloudAsync)
            {
                return;
            }
            var atoms = CurPage.Atoms.ToList();
            int index = atoms.IndexOf(atom);
            for (int i = (index < 0 ? atoms.Count : index) - 1; i >= 0; i--)
            {
                var below = atoms[i];
                if (below.Shape is LineShape)
                {
                    continue;
                }
                var container = (below as ICommentsFollow) ?? below.Shape;
                if (container != null && container.CheckUnion(atom))
                {
                    line.ParentId = below.Id;
                    return;
                }
            }
        }

        #endregion

        #region 笔与加速

        private void OnInkTypeChange(Tools.InkType inkType)
        {
            SetPropretyChanged(this, "InkType");
        }

        /// <summary>
        /// 设置笔型 (PenType 的值), 书法笔带斜笔尖
        /// </summary>
        public void SetPenType(int penType)
        {
            var type = (PenType)penType;
            InkConstants.PenType = type;
            inkDA.PenType = type;
            Matrix m = Matrix.Identity;
            if (type == PenType.Calligraphy)
            {
                m = new Matrix(1, .7, 0, 1, 0, 0);
            }
            else if (type == PenType.Calligraphy1)
            {
                m.Scale(0.45, 1);
                m.Rotate(-15);
            }
            inkDA.StylusTipTransform = m;
            ChangeTurboStylusType(penType);
            SetPropretyChanged(this, "PenTypeIconFontMain");
        }

        public void ChangeTurboStylusType(int stylusType)
        {
            inkControl?.ChangeTurboStylusType(stylusType);
        }

        /// <summary>
        /// 智能跟手 (书写加速)
        /// </summary>
        public bool EnableTurbo
        {
            get { return enableTurbo; }
            set
            {
                enableTurbo = value;
                if (inkControl != null)
                {
                    inkControl.EnableTurbo = value;
                }
                SetPropretyChanged(this, "EnableTurbo");
            }
        }

        /// <summary>
        /// 清除加速层上的笔迹
        /// </summary>
        public void ClearTurbo()
        {
            inkControl?.SendTurboClear();
        }

        /// <summary>
        /// 触控笔插拔 (总线 304): 释放书写中的笔迹状态
        /// </summary>
        private void ReleaseInkControl(object sender, IEventData eventData)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                inkControl?.ReleaseAll();
                if (splitViews != null)
                {
                    foreach (var view in splitViews.Values)
                    {
                        view.SplitInkControl?.ReleaseAll();
                    }
                }
            }));
        }

        #endregion

        #region 其它

        /// <summary>
        /// 显示计时器
        /// </summary>
        public void ShowTimer()
        {
            var timer = TimerWindow.GetInstance(ActualWidth, ActualHeight);
            timer.Owner = Window.GetWindow(this);
            timer.Show();
            timer.Activate();
        }

        /// <summary>
        /// 上一次粘贴还在进行
        /// </summary>
        public void ShowCopyIsBusying()
        {
            NotificationManager.Show(new NotificationContent { Message = "正在粘贴，请稍候" }, "WindowArea", notificationTimeSpan);
        }

        /// <summary>
        /// 把截图 (png 流) 缩到 width x height 存到 savePath, 返回路径; 失败返回空串
        /// </summary>
        private string GetReduceImage(MemoryStream stream, int width, int height, string savePath)
        {
            try
            {
                using (var image = System.Drawing.Image.FromStream(stream))
                using (var reduced = new System.Drawing.Bitmap(image, Math.Max(1, width), Math.Max(1, height)))
                {
                    var dir = Path.GetDirectoryName(savePath);
                    if (!string.IsNullOrEmpty(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    reduced.Save(savePath, System.Drawing.Imaging.ImageFormat.Png);
                }
                return savePath;
            }
            catch (Exception ex)
            {
                log.Error("GetReduceImage", ex);
                return "";
            }
        }

        #endregion
    }
}
