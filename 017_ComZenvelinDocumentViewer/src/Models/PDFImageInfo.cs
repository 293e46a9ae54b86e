/*
 * Holds the display state of one rendered page image for data binding: the image source, its
 * derived and adjustable sizes, margins, link list and rendering flags. The setters of
 * ImageSource, ActualWidth, ActualHeight and the max sizes raise change notifications through the
 * base class, while the other members are plain auto-properties or fields.
 */
using Com.Zenvelin.DocumentViewer.Helper;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Com.Zenvelin.DocumentViewer.Models
{
    /// <summary>
    /// PDF图片信息
    /// </summary>
    public class PDFImageInfo : PropertyChangedObj
    {

        private System.Windows.Media.ImageSource imageSource;

        /// <summary>
        /// 图片源
        /// </summary>
        public System.Windows.Media.ImageSource ImageSource
        {
            get { return imageSource; }
            set { 
                imageSource = value; 
                OnPropertyChanged("ImageSource"); 
            }
        }

        public System.Windows.Thickness Margin
        {
            get;set;
        }

        /// <summary>
        /// Taken from the current image source, and 0 while none is set; only "ImageSource" is
        /// notified when the source changes, so bindings pick up a new width only when they read it
        /// again.
        /// </summary>
        public double Width
        {
            get{

                if (imageSource!=null)
                    return imageSource.Width;
                return 0;
            }
        }

        public double Height
        {
            get
            {

                if (imageSource != null)
                    return imageSource.Height;
                return 0;
            }
        }

        /// <summary>
        /// 原始大小
        /// </summary>
        public double OriginalWidth { get; set; }
        public double OriginalHeight { get; set; }

        public bool IsSizeChecked { get; set; }

        /// <summary>
        /// 实际大小 （允许修改）
        /// </summary>
        public double ActualWidth
        {
            get { return actualWidth; }
            set { actualWidth = value;OnPropertyChanged("ActualWidth"); }
        }

        /// <summary>
        /// 实际大小（允许修改）
        /// </summary>
        public double ActualHeight { 
            get { return actualHeight; }
            // IconSize is also raised because it is computed from ActualHeight and has no setter
            // of its own to send a notification.
            set { actualHeight = value; OnPropertyChanged("IconSize"); OnPropertyChanged("ActualHeight"); } 
        }

        double actualWidth, actualHeight, maxImageWidth, maxImageHeight;

        /// <summary>
        /// 最大图片宽高（允许修改）
        /// </summary>
        public double MaxImageWidth
        {
            get { return maxImageWidth; }
            set { maxImageWidth = value;OnPropertyChanged("MaxImageWidth"); }
        }

        public double MaxImageHeight
        {
            get { return maxImageHeight; }
            set { maxImageHeight = value; OnPropertyChanged("MaxImageHeight"); }
        }

        public double IconSize
        {
            get
            {
                // For example, an ActualHeight of 1000 gives an icon size of 200.
                return 0.2 * (ActualHeight);
            }
        }

        public double FontSize
        {
            get
            {
                // One fifth of ActualHeight scaled by 0.073; with an ActualHeight of 1000 this is
                // 200 × 0.073 = 14.6.
                return 0.2 * (ActualHeight) * 0.073;
            }
        }

        public Thickness PageMargin { get; set; }

        /// <summary>
        /// PDF页面实际大小的边界
        /// </summary>
        public Rect Bounds { get; set; }

        /// <summary>
        /// 链接集合
        /// </summary>
        public List<PageLink> Links { get; set; }
        public bool IsLoading;
        public bool InRendering { get; set; }

        public bool NeedUpdate = true;

        public DocumentType DocumentType { get; set; } = DocumentType.Pdf;

    }
}
