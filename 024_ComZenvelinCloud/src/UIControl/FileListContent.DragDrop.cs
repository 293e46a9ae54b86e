/*
 * Handles drag and drop for the cloud file list, in both directions. Drags coming in from the
 * desktop are checked, and a floating preview is drawn for them; a global mouse hook keeps that
 * preview moving while the pointer is outside WPF's own drag events. Drags going out either hand
 * the shell a real local path, or hand it a placeholder temp file that is registered with
 * WatchManager. When WatchManager later raises a move event for the drop folder,
 * WatchManager_FileMoved copies local files and queues the other items for download. The shared
 * fields adorner, _dragAdornerGrid, dragTip, isDownOnFiles, mh and distance link these handlers,
 * and ListFiles_MouseLeftButtonUp is the common reset once a drag ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.MouseHook;

namespace Com.Zenvelin.Cloud.UIControl
{
	public partial class FileListContent : UserControl
	{
		#region 数据操作、拖拽操作
		/// <summary>
		/// 拖拽到item时出现的虚化框
		/// </summary>
		private void File_DropEnter(object sender, DragEventArgs e)
		{
		    if (parentControl == null)
		    {
		        return;
		    }
			// isDownOnFiles false means the drag did not start in this list, such as files dragged
			// in from the desktop, so the drop is checked before any preview is drawn.
			if (!isDownOnFiles)
			{
				if (!string.IsNullOrEmpty(txtSearch.Text) || CloudGlobal.Instance.IsBoardOpen)
				{
					// Drops are refused while a search filter is active or the board is open.
					// Setting Effects to None shows the no-drop cursor.
					e.Effects = DragDropEffects.None;
					e.Handled = true;
					return;
				}
				//禁止拖处理
				if (!ShowNetErrorMsg())
				{
					e.Effects = DragDropEffects.None;
					e.Handled = true;
					return;
				}

				// The hook is installed only once and is kept in mh, so repeated DragEnter events
				// on other items do not stack handlers on MouseMoveEvent.
				if (mh == null)
				{
					mh = new MouseHook();
					mh.SetHook();
					mh.MouseMoveEvent += Mh_MouseMoveEvent;
				}
			}

			// This assumes the sender is a FrameworkElement, and the hover flag is set on its
			// bound file model.
			FrameworkElement s = sender as FrameworkElement;
			if (s.DataContext is CloudFileModel)
			{
				(s.DataContext as CloudFileModel).IsHover = true;
			}

			// The preview is built once per drag. While adorner is non-null, entering further
			// items only changes their hover state.
			if (!isDownOnFiles && adorner == null)
			{
				// The grid is rebuilt only for file-list data that offers Move. Otherwise
				// _dragAdornerGrid keeps its previous children and is still wrapped into the
				// adorner below.
				if (e.Data.GetDataPresent(DataFormats.FileDrop) && (e.Effects & DragDropEffects.Move) == DragDropEffects.Move)
				{
					Array fileArray = e.Data.GetData(DataFormats.FileDrop) as Array;
					if (fileArray.Length == 0) return;
					//清空Grid列，重新生成
					_dragAdornerGrid.Children.Clear();
					_dragAdornerGrid.ColumnDefinitions.Clear();
					_dragAdornerGrid.RowDefinitions.Clear();

					BrushConverter bc = new BrushConverter();
					// The badge text is capped: 5 files shows "5", while 150 files shows "99".
					TextBlock overCountTxt = new TextBlock
					{
						Text = fileArray.Length <= 99 ? fileArray.Length.ToString() : "99",
						Foreground = (Brush)bc.ConvertFromString("#FFFFFF"),
						FontSize = 10,
						HorizontalAlignment = HorizontalAlignment.Center,
						VerticalAlignment = VerticalAlignment.Center,
						IsHitTestVisible = false
					};
					// The red round badge is hidden when only one file is dragged, so a count of 1
					// is never shown.
					Border overCountTxtBdr = new Border()
					{
						Width = 18,
						Height = 18,
						HorizontalAlignment = HorizontalAlignment.Right,
						VerticalAlignment = VerticalAlignment.Bottom,
						CornerRadius = new CornerRadius(9),
						Background = (Brush)bc.ConvertFromString("#D95040"),
						Child = overCountTxt,
						Visibility = fileArray.Length > 1 ? Visibility.Visible : Visibility.Collapsed,
						IsHitTestVisible = false
					};
					// Only the first dropped path decides the preview style, even when files and
					// folders are mixed.
					string firstFilePath = fileArray.GetValue(0).ToString();
					bool isDir;
					bool isZip = false;
					//判断文件
					if (File.Exists(firstFilePath))
					{
						isDir = false;
						// The extension is lower-cased before the check, so "A.ZIP" also counts as
						// an archive.
						if (new[] { ".zip", ".rar" }.Contains(Path.GetExtension(firstFilePath).ToLower()))
						{
							isZip = true;
						}
					}
					else if (Directory.Exists(firstFilePath))
					{
						isDir = true;
					}
					else
					{
						// A first path that is neither an existing file nor a directory leaves the
						// method before the adorner is created.
						return;
					}
					//判断图片
					BitmapSource pic = null;
					if (!isDir && ImageUtil.IsFileofType(Path.GetExtension(firstFilePath), ImageUtil.SupportArray))
					{
						try
						{
							// The thumbnail is reduced to the 207×123 size of the picture-style
							// preview. Any load failure falls back to the icon style.
							pic = ImageUtil.GetReducedBitmapImage(firstFilePath, 207, 123);
						}
						catch (Exception)
						{
							pic = null;
						}
					}
					Border thumbnailPic;
					if (pic == null)
					{
						TextBlock grayIcon = new TextBlock
						{
							HorizontalAlignment = HorizontalAlignment.Center,
							VerticalAlignment = VerticalAlignment.Center,
							FontSize = isDir ? 48 : 27,
							Opacity = 1,
							Text = isDir ? SR.GetString("icon_file_file2") : GetThumbnailFontIcon(firstFilePath),
							Foreground = isDir ? (Brush)bc.ConvertFromString(GetThumbnailColor(firstFilePath)) : (Brush)bc.ConvertFromString("White"),
							Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
							IsHitTestVisible = false
						};
						Grid thumbnailFolder = new Grid()
						;
						// The folder icon is made of four glyph layers stacked in the same grid
						// cell. They are added back to front, so each later glyph draws over the
						// ones before it.
						if (isDir)
						{
							//夹子
							TextBlock dirBack = new TextBlock
							{
								FontSize = 48,
								HorizontalAlignment = HorizontalAlignment.Center,
								VerticalAlignment = VerticalAlignment.Center,
								Text = SR.GetString("icon_file_file3_4"),
								Foreground = (Brush)bc.ConvertFromString("#FFA000"),
								Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
								IsHitTestVisible = false
							};
							TextBlock dirForward1 = new TextBlock
							{
								FontSize = 48,
								HorizontalAlignment = HorizontalAlignment.Center,
								VerticalAlignment = VerticalAlignment.Center,
								Text = SR.GetString("icon_file_file3_3"),
								Foreground = (Brush)bc.ConvertFromString("#FFA000"),
								Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
								IsHitTestVisible = false
							};
							TextBlock dirPic = new TextBlock
							{
								FontSize = 48,
								HorizontalAlignment = HorizontalAlignment.Center,
								VerticalAlignment = VerticalAlignment.Center,
								Text = SR.GetString("icon_file_file3_2"),
								Foreground = (Brush)bc.ConvertFromString("#FFFAED"),
								Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
								IsHitTestVisible = false
							};
							TextBlock dirForward2 = new TextBlock
							{
								FontSize = 48,
								HorizontalAlignment = HorizontalAlignment.Center,
								VerticalAlignment = VerticalAlignment.Center,
								Text = SR.GetString("icon_file_file3_1"),
								Foreground = (Brush)bc.ConvertFromString("#FDCE62"),
								Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
								IsHitTestVisible = false
							};
							thumbnailFolder.Children.Add(dirBack);
							thumbnailFolder.Children.Add(dirForward1);
							thumbnailFolder.Children.Add(dirPic);
							thumbnailFolder.Children.Add(dirForward2);
						}
						// Archives use three stacked glyph layers in the same way, on a
						// transparent background.
						if (isZip)
						{
							//夹子
							TextBlock dirBack = new TextBlock
							{
								FontSize = 48,
								HorizontalAlignment = HorizontalAlignment.Center,
								VerticalAlignment = VerticalAlignment.Center,
								Text = SR.GetString("icon_file_zip1"),
								Foreground = (Brush)bc.ConvertFromString("#FDCE62"),
								Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
								IsHitTestVisible = false
							};
							TextBlock dirForward1 = new TextBlock
							{
								FontSize = 48,
								HorizontalAlignment = HorizontalAlignment.Center,
								VerticalAlignment = VerticalAlignment.Center,
								Text = SR.GetString("icon_file_zip2"),
								Foreground = (Brush)bc.ConvertFromString("#FFA000"),
								Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
								IsHitTestVisible = false
							};
							TextBlock dirPic = new TextBlock
							{
								FontSize = 48,
								HorizontalAlignment = HorizontalAlignment.Center,
								VerticalAlignment = VerticalAlignment.Center,
								Text = SR.GetString("icon_file_zip3"),
								Foreground = (Brush)bc.ConvertFromString("#FFFFFF"),
								Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
								IsHitTestVisible = false
							};
							thumbnailFolder.Children.Add(dirBack);
							thumbnailFolder.Children.Add(dirForward1);
							thumbnailFolder.Children.Add(dirPic);
						}

						// Folders and archives show their layered glyphs with no background. Other
						// files show grayIcon on a circle coloured by file type; the 48×48 size
						// with a corner radius of 24 makes it round.
						thumbnailPic = new Border
						{
							HorizontalAlignment = HorizontalAlignment.Center,
							VerticalAlignment = VerticalAlignment.Center,
							Opacity = 0.54,
							Width = 48,
							Height = 48,
							Child = isDir | isZip ? thumbnailFolder : (FrameworkElement)grayIcon,
							Background = isDir | isZip ? (Brush)bc.ConvertFromString("Transparent") : (Brush)bc.ConvertFromString(GetThumbnailColor(firstFilePath)),
							CornerRadius = new CornerRadius(24),
							IsHitTestVisible = false,
							Margin = new Thickness(4, 0, 0, 0)

						};
						//生成拖出文件夹样式
						DragTipTxt txt = new DragTipTxt
						{
							Margin = new Thickness(-4, -10, 0, 0),
							IsHitTestVisible = false
						};
						// Icon layout: a 52 px column holds the 48 px icon with its 4 px left
						// margin. The 152 px column and 32 px second row hold the tip text, below
						// and to the right of the icon.
						_dragAdornerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(52, GridUnitType.Pixel) });
						_dragAdornerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(152, GridUnitType.Pixel), });
						_dragAdornerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48, GridUnitType.Pixel) });
						_dragAdornerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32, GridUnitType.Pixel) });
						_dragAdornerGrid.Children.Add(thumbnailPic);
						_dragAdornerGrid.Children.Add(overCountTxtBdr);
						_dragAdornerGrid.Children.Add(txt);
						Grid.SetRow(thumbnailPic, 0);
						Grid.SetRow(overCountTxtBdr, 0);
						Grid.SetColumn(thumbnailPic, 0);
						Grid.SetColumn(overCountTxtBdr, 0);
						Grid.SetRow(txt, 1);
						Grid.SetColumn(txt, 1);
					}
					else
					{
						// In picture mode the badge is the child of the picture border, so this
						// margin keeps it 4 px inside the bottom-right corner.
						overCountTxtBdr.Margin = new Thickness(0, 0, 4, 4);
						//生成推出图片样式
						thumbnailPic = new Border
						{
							Width = 207,
							Height = 123,
							Background = new ImageBrush(pic)
							{
								Opacity = 0.54,
								Stretch = Stretch.UniformToFill,
							},
							Child = overCountTxtBdr,
							IsHitTestVisible = false
						};
						DragTipTxt txt = new DragTipTxt
						{
							IsHitTestVisible = false
						};
						// Picture layout: 207 px matches the reduced image width. The 127 px row
						// leaves 4 px below the 123 px image.
						_dragAdornerGrid.ColumnDefinitions.Add(new ColumnDefinition
						{
							Width = new GridLength(207, GridUnitType.Pixel)
						});
						_dragAdornerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(152, GridUnitType.Pixel), });
						_dragAdornerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(127, GridUnitType.Pixel) });
						_dragAdornerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32, GridUnitType.Pixel) });
						_dragAdornerGrid.Children.Add(thumbnailPic);
						_dragAdornerGrid.Children.Add(txt);
						Grid.SetRow(thumbnailPic, 0);
						Grid.SetColumn(thumbnailPic, 0);
						Grid.SetRow(txt, 1);
						Grid.SetColumn(txt, 1);

					}

				}
				// dragTip is the visual shown by DragDropAdorner. It is filled with the grid
				// before the adorner is added to the layer.
				dragTip.Children.Clear();
				dragTip.Children.Add(_dragAdornerGrid);
				//移动光标
				adorner = new DragDropAdorner(dragTip, null);
				AdornerLayer.Add(adorner);
			}
			//拖出从CefsharpView第一次结束进入，行为方式与FilesList之间的拖拽一致
			if (isDownOnFiles && adorner == null)
			{
				// For a drag that started in this list, _dragAdornerGrid is not rebuilt here; its
				// existing content is attached again.
				dragTip.Children.Clear();
				dragTip.Children.Add(_dragAdornerGrid);
				//移动光标
				adorner = new DragDropAdorner(dragTip, null);
				AdornerLayer.Add(adorner);
			}
		}

		/// <summary>
		/// 拖拽离开item时虚化框启动
		/// </summary>
		private void File_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
		    if (parentControl == null)
		    {
		        return;
		    }
			// Called repeatedly on the drag source, this refreshes the adorner so the preview
			// follows the pointer.
			AdornerLayer.Update();
		}

		/// <summary>
		/// 离开拖拽目标时虚化效果消除
		/// </summary>
		private void File_DragLeave(object sender, DragEventArgs e)
		{
		    if (parentControl == null)
		    {
		        return;
		    }
			FrameworkElement s = sender as FrameworkElement;
			if (s.DataContext is CloudFileModel)
			{
				(s.DataContext as CloudFileModel).IsHover = false;
			}
			// The adorner is kept and only refreshed, because the drag may still enter another
			// item.
			AdornerLayer.Update();
		}

		/// <summary>
		/// 拖拽过程中绘制虚化
		/// </summary>
		private void File_DragOver(object sender, DragEventArgs e)
		{
		    if (parentControl == null)
		    {
		        return;
		    }
			// Unlike DragEnter, this check covers only the search filter and not the board state.
			if (!isDownOnFiles && !string.IsNullOrEmpty(txtSearch.Text))
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return;
			}
			AdornerLayer.Update();
		}

		/// <summary>
		/// 拖入文件夹检测是否需要下载
		/// </summary>
		private void WatchManager_FileMoved(object sender, WatchEventArgs e)
		{
		    if (parentControl == null)
		    {
		        return;
		    }
			// files collects only the items that must still be downloaded. Local files are copied
			// directly and never added.
			List<CloudFileModel> files = new List<CloudFileModel>();
			if (e.Param is CloudFileModel)
			{
				//一个文件夹或者文件
				CloudFileModel r = e.Param as CloudFileModel;
				// e.PastPath is the drop folder, with doubled backslashes collapsed. For example,
				// D:\\Docs with r.Name "a.pdf" gives tarP D:\Docs\a.pdf and the marker
				// D:\Docs\a.utmp.
				string tarP = Path.Combine(e.PastPath.Replace("\\\\", "\\"), r.Name);
				//此外需要推送到本地缓存的转存记录，作为是否需要复制文件的判断[本地记录+58s]
				if (!r.IsDir)
				{
					//推送至临时文件夹等待覆盖
					FileUtil.CreateFile(Path.ChangeExtension(tarP, ".utmp"));
				}
				//如果在ui拖拽需要复制，则覆盖文件（如果是文件夹）或加入列表（如果是文件）
				if (File.Exists(r.ActualPath))
				{
					// A file that already exists locally is copied over the target, with
					// overwrite, and its .utmp marker is then removed.
					FileUtil.CopyFile(r.ActualPath, tarP, true);
					//覆盖完毕，删除临时文件夹内文件
					FileUtil.DeleteFile(Path.ChangeExtension(tarP, ".utmp"), true);
					// This early return skips the download, the directory refresh, the checkbox
					// update, the event report and the hover reset.
					return;
				}
				else if (Directory.Exists(r.ActualPath))
				{
					// For a folder the target directory is created first, and the folder is still
					// queued so its contents are fetched to CopyToLocalPath.
					FileUtil.CreateDirectory(tarP);
					r.CopyToLocalPath = tarP;
					files.Add(r);

				}
				else
				{
					//添加到下载
					files.Add(r);
					// An item with no local copy is downloaded into tarP by way of
					// CopyToLocalPath.
					r.CopyToLocalPath = tarP;
				}

				//开始下载
				DownloadContent(files, false);
				// For a single item the refresh targets tarP itself; the list branch below
				// refreshes the drop folder instead.
				FileUtil.ReflushDirectory(tarP);
                CbSelectFile_Checked(null, null);
                GernerMethod.SendDotModel(DotOperaType.EVENT_CASELOCAL_3116, OperaFileType.FILE_FILE);
				r.IsHover = false;
			}
			else if (e.Param is List<CloudFileModel>)
			{
				//多文件夹或者文件操作
				List<CloudFileModel> rs = e.Param as List<CloudFileModel>;
				string saveD = e.PastPath.Replace("\\\\", "\\");
				// Each item follows the same copy-or-queue rules as the single case. A local copy
				// does not end the loop, and the download is started once for all queued items.
				rs.ForEach(s =>
				{
					//单一文件或文件夹操作
					string tarP = Path.Combine(saveD, s.Name);
					//此外需要推送到本地缓存的转存记录，作为是否需要复制文件的判断[本地记录+58s]
					if (!s.IsDir)
					{
						//推送至临时文件夹等待覆盖
						FileUtil.CreateFile(Path.ChangeExtension(tarP, ".utmp"));
					}
					//如果在ui拖拽需要复制，则覆盖文件（如果是文件夹）或加入列表（如果是文件）
					if (File.Exists(s.ActualPath))
					{
						FileUtil.CopyFile(s.ActualPath, tarP, true);
						//覆盖完毕，删除临时文件夹内文件
						FileUtil.DeleteFile(Path.ChangeExtension(tarP, ".utmp"), true);
					}
					else if (Directory.Exists(s.ActualPath))
					{
						FileUtil.CreateDirectory(tarP);
						s.CopyToLocalPath = tarP;
						files.Add(s);

					}
					else
					{
						//添加到下载
						files.Add(s);
						s.CopyToLocalPath = tarP;
					}
					s.IsHover = false;
				});

				//开始下载
				DownloadContent(files, false);
				FileUtil.ReflushDirectory(saveD);
                CbSelectFile_Checked(null, null);
                GernerMethod.SendDotModel(DotOperaType.EVENT_CASELOCAL_3116, OperaFileType.FILE_FILE);
			}
		}

		/// <summary>
		/// 检测鼠标移动，保持动画进行
		/// </summary>
		private void Mh_MouseMoveEvent(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		    if (parentControl == null)
		    {
		        return;
		    }
			// This only applies to drags from outside the list. The hook reports screen
			// coordinates, so the control's bounds are converted to screen space before the hit
			// test.
			if (!isDownOnFiles && AdornerLayer != null)
			{
				Point p = new Point(e.Location.X, e.Location.Y);
				try
				{
					// The top-left and bottom-right corners give the screen rectangle of the
					// control: its width is pr.X − pf.X and its height is pr.Y − pf.Y.
					Point pf = this.PointToScreen(new Point(0, 0));
					Point pr = this.PointToScreen(new Point(this.RenderSize.Width, this.RenderSize.Height));
					if (PointUtil.IsPointInArea(p, pf, pr.X - pf.X, pr.Y - pf.Y))
					{
						AdornerLayer.Update();
						" AdornerLayer.Update();".WriteToConsoleLine();
					}
					else
					{
						//如果拖入Cefsharp任意位置，之后离开，则松开了鼠标，启用下面过程来开始恢复。
						if (adorner != null)
						{
							// With the pointer outside the control while a preview is shown, the
							// drag is treated as ended and the shared mouse-up reset runs.
							ListFiles_MouseLeftButtonUp(null, null);
						}
					}
				}
				catch (InvalidOperationException)
				{

				}
			}
		}
		#endregion
		#region 拖出流程
		private void FilePreviewMouseDown(object sender, RoutedEventArgs e)
		{
		    if (parentControl == null)
		    {
		        return;
		    }
			//点击到滚动条时不触发Drag事件
			if (e.Source != null && e.OriginalSource is FrameworkElement)
			{
				//对于checkbox点击时禁止
				if (e.OriginalSource is Grid && ((Grid)e.OriginalSource).TemplatedParent is CheckBox)
				{
					return;
				}
				if (e.OriginalSource is Border && ((Border)e.OriginalSource).TemplatedParent is CheckBox)
				{
					return;
				}
				if (e.OriginalSource is CheckBox)
				{
					return;
				}
				//如果单击到图标或者文字
				if (((FrameworkElement)e.OriginalSource).DataContext is CloudFileModel)
				{
					CloudFileModel cm = ((FrameworkElement)e.OriginalSource).DataContext as CloudFileModel;
					//保存当前选择对象
					FilePreviewMouseOrTouchDownDragReady(cm);
					//初始的ui设置操作移交版本器
					FilePreviewMouseOrTouchDownDragReadyEnd(cm);
				}
				else
				{
					FilePreviewMouseOrTouchDownNotDrag();
				}
			}
		}
		private void DragLocalFile(CloudFileModel model)
		{
			// The item exists locally, so its real path goes into FileDrop with Copy, and the
			// target copies the actual file.
			string[] localfile = new string[1] { model.ActualPath };
			DragDropEffects dragDrop = DragDropEffects.Copy;
			if (adorner == null)
			{
				//创建临时layer和adorner且创建dragStylll
				dragTip.Children.Clear();
				dragTip.Children.Add(_dragAdornerGrid);
				//移动光标
				adorner = new DragDropAdorner(dragTip, null);
				AdornerLayer.Add(adorner);
			}

			DataObject dataObject = new DataObject(listView);
			dataObject.SetData(DataFormats.FileDrop, localfile);
			dataObject.SetData("CloudFileModel", model);
			GetDropCloudModel();
			// DoDragDrop blocks until the drop completes or is cancelled. The lines after it reset
			// the hover state, the adorner and distance.
			DragDrop.DoDragDrop(listView, dataObject, dragDrop);
			//还原鼠标状态
			model.IsHover = false;
			ListFiles_MouseLeftButtonUp(null, null);
			distance = 0;
		}

		private void DragCloudFile(CloudFileModel model)
		{
			// Cloud items have no local file, so an empty placeholder file in the temp\ folder
			// under the system temp path is offered instead.
			string[] emptyfile = new string[1];
			DragDropEffects dragDrop = DragDropEffects.Move | DragDropEffects.Link;
			string emptyFilePath = System.IO.Path.GetTempPath() + "temp\\" + Constants.DownTempFileName;
			FileUtil.CreateFile(emptyFilePath);
			emptyfile[0] = emptyFilePath;

			if (adorner == null)
			{
				//创建临时layer和adorner且创建dragStylll
				dragTip.Children.Clear();
				dragTip.Children.Add(_dragAdornerGrid);
				//移动光标
				adorner = new DragDropAdorner(dragTip, null);
				AdornerLayer.Add(adorner);
			}

			DataObject dataObject = new DataObject(listView);
			dataObject.SetData(DataFormats.FileDrop, emptyfile);
			dataObject.SetData("CloudFileModel", model);
			// The Param shapes that WatchManager_FileMoved handles, a single model or a list,
			// match what is passed to WatchPasteLog here.
			List<CloudFileModel> cs = GetDropCloudModel();
			if (cs.Count > 1)
			{
				//多文件写入日志
				dataObject.SetData("SelectedList", cs);
				// The label joins the first name with the count; for example "a.txt" with 3
				// selected items gives "a.txt等3个文件".
				WatchManager.WatchPasteLog(emptyFilePath, model.Name + "等" + cs.Count.ToString() + "个文件", cs);
			}
			else
			{
				//单文件写入前台日志

				WatchManager.WatchPasteLog(emptyFilePath, model.Name, model);
			}
			DragDrop.DoDragDrop(listView, dataObject, dragDrop);
			//还原鼠标状态
			model.IsHover = false;
			ListFiles_MouseLeftButtonUp(null, null);
			distance = 0;
		}

		/// <summary>
		/// 重置拖拽item状态
		/// </summary>
		private void ResetItemisDroping()
		{
			// The items are reset only when the list is bound to a CloudFileModels collection; any
			// other DataContext leaves them unchanged.
			if (listView.DataContext != null && listView.DataContext is CloudFileModels)
			{
				//重置lv的选择拖拽状态
				foreach (CloudFileModel s in ((CloudFileModels)listView.DataContext).CloudFileContents)
				{
					s.IsDroping = false;
				}
			}
		}
		/// <summary>
		/// 搜集拖拽中的model
		/// </summary>
		private List<CloudFileModel> GetDropCloudModel()
		{
			// ToList takes a snapshot of the global collection's dragging models, so later changes
			// to that collection do not affect the returned list.
			return CloudGlobal.Instance.CloudFileModels.GetDropingModel.ToList();
		}
		private void PreviewDoDrag(CloudFileModel model)
		{
		    if (model == null)
		    {
		        return;
		    }
			// The local drag is used only for one synced file. For example, two selected synced
			// files give Count 2, and any folder also goes through DragCloudFile.
			if (model.HasSync == HasSync.Normal && !model.IsDir && GetDropCloudModel().Count == 1)
			{
				DragLocalFile(model);
			}
			else
			{
				DragCloudFile(model);
			}
		}
		#endregion
	}
}
