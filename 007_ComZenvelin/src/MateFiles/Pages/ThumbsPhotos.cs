/*
 * Observable list of ThumbsItem entries plus Count and HasPhoto values for binding. Each mutating
 * method changes Sources and then assigns Count; that setter ignores the value and only raises the
 * Count change, so bindings re-read Sources.Count. Replace finds an entry by slide id and updates
 * it on the application dispatcher thread.
 */
namespace Com.Zenvelin.MateFiles.Pages
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    using System.Collections.ObjectModel;
    using Com.Zenvelin.MateFiles.Shapes;
    using Com.Zenvelin.Utils;

    #endregion using

    /// <summary>
    ///     显示小图数据类
    /// </summary>
    public class ThumbsPhotos : NotifyObject
    {
        #region 构造函数

        /// <summary>
        ///     构造函数
        /// </summary>
        public ThumbsPhotos() { }

        #endregion

        #region 属性

        /// <summary>
        /// Created on first read of Sources; assigning a new collection raises Sources but not
        /// Count.
        /// </summary>
        private ObservableCollection<ThumbsItem> sources;

        /// <summary>
        ///     绑定图片
        /// </summary>
        public ObservableCollection<ThumbsItem> Sources
        {
            get
            {
                if (sources == null)
                {
                    sources = new ObservableCollection<ThumbsItem>();
                }
                return sources;
            }

            set
            {
                if (this.sources != value)
                {
                    this.sources = value;
                    this.RaisePropertyChanged("Sources");
                }
            }
        }

        /// <summary>
        ///     张数
        /// </summary>
        public int Count
        {
            get
            {
                return Sources.Count;
            }

            // The assigned value is discarded, since the getter always reports Sources.Count.
            private set
            {
                this.RaisePropertyChanged("Count");
            }
        }

        private bool hasPhoto = false;

        public bool HasPhoto
        {
            get
            {
                return hasPhoto;
            }

            set
            {
                hasPhoto = value;
                this.RaisePropertyChanged("HasPhoto");
            }
        }

        #endregion

        #region 方法

        public void Remove(ThumbsItem item)
        {
            Sources.Remove(item);
            this.Count = Sources.Count;
        }

        /// <summary>
        /// An out-of-range index returns false and leaves the list unchanged.
        /// </summary>
        public bool RemoveAt(int index)
        {
            if (index >= Count || index < 0)
                return false;
            Sources.RemoveAt(index);
            this.Count = Sources.Count;
            return true;
        }

        public void Add(ThumbsItem item)
        {
            Sources.Add(item);
            this.Count = Sources.Count;
        }

        public void Insert(int index, ThumbsItem item)
        {
            Sources.Insert(index, item);
            this.Count = Sources.Count;
        }

        public void Add(ImageSource image)
        {
            HasPhoto = true;
        }

        /// <summary>
        ///     增量添加
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="index"></param>
        public void Add(string filename, int index, string id)
        {
            // Appends at the end whatever the index is; the index is only stored on the new item.
            Sources.Add(new ThumbsItem(filename, index, id));
            this.Count = Sources.Count;
            HasPhoto = true;
        }

        /// <summary>
        /// 替换缩略图
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="index"></param>
        /// <param name="id"></param>
        /// <param name="overwrite">是否覆盖图片文件</param>
        public void Replace(string filename, int index, string id, bool overwrite = false)
        {
            // When called from another thread, the call is queued to the dispatcher with
            // BeginInvoke and returns at once, so the update has not yet happened when Replace
            // returns.
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { this.Replace(filename, index, id, overwrite); }));
                return;
            }
            // The index only gates the search: with 5 entries, an index of 5 or more does nothing.
            // The entry is matched by Id, and the first match wins.
            if (Sources.Count > index)
            {
                foreach (var item in this.sources)
                {
                    if (item.Id == id)
                    {
                        // A missing photo or a different file assigns FileName, whose setter
                        // reloads the image. The same file is reloaded only when overwrite is
                        // true, for example after the file was rewritten on disk.
                        if (!item.HasPhoto || item.FileName != filename)
                        {
                            item.HasPhoto = true;
                            item.FileName = filename;
                        }
                        else if (overwrite)
                        {
                            item.CreateReduceImage();
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        ///     清除
        /// </summary>
        public void Clear()
        {
            // Also resets HasPhoto to false and raises the Count change.
            Sources.Clear();
            HasPhoto = false;
            this.Count = 0;
        }

        /// <summary>
        /// 更新索引
        /// </summary>
        public void UpdateIndex()
        {
            // Renumbers Index to each entry's position; for example, after the second of three
            // entries is removed, the remaining two get 0 and 1.
            for (int j = 0; j < Sources.Count; j++)
            {
                Sources[j].Index = j;
            }
        }

        #endregion
    }
}
