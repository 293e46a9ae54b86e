/*
 * Ordered, observable collection of SlidePage objects that also carries the page size shared by
 * the pages. AddPage and InsertPage size each page's ViewBox to PageSize before adding it, and
 * changing PageSize resizes every page already present. The page-changing helpers set
 * PagesUpdated, whose setter raises PropertyChanged on every assignment, so listeners are told
 * even when the flag is already true.
 */
namespace Com.Zenvelin.MateFiles.Pages
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Text;
    using System.Windows;

    #endregion using
    public class SlidePages : ObservableCollection<SlidePage>
    {
        #region 构造函数

        public SlidePages() { }

        public SlidePages(IEnumerable<SlidePage> list):base(list) { }

        #endregion

        #region 属性

        public static Size BaseFileSize
        {
            get
            {
                //这个地方要注意，鉴于 PC 上默认的分辨率是 1600 * 900 的 plist 数据格式， 之前代码这里写了 BaseFileSize 为 1600*900 的尺寸
                //所以这里的代码的 BaseFileSize 还是维持了这个值。

                return new Size(1600, 900);
            }
        }

        private bool pagesUpdated;

        public bool PagesUpdated
        {
            set
            {
                this.pagesUpdated = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("PagesUpdated"));
            }

            get
            {
                return this.pagesUpdated;
            }
        }

        /// <summary>
        /// Default size of 1920 by 1080 for new collections; BaseFileSize is a separate fixed size.
        /// </summary>
        private Size pageSize = new Size(1920, 1080);

        public Size PageSize
        {
            get
            {
                return (this.pageSize);
            }

            set
            {
                // Only a different size is applied. Each page gets a ViewBox at (0,0) with the new
                // width and height; for example, 1280x720 gives Rect(0,0,1280,720).
                if (this.pageSize != value)
                {
                    this.pageSize = value;
                    foreach (var item in this)
                    {
                        item.ViewBox = new Rect(this.pageSize);
                    }
                }
            }
        }

        /// <summary>
        /// Numeric value of SizeType. The SizeType setter raises this name rather than SizeType
        /// itself.
        /// </summary>
        public int SizeIndex
        {
            get
            {
                return (int)this.SizeType;
            }
        }

        private PageSizeType sizeType;

        public PageSizeType SizeType
        {
            get
            {
                return this.sizeType;
            }

            set
            {
                this.sizeType = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("SizeIndex"));
            }
        }

        /// <summary>
        ///     如果 ppt 添加页和 doc 添加页是不需要添加最后一页的，
        ///     因为这两张图已经包含有最后一页了。
        /// </summary>
        public bool IsAddSlidePagesAndNotAddLastForPPTAndDoc;

        #endregion

        #region 方法

        public SlidePages Clone()
        {
            // Deep-copies each page through its Clone and carries over PageSize only, so SizeType
            // and PagesUpdated start at their defaults. Pages are added with Add, so each clone
            // keeps the ViewBox it was cloned with.
            SlidePages pages = new SlidePages
                                   {
                                       PageSize = this.PageSize
                                   };
            foreach (SlidePage item in this)
            {
                SlidePage page = item.Clone();
                pages.Add(page);
            }

            return pages;
        }

        public void InsertPage(int index, SlidePage slidePage)
        {
            // ViewBox is set before Insert, so collection-change listeners see the page already
            // sized.
            slidePage.ViewBox = new Rect(this.pageSize);
            this.Insert(index, slidePage);
            this.PagesUpdated = true;
        }

        public void AddPage(SlidePage slidePage)
        {
            slidePage.ViewBox = new Rect(this.pageSize);
            this.Add(slidePage);

            this.PagesUpdated = true;
        }

        public void RemovePage(SlidePage slidePage)
        {
            this.Remove(slidePage);
            this.PagesUpdated = true;
        }

        public void RemovePageAt(int index)
        {
            // An out-of-range index is ignored; unlike RemovePage, this does not set PagesUpdated.
            if (index < 0 || index >= this.Count)
            {
                return;
            }
            this.RemoveAt(index);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (SlidePage page in this)
            {
                if (sb.Length > 0)
                {
                    sb.Append(';');
                }
            }
            return (sb.ToString());
        }

        private void SlidPage_PageUpdated(object sender, EventArgs e)
        {
            this.PagesUpdated = true;
        }

        public virtual void LoadString(string strValue) { }

        #endregion
    }
}
