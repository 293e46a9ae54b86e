/*
 * Holds one file or folder entry for the WPF file views and raises change notifications so
 * bindings follow edits. Most display values are computed on each read: ShowName, ShowSize, the
 * colour and icon keys, FileType and opacity come from Name, IsDir, size and sync state. Setters
 * of those underlying values also notify the computed values that depend on them. Thumbnails flow
 * from SnapThumbsFilePath, which a list view model fills in, to SnapThumbsLocal, which loads a
 * fresh BitmapImage from that path on each read. Instances sort newest first by LastModifiedDate,
 * and Clone makes a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

using log4net;

using Newtonsoft.Json;

using Com.Zenvelin.Component;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;

namespace Com.Zenvelin.Cloud.ViewModels
{
    /// <summary>
    /// Implements IComparable for newest-first sorting, ICloneable for shallow copies, and
    /// IDisposable with only a disposed flag.
    /// </summary>
    public class NativeFileModel : NotifyObject, IComparable<NativeFileModel>, IDisposable, ICloneable
    {
        #region 私有字段
        /// <summary>
        /// Set when thumbnail generation for this file failed, so later thumbnail passes skip it.
        /// </summary>
        private bool exportThumbError;

        /// <summary>
        /// 上传文件大小
        /// </summary>
        private string uploadShowSize;

        private string snapThumbsFilePath;

        private DateTime createTime;

        /// <summary>
        /// Last image built by SnapThumbsLocal; the getter replaces it on every read.
        /// </summary>
        private BitmapImage snapThumbsImage;

        private bool isPPTReq;

        private bool bShowUpdateTitle = false;

        private bool isUpload;

        private bool isStylusHover;

        private bool isEnterSpecilWord;

        /// <summary>
        /// Public backing field for Nodes; it stays null until Nodes is first read or assigned.
        /// </summary>
        public CloudFileCollection NodesValue;

        private bool isExpanded;

        private int uploadSuccessPartCount;

        private bool isNetError;

        private long existFileId;

        private int localId;

        private string name;

        private bool isDir;

        private long fileSize;

        private string thumbnailAdress;

        private string previewAddress;

        /// <summary>
        /// Backing list for External; nothing here creates it, so it is null until assigned.
        /// </summary>
        private List<NativeFileModel> external;

        private string fileAdress;

        private string md5;

        private HasSync hasSync;

        private string actualPath;

        private long parentId;

        private NativeFileModel parentModel;

        private string uploadId;

        private bool isSelect;

        private bool isHover;

        private bool isDroping;

        /// <summary>
        /// Starts empty rather than null, so Extension comparisons work before a value is assigned.
        /// </summary>
        private string @extension = string.Empty;

        /// <summary>
        /// Starts true, so items are visible until a caller hides them.
        /// </summary>
        private bool isVisibility = true;

        /// <summary>
        /// Default text of TootipString, listing the characters a file name must not contain.
        /// </summary>
        private string tootipString = "文件名不能包含下列任何字符：\r\n \\ / : * ? “ < > |";
        #endregion

        #region 构造函数
        public NativeFileModel()
        {
        }
        #endregion

        #region 属性

        /// <summary>
        /// 唯一标识
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// md5编码
        /// </summary>
        public string Md5Key { get; set; }

        /// <summary>
        /// 用户标识
        /// </summary>
        public long UserId { get; set; }
        /// <summary>
        /// The setter also notifies ShowName, which is derived from this value.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                #region if
                name = value;
                #endregion

                RaisePropertyChanged("ShowName");
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Directories show the whole name; files drop only the last extension, so "notes.v2.docx"
        /// shows as "notes.v2".
        /// </summary>
        public string ShowName
        {
            get
            {
                return IsDir ? name : Path.GetFileNameWithoutExtension(name);
            }
        }

        /// <summary>
        /// Read from the shared CloudGlobal instance on every access; this class raises no
        /// notification when that value changes.
        /// </summary>
        public bool IsBoardOpen
        {
            get
            {
                return CloudGlobal.Instance.IsBoardOpen;
            }
        }
        public bool IsDir
        {
            get { return isDir; }
            set
            {
                this.isDir = value;
                RaisePropertyChanged("IsDir");
            }
        }

        /// <summary>
        ///     文件大小
        /// </summary>
        public long FileSize
        {
            get
            {
                return fileSize;
            }
            // No change notification is raised here, neither for this value nor for ShowSize,
            // which is computed from it.
            set
            {
                fileSize = value;
            }
        }

        /// <summary>
        /// Empty for directories; files are formatted by CountSize.
        /// </summary>
        public string ShowSize
        {
            get
            {
                if (isDir)
                {
                    return "";
                }
                return CountSize(fileSize);
            }
        }

        /// <summary>
        /// Only .zip and .rar count, in any letter case. The check uses the extension of Name, not
        /// the Extension property.
        /// </summary>
        public bool IsZip
        {
            get
            {
                #region if
                if (isDir)
                {
                    return false;
                }
                #endregion

                var fileType = Path.GetExtension(Name).ToLower();

                return fileType == ".zip" || fileType == ".rar";
            }
        }

        /// <summary>
        /// 导出缩略图出现错误
        /// </summary>
        public bool ExportThumbError
        {
            get
            {
                return exportThumbError;
            }

            set
            {
                #region if
                exportThumbError = value;
                #endregion
            }
        }

        /// <summary>
        /// 上传的文件上传大小
        /// </summary>
        public string UploadShowSize
        {
            get
            {
                return uploadShowSize;
            }

            set
            {
                uploadShowSize = value;
                RaisePropertyChanged("UploadShowSize");
            }
        }
        /// <summary>
        /// A negative stored value, including the initial -1, is replaced by the current time on
        /// the first read and then kept. So an item whose time could not be read shows the time it
        /// was first read.
        /// </summary>
        public long LastModifiedDate
        {
            get
            {
                if (lastModifiedDate < 0)
                {
                    lastModifiedDate = Utils.BasicUtil.ConvertDateTimeToLong(DateTime.Now);
                }
                return lastModifiedDate;
            }
            set
            {
                lastModifiedDate = value;

                RaisePropertyChanged("LastModifiedDate");
            }
        }

        /// <summary>
        /// Recomputed on every read from LastModifiedDate; see GetStrEditTime.
        /// </summary>
        public string StrEditTime { get { return GetStrEditTime(); } }

        /// <summary>
        ///     文件缩略图
        ///     已经废弃
        /// </summary>
        public string ThumbnailAdress
        {
            get
            {
                return thumbnailAdress;
            }
            // Assigning also raises SnapThumbsLocal, so the image binding re-reads.
            set
            {
                thumbnailAdress = value;
                RaisePropertyChanged("SnapThumbsLocal");
            }
        }

        /// <summary>
        ///     创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return createTime;
            }

            set
            {
                #region if
                createTime = value;
                #endregion

                RaisePropertyChanged("CreateTime");
            }
        }

        /// <summary>
        ///     文件扩展名
        /// </summary>
        public string Extension
        {
            get
            {
                return @extension;
            }

            set
            {
                #region if
                @extension = value;
                #endregion

                RaisePropertyChanged("Extension");
            }
        }

        /// <summary>
        /// 缩略图本地缓存
        /// </summary>
        public string SnapThumbsFilePath
        {
            get
            {
                return snapThumbsFilePath;
            }

            // Only a real change acts. It notifies the path, resets SnapThumbsLocal (which raises
            // its own notification) and notifies IsThumbnail, so the image and the thumbnail flag
            // refresh together.
            set
            {
                #region if
                if (snapThumbsFilePath != value)
                {
                    snapThumbsFilePath = value;
                    RaisePropertyChanged("SnapThumbsFilePath");

                    // 当属性更改时
                    this.SnapThumbsLocal = null;
                    RaisePropertyChanged("IsThumbnail");
                }
                #endregion
            }
        }

        /// <summary>
        /// 本地缩略图
        /// </summary>
        public BitmapImage SnapThumbsLocal
        {
            // Builds a new BitmapImage from SnapThumbsFilePath on each read and ignores whatever
            // the setter stored. OnLoad reads the whole file during EndInit, so the PNG is not
            // held open afterward. A null or unloadable path throws inside the try and yields
            // null.
            get
            {
                #region if
                if (this.snapThumbsImage != null)
                {
                    this.snapThumbsImage = null;
                }
                #endregion

                try
                {
                    this.snapThumbsImage = new BitmapImage();
                    this.snapThumbsImage.BeginInit();
                    this.snapThumbsImage.CacheOption = BitmapCacheOption.OnLoad;
                    this.snapThumbsImage.UriSource = new Uri(this.SnapThumbsFilePath);
                    this.snapThumbsImage.EndInit();
                }
                catch (Exception)
                {
                    this.snapThumbsImage = null;
                }

                return this.snapThumbsImage;
            }
            // Whatever is stored here is overwritten on the next read, so the visible effect of
            // assigning is the change notification.
            set
            {
                this.snapThumbsImage = value;
                RaisePropertyChanged("SnapThumbsLocal");
            }
        }

        /// <summary>
        ///     是否是缩略图
        /// </summary>
        public bool IsThumbnail
        {
            // True only when a path is set and the file exists on disk at the moment of reading.
            get
            {
                if (SnapThumbsFilePath == null || !File.Exists(SnapThumbsFilePath))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 缩略图对应的颜色值
        /// </summary>
        public string ThumbnailColor
        {
            // Returns resource keys looked up through SR, chosen by the lower-cased extension of
            // Name. Directories use their own key, and unlisted extensions fall back to the green
            // key.
            get
            {
                #region if
                if (this.isDir)
                {
                    return SR.GetString("Color.Rainbow.06");
                }
                #endregion

                var fileType = Path.GetExtension(Name).ToLower();
                switch (fileType)
                {
                    case ".ppt":
                    case ".pptx":
                        return SR.GetString("Color.Rainbow.Orange"); // ppt橙色
                    case ".doc":
                    case ".docx":
                        return SR.GetString("Color.Rainbow.Blue"); // doc蓝色
                    case ".pdf":
                        return SR.GetString("Color.Rainbow.Red"); // pdf红色
                    case ".txt":
                        return SR.GetString("Color.Rainbow.Violet"); // txt紫色
                    case ".xls":
                    case ".xlsx":
                    case ".xlsm":
                    case ".xlsb":
                    case ".xlt":
                    case ".xltx":
                    case ".xltm":
                    case ".xlam":
                        return SR.GetString("Color.Rainbow.Green"); // xls绿色
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                    case ".bmp":
                    case ".gif":
                    case ".tif":
                    case ".tiff":
                    case ".svg":
                        return SR.GetString("Color.Rainbow.Blue"); // 蓝色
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
        /// Picks an icon resource key in the same order: directories first, then the lower-cased
        /// extension of Name, with a default key for anything unlisted.
        /// </summary>
        public string ThumbnailFontIcon
        {
            get
            {
                if (isDir)
                {
                    return SR.GetString("icon_file_file3_1");
                }

                var fileType = Path.GetExtension(Name).ToLower();
                switch (fileType)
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
        ///    文件同步状态对应的字体图标
        /// </summary>
        public string StatusFontIcon
        {
            // Directories have no status icon. Download, upload and rename states map to the
            // loading icon, Normal maps to none, and any other state maps to the cloud icon.
            get
            {
                if (IsDir)
                {
                    return "";
                }

                switch (this.HasSync)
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
                    default:
                        return SR.GetString("icon_cloud");
                }
            }
        }

        public string PreviewAddress
        {
            get
            {
                return previewAddress;
            }
            set
            {
                previewAddress = value;
            }
        }

        /// <summary>
        /// Newtonsoft serializes this property under the JSON name "fileAdress", not under the
        /// property name.
        /// </summary>
        [JsonProperty("fileAdress")]
        public string FileAddress
        {
            get
            {
                return fileAdress;
            }
            set
            {
                fileAdress = value;
            }
        }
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
        /// 文件同步状态
        /// </summary>
        public HasSync HasSync
        {
            get
            { 
                return hasSync;
            }
            // Also notifies StatusFontIcon, which is computed from this state.
            set
            {
                hasSync = value;
                RaisePropertyChanged("StatusFontIcon");//状态按钮重新赋值
                RaisePropertyChanged("HasSync");
            }
        }

        /// <summary>
        ///     本地文件的路径
        /// </summary>
        public string ActualPath
        {
            get
            {
                return actualPath;
            }
            set
            {
                actualPath = value;
            }
        }

        /// <summary> 
        /// 云盘上归属的父目录id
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
        /// 本地上的主键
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
        /// 父亲模型
        /// </summary>
        public NativeFileModel ParentModel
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
        /// 上传文件的标识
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
        /// 当前资源是否选中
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

        public bool IsHover
        {
            get
            {
                return isHover;
            }

            set
            {
                #region if
                isHover = value;
                #endregion

                RaisePropertyChanged("IsHover");
            }
        }

        /// <summary>
        /// 窗口地板面板打开时是否显示选择框
        /// </summary>
        public bool ShowCheck
        {
            // Always false; the setter ignores its value and only raises the notification.
            get
            {
                return false;
            }

            set
            {
                RaisePropertyChanged("ShowCheck");
            }
        }

        /// <summary>
        /// 获取当前的选择个数
        /// </summary>
        public int SelectCount
        {
            // Always 1, so every SelectCount > 0 check in FileModelOpacity is true.
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// 同类型资料是否可选
        /// </summary>
        public bool CanSelect
        {
            // Only image files are selectable.
            get
            {
                return FileType == SourceType.ImageFile;
            }
        }

        /// <summary>
        /// 文件的透视度
        /// </summary>
        public double FileModelOpacity
        {
            // With the board closed the result is 1, and image files give 1. With the board open,
            // directories, PowerPoint files and all other types give 0.4, because SelectCount is
            // always 1. Example: "a.pptx" with the board open returns 0.4.
            get
            {
                #region if
                if (!CloudGlobal.Instance.IsBoardOpen)
                {
                    return 1;
                }
                if (FileType == SourceType.ImageFile)
                {
                    return 1;
                }

                if (this.IsDir)
                {
                    if (SelectCount > 0)
                    {
                        return 0.4;
                    }
                }
                else
                {
                    if (FileType == SourceType.ClassFile)
                    {
                        if (SelectCount > 0)
                        {
                            return 0.4;
                        }

                        return 1;
                    }
                    else
                    {
                        if (FileType == SourceType.ImageFile)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0.4;
                        }
                    }
                }
                #endregion

                return 1;
            }

            // The setter ignores the value; assigning only asks bindings to recompute the opacity.
            set
            {
                RaisePropertyChanged("FileModelOpacity");
            }
        }

        /// <summary>
        /// 文件是否可以拖动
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
        /// 枚举文件类型
        /// </summary>
        public SourceType FileType
        {
            // Maps the extension of Name to a SourceType for CanSelect and FileModelOpacity;
            // directories are AllFile.
            get
            {
                if (isDir)
                {
                    return SourceType.AllFile;
                }

                // Lower-casing makes the match case-insensitive. A name with no extension gives an
                // empty string and lands in the default AllFile case.
                var fileType = Path.GetExtension(Name).ToLower();
                switch (fileType)
                {
                    case ".ppt":
                    case ".pptx":
                        return SourceType.ClassFile;
                    case ".doc":
                    case ".pdf":
                    case ".txt":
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
        /// 控制图标显示的属性
        /// </summary>
        public bool IsVisibility
        {
            get
            {
                return isVisibility;
            }

            set
            {
                isVisibility = value;
                RaisePropertyChanged("IsVisibility");
            }
        }

        /// <summary>
        /// 当前是否请求ppt
        /// </summary>
        public bool IsPPTReq
        {
            get
            {
                return isPPTReq;
            }

            set
            {
                #region if
                isPPTReq = value;
                #endregion
            }
        }

        /// <summary>
        /// 是否显示更新的标题
        /// </summary>
        public bool BshowUpdateTitle
        {
            get
            {
                return bShowUpdateTitle;
            }

            set
            {
                #region if
                bShowUpdateTitle = value;
                #endregion

                RaisePropertyChanged("BshowUpdateTitle");
            }
        }

        /// <summary>
        /// 是否需要显示上传
        /// </summary>
        public bool IsUpload
        {
            get
            {
                return isUpload;
            }

            set
            {
                isUpload = value;
                RaisePropertyChanged("IsUpload");
            }
        }

        /// <summary>
        /// 触控笔hover
        /// </summary>
        public bool IsStylusHover
        {
            get
            {
                return isStylusHover;
            }

            set
            {
                isStylusHover = value;

                RaisePropertyChanged("IsStylusHover");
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
        /// 文件名中的字符不合法的字符提示
        /// </summary>
        public string TootipString
        {
            get
            {
                return tootipString;
            }

            set
            {
                tootipString = value;

                RaisePropertyChanged("TootipString");
            }
        }

        /// <summary>
        /// nodes打开状态
        /// </summary>
        public bool IsOpen
        {
            get;
            set;
        }

        /// <summary>
        /// Created on first read, so callers get an empty collection instead of null; no
        /// notification is raised when the getter creates it.
        /// </summary>
        public CloudFileCollection Nodes
        {
            get
            {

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

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }

            set
            {
                isExpanded = value;

                RaisePropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// 复制到本地的实际路径
        /// </summary>
        public string CopyToLocalPath
        {
            get;
            set;
        }

        public NativeFileModel CopyParentModel
        {
            get;
            set;
        }

        /// <summary>
        /// 复制到本地的实际临时路径
        /// </summary>
        public string CopyTempPath
        {
            get;
            set;
        }

        public int UploadSuccessPartCount
        {
            get
            {
                return uploadSuccessPartCount;
            }

            set
            {
                uploadSuccessPartCount = value;

                RaisePropertyChanged("UploadSuccessPartCount");
            }
        }

        public int UploadPartCount
        {
            get
            {
                return uploadPartCount;
            }

            set
            {
                uploadPartCount = value;

                RaisePropertyChanged("UploadPartCount");
            }
        }

        /// <summary>
        /// 网络错误
        /// </summary>
        public bool IsNetError
        {
            get
            {
                return isNetError;
            }

            set
            {
                isNetError = value;

                RaisePropertyChanged("IsNetError");
            }
        }


        /// <summary>
        /// 文件存在的表示Id
        /// </summary>
        public long ExistFileId
        {
            get
            {
                return existFileId;
            }
            set
            {
                existFileId = value;
            }
        }

        /// <summary>
        /// No notification is raised; plain get and set of the backing field.
        /// </summary>
        public List<NativeFileModel> External
        {
            get
            {
                return external;
            }
            set { external = value; }
        }
        #endregion

        #region
        /// <summary>
        /// Orders by LastModifiedDate, descending. If this has 200 and c has 100, the result is -1,
        /// so this comes first in an ascending sort. A null argument returns 1, which places null
        /// before non-null items. Reading LastModifiedDate may replace a negative value with the
        /// current time.
        /// </summary>
        public int CompareTo(NativeFileModel c)
        {
            var thisOrder = 1;
            #region if
            if (c == null)
            {
                return thisOrder;
            }
            #endregion

            if (this.LastModifiedDate > c.LastModifiedDate)
            {
                thisOrder = -1;
            }
            else if (this.LastModifiedDate == c.LastModifiedDate)
            {
                thisOrder = 0;
            }
            else
            {
                thisOrder = 1;
            }
            return thisOrder;
        }
        #endregion

        #region 方法函数

        /// <summary>
        /// Converts LastModifiedDate back to a DateTime and compares only its date part. Today
        /// gives "今天 HH:mm", yesterday "昨天 HH:mm", other days of this year "MM-dd HH:mm", and older
        /// dates "yyyy-MM-dd HH:mm". An edit at 14:05 yesterday shows "昨天 14:05".
        /// </summary>
        private string GetStrEditTime()
        {
            var from = Utils.BasicUtil.ConvertLongToDateTime(this.LastModifiedDate);

            var today = DateTime.Today;
            var yestoday = today.AddDays(-1);
            var fromDate = new DateTime(from.Year, from.Month, from.Day);

            if (fromDate == today)
            {
                return "今天 " + from.ToString("HH:mm");
            }
            else if (fromDate == yestoday)
            {
                return "昨天 " + from.ToString("HH:mm");
            }
            else if (fromDate.Year == DateTime.Today.Year)
            {
                return from.ToString("MM-dd HH:mm");
            }
            else
            {
                return from.ToString("yyyy-MM-dd HH:mm");
            }
        }

        /// <summary>
        /// Formats a byte count with two decimals in 1024-based units: below 1048576 it is KB,
        /// below 1073741824 it is MB, otherwise GB. For example, 512 gives "0.50KB", and 5000000
        /// gives 5000000/1024/1024 ≈ 4.768, so "4.77MB".
        /// </summary>
        public static string CountSize(long size)
        {
            string m_strSize = "";
            long FactSize = 0;
            FactSize = size;
            if (FactSize < 1048576)
                m_strSize = (FactSize / 1024.00).ToString("F2") + "KB";
            else if (FactSize >= 1048576 && FactSize < 1073741824)
                m_strSize = (FactSize / 1024.00 / 1024.00).ToString("F2") + "MB";
            else if (FactSize >= 1073741824)
                m_strSize = (FactSize / 1024.00 / 1024.00 / 1024.00).ToString("F2") + "GB";
            return m_strSize;
        }

        #region IDisposable Support
        /// <summary>
        /// Records whether Dispose has already run.
        /// </summary>
        private bool disposedValue = false; // 要检测冗余调用

        /// <summary>
        /// Only sets the flag and releases nothing; the second and later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }


        /// <summary>
        /// Explicit ICloneable member that forwards to the typed Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Shallow copy: value fields are copied, but reference members such as ParentModel, Nodes,
        /// External and the cached thumbnail image are shared with the original.
        /// </summary>
        public NativeFileModel Clone()
        {
            return (NativeFileModel)this.MemberwiseClone();
        }

        /// <summary>
        /// Default part count of 1 for UploadPartCount.
        /// </summary>
        private int uploadPartCount = 1;
        /// <summary>
        /// Starts at -1 so LastModifiedDate can recognise an unset time and substitute the current
        /// time.
        /// </summary>
        private long lastModifiedDate = -1;
        #endregion
        #endregion
    }
}
