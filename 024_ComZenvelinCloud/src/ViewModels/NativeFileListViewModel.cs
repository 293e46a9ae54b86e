/*
 * Lists the direct entries of one local folder as NativeFileModel items for a bound WPF list, then
 * fills in thumbnail images for them in the background. Init scans the folder, drops hidden
 * entries and file extensions that are not allowed, sorts the rest newest first, and starts a
 * timer pass that creates or reuses PNG thumbnails for PowerPoint and image files. Paths whose
 * thumbnail failed go into a shared list so later passes skip them. Uninit stops the timer and
 * stores that list in GlobalConfig, and the next Init reads it back, so calls should come in
 * Init/Uninit pairs so only one timer runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

using log4net;
using Newtonsoft.Json;
using RG.WPF.Toolkit;


using Com.Zenvelin.Component;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.UIControl;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Plugin;
using static Com.Zenvelin.Utils.ControlsTool;
using Com.Zenvelin.Cloud.ThumbsUtils;
using Com.Zenvelin.Utils;

using ImageUtil = Com.Zenvelin.Utils.ImageUtil;

namespace Com.Zenvelin.Cloud.ViewModels
{
    /// <summary>
    /// 本地文件列表
    /// </summary>
    public class NativeFileListViewModel : NotifyObject
    {
        #region 成员变量

        /// <summary>
        /// Logger named after this class, used for scan and thumbnail errors.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Backing list for the view; it is created on the first read of NativeFileListModel, so
        /// callers never get null.
        /// </summary>
        private ObservableCollection<NativeFileModel> nativeFileListModel;
        private bool isEnterSpecilWord;

        /// <summary>
        /// 选择个数
        /// </summary>
        private string selectNum;

        /// <summary>
        /// 拖动的个数（用来判断单选或者多选）
        /// </summary>
        private int _dropingNum;
        /// <summary>
        /// 拖动到的目标对象
        /// </summary>
        private NativeFileModel _dropChooseModel;
        /// <summary>
        /// 上传的文件个数
        /// </summary>
        private int uploadSuccessCount;

        /// <summary>
        /// 设置当前用户作业最大限制
        /// </summary>
        private int uploadCount;
        /// <summary>
        /// Text typed for searching; each assignment asks the attached control to filter again.
        /// </summary>
        private string searchString;
        /// <summary>
        /// Timer that runs one thumbnail pass over the current list; Init replaces it and Uninit
        /// stops and disposes it.
        /// </summary>
        private System.Timers.Timer loadLocalThumbThread;
        /// <summary>
        /// Name and path of the folder last loaded. Both start empty, so the first Init with a real
        /// folder always scans, and a repeated Init with the same pair returns early.
        /// </summary>
        private string bootPathName = "";
        private string bootPath = "";

        /// <summary>
        /// Actual paths whose thumbnail generation failed. TryToCreatLocalThumb checks this list
        /// first and adds to it, and it is saved and restored under the "ErrorThumbFiles" key in
        /// GlobalConfig.
        /// </summary>
        private List<string> errorThumbFiles = new List<string>();
        #endregion

        #region 属性
        public ObservableCollection<NativeFileModel> NativeFileListModel
        {
            get
            {
                #region if
                if (nativeFileListModel == null)
                {
                    nativeFileListModel = new ObservableCollection<NativeFileModel>();
                }
                #endregion

                return nativeFileListModel;
            }

            // The change notification is raised even when the same collection is assigned again,
            // so bindings re-read the list after in-place edits too.
            set
            {
                #region if
                if (nativeFileListModel != value)
                {
                    nativeFileListModel = value;
                }
                #endregion

                RaisePropertyChanged("NativeFileListModel");
            }
        }
        public bool IsEnterSpecilWord
        {
            get
            {
                return isEnterSpecilWord;
            }

            set
            {
                isEnterSpecilWord = value;

                RaisePropertyChanged("IsEnterSpecilWord");
            }
        }

        /// <summary>
        /// 选取个数
        /// </summary>
        public string SelectNum
        {
            get
            {
                return selectNum;
            }

            set
            {
                selectNum = value;
                RaisePropertyChanged("SelectNum");
            }
        }

        /// <summary>
        /// 拖动的个数
        /// </summary>
        public int DropingNum
        {
            get
            {
                return _dropingNum;
            }

            set
            {
                _dropingNum = value;
                RaisePropertyChanged("DropingNum");
            }
        }

        /// <summary>
        /// 拖动到的目标对象
        /// </summary>
        public NativeFileModel DropChooseModel
        {
            get
            {
                return _dropChooseModel;
            }

            set
            {
                #region if

                if (_dropChooseModel != value)
                {
                    _dropChooseModel = value;
                    RaisePropertyChanged("DropChooseModel");
                }
                #endregion
            }
        }

        /// <summary>
        /// 已经上传完成文件
        /// </summary>
        public int UploadSuccessCount
        {
            get
            {
                return uploadSuccessCount;
            }
            // Also notifies IsShowUploadList, so listeners re-read it whenever this count or
            // UploadCount changes.
            set
            {
                uploadSuccessCount = value;
                RaisePropertyChanged("UploadSuccessCount");
                RaisePropertyChanged("IsShowUploadList");
            }
        }

        /// <summary>
        /// 设置当前用户的作业上传最大剩余
        /// </summary>
        public int UploadCount
        {
            get
            {
                return uploadCount;
            }

            set
            {
                uploadCount = value;
                RaisePropertyChanged("UploadCount");
                RaisePropertyChanged("IsShowUploadList");
            }
        }

        /// <summary>
        /// 检索的字符串
        /// </summary>
        public string SearchString
        {
            get
            {
                return searchString;
            }

            // When a control is attached, assigning the text re-runs its search; before Control is
            // set, only the value and its notification change.
            set
            {
                searchString = value;
                RaisePropertyChanged("SearchString");

                #region if
                if (this.Control != null)
                {
                    Control.SearchModel();
                }
                #endregion
            }
        }

        /// <summary>
        /// List control that performs the search; the owner of this view model sets it.
        /// </summary>
        public MyFileListControl Control { get; set; }
        #endregion

        public NativeFileListViewModel()
        {
        }

        #region 方法函数
        /// <summary>
        /// 根据路径加载本地文件列表
        /// </summary>
        /// <param name="dirPath"></param>
        public void Init(string dirName,string dirPath)
        {
            // Same folder as last time: the loaded list and the running timer stay as they are.
            if (bootPathName.Equals(dirName) && bootPath.Equals(dirPath))
            {
                return;
            }

            bootPathName = dirName;
            bootPath = dirPath;

            // The current collection is emptied first, so an empty or missing folder leaves an
            // empty list instead of the previous folder's items.
            NativeFileListModel.Clear();

            var data = GetCurrentFileList();

            if (data != null && data.Count > 0)
            {
                // Newest first: larger LastModifiedDate values come earlier. The new collection
                // goes through the setter, so bindings are notified.
                NativeFileListModel = new ObservableCollection<NativeFileModel>(data.OrderByDescending(s => s.LastModifiedDate));
            }

            // Any earlier timer is stopped and disposed before a new one is made, so a pass for
            // the previous folder does not keep running beside the new one.
            if (this.loadLocalThumbThread != null)
            {
                this.loadLocalThumbThread.Stop();
                this.loadLocalThumbThread.Dispose();
                this.loadLocalThumbThread = null;
            }

            // One thumbnail pass is scheduled through BasicUtil.SetTimers; it reads
            // NativeFileListModel when it runs, so it works on the list built just above.
            this.loadLocalThumbThread = BasicUtil.SetTimers(() =>
            {
                this.TryToGetLocalThumb();
            }, 100, false);

            // Restores failed paths saved by an earlier Uninit; when nothing is stored, the
            // current list is kept.
            object errorkeys = GlobalConfig.GetParams("ErrorThumbFiles", null);

            if (errorkeys != null)
            {
                this.errorThumbFiles = errorkeys as List<string>;
            }
        }

        public void Uninit()
        {
            if (this.loadLocalThumbThread != null)
            {
                this.loadLocalThumbThread.Stop();
                this.loadLocalThumbThread.Dispose();
                this.loadLocalThumbThread = null;
            }

            // Saves the failed-path list so a later Init, even on a new instance, skips those
            // files again.
            GlobalConfig.SetParams("ErrorThumbFiles", this.errorThumbFiles);
        }

        /// <summary>
        /// 转换为指定文件格式
        /// </summary>
        /// <returns></returns>
        private List<NativeFileModel> GetCurrentFileList()
        {
            // A missing folder yields an empty list, never null.
            List<NativeFileModel> collect = new List<NativeFileModel>();

            if (Directory.Exists(this.bootPath))
            {
                GetSonFoldersAndFiles(this.bootPath, collect);
            }

            return collect;
        }

        /// <summary>
        /// 如果需要生成本地缓存，就会生成本地缓存
        /// </summary>
        /// <param name="model"></param>
        private void TryToCreatLocalThumb(NativeFileModel model)
        {
            // Skips directories, files already marked as failed on the model or in the shared
            // list, and models that already have a thumbnail path, so each pass only does work for
            // new items.
            if (model.IsDir) return;
            if (model.ExportThumbError) return;
            if (!string.IsNullOrEmpty(model.SnapThumbsFilePath)) return;

            if (this.errorThumbFiles.Contains(model.ActualPath)) return;

            string extension = model.Extension;
            string key = model.Md5Key;

            if (extension == ".ppt" || extension == ".pptx")
            {
                System.Drawing.Bitmap bp = null;

                try
                {
                    // The cache name joins Md5Key and ShowName: key "a1b2" and file "lesson.pptx"
                    // give "a1b2_lesson.png" in NativeThumbsFolder. The key mixes in creation time
                    // and size, so a changed file gets a new name and a fresh thumbnail.
                    string tempPath = Path.Combine(Constants.NativeThumbsFolder, string.Format("{0}_{1}.png", key, model.ShowName));

                    // An existing cached PNG is reused without producing a new bitmap.
                    if (File.Exists(tempPath))
                    {
                        model.SnapThumbsFilePath = tempPath;
                        return;
                    }

                    // Requests a 207 by 122 thumbnail of the file through
                    // WindowsThumbnailProvider.
                    bp = WindowsThumbnailProvider.GetThumbnail(model.ActualPath, 207, 122, ThumbnailOptions.ThumbnailOnly);

                    if (bp != null)
                    {
                        bp.Save(tempPath);

                        // The path is set only if the PNG really exists on disk after saving.
                        if (File.Exists(tempPath))
                        {
                            model.SnapThumbsFilePath = tempPath;
                            return;
                        }
                    }
                    else
                    {
                        // A null bitmap counts as a failure for both this model and the shared
                        // list, so later passes skip the file.
                        model.ExportThumbError = true;
                        this.errorThumbFiles.Add(model.ActualPath);
                    }
                }
                catch (Exception e)
                {
                    this.log.Error("生成PPT缩略图异常 \r\n" + e + model.ActualPath);
                    this.errorThumbFiles.Add(model.ActualPath);
                }
                finally
                {
                    // The bitmap is disposed on every way out of the try, including the early
                    // returns.
                    if (bp != null)
                    {
                        bp.Dispose();
                        bp = null;
                    }
                }
            }

            // Image files get a 207 by 123 reduced copy, saved as PNG under the same naming rule.
            if (ImageUtil.IsFileofType(extension, ImageUtil.SupportArray))
            {
                try
                {
                    string tempPath = Path.Combine(Constants.NativeThumbsFolder, string.Format("{0}_{1}.png", key, model.ShowName));
                    if (File.Exists(tempPath))
                    {
                        model.SnapThumbsFilePath = tempPath;
                        return;
                    }

                    if (ImageUtil.SaveImage(ImageUtil.GetReducedBitmapImage(model.ActualPath, 207, 123), tempPath, Com.Zenvelin.Utils.ControlsTool.ImageFormat.PNG))
                    {
                        if (File.Exists(tempPath))
                        {
                            log.Debug("生成图片缩略图成功，ThumbPath: " + tempPath);
                            model.SnapThumbsFilePath = tempPath;
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed image is marked on the model and in the shared list, so it is not
                    // retried.
                    model.ExportThumbError = true;

                    this.log.Error("生成图片缩略图异常 \r\n" + e + model.ActualPath);
                    this.errorThumbFiles.Add(model.ActualPath);
                }
            }
        }

        /// <summary>
        /// 获取当前目录下所有文件和文件夹
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="collections"></param>
        private void GetSonFoldersAndFiles(string directory, List<NativeFileModel> collections)
        {
            // Only the direct children of the folder are read; subfolders become directory items
            // but are not entered.
            foreach (string file in Directory.GetFileSystemEntries(directory))
            {
                // Each entry has its own try, so one unreadable entry is logged and skipped while
                // the rest are still listed.
                try
                {
                    NativeFileModel model = new NativeFileModel();
                    // Every item gets its own new parent model describing the loaded root folder,
                    // not a shared instance.
                    model.ParentModel = new NativeFileModel() { Name = this.bootPathName, IsDir = true, ActualPath = this.bootPath };

                    if (Directory.Exists(file))
                    {
                        model.IsDir = true;
                        System.IO.DirectoryInfo di = new DirectoryInfo(file);

                        // 目录处理
                        if (di.Attributes.ToString().Contains(FileAttributes.Hidden.ToString())) continue;

                        model.ActualPath = di.FullName;
                        model.Name = di.Name;
                        try
                        {
                            // If the time cannot be read, the value stays unset and the model
                            // later reports the current time.
                            model.LastModifiedDate = BasicUtil.ConvertDateTimeToLong(System.IO.Directory.GetLastWriteTime(file));
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log.Error(ex);
                        }

                        model.CreateTime = System.IO.Directory.GetCreationTime(file);
                        // Directories never set FileSize, so their key is built with a size of 0.
                        model.Md5Key = MD5Util.Str2MD5(model.Name + model.CreateTime.Ticks.ToString() + model.CreateTime.Millisecond.ToString() + model.FileSize.ToString());
                        collections.Add(model);
                    }
                    else
                    {
                        // Extensions are lower-cased before the allow-list check, so "Photo.JPG"
                        // is matched as ".jpg".
                        string extName = Path.GetExtension(file).ToLower();

                        if (!Constants.AllowNativeFileExtension.Contains(extName))
                        {
                            continue;
                        }

                        model.Extension = extName;

                        model.IsDir = false;
                        FileInfo fi = new FileInfo(file);
                        if (fi.Attributes.ToString().Contains(FileAttributes.Hidden.ToString()))
                            continue;
                        model.ActualPath = fi.FullName;
                        model.Name = fi.Name;
                        try
                        {
                            model.LastModifiedDate = Utils.BasicUtil.ConvertDateTimeToLong(System.IO.File.GetLastWriteTime(file));
                        }
                        catch (Exception ex)
                        {
                            this.log.Error("获取本地文件时间报错\r\n" + ex);
                        }
                        model.FileSize = fi.Length;
                        model.CreateTime = System.IO.File.GetCreationTime(file);

                        // The key hashes name, creation ticks, creation milliseconds and size
                        // joined as one string, e.g. "a.png" followed by the ticks, the
                        // milliseconds and "2048".
                        model.Md5Key = MD5Util.Str2MD5(model.Name + model.CreateTime.Ticks.ToString() + model.CreateTime.Millisecond.ToString() + model.FileSize.ToString());
                        collections.Add(model);
                    }
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            }
        }

        /// <summary>
        /// 获取本地缩略图
        /// </summary>
        private void TryToGetLocalThumb()
        {
            // Walks every item; items that already have a path or failed earlier return at once.
            foreach (var item in NativeFileListModel)
            {
                TryToCreatLocalThumb(item);
            }

            // One notification for the whole list after the pass, so bindings re-read the
            // thumbnails.
            RaisePropertyChanged("NativeFileListModel");
        }
        #endregion
    }
}
