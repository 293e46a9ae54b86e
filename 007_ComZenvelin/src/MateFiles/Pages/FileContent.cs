/*
 * Holds one slide document: its JSON metadata, its SlidePages collection and its thumbnail state,
 * read from and written to UTF-8 files through Newtonsoft.Json with a ShapeConverter. Create
 * deserializes a file into an instance, and Save serializes either this instance or another one to
 * a path; only fields marked JsonProperty take part, so thumbnails and flags stay in memory.
 * Several getters fill state lazily (Time, FileId, SlidePages, SnapThumbs), so reading a property
 * can change the object. Assigning SlidePages clears SnapThumbs, and Dispose disposes every page,
 * so the instance owns its pages.
 */
#region using


#endregion



namespace Com.Zenvelin.MateFiles.Pages
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Media.Imaging;

    using Newtonsoft.Json;

    using Com.Zenvelin.MateFiles.Shapes;
    using Com.Zenvelin.Utils;

    #endregion using

    /// <summary>
    /// Only members marked JsonProperty are read or written; snapThumbs, snapThumbsFilePath, the
    /// cached image and the flags below never appear in the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FileContent : NotifyObject, IComparable<FileContent>, IDisposable
    {
        /// <summary>
        /// Shared sentinel built in the static constructor with a fixed large time value, which is
        /// exactly what IsEmpty tests for.
        /// </summary>
        public static FileContent Empty;

        /// <summary>
        /// Shared fallback thumbnail loaded once by the static constructor; it stays null if that
        /// load fails.
        /// </summary>
        private static BitmapImage defaultImage;

        [JsonProperty]
        private readonly string ver = FileConstants.FileVersion;

        [JsonProperty]
        private int fileVer;

        [JsonProperty("owner")]
        private string owner;

        /// <summary>
        /// Serialization writes the field, not the FileId property, so a saved file carries an id
        /// only once FileId has been read or set.
        /// </summary>
        [JsonProperty("fileId")]
        private string fileId;

        [JsonProperty("filetitle")]
        private string filetitle;

        /// <summary>
        /// NullValueHandling.Ignore leaves "pages" out of the JSON while the field is still null,
        /// that is, before SlidePages has been read or set.
        /// </summary>
        [JsonProperty("pages", NullValueHandling = NullValueHandling.Ignore)]
        private SlidePages slidePages;

        /// <summary>
        /// Created on first read of SnapThumbs and cleared whenever a different non-null SlidePages
        /// is assigned.
        /// </summary>
        private ThumbsPhotos snapThumbs;

        [JsonProperty]
        private string thumbnailAdress;

        private string snapThumbsFilePath;
        private BitmapImage snapThumbsImage;

        public bool IsOnLineInserting = false;

        private bool isEnterSpecilWord = false;

        /// <summary>
        /// Starts true, so a new instance counts as changed until a caller resets HasChanged.
        /// </summary>
        private bool hasChanged = true;

        #region 构造函数

        public FileContent()
        {
            // Stamps the creation time. Newtonsoft also runs this constructor, and a
            // lastModifiedDate present in the JSON then overwrites the stamp.
            this.Time = BasicUtil.ConvertDateTimeToLong(DateTime.Now);
        }

        /// <summary>
        /// Finalizer path: Dispose(false) skips the pages and only drops the cached image.
        /// </summary>
        ~FileContent()
        {
            this.Dispose(false);
        }

        #endregion 构造函数

        #region 属性

        public static BitmapImage DefaultImage
        {
            get { return FileContent.defaultImage; }

            set { FileContent.defaultImage = value; }
        }

        public string Ver
        {
            get
            {
                return this.ver;
            }
        }

        public int Filever
        {
            get
            {
                return this.fileVer;
            }

            set
            {
                this.fileVer = value;
            }
        }

        public long Time
        {
            get
            {
                // A negative stored time, such as the initial -1, is replaced by the current time
                // on first read, so callers never see a negative Time.
                if (this.time < 0)
                {
                    this.time = BasicUtil.ConvertDateTimeToLong(DateTime.Now);
                }

                return this.time;
            }

            // Raises StrEditTime so bound text is re-formatted; no change is raised under the name
            // Time.
            private set
            {
                this.time = value;
                this.RaisePropertyChanged("StrEditTime");
            }
        }

        public string StrEditTime
        {
            get
            {
                return this.GetStrEditTime();
            }
        }

        public string Owner
        {
            get
            {
                return this.owner;
            }

            set
            {
                this.owner = value;
            }
        }

        public string FileId
        {
            get
            {
                // Lazily creates a 32-character hexadecimal id from a new GUID ("N" format, no
                // hyphens) when the stored id is null or empty, and keeps it.
                if (string.IsNullOrEmpty(this.fileId))
                {
                    Guid newGuid = Guid.NewGuid();
                    this.fileId = newGuid.ToString("N");
                }

                return this.fileId;
            }

            set
            {
                this.fileId = value;
            }
        }

        public string FileTitle
        {
            get
            {
                // Null reads as an empty string and whitespace is trimmed on read only; the setter
                // stores the raw value, so the JSON keeps the untrimmed title.
                return (this.filetitle ?? "").Trim();
            }

            set
            {
                this.filetitle = value;
                this.RaisePropertyChanged("FileTitle");
            }
        }

        public virtual SlidePages SlidePages
        {
            get
            {
                if (this.slidePages == null)
                {
                    this.slidePages = new SlidePages();
                }

                return this.slidePages;
            }

            set
            {
                // Only a different instance is applied. For a non-null value the old thumbnails
                // are cleared; for null, the next read of SlidePages creates a fresh empty
                // collection.
                if (this.slidePages != value)
                {
                    this.slidePages = value;
                    if (value != null)
                    {
                        // The lock is taken on the newly assigned collection, since the getter now
                        // returns it.
                        lock (this.SlidePages)
                        {
                            this.SnapThumbs.Clear();
                        }
                    }

                    // Raises the public name, the field name and PageCount, which is derived from
                    // the page collection.
                    this.RaisePropertyChanged("SlidePages", "PageCount", "slidePages");
                }
            }
        }

        public virtual int PageCount
        {
            get
            {
                // Goes through the getter, so this is 0 rather than a NullReferenceException when
                // no pages have been set.
                return this.SlidePages.Count;
            }
        }

        public ThumbsPhotos SnapThumbs
        {
            get
            {
                if (snapThumbs == null)
                {
                    snapThumbs = new ThumbsPhotos();
                }
                return snapThumbs;
            }

            set
            {
                this.snapThumbs = value;
                this.RaisePropertyChanged("SnapThumbs");
            }
        }

        public string ThumbnailAdress
        {
            get
            {
                return thumbnailAdress;
            }

            set
            {
                this.thumbnailAdress = value;

                // Raises SnapThumbsLocal rather than ThumbnailAdress, so bound thumbnail images
                // are read again.
                this.RaisePropertyChanged("SnapThumbsLocal");
            }
        }

        public string SnapThumbsFilePath
        {
            get
            {
                return snapThumbsFilePath;
            }

            set
            {
                // Only a changed path drops the cached image; this setter raises no change
                // notification of its own.
                if (this.snapThumbsFilePath != value)
                {
                    this.snapThumbsFilePath = value;
                    this.SnapThumbsLocal = null;
                }
            }
        }

        public BitmapImage SnapThumbsLocal
        {
            get
            {
                // A null path or a missing file falls back to the shared default image. A log
                // entry is written only when a path was given; for example, a path to a deleted
                // file logs on every read.
                if (this.SnapThumbsFilePath == null || !File.Exists(this.SnapThumbsFilePath))
                {
                    if (this.snapThumbsFilePath != null)
                    {
                        this.Log.Info(string.Format("SnapThumbsFilePath: {0} IS Not Exists", this.SnapThumbsFilePath));
                    }
                    return defaultImage;
                }

                if (this.snapThumbsImage != null)
                {
                    this.snapThumbsImage = null;
                }

                try
                {
                     
                    // A new BitmapImage is built on every read. OnLoad caching reads the whole
                    // file during EndInit, so the file is not held open afterwards.
                    this.snapThumbsImage = new BitmapImage();
                    this.snapThumbsImage.BeginInit();
                    this.snapThumbsImage.CacheOption = BitmapCacheOption.OnLoad;
                    this.snapThumbsImage.UriSource = new Uri(this.SnapThumbsFilePath);
                    this.snapThumbsImage.EndInit();
                }
                catch (Exception ex)
                {
                    // A file that exists but cannot be decoded yields null here, not the default
                    // image.
                    this.snapThumbsImage = null;
                }

                return this.snapThumbsImage;
            }

            set
            {
                this.snapThumbsImage = value;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Reads the raw field, so the lazy fix-up in Time does not run; true for the Empty
                // sentinel and any instance whose stored time is at least that value.
                return time >= 253402185600000;
            }
        }

        public bool HasPage
        {
            get
            {
                return this.SlidePages.Count > 0;
            }
        }

        public bool HasChanged
        {
            get
            {
                return hasChanged;
            }

            set
            {
                this.hasChanged = value;
            }
        }

        public bool IsEnterSpecilWord
        {
            get
            {
                return this.isEnterSpecilWord;
            }

            set
            {
                this.isEnterSpecilWord = value;
                this.RaisePropertyChanged("IsEnterSpecilWord");
            }
        }

        #endregion

        #region 方法

        static FileContent()
        {
            // The object initializer runs after the instance constructor, so the fixed time
            // replaces the creation stamp.
            Empty = new FileContent { time = 253402185600000 };

            defaultImage = null;

            try
            {
                string imageUrl = $"Images/defaultThumbs.png";
                // Pack URI into the resources of the Com.Zenvelin.WhiteBoard assembly; any failure
                // is logged and leaves DefaultImage null.
                imageUrl = $"pack://application:,,,/Com.Zenvelin.WhiteBoard;component/{imageUrl}";
                DefaultImage = new BitmapImage(new Uri(imageUrl));
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("FileContent:", ex);
                DefaultImage = null;
            }
        }

        /// <summary>
        /// Serialized as lastModifiedDate; -1 is the value the Time getter treats as unset.
        /// </summary>
        [JsonProperty("lastModifiedDate")]
        private long time = -1;

        public static FileContent Create(string text)
        {
            FileContent data = null;

            try
            {
                // The argument is a file path. Null or empty input returns null, and so does any
                // read or parse error, which is only written to the console.
                if (string.IsNullOrEmpty(text)) return null;
                data = JsonConvert.DeserializeObject<FileContent>(FileUtil.ReadFile(text, Encoding.UTF8), new ShapeConverter());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
           
            return data;
        }


        public void UpdateEditTime()
        {
            this.Time = BasicUtil.ConvertDateTimeToLong(DateTime.Now);
        }

        public string Save(string fileName = null, FileContent fileContent = null)
        {
            // Without a path nothing is written and null is returned.
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            string json = null;
            // Serializes the given instance instead of this one when it is supplied, in both cases
            // with the same ShapeConverter that Create uses.
            if (fileContent == null)
            {
                json = JsonConvert.SerializeObject(this, new ShapeConverter());
            }
            else
            {
                json = JsonConvert.SerializeObject(fileContent, new ShapeConverter());
            }

            // Errors from writing are not caught here and reach the caller.
            FileUtil.WriteFile(fileName, json, Encoding.UTF8);

            return fileName;
        }

        public string GetFileJson()
        {
            // Unlike Save, this passes no ShapeConverter.
            return JsonConvert.SerializeObject(this);
        }

        public int IndexOf(SlidePage slidePage)
        {
            return this.SlidePages.IndexOf(slidePage);
        }

        public bool Remove(SlidePage slide)
        {
            return this.SlidePages.Remove(slide);
        }

        public override string ToString()
        {
            return this.GetFileJson();
        }

        /// <summary>
        /// Sorts newest first: an older instance compares greater. For example, this.Time 100
        /// against c.Time 200 gives 1, so this sorts after c; a null argument also returns 1.
        /// </summary>
        public int CompareTo(FileContent c)
        {
            int res = 1;
            if (c == null)
                return res;

            if (this.Time < c.Time)
            {
                res = 1;
            }
            else if (this.Time == c.time)
            {
                res = 0;
            }
            else
            {
                res = -1;
            }
            return res;
        }

        #region 销毁方法

        private bool disposedValue; // 检测冗余的方法
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {

                    // Iterates a copy, so the page collection can change while pages are disposed,
                    // then empties it. This runs only from Dispose(), never from the finalizer.
                    foreach (var item in this.SlidePages.ToArray())
                    {
                        item.Dispose();
                    }
                    this.SlidePages.Clear();
                }
                this.snapThumbsImage = null;

                // Set on both paths, so a second Dispose call or a later finalizer does nothing.
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion 销毁方法

        #region 私有方法

        private string GetStrEditTime()
        {
            // Compares only the date part with today and yesterday. For example, an edit yesterday
            // at 09:05 gives "昨天 09:05", while one three days ago is shown as yyyy-MM-dd HH:mm.
            DateTime dt = BasicUtil.ConvertLongToDateTime(this.Time);

            DateTime today = DateTime.Today;
            DateTime yestoday = today.AddDays(-1);

            DateTime dt1 = new DateTime(dt.Year, dt.Month, dt.Day);

            if (dt1 == today)// 今天
            {
                return "今天 " + dt.ToString("HH:mm");
            }
            else if (dt1 == yestoday) //昨天
            {
                return "昨天 " + dt.ToString("HH:mm");
            }
            else
            {
                return dt.ToString("yyyy-MM-dd HH:mm");
            }
        }

        #endregion
    }
    #endregion 方法
    }
