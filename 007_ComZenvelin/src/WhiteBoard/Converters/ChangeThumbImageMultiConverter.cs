/*
 * Picks the thumbnail for a multi-binding, where values[0] is the thumbnail, values[1] selects the
 * vertical variant and values[2] selects the gray variant. A real bitmap passes through unchanged.
 * A null thumbnail, a value that is not a BitmapImage, or a bitmap whose source path equals
 * SlidePage.DefaultImage is swapped for a default that GetDefaultImage chooses from the two flags.
 * Only Convert does any work; ConvertBack returns null.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.WhiteBoard.Converters
{
    /// <summary>
    /// 多值转换器
    /// 进行第一个条件ThumbImage的图片修改
    /// 如果是ThumbImage是默认的缩略图则加入其他条件返回不同的默认缩略图，不是则返回原图
    /// </summary>
    public class ChangeThumbImageMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {

            //参数校验，长度必须不小于3
            if (values == null)
            {
                LogUtil.Log.Debug("ChangeThumbImageMultiConverter values IsNull");
                // With no values there are no flags to read, so the plain default (not vertical,
                // not gray) is returned.
                return GetDefaultImage(false, false);
            }

            if (values.Length < 3)
            {
                // Fewer than three values means the flags are absent, so the first value is handed
                // back unchanged.
                return values[0];
            }

            bool isUseVerticalDefalutThumbnail = false;
            bool isUseGrayDefaultThumbnail = false;

            // Both flags are unboxed directly, so values[1] and values[2] must be boxed bools.
            isUseVerticalDefalutThumbnail = (bool)values[1];
            isUseGrayDefaultThumbnail = (bool)values[2];

            if (values[0] == null)
            {
                LogUtil.Log.Debug("ChangeThumbImageMultiConverter values[0] IsNull");
                return GetDefaultImage(isUseVerticalDefalutThumbnail, isUseGrayDefaultThumbnail);
            }

            BitmapImage thumbImage = values[0] as BitmapImage;
            if (thumbImage != null)
            {
                // Only AbsolutePath is compared, and it excludes the query and fragment, so two
                // URIs that differ only there count as the default image. A bitmap with no
                // UriSource is never treated as the default.
                if (thumbImage.UriSource != null
                    && SlidePage.DefaultImage.UriSource.AbsolutePath
                    == thumbImage.UriSource.AbsolutePath)
                {
                    return GetDefaultImage(isUseVerticalDefalutThumbnail, isUseGrayDefaultThumbnail);
                }

                return thumbImage;
            }
            else
            {
                LogUtil.Log.Debug("ChangeThumbImageMultiConverter values[0] Not BitmapImage");
                return GetDefaultImage(isUseVerticalDefalutThumbnail, isUseGrayDefaultThumbnail);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            //不需要进行回转
            return null;
        }

        /// <summary>
        /// The gray flag picks an image for each orientation. Without it, both orientations fall
        /// back to the same SlidePage.DefaultImage, so (true,false) and (false,false) both yield
        /// DefaultImage.
        /// </summary>
        private BitmapImage GetDefaultImage(bool isUseVerticalDefalutThumbnail, bool isUseGrayDefaultThumbnail)
        {
            //需要返回默认重定向为竖幅的图片
            if (isUseVerticalDefalutThumbnail)
            {
                //需要返回默认灰色图片
                if (isUseGrayDefaultThumbnail)
                {
                    return SlidePage.VerticalDefaultGrayImage;
                }
                else
                {
                    return SlidePage.DefaultImage;
                }
            }
            else
            {
                //需要返回默认灰色图片
                if (isUseGrayDefaultThumbnail)
                {
                    return SlidePage.HorizontalDefaultGrayImage;
                }
                else
                {
                    return SlidePage.DefaultImage;
                }
            }
        }
    }
}
