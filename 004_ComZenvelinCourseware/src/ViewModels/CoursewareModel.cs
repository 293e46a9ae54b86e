/*
 * Holds the metadata of one courseware file for WPF binding, and raises change notifications for
 * the members the UI shows. Several display values are worked out again on every read. The color
 * key, icon key, thumbnail kind and resource kind come from the file extension. The thumbnail
 * image and its existence check come from SnapThumbsFilePath, and setting that path announces
 * every value that depends on it so bindings reload. Some getters fill in defaults the first time
 * they are read: the modification stamp and the preview address. The category text is looked up in
 * the shared CoursewareGlobal list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.Interaction;
using Newtonsoft.Json;
using Com.Zenvelin.Courseware.Interaction.DataModel;
using Com.Zenvelin.Utils;
using System.IO;

namespace Com.Zenvelin.Courseware.ViewModels
{
    public class CoursewareModel : NotifyObject, IComparable<CoursewareModel>, IDisposable
    {
        private String snapThumbsFilePath;

        /// <summary>
        /// 缩略图，实际用图
        /// </summary>
        public String SnapThumbsFilePath
        {
            get { return snapThumbsFilePath; }
            set
            {
                // Notifications fire only on a real change. Assigning null to SnapThumbsLocal
                // raises its change, so bindings read its getter again, and that getter loads the
                // image from the new path. IsThumbnail and IsWordThumbnail also depend on the
                // path, so both are announced.
                if (snapThumbsFilePath != value)
                {
                    snapThumbsFilePath = value;
                    this.RaisePropertyChanged("SnapThumbsFilePath");
                    SnapThumbsLocal = null;
                    this.RaisePropertyChanged("IsThumbnail");
                    this.RaisePropertyChanged("IsWordThumbnail");
                }
            }
        }
        // Held as object: a BitmapImage field would load PresentationCore with the model, also where
        // only its data is used (web replies, downloads).
        private object snapThumbsImage;

        /// <summary>
        /// Each read builds a fresh BitmapImage from SnapThumbsFilePath and overwrites the stored
        /// value, so the setter mostly serves to raise the change. The getter also runs when
        /// ThumbnailAddress is set and when the object is serialized.
        /// </summary>
        public BitmapImage SnapThumbsLocal
        {
            get
            {
                if (this.SnapThumbsFilePath == null)
                {
                    return null;
                }
                
                try
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad decodes the whole image during EndInit, so the file is not kept open
                    // afterwards and can be replaced or deleted.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    // The Uri constructor needs an absolute path or URI. A relative path, or a
                    // file that cannot be read, throws inside this try.
                    image.UriSource = new Uri(this.SnapThumbsFilePath);
                    image.EndInit();
                    snapThumbsImage = image;
                }
                catch (Exception)
                {
                    // Any failure gives no image rather than an exception, so a bound Image simply
                    // stays empty.
                    snapThumbsImage = null;
                }
                return snapThumbsImage as BitmapImage;
            }
            set
            {
                snapThumbsImage = value;
                this.RaisePropertyChanged("SnapThumbsLocal");
            }
        }
        public bool IsThumbnail
        {
            get
            {
                // The file is checked on disk at every read, so the result can change with no
                // notification when the file appears or disappears.
                if (this.SnapThumbsFilePath == null || !File.Exists(this.SnapThumbsFilePath))
                    return false;
                else
                    return true;
            }
        }

        public bool IsWordThumbnail
        {
            get
            {
                // Name must not be null, because GetExtension(null) returns null and ToLower would
                // then throw. The match is a substring search in the joined list. For example,
                // "Plan.XLSX" gives ".xlsx", which is found, so the result is true only when the
                // thumbnail file also exists.
                string ext = System.IO.Path.GetExtension(this.Name).ToLower();
                return this.IsThumbnail && ".doc.docx.txt.xls.xlsx.xlsm.xlsb.xlt.xltx.xltm.xlam".Contains(ext);
            }
        }

        /// <summary>
        /// 缩略图背景颜色
        /// </summary>
        public string ThumbnailColor
        {
            get
            {
                // Lowercasing makes the match case-insensitive, and the result is a resource key
                // resolved through SR.GetString, not a color literal. For example, "Talk.PPTX"
                // gives ".pptx" and so "Color.Rainbow.Orange". Unlisted extensions fall to the
                // default and share the spreadsheet key.
                string ext = System.IO.Path.GetExtension(this.Name).ToLower();
                switch (ext)
                {
                    case ".ppt":
                    case ".pptx":
                        return SR.GetString("Color.Rainbow.Orange");

                    case ".doc":
                    case ".docx":
                    case ".zip":
                    case ".rar":
                    case ".7z":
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
                    case ".wmv":
                    case ".flv":
                    case ".swf":
                    case ".mpg":
                        return SR.GetString("Color.Rainbow.08");
                    default:
                        return SR.GetString("Color.Rainbow.Green");
                }
            }
        }

        /// <summary>
        /// 缩略图文件类型字体图标
        /// </summary>
        public string ThumbnailFontIcon
        {
            get
            {
                // The lists here differ from ThumbnailColor. ".svg" gets the image icon here but
                // the default color there, while ".tif", ".tiff" and ".7z" get a color there but
                // the default icon here.
                string ext = System.IO.Path.GetExtension(this.Name).ToLower();
                switch (ext)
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
                    case ".wmv":
                    case ".mp4":
                    case ".rmvb":
                    case ".rm":
                    case ".mpg":
                    case ".swf":
                        return SR.GetString("icon_file_video_2");

                    case ".zip":
                    case ".rar":
                        return SR.GetString("icon_file_zip_2");

                    default:
                        return SR.GetString("icon_file_default_2");
                }
            }
        }
        public long Id { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>		
        private string name;
        public string Name
        {
            get { return this.name; }
            set
            {
                this.name = value;
                // Only Name is announced here. ThumbnailColor, ThumbnailFontIcon and
                // IsWordThumbnail are derived from Name but receive no notification from this
                // setter.
                RaisePropertyChanged("Name");
            }
        }
        /// <summary>
        /// 文件大小
        /// </summary>		
        private long size;
        public long Size
        {
            get { return this.size; }
            // This raises no notification, and neither ShowSize nor Size is announced when it
            // changes.
            set { this.size = value; }
        }

        /// <summary>
        /// The raw byte count is formatted on every read through CountSize.
        /// </summary>
        public string ShowSize
        {
            get { return CountSize(this.size); }
        }

        /// <summary>
        /// A value of -1 means "not set yet". The getter treats any negative value this way.
        /// </summary>
        private long lastModifiedDate = -1;
        public long LastModifiedDate
        {
            get
            {
                // The first read of a negative value stamps the current time through
                // BasicUtil.ConvertDateTimeToLong and keeps it, so later reads return that same
                // stamp. Setting a negative value makes the next read stamp again.
                if (this.lastModifiedDate < 0)
                    this.lastModifiedDate = BasicUtil.ConvertDateTimeToLong(DateTime.Now);
                return this.lastModifiedDate;
            }
            set
            {
                this.lastModifiedDate = value;
                // The notification names StrEditTime, not LastModifiedDate.
                RaisePropertyChanged("StrEditTime");
            }
        }
        private string thumbnailAddress;

        public string ThumbnailAddress
        {
            get { return thumbnailAddress; }
            set
            {
                thumbnailAddress = value;
                // Passing this.SnapThumbsLocal runs its getter, which reloads the image from
                // SnapThumbsFilePath before the change is raised.
                RaisePropertyChanged(this.SnapThumbsLocal, "ThumbnailAddress");
            }
        }

        private bool isHover;

        public bool IsHover
        {
            get { return isHover; }
            set
            {
                isHover = value;
                RaisePropertyChanged("IsHover");
            }
        }

        private long chapterid;

        public long Chapterid
        {
            get { return chapterid; }
            set { chapterid = value; }
        }
        /// <summary>
        /// 扩展名
        /// </summary>		
        private string fileExt;

        public string FileExt
        {
            get { return fileExt; }
            set { fileExt = value; }
        }
        /// <summary>
        /// 文件类型 注意： 课件类型
        /// </summary>		
        private long fileType;

        public long FileType
        {
            get { return fileType; }
            set { fileType = value; }
        }

        private long forks;

        public long Forks
        {
            get { return forks; }
            set { forks = value; }
        }
        /// <summary>
        /// 分组ID
        /// </summary>		
        private long groupId;

        public long GroupId
        {
            get { return groupId; }
            set { groupId = value; }
        }
        /// <summary>
        /// 是否行内资源
        /// </summary>		
        private long inline;

        public long Inline
        {
            get { return inline; }
            set { inline = value; }
        }

        public bool IsVisibility
        {
            get { return isVisibility; }
            set
            {
                isVisibility = value;
                RaisePropertyChanged("IsVisibility");
            }
        }
        /// <summary>
        /// The initializer makes every new item start visible.
        /// </summary>
        private bool isVisibility = true;

        /// <summary>
        /// 是否master 资源
        /// </summary>		
        private long master;

        public long Master
        {
            get { return master; }
            set { master = value; }
        }
        /// <summary>
        /// 如果此资源是master资源，则记录被合并的次数；如果此资源为行内资源，则记录其master资源ID
        /// </summary>		
        private long masterId;

        public long MasterId
        {
            get { return masterId; }
            set { masterId = value; }
        }
        /// <summary>
        /// Md5校验码
        /// </summary>		
        private string md5;

        public string Md5
        {
            get { return md5; }
            set { md5 = value; }
        }
        /// <summary>
        /// 路径
        /// </summary>		
        private string path;

        public string Path
        {
            get { return path; }
            set { path = value; }
        }
        /// <summary>
        /// 类型ID
        /// </summary>		
        private long typeId;

        public long TypeId
        {
            get { return typeId; }
            set { typeId = value; }
        }

        /// <summary>
        /// The default is -1, and unlike LastModifiedDate no getter replaces it.
        /// </summary>
        private long uploadTime = -1;

        public long UploadTime
        {
            get { return uploadTime; }
            set { uploadTime = value; }
        }
        /// <summary>
        /// 上传人
        /// </summary>		
        private long uploadUser;

        public long UploadUser
        {
            get { return uploadUser; }
            set { uploadUser = value; }
        }
        /// <summary>
        /// 版本号
        /// </summary>		
        private long version;

        public long Version
        {
            get { return version; }
            set { version = value; }
        }

        private long year;

        public long Year
        {
            get { return year; }
            set { year = value; }
        }

        private bool isStylusHover;

        public bool IsStylusHover
        {
            get { return isStylusHover; }
            set
            {
                isStylusHover = value;
                RaisePropertyChanged("IsStylusHover");
            }
        }
        public bool IsCancel
        {
            get;
            set;
        }

        private String thimbnailMd5;

        public String ThimbnailMd5
        {
            get { return thimbnailMd5; }
            set { thimbnailMd5 = value; }
        }

        private String transitMd5;

        public String TransitMd5
        {
            get { return transitMd5; }
            set { transitMd5 = value; }
        }

        private String transitAddress;

        public String TransitAddress
        {
            get { return transitAddress; }
            set { transitAddress = value; }
        }

        /// <summary>
        /// Both lists start empty, so callers can add items without a null check. The setters
        /// accept any value, null included.
        /// </summary>
        private CoursewareCollection associatedResources = new CoursewareCollection();

        public CoursewareCollection AssociatedResources
        {
            get { return associatedResources; }
            set { associatedResources = value; }
        }
        private List<CoursewareModel> externalResources = new List<CoursewareModel>();

        public List<CoursewareModel> ExternalResources
        {
            get { return externalResources; }
            set { externalResources = value; }
        }

        public SourceType ExtensionType
        {
            get
            {
                // The switch uses FileExt as stored: it is case-sensitive, needs the leading dot,
                // and ignores Name. ".PPTX", null or an unlisted value falls to 文档.
                switch (this.fileExt)
                {
                    case ".ppt":
                    case ".pptx":
                        return SourceType.课件;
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
                        return SourceType.文档;
                    case ".png":
                    case ".jpg":
                    case ".bmp":
                    case ".jpeg":
                    case ".gif":
                    case ".svg":
                        return SourceType.图片;
                    case ".mp3":
                    case ".wav":
                    case ".wma":
                    case ".ogg":
                    case ".aac":
                        return SourceType.音频;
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
                        return SourceType.视频;
                    default:
                        return SourceType.文档;
                }
            }
        }

        private string sourceAddress;

        public string SourceAddress
        {
            get { return sourceAddress; }
            set { sourceAddress = value; }
        }
        private bool isOpen;

        public bool IsOpen
        {
            get { return isOpen; }
            set { isOpen = value; }
        }

        /// <summary>
        /// 主文件地址
        /// </summary>
        public string MainFilePath { get; set; }

        public bool IsPriority
        {
            get
            {
                // Only a value of exactly 1 counts; 0 and every other value give false.
                return this.Priority == 1;
            }
        }
        /// <summary>
        /// 课件优先级 0:不是优先 1:优先
        /// </summary>
        private long priority;

        public long Priority
        {
            get { return priority; }
            set { priority = value; }
        }


        /// <summary>
        /// 课件分类ID
        /// </summary>
        private long category;

        public long Category
        {
            get { return category; }
            set { category = value; }
        }

        public string StrType
        {
            get
            {
                // Every read runs a linear search of the shared CategoriesMsg list and takes the
                // first entry with a matching id. FirstOrDefault throws ArgumentNullException if
                // that list is null.
                CategoriesMsg cc = CoursewareGlobal.Instance.CategoriesMsg.FirstOrDefault(x => x.CategoryId == this.Category);
                if (cc != null)
                {
                    return cc.CategoryName;
                }
                return "";
            }
        }

        private string previewUrl;

        /// <summary>
        /// VIP 为转换success 文件预览URL
        /// </summary>
        public string PreviewUrl
        {
            get
            {
                // A null or empty value is replaced by a fixed fallback address, which is stored
                // in the field. Reads then return that address until the setter assigns an empty
                // value again, and the next read fills it in once more.
                if (string.IsNullOrEmpty(previewUrl))
                {
                    previewUrl = "http://vip.ow365.cn/?i=34&n=5&furl=http" +
                        "%3A%2F%2Fofficeweb365.com%2Fviewfile%2F%E6%B7%B1%E5%85%A5%E6%B5%85%E5%87%BAHTML5%E6%B8%B8%E6%88%8F%E5%BC%80%E5%8F%91.pptx&p=1";
                }
                return previewUrl;
            }
            set
            {
                previewUrl = value;
            }
        }

        /// <summary>
        /// 计算文件大小显示
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static String CountSize(long size)
        {
            String fileSize = "";
            long tmpSize = 0;
            tmpSize = size;
            // 1048576 is 1024² and 1073741824 is 1024³. The three branches cover every long, so
            // the result is never empty. For example, 1536 gives "1.50KB", 5242880 gives "5.00MB"
            // and 0 gives "0.00KB"; negative sizes also take the KB branch. F2 formats with the
            // current culture's decimal separator.
            if (tmpSize < 1048576)
            {
                fileSize = ((double)tmpSize / 1024).ToString("F2") + "KB";
            }
            else if (tmpSize >= 1048576 && tmpSize < 1073741824)
            {
                fileSize = ((double)tmpSize / 1024 / 1024).ToString("F2") + "MB";
            }
            else if (tmpSize >= 1073741824)
            {
                fileSize = ((double)tmpSize / 1024 / 1024 / 1024).ToString("F2") + "GB";
            }
            return fileSize;
        }

        #region IDisposable Support

        private bool disposedValue;
        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the flag is set, so calls after the first do nothing, and no resources are
            // released.
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.

            Dispose(true);
        }
        #endregion

        public int CompareTo(CoursewareModel other)
        {
            throw new NotImplementedException();
        }

        public override string ToString()
        {
            // With default settings Json.NET reads every public getter. Serializing can therefore
            // load the thumbnail image, check the file on disk, stamp LastModifiedDate, fill in
            // the PreviewUrl fallback and look up the category.
            return JsonConvert.SerializeObject(this);

        }
    }

}
