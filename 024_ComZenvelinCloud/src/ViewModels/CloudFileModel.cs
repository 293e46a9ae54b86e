/*
 * Describes one cloud file or folder for data binding: its server data, its place in the folder
 * tree, its upload and sync progress, and its selection, hover and drag state. Most display values
 * are computed on every read from the name's extension, the IsDir flag and the shared CloudGlobal
 * state, so setters raise change notices for the computed names that depend on them. ActualPath,
 * SelectCount, ShowCheck and FileModelOpacity read CloudGlobal, so they need that global state to
 * be set up first. While a PowerPoint file uploads, changing the uploaded part count also sends a
 * progress message over the named pipe. ToSqlitModel turns the entry, and its whole parent chain,
 * into the storage model.
 */
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Cloud.Dictionaries;
using System.Collections.ObjectModel;
using Com.Zenvelin.Cloud.UIControl;
using Com.Zenvelin.DataModel;
using System.Windows.Media.Imaging;
using System.Linq;

namespace Com.Zenvelin.Cloud.ViewModels
{
    /// <summary>
    /// Sorts by modification time with the newest first, makes shallow copies, and has a Dispose
    /// that only marks itself as disposed.
    /// </summary>
    public class CloudFileModel : NotifyObject, IComparable<CloudFileModel>, IDisposable, ICloneable
    {
        /// <summary>
        /// 转图片失败
        /// </summary>
        private bool exportThumbError;

        /// <summary>
        /// 当前文件大小字符串
        /// </summary>
        private string uploadShowSize;

        /// <summary>
        /// 本地缩略图路径
        /// </summary>
        private string snapThumbsFilePath;

        // dynamic (object in metadata), so the model loads where PresentationCore is absent (the tests under Mono)
        private dynamic snapThumbsImage;

        /// <summary>
        /// 是否PPT请求
        /// </summary>
        private bool isPPTReq;

        /// <summary>
        /// 更新中
        /// </summary>
        private bool bShowUpdateTitle;

        /// <summary>
        /// 是否是上传
        /// </summary>
        private bool isUpload;

        /// <summary>
        /// 更改触控状态
        /// </summary>
        private bool isStylusHover;

        /// <summary>
        /// 特殊字符
        /// </summary>
        private bool isEnterSpecilWord;

        /// <summary>
        /// 是否可以显示更新图片
        /// </summary>
        private bool isUpdateThumb = true;

        /// <summary>
        /// 是否可以显示
        /// </summary>
        private bool isVisibility = true;
        /// <summary>
        /// 提示信息
        /// </summary>
        private string tootipString = "文件名不能包含下列任何字符：\r\n \\ / : * ? “ < > |";

        /// <summary>
        /// Holds the id returned by the resource upload; changing it raises no change notice.
        /// </summary>
        private string uuid;
        /// <summary>
        /// 资源上传返回的uuid
        /// </summary>
        public string Uuid
        {
            get
            {
                return uuid;
            }

            set
            {
                uuid = value;
            }
        }

        /// <summary>
        /// 同级别文件排序
        /// </summary>
        private int localId;

        /// <summary>
        /// 文件的Id
        /// </summary>
        private long id;

        /// <summary>
        /// 用户Id
        /// </summary>
        private long userId;

        /// <summary>
        /// 名称
        /// </summary>
        private string name;

        /// <summary>
        /// 是否是文件夹
        /// </summary>
        private bool isDir;
        /// <summary>
        /// 文件的大小
        /// </summary>
        private long fileSize;

        /// <summary>
        /// 缩略图链接地址
        /// </summary>
        private string thumbnailAdress;

        /// <summary>
        /// 文件转换后的地址
        /// </summary>
        private string previewAddress;

        /// <summary>
        /// 附属文件
        /// </summary>
        private List<CloudFileModel> external;

        /// <summary>
        /// 文件的-下载地址
        /// </summary>
        private string fileAdress;

        /// <summary>
        /// 文件Md5
        /// </summary>
        private string md5;

        /// <summary>
        /// 同步状态
        /// </summary>
        private HasSync hasSync;

        /// <summary>
        /// 文件实际路径,数据库没有记录
        /// </summary>
        private string actualPath;

        /// <summary>
        /// 父Id
        /// </summary>
        private long parentId;

        /// <summary>
        /// 父节点,数据库没有记录
        /// </summary>
        private CloudFileModel parentModel;

        /// <summary>
        /// 文件上传的updateId用来临时创建
        /// </summary>
        private string uploadId;

        /// <summary>
        /// 是否选中
        /// </summary>
        private bool isSelect;

        /// <summary>
        /// 是否鼠标悬浮
        /// </summary>
        private bool isHover;

        /// <summary>
        /// 是否处于拖拽状态
        /// </summary>
        private bool isDroping;

