/*
 * Reconciles the in-memory cloud file list with the local SQLite store and the files on disk,
 * deciding for each item whether it is queued for upload, moved on disk to follow a cloud rename,
 * queued for download, or marked synced or cloud-only. It also applies a finished multi-item move
 * on the UI dispatcher, giving each item its new parent, name and on-disk location, and filters
 * the current folder by file type and search text into ShowFileModels. A timer started by
 * InitTimer fires every 10 seconds and, unless a drag is in progress, refreshes the models and the
 * UI on separate threads. DeleteSplData removes store rows, and their local files, whose Id is no
 * longer present in AllModels.
 */
using log4net;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.Cloud.UIControl
{
	public partial class FileListContent : UserControl, IComponentConnector
	{
		/// <summary>
		/// Walks CloudGlobal.Instance.CloudFileModels once, treating unsaved or uploading items
		/// separately from items already known to the cloud, and writes each known item's status
		/// back to the store.
		/// </summary>
		private void UpdateLoaclData(CloudFileModel parentModel)
		{
			try
			{
				log.Debug("Cloud UpdateLoaclData Begin");
				foreach (CloudFileModel cloudFileModel in CloudGlobal.Instance.CloudFileModels)
				{
					// Id 0 or an upload state marks a local item not yet on the server; it is
					// queued once per Id and only after its local copy succeeded.
					if (cloudFileModel.Id == 0L || cloudFileModel.HasSync == HasSync.UpLoad || cloudFileModel.HasSync == HasSync.UpLoading)
					{
						if (!CloudGlobal.Instance.UploadListModels.Exists((CloudFileModel s) => cloudFileModel.Id == s.Id) && cloudFileModel.IsCopySuccess)
						{
							CloudGlobal.Instance.UploadListModels.Add(cloudFileModel);
						}
					}
					else
					{
						cloudFileModel.ParentModel = parentModel;
						// No row for this cloud Id means the item is seen for the first time, so a
						// row is inserted and read back to obtain the LocalId the store assigned.
						SQLite.Model.CloudFileModel storedModel = CloudGlobal.Bll.Find("Id", cloudFileModel.Id);
						if (storedModel == null)
						{
							if (cloudFileModel.IsDir)
							{
								cloudFileModel.HasSync = HasSync.Normal;
							}
							CloudGlobal.Bll.Add(cloudFileModel.ToSqlitModel());
							cloudFileModel.LocalId = CloudGlobal.Bll.Find("Id", cloudFileModel.Id).LocalId;
						}
						else
						{
							cloudFileModel.LocalId = storedModel.LocalId;
							// A differing path means the item was renamed or moved in the cloud,
							// so the local copy is relocated to the new path.
							if (cloudFileModel.ActualPath != storedModel.ActualPath)
							{
								string oldPath = storedModel.ActualPath;
								log.Info(string.Format("云端文件重命名/移动：{0}, 本地文件名：{1}", cloudFileModel.ActualPath, storedModel.ActualPath));
								if (storedModel.IsDir && Directory.Exists(oldPath))
								{
									MoveUpdateDir(oldPath, cloudFileModel.ActualPath);
									FileUtil.DelectDir(oldPath, false);
									// Pending uploads that sat directly in the old folder are
									// re-parented to the renamed folder model.
									foreach (CloudFileModel uploadModel in from u in CloudGlobal.Instance.UploadListModels
																			   where u.HasSync == HasSync.UpLoad || u.HasSync == HasSync.UpLoading
																			   select u)
									{
										if (Path.GetDirectoryName(uploadModel.ActualPath).Equals(oldPath))
										{
											uploadModel.ParentModel = cloudFileModel;
										}
									}
									(from a in CloudGlobal.Bll.All()
									 where a.ActualPath == oldPath || a.ActualPath.StartsWith(oldPath + "\\", StringComparison.Ordinal)
									 select a).ToList().ForEach(delegate (SQLite.Model.CloudFileModel f)
									 {
										// The old path is replaced as the leading part of each
										// stored path, so every row under the moved folder is
										// re-rooted; e.g. "D:\a\x" moved to "D:\b\x" turns
										// "D:\a\x\f.txt" into "D:\b\x\f.txt".
										f.ActualPath = cloudFileModel.ActualPath + f.ActualPath.Substring(oldPath.Length);
										CloudGlobal.Bll.UpdateActualPath(f.Id, f.ActualPath);
									});
								}
								else if (cloudFileModel.Md5 == storedModel.Md5 && File.Exists(oldPath) && !File.Exists(cloudFileModel.ActualPath) && cloudFileModel.HasSync != HasSync.DownLoad && cloudFileModel.HasSync != HasSync.DownLoading)
								{
									FileUtil.CreateDirectory(Path.GetDirectoryName(cloudFileModel.ActualPath));
									File.Move(oldPath, cloudFileModel.ActualPath);
								}
							}
							// Changed content makes the local copy stale: it is deleted, the sync
							// count reset and the item queued for download, with Contains
							// preventing a second queue entry.
							if (cloudFileModel.Md5 != storedModel.Md5)
							{
								FileUtil.DeleteFile(storedModel.ActualPath, true);
								cloudFileModel.SyncCount = 0;
								cloudFileModel.HasSync = HasSync.DownLoad;
								if (!downLoadFiles.Contains(cloudFileModel))
								{
									downLoadFiles.Add(cloudFileModel);
								}
							}
							// An empty local file whose cloud size is not zero, e.g. 0 bytes on
							// disk against a FileSize of 2048, is deleted and requeued for
							// download.
							if (File.Exists(cloudFileModel.ActualPath) && cloudFileModel.HasSync != HasSync.DownLoad && cloudFileModel.HasSync != HasSync.DownLoading && new FileInfo(cloudFileModel.ActualPath).Length <= 0L && cloudFileModel.FileSize != 0L)
							{
								FileUtil.DeleteFile(storedModel.ActualPath, true);
								cloudFileModel.SyncCount = 0;
								cloudFileModel.HasSync = HasSync.DownLoad;
								downLoadFiles.Add(cloudFileModel);
							}
							// The status checks below run in order and later ones overwrite
							// earlier ones; each of the last two leaves DownLoad and DownLoading
							// untouched.
							if (cloudFileModel.IsDir)
							{
								cloudFileModel.HasSync = HasSync.Normal;
							}
							if (File.Exists(cloudFileModel.ActualPath) && cloudFileModel.Md5 == storedModel.Md5 && cloudFileModel.HasSync != HasSync.DownLoad && cloudFileModel.HasSync != HasSync.DownLoading)
							{
								cloudFileModel.HasSync = HasSync.Normal;
							}
							if (!File.Exists(cloudFileModel.ActualPath) && cloudFileModel.HasSync != HasSync.DownLoad && cloudFileModel.HasSync != HasSync.DownLoading)
							{
								cloudFileModel.HasSync = HasSync.Cloud;
							}
							// The store row is written only when IsFileInUse reports false;
							// otherwise the row keeps its previous values until a later pass.
							if (!IsFileInUse(cloudFileModel))
							{
								CloudGlobal.Bll.UpdateById(cloudFileModel.ToSqlitModel());
							}
						}
					}
				}
				log.Debug("Cloud UpdateLoaclData End");
			}
			catch (Exception ex)
			{
				// An exception ends the whole pass, leaving the remaining items unprocessed until
				// the next call.
				log.Error("UpdateLoaclData: " + ex.ToString());
			}
		}

		/// <summary>
		/// Merges dirPath into newDirPath: a missing target gets a plain Directory.Move, while for
		/// an existing target each file is moved in, replacing any file of the same name, and each
		/// subfolder is merged recursively. After a merge the source may still hold empty folders,
		/// which callers delete.
		/// </summary>
		internal static void MoveUpdateDir(string dirPath, string newDirPath)
		{
			if (Directory.Exists(newDirPath))
			{
				List<string> files = new List<string>(Directory.GetFiles(dirPath));
				files.ForEach(delegate (string c)
				{
					string newFilePath = Path.Combine(newDirPath, Path.GetFileName(c));
					if (File.Exists(newFilePath))
					{
						File.Delete(newFilePath);
					}
					File.Move(c, newFilePath);
				});
				List<string> subDirs = new List<string>(Directory.GetDirectories(dirPath));
				subDirs.ForEach(delegate (string c)
				{
					string newSubDirPath = Path.Combine(newDirPath, Path.GetFileName(c));
					MoveUpdateDir(c, newSubDirPath);
				});
			}
			else
			{
				Directory.Move(dirPath, newDirPath);
			}
		}

		/// <summary>
		/// Hides the selection rectangle and clears its size and start point so the next mouse
		/// press begins a fresh selection.
		/// </summary>
		private void ResetRect()
		{
			rectSelect.Visibility = Visibility.Hidden;
			isFirstDown = true;
			rectSelect.Height = 0.0;
			rectSelect.Width = 0.0;
			startPos = default(Point);
		}

		/// <summary>
		/// Runs after the server move task; status is an object array with the selected models at
		/// index 0 and the target folder model at index 1. The body is posted to the application
		/// dispatcher because it changes bound collections and shows dialogs.
		/// </summary>
		private void MulitMoveToEnd(Task<ResultBase<string>> obj, object status)
		{
			System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
			System.Threading.SynchronizationContext.Current.Post(pl =>
			{
				ResultBase<string> result = obj.Result;
				CloudFileModel moveParentModel = ((object[])status)[1] as CloudFileModel;
				List<CloudFileModel> selectList = ((object[])status)[0] as List<CloudFileModel>;
				if (result.Success)
				{
					try
					{
						GernerMethod.SendDotModel(DotOperaType.OperationBaseWebFile, new object[]
						{
							OperaFileType.Base
						});
						selectList.ForEach(delegate (CloudFileModel f)
						{
							CloudGlobal.Instance.CloudFileModels.Remove(f);
							string newName = f.Name;
							// When the target folder already holds an item of that name,
							// DataLayer.GetName is asked for another name from the folder's
							// current contents; for files the extension is removed first and
							// appended again afterwards.
							if (CloudGlobal.Instance.AllModels.ToList<CloudFileModel>().Exists((CloudFileModel e) => e.Name == f.Name && e.ParentId == moveParentModel.Id))
							{
								List<CloudFileModel> currentDirFiles = (from w in CloudGlobal.Instance.AllModels.ToList()
																		where w.ParentId == moveParentModel.Id
																		select w).ToList<CloudFileModel>();
								if (f.IsDir)
								{
									newName = DataLayer.GetName(f.Name, Path.GetExtension(f.Name), currentDirFiles, 2, true, "");
								}
								else
								{
									newName = DataLayer.GetName(Path.GetFileNameWithoutExtension(f.Name), Path.GetExtension(f.Name), currentDirFiles, 2, false, "") + Path.GetExtension(f.Name);
								}
							}
							string newPath = moveParentModel.ActualPath + "\\" + newName;
							// An item whose path equals the target folder's own path gets no
							// changes on disk or in its model.
							if (f.ActualPath != moveParentModel.ActualPath)
							{
								if (!Directory.Exists(moveParentModel.ActualPath))
								{
									FileUtil.CreateDirectory(moveParentModel.ActualPath);
								}
								if (f.IsDir && Directory.Exists(f.ActualPath))
								{
									DirectoryInfo directoryInfo = new DirectoryInfo(f.ActualPath + "\\");
									// If a folder of the new name already exists the contents are
									// merged into it; the source folder is then removed.
									if (!Directory.Exists(newPath))
									{
										directoryInfo.MoveTo(newPath);
									}
									else
									{
										MoveUpdateDir(f.ActualPath, newPath);
									}
									FileUtil.DelectDir(f.ActualPath, true);
								}
								else if (File.Exists(f.ActualPath) && f.HasSync != HasSync.DownLoad)
								{
									FileUtil.MoveFile(f.ActualPath, newPath);
								}
								f.ParentId = moveParentModel.Id;
								f.ParentModel = moveParentModel;
								f.Name = newName;
								f.LastModifiedDate = BasicUtil.ConvertDateTimeToLong(System.DateTime.Now);
								// The entry with the same Id in AllModels receives the same
								// parent, name and date so that both lists agree.
								CloudFileModel cloudFileModel = CloudGlobal.Instance.AllModels.Find((CloudFileModel a) => a.Id == f.Id);
								if (cloudFileModel != null)
								{
									cloudFileModel.ParentId = moveParentModel.Id;
									cloudFileModel.ParentModel = moveParentModel;
									cloudFileModel.Name = f.Name;
									cloudFileModel.LastModifiedDate = f.LastModifiedDate;
								}
							}
						});
						ReflesUI();
						CbSelectFile_Checked(null, null);
					}
					catch (Exception ex)
					{
						log.Error("FileListCOntentDrop_MulitMoveToEnd: " + ex.ToString());
						MateMessageBox.Show(new MsgInfo
						{
							FirstMsg = SR.GetString("文件正在使用，请关闭该文件并重试。"),
							Owner = TreeHelper.TryFindParent<DockPanel>(this),
							BtnType = MessageBoxButton.OK,
							BIcon = MessageBoxImage.None,
							OkContent = "我知道了"
						});
					}
				}
				else
				{
					MateMessageBox.Show(result.Message, "", MessageBoxButton.OK);
				}
			}, null);
		}

		/// <summary>
		/// Index 0 shows every item; any other index shows items whose FileType equals it or is 0.
		/// Both cases also require the name to contain the search text, a case-sensitive match,
		/// unless the search box is missing or empty.
		/// </summary>
		public void ShowFileType(int index)
		{
			try
			{
				if (index == 0)
				{
					CloudGlobal.Instance.CloudFileModels.ToList().ForEach(delegate (CloudFileModel f)
					{
						if (txtSearch == null || f.Name.Contains(txtSearch.Text) || string.IsNullOrEmpty(txtSearch.Text))
						{
							f.IsVisibility = true;
						}
						else
						{
							f.IsVisibility = false;
						}
					});
				}
				else
				{
					CloudGlobal.Instance.CloudFileModels.ToList().ForEach(delegate (CloudFileModel m)
					{
						if (((int)m.FileType == index || m.FileType == 0) && (txtSearch == null || m.Name.Contains(txtSearch.Text) || string.IsNullOrEmpty(txtSearch.Text)))
						{
							m.IsVisibility = true;
						}
						else
						{
							m.IsVisibility = false;
						}
					});
				}
			}
			finally
			{
				// The finally block updates the result count and the empty-state placeholder and
				// rebuilds ShowFileModels even when the filtering threw.
				if (txtSearch != null && !string.IsNullOrEmpty(txtSearch.Text))
				{
					tbSearch.Text = CloudGlobal.Instance.CloudFileModels.Where((CloudFileModel w) => w.IsVisibility).Count().ToString() + "个结果";
				}
				if (CloudGlobal.Instance.CloudFileModels.Count > 0)
				{
					if (CloudGlobal.Instance.CloudFileModels.Where((CloudFileModel w) => w.IsVisibility).Count() <= 0)
					{
						gridEmpty.Visibility = Visibility.Visible;
						labelEmpty.Content = "没有匹配的文件";
					}
					else
					{
						gridEmpty.Visibility = Visibility.Hidden;
						labelEmpty.Content = ((txtSearch != null && !string.IsNullOrEmpty(txtSearch.Text)) ? "暂无搜索结果" : SR.GetString("Add Resources"));
					}
				}
				else
				{
					if (txtSearch != null && !string.IsNullOrEmpty(txtSearch.Text))
					{
						gridEmpty.Visibility = Visibility.Visible;
						gridTool.Visibility = Visibility.Hidden;
					}
					labelEmpty.Content = ((txtSearch != null && !string.IsNullOrEmpty(txtSearch.Text)) ? "暂无搜索结果" : SR.GetString("Add Resources"));
				}
				ShowVisibilityFile();
			}
		}

		/// <summary>
		/// Clears ShowFileModels and refills it with the visible items, in the order they have in
		/// CloudFileModels.
		/// </summary>
		private static void ShowVisibilityFile()
		{
			IEnumerable<CloudFileModel> visibleModels = from w in CloudGlobal.Instance.CloudFileModels where w.IsVisibility select w;
			CloudGlobal.Instance.ShowFileModels.Clear();
			foreach (CloudFileModel item in visibleModels)
			{
				CloudGlobal.Instance.ShowFileModels.Add(item);
			}
		}

		public void InitTimer()
		{
			if (TimerData == null)
			{
				// The timer is created only once with a 10000 ms interval; later calls just start
				// it again.
				TimerData = BasicUtil.SetTimers(new System.Action(TimerTick), 10000L, true);
			}
			TimerData.Start();
		}

		private void TimerTick()
		{
			log.Debug("Cloud Timer Begin");
			// While a drag is in progress the whole tick is skipped, so no refresh happens until
			// the next tick.
			if (CloudGlobal.Instance.CloudFileModels.IsDroping)
			{
				log.Info("因为正在拖动，所以定时刷新任务暂停");
			}
			else
			{
				// Both actions run on their own threads, so nothing orders the UI refresh after
				// the model reload.
				BasicUtil.SetThreads(new System.Action(GetAllModel), null);
				BasicUtil.SetThreads(new System.Action(ReflesUI), null);
			}
		}

		/// <summary>
		/// Being async void, the caller cannot await this or observe exceptions thrown by
		/// AsyncGetAllMedel.
		/// </summary>
		public async void GetAllModel()
		{
			log.Debug("Cloud GetAllModel() Begin:");
			await AsyncGetAllMedel(true);
			log.Debug("Cloud GetAllModel() End:");
		}

		public void DeleteSplData()
		{
			try
			{
				// Iterating a clone of the rows lets rows be deleted from the store during the
				// loop.
				List<SQLite.Model.CloudFileModel> clone = CloudGlobal.Bll.All().Clone<SQLite.Model.CloudFileModel>();
				foreach (SQLite.Model.CloudFileModel cloudFileModel in clone)
				{
					// A row whose Id is absent from AllModels no longer exists in the cloud, so
					// the row is deleted, along with any file or folder at its path.
					if (!CloudGlobal.Instance.AllModels.ToList<CloudFileModel>().Exists((CloudFileModel e) => e.Id == cloudFileModel.Id))
					{
						CloudGlobal.Bll.Delete(cloudFileModel.Id);
						if (Directory.Exists(cloudFileModel.ActualPath) || File.Exists(cloudFileModel.ActualPath))
						{
							log.Debug("删除云端未存在的文件! " + cloudFileModel.ActualPath);
							FileUtil.DeleteFile(cloudFileModel.ActualPath, true);
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.Error("DeleteSplData Error:" + ex.ToString());
			}
		}
	}
}
