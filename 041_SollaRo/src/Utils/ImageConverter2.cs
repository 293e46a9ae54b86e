using System.Windows.Forms;

namespace SollaRo.Utils
{
    /// <summary>
    /// 图片转成Office控件用的图片(IPicture)，借用 AxHost 的转换方法
    /// </summary>
    internal class ImageConverter2 : AxHost
    {
        private ImageConverter2() : base(string.Empty)
        {
        }

        public static object CursorToIpicture(Cursor cursor)
        {
            return GetIPictureFromCursor(cursor);
        }
    }
}