        /// <summary>
        /// 是否上传定制片并分享至此班级完成
        /// </summary>
        public bool IsCopySuccess { get; set; } = true;

        /// <summary>
        /// 修改时间
        /// </summary>
        private long lastModifiedDate = -1;

        /// <summary>
        /// 是否处于显示状态
        /// </summary>
        public bool IsVisibility
        {
            get { return isVisibility; }
            set { isVisibility = value; RaisePropertyChanged("IsVisibility"); }
        }

        public bool IsPPTReq
        {
            get { return isPPTReq; }
            set { isPPTReq = value; }
        }

        /// <summary>
        /// 更新中
        /// </summary>
        public bool BshowUpdateTitle
        {
            get { return bShowUpdateTitle; }
            set { bShowUpdateTitle = value; RaisePropertyChanged("BshowUpdateTitle"); }
        }

        /// <summary>
        /// 是否是上传
        /// </summary>
        public bool IsUpload
        {
            get { return isUpload; }
            set { isUpload = value; RaisePropertyChanged("IsUpload"); }
        }

        public bool IsUpdateThumb
        {
            get { return isUpdateThumb; }
            set { isUpdateThumb = value; }
        }
        /// <summary>
        /// 更改触控状态
        /// </summary>
        public bool IsStylusHover
        {
            get { return isStylusHover; }
            set { isStylusHover = value; RaisePropertyChanged("IsStylusHover"); }
        }

        /// <summary>
        /// 特殊字符
        /// </summary>
        public bool IsEnterSpecilWord
        {
            get { return isEnterSpecilWord; }
            set { isEnterSpecilWord = value; RaisePropertyChanged("IsEnterSpecilWord"); }
        }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string TootipString
        {
            get { return tootipString; }
            set { tootipString = value; RaisePropertyChanged("TootipString"); }
        }
        /// <summary>
        /// 文件的Id
        /// </summary>
        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 用户Id
        /// </summary>
        public long UserId
        {
            get
            {
                return userId;
            }

            set
            {
                userId = value;
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            // A null name is replaced by an empty string the first time it is read, so callers of
            // Name never get null, though ShowName and ShowExtension read the field directly.
            get
            {
                if (name == null)
                {
                    name = "";
                }
                return name;
            }
            // ShowName is computed from the name, so its change notice is raised here together
            // with Name's own.
            set { name = value; RaisePropertyChanged("ShowName"); RaisePropertyChanged("Name"); }
        }

        /// <summary>
        /// 去掉后缀名的名称，提供页面显示使用
        /// </summary>
        public string ShowName
        {
            // Folders show their full name; for files the last extension is removed, for example
            // "notes.v2.pdf" becomes "notes.v2".
            get
            {
                if (IsDir)
                {
                    return name;
                }
                else
                {
                    return Path.GetFileNameWithoutExtension(name);
                }
            }
        }

        /// <summary>
        /// 后缀名，提供页面显示使用
        /// </summary>
        public string ShowExtension
        {
            // Keeps the extension's original case and its dot, for example "Slides.PPTX" gives
            // ".PPTX"; folders give an empty string.
            get
            {
                if (IsDir)
                {
                    return "";
                }
                else
                {
                    return Path.GetExtension(name);
                }
            }
        }
        /// <summary>
        /// 控制展开箭头只在白板上显示
        /// </summary>
        public bool IsBoardOpen
        {
            // Reads the global flag on every access, and this object raises no change notice for
            // it, so bindings only see a new value when they re-read it for some other reason.
            get
            {
                return CloudGlobal.Instance.IsBoardOpen;
            }
        }

        /// <summary>
        /// 是否是一体机
        /// </summary>
        public bool IsScreen
        {
            get
            {
                // Reads the global setting on every access and is true only when that setting
                // equals true.
                return GlobalConfig.IsScreen == true;
            }

        }


        /// <summary>
        /// 是否是文件夹
        /// </summary>
        public bool IsDir
        {
            get
            {
                return isDir;
            }
            set
            {
                isDir = value;
                RaisePropertyChanged("IsDir");
            }
        }
        /// <summary>
        /// 文件的大小
        /// </summary>
        public long FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                fileSize = value;
            }
        }

        /// <summary>
        /// 显示文件大小字符串，提供页面绑定使用
        /// </summary>
        public string ShowSize
        {
            // Folders show no size; files pass the byte count to CountSize, so 2048 bytes shows as
            // "2.00KB".
            get
            {
                if (isDir)
                {
                    return "";
                }
                else
                {
                    return CountSize(fileSize);
                }
            }
        }

        /// <summary>
        /// 压缩文件返回true
        /// </summary>
        public bool IsZip
        {
            // The extension is lower-cased first, so "Backup.ZIP" and "a.rar" both count as
            // archives; folders never do.
            get
            {
                if (isDir || Name == null)
                {
                    return false;
                }
                var strZip = Path.GetExtension(Name).ToLower();
                if (strZip == ".zip" || strZip == ".rar")
                {
                    return true;
                }
                return false;
            }

        }

