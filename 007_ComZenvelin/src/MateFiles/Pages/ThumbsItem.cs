/*
 * One thumbnail entry: slide id, position, source file and a lazily created, down-scaled image for
 * binding. The image is built from FileName at 200 by 150 through ImageUtil.GetSource. This
 * happens at once when FileName changes, or on a timer thread when a shown item's Image is read
 * while still empty. Setting Showed to false drops the image; setting it back to true raises
 * Image, so the binding reads it and triggers a reload. Loads for one item are serialized by a
 * per-item lock.
 */
namespace Com.Zenvelin.MateFiles.Pages
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Timers;
    using Com.Zenvelin.Utils;

    public class ThumbsItem : NotifyObject
    {
        #region 构造函数

        public ThumbsItem() { }

        public ThumbsItem(int i , string id)
            : this()
        {
            this.Index = i;
            this.Id = id;
        }
        /// <summary>
        /// FileName is assigned after index and id are set, so its setter already builds the image;
        /// HasPhoto is set only for a non-empty name.
        /// </summary>
        public ThumbsItem(string pfileName, int index, string id)
            : this(index , id)
        {
            this.FileName = pfileName;
            if (!string.IsNullOrEmpty(this.FileName))
            {
                HasPhoto = true;
            }
        }

        #endregion
        /// <summary>
        /// Per-item lock that serializes image loads started from the FileName setter, from Replace
        /// and from timer callbacks.
        /// </summary>
        private readonly object lockfile = new object();
        private bool showed;

        /// <summary>
        ///     是否显示缩略图
        /// </summary>
        public bool Showed
        {
            get
            {
                return this.showed;
            }

            set
            {
                // ConsultNum is raised on every assignment, even when the value does not change.
                this.RaisePropertyChanged("ConsultNum");
                if (this.showed != value)
                {
                    this.showed = value;
                    this.RaisePropertyChanged("Showed");
                    // Hiding releases the image. Showing only raises Image, so a bound view calls
                    // the getter, which starts the lazy load.
                    if (!this.showed)
                    {
                        this.Image = null;
                    }
                    else
                    {
                        this.RaisePropertyChanged("Image");
                    }
                }
            }
        }

        private bool hasPhoto = false;

        public bool HasPhoto
        {
            get
            {
                return this.hasPhoto;
            }

            set
            {
                this.hasPhoto = value;
                this.RaisePropertyChanged("HasPhoto");
            }
        }

        private bool operating = false;
        public bool Operating
        {
            get
            {
                return this.operating;
            }

            set
            {
                if (this.operating != value)
                {
                    this.operating = value;
                    this.RaisePropertyChanged("Operating", "SowDelBtn");
                }
            }
        }

        /// <summary>
        /// 幻灯片id
        /// </summary>
        public string Id { get; set; }

        private string fileName;
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set
            {
                if (fileName != value)
                {
                    fileName = value;
                    this.RaisePropertyChanged("FileName");
                    this.CreateReduceImage();
                }
            }
        }

        private ImageSource image;
        /// <summary>
        ///     缩略图图像
        /// </summary>
        public ImageSource Image
        {
            get
            {
                // A one-shot 1 ms timer runs CreateReduceImage on a thread-pool thread, while this
                // read still returns null and the later Image assignment raises the change. Each
                // such read before the load finishes starts another timer, and the lock makes
                // those loads run one after another.
                if (this.image == null && this.Showed)
                {

                    Timer timerElapsed = new Timer(1)
                    {
                        AutoReset = false,
                        Enabled = true
                    };
                    timerElapsed.Elapsed += (s, e) => { this.CreateReduceImage(); };

                }
                return image;
            }

            set
            {
                if (this.image != value)
                {
                    this.image = value;
                    // Freezing makes the image read-only and readable from threads other than the
                    // one that created it, such as the timer thread above.
                    if (image != null && image.CanFreeze)
                    {
                        this.image.Freeze();
                    }
                    this.RaisePropertyChanged("Image");
                }
            }
        }

        private int index;
        /// <summary>
        ///     下标
        /// </summary>
        public int Index
        {
            get
            {
                return this.index;
            }

            set
            {
                if (this.index != value)
                {
                    this.index = value;
                    this.RaisePropertyChanged("Index");
                }
            }
        }

        private bool isDroging;

        public bool IsDroging
        {
            get
            {
                return isDroging;
            }

            set
            {
                this.isDroging = value;
                this.RaisePropertyChanged("IsDroging");
            }
        }

        /// <summary>
        ///     重置缩略图图像大小
        /// </summary>
        public void CreateReduceImage(bool overwrite = false)
        {
            // File.Exists is false for a null, empty or missing path, and in that case the current
            // image is left as it is.
            if (File.Exists(FileName))
            {
                lock (this.lockfile)
                {
                    Image = ImageUtil.GetSource(FileName, 200, 150, 0, BitmapCacheOption.OnLoad);
                }
            }
        }
    }
}
