/*
 * Keeps atoms copied from one whiteboard page and pastes them onto a canvas, which may be showing
 * another page. CopyStart must run first: it records the page-relative top-left of the copy
 * rectangle, the source atom collection and the page id, and it clears the system clipboard. Copy
 * and MulityCopy then clone atoms through ICopyFeature and record each clone's index in the source
 * collection. Paste shifts every clone by the distance from that top-left to the paste point, adds
 * multi-item pastes in their original stacking order, and puts all undo entries in one batch.
 * Attached union atoms travel with their parent, and IsNeedToPaste offers a one-time paste prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Com.Zenvelin.Component.TipWindows;
using System.Windows.Threading;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;

namespace Com.Zenvelin.WhiteBoard.Features
{
    // Com.Zenvelin.Utils.LogUtil, not the whiteboard's own Utils namespace
    using Utils = Com.Zenvelin.Utils;

    /// <summary>
	/// the interface is for copy album atoms to other place
	/// </summary>
	internal interface ICopyFeature
    {
        /// <summary>
        /// Returns a clone that the clipboard keeps; Paste is later called on that clone, not on
        /// the source atom.
        /// </summary>
        Com.Zenvelin.MateFiles.Pages.IAtom Copy();

        /// <summary>
        /// location is the clone's Location already shifted by vector, the offset from the copy
        /// rectangle's top-left to the paste point; the returned atom is what gets added to owner.
        /// </summary>
        Com.Zenvelin.MateFiles.Pages.IAtom Paste(Point location, Vector vector, WhiteBoardCanvas owner);

        /// <summary>
        /// Class-tool atoms raise this once a pasted atom is ready; AtomAddedAndUpdateCloudData
        /// waits for it before queuing their cloud update.
        /// </summary>
        event EventHandler CopyAtomAdded;
    }

    public class WhiteBoardClipboard
    {	
		/// <summary>
		/// Clones in copy order; union (attached line) clones are removed again, so Paste reaches
		/// them only through their parent.
		/// </summary>
		private readonly List<Com.Zenvelin.MateFiles.Pages.IAtom> copyAtomList = new List<Com.Zenvelin.MateFiles.Pages.IAtom>();

		/// <summary>
		/// Maps each clone, union clones included, to its original's index in baseAtoms (-1 if
		/// absent); multi-item Paste sorts by it.
		/// </summary>
		private readonly Dictionary<Com.Zenvelin.MateFiles.Pages.IAtom,int> orderAtoms = new Dictionary<Com.Zenvelin.MateFiles.Pages.IAtom,int>();
		
		/// <summary>
		/// Per-paste buffer for multi-item pastes, keyed by original index; it is emptied at the
		/// end of every Paste.
		/// </summary>
		private readonly Dictionary<int, Com.Zenvelin.MateFiles.Pages.IAtom> copyAtoms = new Dictionary<int, Com.Zenvelin.MateFiles.Pages.IAtom>();
		
		/// <summary>
		/// Page-relative; Paste subtracts it from the paste point to get the offset for every
		/// clone.
		/// </summary>
		private Point copyRectTopLeftPoint;

		/// <summary>
		/// Set by CopyStart and cleared by Reset, Paste and IsNeedToPaste, so the prompt is offered
		/// at most once per copy.
		/// </summary>
		private bool isNeedPaste;
		
		private string copyPageId = string.Empty;
		
		private Com.Zenvelin.MateFiles.Pages.AtomCollection baseAtoms;

		private bool isBusying;

		/// <summary>
		/// Counts every Copy call that cloned an atom, unions included; a cloud update is sent once
		/// the event data holds this many shapes.
		/// </summary>
		private int clipboardItemCount;

		/// <summary>
		/// Counts AddAtom calls in the latest Paste, including atoms found already on the page.
		/// </summary>
		private int pastedCount;

		public int PastedCount { get { return pastedCount; } }

		public int ClipboardItemCount { get { return clipboardItemCount; } }

		public int Count
		{
			// Union clones are not counted, since they are removed from the list.
			get { return copyAtomList.Count; }
		}

		/// <summary>
		/// copy方法的起始位置
		/// 该方法的起始坐标是相对于页的坐标 --2012/09/06
		/// </summary>
		/// <param name="start"></param>
		/// <param name="atoms"></param>
		/// <param name="pageId"></param>
		public void CopyStart(Point start, Com.Zenvelin.MateFiles.Pages.AtomCollection atoms, string pageId)
        {
			clipboardItemCount = 0;
			pastedCount = 0;
			copyRectTopLeftPoint = start;
            copyAtomList.Clear();
			orderAtoms.Clear();
            isNeedPaste = true;
			// Copy looks up each atom's order in baseAtoms, so this must be set before any Copy
			// call.
			baseAtoms = atoms;
            copyPageId = pageId;
            //对协同施加影响
			System.Windows.Clipboard.Clear();
			GernerMethod.SendDotModel(DotOperaType.whiteboard_copy);
        }
        public void Reset()
        {
			clipboardItemCount = 0;
			pastedCount = 0;
            copyAtomList.Clear();
			orderAtoms.Clear();
			isNeedPaste = false;
			System.Windows.Clipboard.Clear();    			
        }
        /// <summary>
        /// 一启动就触发chack，初始化的时候，不显示复制粘贴提示
        /// </summary>
        /// <param name="owner"></param>
        public void IsNeedToPaste(WhiteBoardCanvas owner)
        {
	        try
	        {
				// The prompt needs a pending, non-empty copy and a canvas now showing a page other
				// than the copied one; the finally block still clears isNeedPaste on this return.
				if (!(isNeedPaste && copyAtomList.Count > 0 && owner != null && copyPageId != owner.CurPage.Id))
					return;

				//当控件不可见时，不去显示        故事：应用启动之初不显示 --2012/07/12
				if (owner.IsVisible == false)
				{
	                //当控件显示的时候，显示粘贴内容提示
					owner.IsVisibleChanged += Owner_IsVisibleChanged;
				}
		        else
		        {
					ShowPasteTip(owner);
		        }
	        }
	        catch(Exception ex)
	        {
		        Utils.LogUtil.Log.Error(ex.StackTrace);
	        }
	        finally
	        {
		        // Runs after every path, so only the first check after a copy can prompt.
		        isNeedPaste = false;
			}
        }

        /// <summary>
        /// Copy单个IAtom
        /// </summary>
        /// <param name="atom"></param>
        /// <returns></returns>
        public Com.Zenvelin.Plugin.IBaseAtom Copy(Com.Zenvelin.MateFiles.Pages.IAtom atom)
        {
	        try
	        {
		        // Atoms without ICopyFeature yield null and are not counted.
		        var copyFeature = atom as ICopyFeature;
		        if (copyFeature != null)
		        {
					clipboardItemCount++;
					//拷贝绘图的轨迹流和结果流
					// 先取 StreamGeometry的绘图的数据
					Com.Zenvelin.MateFiles.Pages.IAtom tempAtom=copyFeature.Copy();

					//需要复制工具相关附属数据，比如批注等
					var isShape = false;
					// Reads the follow from the atom itself, or from its Shape when the atom isn't
					// a follow, so the clone's follow is taken from the same place below.
					var followShape = this.GetCommentsFollow(atom, ref isShape);

					// 有数据的时候 才会进行 处理
					if (followShape != null && followShape.UnionAtoms.Count > 0)
					{
						ICommentsFollow follow;
						if (isShape)
						{
							var shape = tempAtom.Shape;
							follow = shape;
						}
						else
						{
							follow = tempAtom as ICommentsFollow;
						}
						// The clone's union lists are emptied so they end up holding only the
						// union copies added in the loop.
						follow.UnionAtom?.Clear();
						follow.UnionAtoms.Clear();

						foreach (var unionAtom in followShape.UnionAtoms)
						{
							// Recursive: Copy counts each union and records its order, then it is
							// taken out of copyAtomList so it is not pasted twice.
							var copyUnionAtom = Copy(unionAtom) as Com.Zenvelin.MateFiles.Pages.IAtom;
							if (copyUnionAtom != null)
							{
								follow.AddLineAtom(copyUnionAtom);
								//记录连线的父ID
								var lineShape = copyUnionAtom.Shape as MateFiles.Shapes.LineShape;
								// ParentId links the copied line to the parent clone's id;
								// MulityCopy uses ParentId to skip lines whose parent is selected
								// too.
								if (lineShape != null) lineShape.ParentId = tempAtom.Id;
								//移除不需要进行propertyChanged的集合
								this.copyAtomList.Remove(copyUnionAtom);
							}
						}
					}
					var atomCopied = tempAtom;
					var atomOrder = this.baseAtoms.IndexOf(atom);
					orderAtoms[atomCopied] = atomOrder;
					copyAtomList.Add(atomCopied);
					return tempAtom;
		        }
			}
			catch (Exception e)
			{
				Utils.LogUtil.Log.Error("copy atom error");
				Utils.LogUtil.Log.Error(e.StackTrace);
			}
            return null;
        }

		/// <summary>
		/// 复制时  后面复制那个连线的时候 参数 又被重新赋值成 tempAtom 导致 parentId 为空
		/// atom为 连线，且其所属的形状也在集合中时，跳过该连线
		/// </summary>
		/// <param name="atoms"></param>
		public void MulityCopy(Com.Zenvelin.MateFiles.Pages.MultiAtoms atoms)
		{
			// Example: with shape S and its attached line L both selected, L is skipped here and
			// copied once, inside Copy(S).
			foreach (Com.Zenvelin.MateFiles.Pages.IAtom atom in atoms.MultiAtom)
			{
				var shape = atom.Shape;
				var line = shape as Com.Zenvelin.MateFiles.Shapes.LineShape;
				//add 判断是不是为附加于形状的 批注 备注等连线
				if (line != null && atoms.MultiAtom.Exists(p => p.Id == line.ParentId))
					continue;
				this.Copy(atom);
			}
		}

		/// <summary>
		/// API 粘贴方法，粘贴后被copy的数量和list的Count
		/// 当为多选时，全部成功Add 到渲染画布后才返回 是为了 统一获得等比缩放中点
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="point"></param>
		public void Paste(WhiteBoardCanvas owner, Point point)
		{
			// A paste started while one is running only reports busy and returns.
			if (isBusying)
			{
				owner.ShowCopyIsBusying();
				return;
			}
			try
			{
				pastedCount = 0;
				isBusying = true;
				// Example: copied at (100,50) and pasted at (300,200) gives offset (200,150), so
				// an atom at (120,80) lands at (320,230).
				Vector offset = point - copyRectTopLeftPoint;
				if (copyAtomList == null || owner == null)
					return;

				if (copyAtomList.Count <= 0)
					return;

				// A manual paste cancels any pending prompt.
				isNeedPaste = false;

				var pasteEvents = new Com.Zenvelin.WhiteBoard.Msgs.CopyShapesEventData(owner);
				var pageId = owner.CurPage.Id;
				pasteEvents.PageId = pageId;

				var undoList = new UndoRedo.UndoRedoList { EActionType = UndoRedo.ActionType.batch };

				//选中的Atoms列表
				var atoms = new List<Com.Zenvelin.MateFiles.Pages.IAtom>();
				// A single clone is added and selected at once; several clones wait in copyAtoms
				// so they are added in source order.
				bool isMulti = copyAtomList.Count > 1;
				foreach (Com.Zenvelin.MateFiles.Pages.IAtom atom in copyAtomList)
				{
					var newFeature = atom as ICopyFeature;
					if (newFeature != null)
					{
						Point location = atom.Location + offset;

						Com.Zenvelin.MateFiles.Pages.IAtom tempAtom = newFeature.Paste(location, offset, owner);

						//多选时 置于数组的 临时索引的位置
						if (!isMulti)
							AddAtom(atoms, tempAtom, owner, pageId, undoList, isMulti, pasteEvents);
						else
						{
							var order = orderAtoms[atom];
							copyAtoms[order] = tempAtom;
						}

						//处理Union的附加对象，比如批注
						var isShape = false;
						var followShape = this.GetCommentsFollow(atom, ref isShape);

						// 有数据的时候 才会进行 处理
						if (followShape != null && followShape.UnionAtoms.Count > 0)
						{
							// Mirrors GetCommentsFollow on the pasted atom: its Shape for shapes,
							// the atom itself otherwise.
							var copyFollow = isShape ? tempAtom.Shape : tempAtom as ICommentsFollow;
							if (copyFollow != null)
							{
								copyFollow.UnionAtoms?.Clear();
								var union = new List<Com.Zenvelin.MateFiles.Pages.IAtom>();
								foreach (var unionAtom in followShape.UnionAtoms)
								{
									// Each union is pasted at the parent's shifted location with
									// the same offset and rebound to the pasted parent.
									this.AddUnionAtom(owner, offset, pasteEvents, pageId, undoList, atoms, isMulti, location, tempAtom, copyFollow, union, unionAtom);
								}
							}
						}

						//不是Ctrl 多选时，设置当前选中的Atom
						if (!isMulti)
						{
							owner.SelectAtom = tempAtom;
							owner.RefleshSeletion(true);
						}
					}
				}
				//更新copyAtoms到canvas
				if (isMulti && (copyAtoms.Count > 0))
				{
					// Ascending keys follow the source collection's order, so clones stack as they
					// did on the copied page.
					foreach (var tuple in copyAtoms.OrderBy(p => p.Key))
					{
						AddAtom(atoms, tuple.Value, owner, pageId, undoList, isMulti, pasteEvents);
					}
				}
				copyAtoms.Clear();
				//一次粘贴所有的对象只需要1个undo对象--2012/07/13
				if (undoList.Count > 0)
					owner.PushNewUro2UndoList(undoList);

				//多个对象时，才创建，否则选中单个copy的对象
				if (atoms.Count > 1 & isMulti)
				{
					// Only more than one added atom forms a group selection; atoms already on the
					// page are left out.
					var multiAtoms = new Com.Zenvelin.MateFiles.Pages.MultiAtoms(atoms) { OwnerCanvas = owner };
					owner.SelectAtom = multiAtoms;
					owner.RefleshSeletion(true);
				}
			}
			catch(Exception ex)
			{
				Utils.LogUtil.Log.Error(ex.StackTrace);
			}
			finally
			{
				// Clears the flag after exceptions and early returns as well.
				isBusying = false;
			}
		}

		/// <summary>
		/// 粘贴 Atom处理方法，添加cloud数据，历史操作数据
		/// 注意： list对于非多选模式，是fillist。多选模式，是atoms
		/// </summary>
		/// <param name="list"></param>
		/// <param name="copyAtom"></param>
		/// <param name="owner"></param>
		/// <param name="pageId"></param>
		/// <param name="undoList"></param>
		/// <param name="isMulti">多选时，单个复制的方法，历史操作记录的集合数量为1</param>
		/// <param name="shapes">多选时，更新到cloudShapes的集合</param>
		/// <returns>Canvas.ShapesCollection插入的位置</returns>
		private int AddAtom(List<Com.Zenvelin.MateFiles.Pages.IAtom> list, Com.Zenvelin.MateFiles.Pages.IAtom copyAtom, WhiteBoardCanvas owner, string pageId, UndoRedo.UndoRedoList undoList, bool isMulti, Com.Zenvelin.WhiteBoard.Msgs.CopyShapesEventData shapes)
		{
			pastedCount++;
			// -1 means the atom is already on the page; it then gets no cloud update, undo entry
			// or place in the selection list.
			int shapeIndex = owner.AddCopyIAtom(copyAtom);

			if (shapeIndex == -1)
			{
				Utils.LogUtil.Log.Info("copy atom shape " + copyAtom.Id + " already in page " + pageId);
				return shapeIndex;
			}

			AtomAddedAndUpdateCloudData(owner, shapes, pageId, copyAtom, shapeIndex);

			var refObj = owner.CreateUndoObject(copyAtom, UndoRedo.ActionType.add, false);
			undoList.Add(refObj);
			list.Add(copyAtom);
			//多个对象时，设置多选状态
			if (isMulti)
			{
				// Marks the atom as part of the group selection that Paste builds afterwards.
				copyAtom.IsMultiSelected = true;
				copyAtom.IsSelected = true;
				copyAtom.IsHighlight = false;

			}
			return shapeIndex;
		}

		/// <summary>
		/// 协同 控件文件修改的时候文件已经不存在，文件已经回收走了，所以当文件上传完成后再更新云文件
		/// 增加计数备份 --20120704
		/// 20120706 ：绘制完成的控件  手写对象（色盘、墨水）直接发送cloudShapes, 文件上传要用异步请求的类 --2012/07/04
		/// </summary>
		/// <param name="owner"></param>
        /// <param name="shapes"></param>
		/// <param name="pageId"></param>
		/// <param name="copyAtom"></param>
		/// <param name="index"></param>
		private void AtomAddedAndUpdateCloudData(WhiteBoardCanvas owner, Com.Zenvelin.WhiteBoard.Msgs.CopyShapesEventData shapes, string pageId, Com.Zenvelin.MateFiles.Pages.IAtom copyAtom, int index)
		{
			//这里的图片因为不可能等于线宽，所以count永远不会相等，因此这里index也可以用-1
			if (copyAtom is Tools.ClassTools.ClassToolBase)
			{
				// The handler adds this atom's cloud entry when CopyAtomAdded fires. Once the
				// shared list reaches clipboardItemCount it unsubscribes and sends a copy sorted
				// by ShapeIndex. Example: with 3 copied items, the third entry triggers the send.
				EventHandler copyAtomAddedHandler = null;
				copyAtomAddedHandler = (sender, e) =>
				{
					shapes.Add(this.CreateCloudUpdate(copyAtom, owner, pageId, index));
					if (shapes.Count >= clipboardItemCount)
					{
						(copyAtom as ICopyFeature).CopyAtomAdded -= copyAtomAddedHandler;
						var cloudShapes = new Com.Zenvelin.WhiteBoard.Msgs.CopyShapesEventData(owner) { PageId = pageId };
						cloudShapes.AddRange(shapes.OrderBy(p => p.ShapeIndex));
						EventCore.EventBus.GetInstance().AsycTriggerId(cloudShapes);
					}
				};
				(copyAtom as ICopyFeature).CopyAtomAdded += copyAtomAddedHandler;
			}
			else
			{
				// Other atoms queue at once; the send happens when the count reaches
				// clipboardItemCount, so an earlier paste that added fewer sends nothing.
				shapes.Add(this.CreateCloudUpdate(copyAtom, owner, pageId, index));
				if (shapes.Count >= clipboardItemCount)
					EventCore.EventBus.GetInstance().AsycTriggerId(shapes);
			}
		}

		private Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData CreateCloudUpdate(Com.Zenvelin.MateFiles.Pages.IAtom copyAtom, WhiteBoardCanvas owner, string pageId, int index)
		{
			var shapeData = new Msgs.ShapeEventData(110, copyAtom, owner, null) { PageId = pageId, ShapeIndex = index };
			var toolsClass = copyAtom as Tools.ClassTools.ClassToolBase;
			if (toolsClass != null && toolsClass.UpFiles != null)
			{
				foreach (var item in toolsClass.UpFiles)
				{
					shapeData.UpFiles.Add(item.Key, item.Value);
				}
				// The pending uploads move into this update and are cleared on the tool, so each
				// goes out with only one update.
				toolsClass.UpFiles.Clear();
			}
			return shapeData;
		}

		/// <summary>
		/// 判断是否需要粘贴
		/// 解决应用都是在事件上屏幕窗口获取焦点的时候，或者标签控件显示才会去判断。
		/// 加载是过早，所以转移到粘贴板判断 --2012/09/06
		/// 故事：页面在初始化的时候，弹出来粘贴提示了 --2012/07/12
		/// 自动显示粘贴提示 2012/06/10
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Owner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue == true)
			{
				var owner = sender as WhiteBoardCanvas;
				ShowPasteTip(owner);
				// Unsubscribes after the first show, so the prompt appears once.
				owner.IsVisibleChanged -= Owner_IsVisibleChanged;
			}
		}

		private void ShowPasteTip(WhiteBoardCanvas owner)
		{
			var tipWind = new MsgInfo()
			{
				FirstMsg = "是否粘贴复制内容到此页？",
				SecMsg = "你也随时可以通过鼠标右键/长按屏幕来粘贴， 或使用快捷键Ctrl + V来完成粘贴",
				Owner = owner,
				BtnType = MessageBoxButton.YesNo,
				BIcon = MessageBoxImage.Exclamation,
				OkContent = "立即粘贴",
				CancleContent = "暂时不用",

				IsOverrideCloseButton = false,
				IsShowDialog = false,
				IsSetMouseHook = true,
				ButtonOkClickedAction = () => { Paste(owner, owner.CurPage.PagePara.MatrixInvert.Transform(new Point(owner.ActualWidth / 2.0, owner.ActualHeight / 2.0))); }
			};
			MateMessageBox.Show(tipWind);
		}

		/// <summary>
		/// 处理Union 绘图批注或者文字备注
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="offset"></param>
		/// <param name="shapes"></param>
		/// <param name="pageId"></param>
		/// <param name="undoList"></param>
		/// <param name="list"></param>
		/// <param name="isMulti"></param>
		/// <param name="location"></param>
		/// <param name="copyAtom"></param>
		/// <param name="copyFollow"></param>
		/// <param name="atoms"></param>
		/// <param name="item"></param>
		private void AddUnionAtom(WhiteBoardCanvas owner, Vector offset, Msgs.CopyShapesEventData shapes, string pageId, UndoRedo.UndoRedoList undoList,List<Com.Zenvelin.MateFiles.Pages.IAtom> list, bool isMulti, Point location, Com.Zenvelin.MateFiles.Pages.IAtom copyAtom,
			ICommentsFollow copyFollow, List<Com.Zenvelin.MateFiles.Pages.IAtom> atoms, Com.Zenvelin.MateFiles.Pages.IAtom item)
		{
			// Union atoms without ICopyFeature are skipped.
			var copyUnionAtom = item as ICopyFeature;
			if (copyUnionAtom != null)
			{
				var tempUnion = copyUnionAtom.Paste(location, offset, owner);

				//多选时 置于数组的 临时索引的位置
				if (!isMulti)
					AddAtom(list, tempUnion, owner, pageId, undoList, isMulti, shapes);
				else
				{

					var order = orderAtoms[item];
					copyAtoms[order] = tempUnion;
				}
					
				atoms.Add(tempUnion);

				//上级元素--绑定形状的ID
				tempUnion.Shape.ParentId = copyAtom.Id;
				//添加到形状的Union
				copyFollow.AddLineAtom(tempUnion);
			}
		}

		/// <summary>
		/// 判断形状还是控件，然后获取到 CommentsFollow
		/// </summary>
		/// <param name="atom"></param>
		/// <param name="isShape"></param>
		/// <returns></returns>
		private ICommentsFollow GetCommentsFollow(Com.Zenvelin.MateFiles.Pages.IAtom atom, ref bool isShape)
		{
			var followShape = atom as ICommentsFollow;
			if (followShape == null)
			{
				//形状类型
				followShape = atom.Shape;
				// isShape is only ever set to true, so callers must pass it in as false; a null
				// Shape gives null, which callers check.
				isShape = true;
			}
			return followShape;
		}
	}
}