        /// <summary>
        /// 显示压缩按钮
        /// </summary>
        public bool IsNoZipOrDir
        {
            // True only for a plain file that is not a .zip or .rar archive.
            get
            {
                if (!isDir && !IsZip)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// 转图片失败
        /// </summary>
        public bool ExportThumbError
        {
            get
            {
                return exportThumbError;
            }
            set
            {
                exportThumbError = value;
            }
        }
        /// <summary>
        /// 当前文件大小字符串
        /// </summary>
        public string UploadShowSize
        {
            get { return uploadShowSize; }
            set { uploadShowSize = value; RaisePropertyChanged("UploadShowSize"); }
        }
        /// <summary>
        /// 修改时间
        /// </summary>
        public long LastModifiedDate
        {
            // A negative value, including the starting -1, is replaced by the current time on the
            // first read and then kept, so an entry with no date reads as made at the moment it
            // was first looked at.
            get
            {
                if (lastModifiedDate < 0)
                {
                    lastModifiedDate = Com.Zenvelin.Utils.BasicUtil.ConvertDateTimeToLong(DateTime.Now);
                }
                return lastModifiedDate;
            }
            // The display string is derived from this value, so its change notice is raised here;
            // no notice is raised for LastModifiedDate itself.
            set { lastModifiedDate = value; RaisePropertyChanged("StrEditTime"); }
        }

        /// <summary>
        /// 获取修改时间的对应显示字符串，提供页面绑定使用
        /// </summary>
        public string StrEditTime
        {
            get { return GetStrEditTime(); }
        }

        /// <summary>
        /// 缩略图链接地址
        /// </summary>
        public string ThumbnailAdress
        {
            get
            {
                return thumbnailAdress;
            }
            set
            {
                // A new remote address tells bindings to re-read SnapThumbsLocal, which rebuilds
                // the image from the local path.
                thumbnailAdress = value; RaisePropertyChanged("SnapThumbsLocal");
            }
        }
        /// <summary>
        /// 本地缩略图路径
        /// </summary>
        public string SnapThumbsFilePath
        {
            get
            {
                return snapThumbsFilePath;
            }
            set
            {
                // Assigning the same path again does nothing, so no notices are raised and no
                // image reload is triggered.
                if (snapThumbsFilePath != value)
                {
                    // Once a local thumbnail path is known, IsUpdateThumb is switched off; setting
                    // the path to null leaves that flag unchanged.
                    if (value != null) { IsUpdateThumb = false; }
                    snapThumbsFilePath = value;

                    RaisePropertyChanged("SnapThumbsFilePath");
                    // Sets the image to null, which raises the SnapThumbsLocal notice; the bound
                    // view then reads the getter again, and the getter builds a new image from the
                    // new path.
                    SnapThumbsLocal = null;
                    RaisePropertyChanged("IsThumbnail");
                    RaisePropertyChanged("IsWordThumbnail");
                }
            }
        }

        /// <summary>
        /// Builds a new image from SnapThumbsFilePath on every read and returns null when there is
        /// no path or the load fails.
        /// </summary>
        public BitmapImage SnapThumbsLocal
        {
            get
            {
                if (SnapThumbsFilePath == null)
                {
                    return null;
                }
                else
                {
                    if (snapThumbsImage != null)
                    {
                        snapThumbsImage = null;
                    }
                    try
                    {
                        // BeginInit and EndInit group the property settings, so the image is
                        // decoded once, with the cache option and source already in place.
                        snapThumbsImage = new BitmapImage();
                        snapThumbsImage.BeginInit();
                        // OnLoad reads the whole file during EndInit, so the image does not keep
                        // reading the file after that.
                        snapThumbsImage.CacheOption = BitmapCacheOption.OnLoad;
                        snapThumbsImage.UriSource = new Uri(SnapThumbsFilePath);
                        snapThumbsImage.EndInit();
                        // A frozen image cannot be changed and can be used from threads other than
                        // the one that built it.
                        snapThumbsImage.Freeze();
                    }
                    catch (Exception e)
                    {
                        // A path that cannot be turned into a Uri, or a file that cannot be
                        // decoded, gives null rather than an exception, so the view shows no
                        // thumbnail.
                        snapThumbsImage = null;
                    }
                    return snapThumbsImage;
                }
            }
            set
            {
                snapThumbsImage = value;
                RaisePropertyChanged("SnapThumbsLocal");
            }
        }

        /// <summary>
        /// 是否正在显示缩略图
        /// </summary>
        public bool IsThumbnail
        {
            get
            {
                // Checks the disk on every read, so the result changes to false as soon as the
                // cached thumbnail file is deleted.
                if (SnapThumbsFilePath == null || !File.Exists(SnapThumbsFilePath))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// 是否正在显示文档缩略图
        /// </summary>
        public bool IsWordThumbnail
        {
            get
            {
                if (Name == null)
                {
                    return false;
                }
                var strTemp = Path.GetExtension(Name).ToLower();
                // The extension is lower-cased and searched for in the joined list of document and
                // spreadsheet extensions, so "Report.DOCX" with an existing thumbnail file gives
                // true.
                return IsThumbnail && ".doc.docx.txt.xls.xlsx.xlsm.xlsb.xlt.xltx.xltm.xlam".Contains(strTemp);
            }
        }

        /// <summary>
        /// 缩略图背景颜色
        /// </summary>
        public string ThumbnailColor
        {
            get
            {
                // Folders and nameless entries get the folder colour before the extension is
                // checked.
                if (isDir || Name == null) return SR.GetString("Color.Rainbow.06");
                // The match ignores case, so ".PPTX" and ".pptx" get the same colour; extensions
                // not listed fall to the default colour.
                switch (Path.GetExtension(Name).ToLower())
                {
                    case ".ppt":
                    case ".pptx":
                        return SR.GetString("Color.Rainbow.Orange");
                    case ".doc":
                    case ".docx":
                        return SR.GetString("Color.Rainbow.Blue");
                    case ".pdf":
                        return SR.GetString("Color.Rainbow.Red");
                    case ".txt":
                        return SR.GetString("Color.Rainbow.Violet");
                    case ".xls":
                    case ".xlsx":
                    case ".xlsm":
                    case ".xlsb":
                    case ".xlt":
                    case ".xltx":
                    case ".xltm":
                    case ".xlam":
                        return SR.GetString("Color.Rainbow.Green");
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                    case ".bmp":
                    case ".gif":
                    case ".tif":
                    case ".tiff":
                    case ".svg":
                        return SR.GetString("Color.Rainbow.Blue");
                    case ".mp3":
                    case ".wav":
                    case ".wma":
                    case ".ogg":
                    case ".aac":
                        return SR.GetString("Color.Rainbow.05");
                    case ".avi":
                    case ".mkv":
                    case ".rm":
                    case ".mp4":
                    case ".3gp":
                    case ".rmvb":
                    case ".flv":
                    case ".wmv":
                    case ".swf":
                    case ".mpg":
                        return SR.GetString("Color.Rainbow.08");
                    case ".zip":
                    case ".rar":
                        return SR.GetString("#FDCE62");
                    default:
                        return SR.GetString("Color.Rainbow.Green");
                }
            }
        }

        /// <summary>
        /// 缩略图背景字体
        /// </summary>
        public string ThumbnailFontIcon
        {
            get
            {
                // Folders and nameless entries get the folder icon; files are matched by
                // lower-cased extension, and anything not listed gets the default file icon.
                if (isDir || Name == null) return SR.GetString("icon_file_file3_1");
                switch (Path.GetExtension(Name).ToLower())
                {
                    case ".ppt":
                    case ".pptx":
                        return SR.GetString("icon_file_ppt_2");
                    case ".doc":
                    case ".docx":
                        return SR.GetString("icon_file_doc_2");
                    case ".pdf":
                        return SR.GetString("icon_file_pdf_2");
                    case ".txt":
                        return SR.GetString("icon_file_txt_2");
                    case ".xls":
                    case ".xlsx":
                    case ".xlsm":
                    case ".xlsb":
                    case ".xlt":
                    case ".xltx":
                    case ".xltm":
                    case ".xlam":
                        return SR.GetString("icon_file_xls_2");
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                    case ".gif":
                    case ".bmp":
                    case ".svg":
                    case ".tif":
                        return SR.GetString("icon_file_img_2");
                    case ".mp3":
                    case ".wav":
                    case ".wma":
                    case ".ogg":
                    case ".aac":
                        return SR.GetString("icon_file_mp3_2");
                    case ".3gp":
                    case ".mkv":
                    case ".flv":
                    case ".avi":
                    case ".mp4":
                    case ".rmvb":
                    case ".rm":
                    case ".wmv":
                    case ".mpg":
                    case ".swf":
                        return SR.GetString("icon_file_video_2");
                    case ".zip":
                    case ".rar":
                        return SR.GetString("icon_file_zip1");
                    default:
                        return SR.GetString("icon_file_default_2");
                }
            }
        }

        /// <summary>
        /// 文件预览地址
        /// </summary>
        public string PreviewAddress
        {
            get
            {
                return previewAddress;
            }
            set { previewAddress = value; }
        }


        /// <summary>
        /// 文件的-下载地址
        /// </summary>
        [JsonProperty("fileAdress")]
        public string FileAddress
        {
            // JsonProperty makes Json.NET use the key "fileAdress" when reading or writing this
            // property.
            get { return fileAdress; }
            set { fileAdress = value; }
        }

        /// <summary>
        /// 文件Md5
        /// </summary>
        public string Md5
        {
            get
            {
                return md5;
            }
            set
            {
                md5 = value;
            }
        }


        /// <summary>
        /// 云端状态已同步、下载中、上传中等
        /// </summary>
        public HasSync HasSync
        {
            get
            {
                return hasSync;
            }
            set
            {
                hasSync = value;
                // The status icon is derived from this value, so its notice is raised before the
                // notice for HasSync itself.
                RaisePropertyChanged("StatusFontIcon");
                RaisePropertyChanged("HasSync");
            }
        }

        /// <summary>
        /// 资源状态字体
        /// </summary>
        public string StatusFontIcon
        {
            get
            {
                // Folders never show a status icon, whatever their sync state.
                if (IsDir)
                {
                    return "";
                }
                // Download and upload states, including the two rename states, show the same
                // loading icon; Normal shows nothing; None and any value not listed show the cloud
                // icon.
                switch (HasSync)
                {
                    case HasSync.DownLoad:
                    case HasSync.DownLoading:
                    case HasSync.CloudRename:
                        return SR.GetString("icon_loading2");
                    case HasSync.Normal:
                        return "";
                    case HasSync.UpLoad:
                    case HasSync.UpLoading:
                    case HasSync.LocalRename:
                        return SR.GetString("icon_loading2");
                    case HasSync.None:
                    default:
                        return SR.GetString("icon_cloud");
                }
            }
        }

        /// <summary>
        /// Holds an integer count; this class only stores it and raises no change notice for it.
        /// </summary>
        public int SyncCount { get; set; }

        /// <summary>
        /// 文件实际路径,数据库没有记录
        /// </summary>
        public string ActualPath
        {
            // Works out the local path on every read from the user's resource folder, the parent
            // chain and the file name, so a value given to the setter is replaced by the next read
            // whenever Name is not null and ParentId is not -1.
            get
            {
                if (Name == null)
                {
                    return "";
                }
                // A ParentId of -1 stands for the resource folder itself, so that folder is
                // returned without adding the entry's own name.
                if (parentId == -1)
                {
                    return Constants.GetMyResourceFolder(CloudGlobal.CloudUserModel.Id);
                }
                // Top-level entries, and entries with no linked parent, go straight under the
                // user's resource folder, for example R plus "a.pdf" gives R\a.pdf.
                if (ParentId == 0 || ParentModel == null)
                {
                    actualPath = Path.Combine(Constants.GetMyResourceFolder(CloudGlobal.CloudUserModel.Id), Path.GetFileName(Name));
                }
                else
                {
                    // Builds the path by recursion up the parent chain, so a file "a.pdf" inside
                    // folder "Docs" at the top level gives R\Docs\a.pdf; Path.GetFileName removes
                    // any folder part from the name first.
                    var parentPath = ParentModel.ActualPath;
                    actualPath = Path.Combine(parentPath, Path.GetFileName(Name));
                }
                return actualPath;
            }
            set { actualPath = value; }
        }

        /// <summary>
        /// 父Id
        /// </summary>
        public long ParentId
        {
            get
            {
                return parentId;
            }
            set
            {
                parentId = value;
            }
        }

        /// <summary>
        /// 同级别文件排序
        /// </summary>
        public int LocalId
        {
            get
            {
                return localId;
            }
            set
            {
                localId = value;
            }
        }

        /// <summary>
        /// 父节点,数据库没有记录
        /// </summary>
        public CloudFileModel ParentModel
        {
            get
            {
                return parentModel;
            }
            set
            {
                parentModel = value;
            }
        }

        /// <summary>
        /// 文件上传的uploadId用来续传
        /// </summary>
        public string UploadId
        {
            get
            {
                return uploadId;
            }
            set
            {
                uploadId = value;
            }
        }


        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelect
        {
            get
            {
                return isSelect;
            }
            set
            {
                isSelect = value;
                RaisePropertyChanged("IsSelect");

            }
        }


        /// <summary>
        /// 是否鼠标悬浮
        /// </summary>
        public bool IsHover
        {
            get
            {
                return isHover;
            }
            set
            {
                isHover = value;
                RaisePropertyChanged("IsHover");
            }
        }

        /// <summary>
        /// 是否显示打钩，拿到全集的选中对象，如果少于全集的数量，则显示
        /// </summary>
        [JsonIgnore]
        public bool ShowCheck
        {
            get
            {
                // Copies the global collection, then is true when any entry in it is selected and
                // the stylus is not over the list.
                return CloudGlobal.Instance.CloudFileModels.ToList().Exists(e => e.IsSelect) && (!CloudGlobal.Instance.IsStylusOver);
            }
            // The value given is ignored; assigning any value only raises the change notice, so
            // bindings read the global state again.
            set { RaisePropertyChanged("ShowCheck"); }
        }

        [JsonIgnore]
        public int SelectCount
        {
            get
            {
                // Returns 0 until the global collection exists, and otherwise counts its selected
                // entries.
                if (CloudGlobal.Instance.CloudFileModels == null) { return 0; }
                return CloudGlobal.Instance.CloudFileModels.Where(s => s.IsSelect).Count();
            }
        }

        /// <summary>
        /// 返回能否被选中的判定
        /// </summary>
        public bool CanSelect
        {
            get
            {
                // Only image files can be selected; folders and every other type give false.
                return FileType == SourceType.ImageFile;
            }
        }

        /// <summary>
        /// 显示样式
        /// </summary>
        public double FileModelOpacity
        {
            get
            {
                // Opacity works out as follows: with the whiteboard closed, and for images, it is
                // 1; folders and slide decks drop to 0.4 only while something is selected; every
                // other file drops to 0.4 whenever the whiteboard is open.
                if (!CloudGlobal.Instance.IsBoardOpen)
                {
                    return 1;
                }//如果非白板 都是正常显示
                if (FileType == SourceType.ImageFile)
                {
                    return 1;
                }//图片都是正常显示

                // A folder with nothing selected skips the else branches below and ends at the
                // final return 1.
                if (IsDir)
                {
                    if (SelectCount > 0)//有选中 文件夹变为0.4
                    {
                        return 0.4;
                    }
                }
                //处理课件只有被选中才显示资源遮罩层，与文件夹类似
                else if (FileType == SourceType.ClassFile)
                {
                    if (SelectCount > 0)//有选中 课件变为0.4
                    {
                        return 0.4;
                    }
                    return 1;
                }
                else if (FileType != SourceType.ImageFile)
                {
                    // Documents, audio, video and files of unknown type are reached here and are
                    // dimmed even when nothing is selected.
                    return 0.4;
                }
                return 1;


            }
            // The assigned value is ignored; assigning anything only forces bindings to re-read
            // the computed opacity after the selection changes.
            set
            {
                RaisePropertyChanged("FileModelOpacity");
            }

        }


        /// <summary>
        /// 是否处于拖拽状态
        /// </summary>
        public bool IsDroping
        {
            get
            {
                return isDroping;
            }
            set
            {
                isDroping = value;
                RaisePropertyChanged("IsDroping");
            }
        }


        /// <summary>
        /// 文件类型
        /// </summary>
        public SourceType FileType
        {
            get
            {
                // Folders and nameless entries count as AllFile; files are sorted into types by
                // lower-cased extension, and extensions not listed also give AllFile.
                if (isDir || Name == null)
                {
                    return SourceType.AllFile;
                }
                switch (Path.GetExtension(Name).ToLower())
                {
                    case ".ppt":
                    case ".pptx":
                        return SourceType.ClassFile;
                    case ".txt":
                    case ".doc":
                    case ".pdf":
                    case ".docx":
                    case ".xlsx":
                    case ".xls":
                    case ".xlsm":
                    case ".xlsb":
                    case ".xlt":
                    case ".xltx":
                    case ".xltm":
                    case ".xlam":
                        return SourceType.DocumentFile;
                    case ".png":
                    case ".jpg":
                    case ".bmp":
                    case ".jpeg":
                    case ".gif":
                    case ".svg":
                    case ".tif":
                        return SourceType.ImageFile;
                    case ".mp3":
                    case ".wav":
                    case ".wma":
                    case ".ogg":
                    case ".aac":
                        return SourceType.AudioFile;
                    case ".3gp":
                    case ".mkv":
                    case ".flv":
                    case ".avi":
                    case ".mp4":
                    case ".rmvb":
                    case ".rm":
                    case ".wmv":
                    case ".swf":
                    case ".mpg":
                        return SourceType.VideoFile;
                    default:
                        return SourceType.AllFile;
                }
            }
        }



        /// <summary>
        /// 附属文件
        /// </summary>
        public List<CloudFileModel> External
        {
            get
            {
                return external;
            }
            set
            {
                external = value;
            }
        }



        #region UI属性

        /// <summary>
        /// 文件夹包含的文件和文件夹
        /// </summary>
        public CloudFileCollection NodesValue;

        /// <summary>
        /// 文件夹包含的文件和文件夹
        /// </summary>
        public CloudFileCollection Nodes
        {
            get
            {
                // The child collection is created empty on first read, so Nodes never returns
                // null; setting the public NodesValue field directly raises no change notice.
                if (NodesValue == null)
                {
                    NodesValue = new CloudFileCollection();
                }
                return NodesValue;
            }
            set
            {
                NodesValue = value;
                RaisePropertyChanged("Nodes");
            }
        }

        /// <summary>
        /// 文件夹是否展开
        /// </summary>
        private bool isExpanded;

        /// <summary>
        /// 文件夹是否展开
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// 是否打开所在文件夹
        /// </summary>
        public bool IsOpen { get; set; }
        #endregion

        /// <summary>
        /// 从包含 CloudSourceViewModel 的 ObservableCollection 使用手动实现的，泛型版本的比较
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public int CompareTo(CloudFileModel c)
        {
            // Starts at 1, so a null argument sorts after this item.
            int result = 1;
            if (c == null)
            {
                return result;
            }
            // A later timestamp gives -1, so sorting puts newer entries first: times 200 and 100
            // compare as -1, and the 200 entry comes first.
            if (this.LastModifiedDate > c.LastModifiedDate)
            {
                result = -1; // -1 意味着该项目应当位于其他项目之前，也就是说，当前槽的内容应该排在要比较的槽的前面
            }
            else if (this.LastModifiedDate == c.LastModifiedDate)
            {
                result = 0; // 0 表示位置相同，也就是说，两个槽的内容次序相同 
            }
            else
            {
                result = 1; // 1 表示应该把该项目放在其他项目的后面，也就是说,当前槽的内容应该排在要比较的槽的后面
            }
            return result;
        }

        /// <summary>
        /// 浅复制当前对象
        /// </summary>
        /// <returns></returns>
        public CloudFileModel Clone()
        {
            // MemberwiseClone copies field values only, so the copy shares Nodes, External,
            // ParentModel and the thumbnail image with the original, and gets no event subscribers
            // from it.
            return (CloudFileModel)MemberwiseClone();
        }

        /// <summary>
        /// 复制本地文件路径
        /// </summary>
        public string CopyToLocalPath { get; set; }

        /// <summary>
        /// 复制本地父节点
        /// </summary>
        public CloudFileModel CopyParentModel { get; set; }

        /// <summary>
        /// 复制缓存文件夹路径
        /// </summary>
        public string CopyTempPath { get; set; }

        /// <summary>
        /// 用来提示中 已上传分片数量 当为完成状态时 为大于切片数量的某个数
        /// </summary>
        private int uploadSuccessPartCount;
        /// <summary>
        /// Stores the count and raises its notice; for .ppt and .pptx files it can also send upload
        /// progress over the named pipe.
        /// </summary>
        public int UploadSuccessPartCount
        {
            get { return uploadSuccessPartCount; }
            set
            {
                uploadSuccessPartCount = value;
                RaisePropertyChanged("UploadSuccessPartCount");

                //上传ppt资源过程中同步已上传的分片给白板
                if (Path.GetExtension(Name).ToLower() == ".pptx" || Path.GetExtension(Name).ToLower() == ".ppt")
                {
                    // Progress is sent only while uploading, for a non-zero count, and once Uuid
                    // holds a real value rather than an empty string or the literal text "uuid".
                    if (HasSync == HasSync.UpLoading && value != 0 && !String.IsNullOrEmpty(Uuid) && Uuid != "uuid")
                    {
                        // Progress is the share of parts done, for example 3 of UploadPartCount 10
                        // gives 0.3; ActualPath is worked out here, so the parent chain and
                        // current user must be set.
                        string pptSaveToCloudMsg = Newtonsoft.Json.JsonConvert.SerializeObject(new PPTSaveToCloudModel
                        {
                            Uuid = Uuid,
                            FilePath = ActualPath,
                            SetType = MsgType.UpdateProgress,
                            DProgress = (double)value / UploadPartCount,
                            SendSource = 1
                        });
                        // Sends the JSON message through the shared named-pipe interface as part
                        // of the same setter call that updates the count.
                        Com.Zenvelin.NamedPipe.PipeInterfaces.Instances().SendPPTSaveToCloud(pptSaveToCloudMsg);
                    }
                }
            }
        }

        /// <summary>
        /// 文件的上传总条数 为整型
        /// </summary>
        private int uploadPartCount = 1;
        /// <summary>
        /// Starts at 1, so before the real total is set the progress ratio is divided by 1 and not
        /// by zero.
        /// </summary>
        public int UploadPartCount
        {
            get { return uploadPartCount; }
            set { uploadPartCount = value; RaisePropertyChanged("UploadPartCount"); }
        }

        /// <summary>
        /// 更改为网络状态失败
        /// </summary>
        private bool isNetError;

        /// <summary>
        /// 是否网络错误
        /// </summary>
        public bool IsNetError
        {
            get { return isNetError; }
            set { isNetError = value; RaisePropertyChanged("IsNetError"); }
        }

        /// <summary>
        /// 文件有相同的文件Id
        /// </summary>
        private long existFileId;

        /// <summary>
        /// 重复的资源文件Id
        /// </summary>
        public long ExistFileId
        {
            get { return existFileId; }
            set { existFileId = value; }
        }

        /// <summary>
        /// 获取修改时间的对应显示字符串
        /// </summary>
        /// <returns></returns>
        private string GetStrEditTime()
        {
            // Converts the stored number back to a DateTime, then compares only its date part with
            // today and yesterday.
            DateTime dt = BasicUtil.ConvertLongToDateTime(this.LastModifiedDate);
            DateTime d1 = DateTime.Today;
            DateTime d2 = d1.AddDays(-1);
            // Drops the time of day, so anything from 00:00 to 23:59 of a given day compares equal
            // to that day's midnight.
            DateTime d3 = new DateTime(dt.Year, dt.Month, dt.Day);
            if (d3 == d1)
            {
                return "今天 " + dt.ToString("HH:mm");
            }
            else if (d3 == d2)
            {
                return "昨天 " + dt.ToString("HH:mm");
            }
            else
            {
                // Older dates in the current year leave out the year, for example "03-05 14:20";
                // dates from other years include it, as "2019-03-05 14:20" would.
                if (d3.Year == DateTime.Today.Year)
                {
                    return dt.ToString("MM-dd HH:mm");
                }
                else
                {
                    return dt.ToString("yyyy-MM-dd HH:mm");
                }
            }
        }

        /// <summary>
        /// 获取文件大小字符串
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string CountSize(long size)
        {
            // Picks the largest unit that keeps the value at 1 or more, except that anything under
            // 1 MB is shown in KB, and rounds to two decimals: 512 gives "0.50KB", 1536 gives
            // "1.50KB", and 5 × 1024 × 1024 gives "5.00MB".
            string strSize = "";
            long factSize = 0;
            factSize = size;
            // The limits are int products; 1024 * 1024 * 1024 is 1073741824, which still fits in
            // an int, and each comparison widens it to long.
            if (factSize < (1024 * 1024))
                strSize = (factSize / (double)1024).ToString("F2") + "KB";
            else if (factSize >= (1024 * 1024) && factSize < (1024 * 1024 * 1024))
                strSize = (factSize / (double)(1024 * 1024)).ToString("F2") + "MB";
            else if (factSize >= (1024 * 1024 * 1024))
                strSize = (factSize / (double)(1024 * 1024 * 1024)).ToString("F2") + "GB";
            return strSize;
        }


        /// <summary>
        /// 转化为Sqlit支持的格式
        /// </summary>
        /// <returns></returns>
        public Com.Zenvelin.SQLite.Model.CloudFileModel ToSqlitModel()
        {
            // Copies the stored fields one by one; HasSync is cast by its number into the storage
            // enum, and reading ActualPath here needs the current user to be set.
            Com.Zenvelin.SQLite.Model.CloudFileModel resultModel = new Com.Zenvelin.SQLite.Model.CloudFileModel()
            {
                Id = this.Id,
                UserId = this.UserId,
                LocalId = this.localId,
                Name = this.Name,
                IsDir = this.IsDir,
                FileSize = this.FileSize,
                LastModifiedDate = this.LastModifiedDate,
                ThumbnailAdress = this.ThumbnailAdress,
                PreviewAddress = this.PreviewAddress,
                FileAddress = this.FileAddress,
                Md5 = this.Md5,
                HasSync = (Com.Zenvelin.SQLite.Model.HasSync)this.HasSync,
                ActualPath = this.ActualPath,
                ParentId = this.ParentId,
                UploadId = this.UploadId
            };
            // The parent is converted by recursion, so the result holds a converted copy of the
            // whole ancestor chain.
            if (this.ParentModel != null)
            {
                resultModel.ParentModel = this.ParentModel.ToSqlitModel();
            }
            return resultModel;
        }

        public override string ToString()
        {
            // Includes ActualPath, so formatting an entry computes its path and has the same needs
            // on the parent chain and the current user.
            return String.Format("Id:{0}, Name:{1}, IsDir:{2}, FileSzie:{3}, ActualPath:{4}", id, name, isDir, fileSize, this.ActualPath);
        }

        /// <summary>
        /// Set by the first Dispose call, so later calls return at once.
        /// </summary>
        private bool disposedValue = false; // 要检测冗余调用

        protected virtual void Dispose(bool disposing)
        {
            // Only records that Dispose has run; no resources are released here.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // 不要更改此代码。请将清理代码放入以上 Dispose(bool disposing) 中。
            Dispose(true);
        }

        #region ICloneable 成员

        object System.ICloneable.Clone()
        {
            // The untyped ICloneable version hands on to the typed Clone, so both give the same
            // shallow copy.
            return this.Clone();
        }

        #endregion
    }
}
