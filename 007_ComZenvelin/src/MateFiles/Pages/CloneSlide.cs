/*
 * Declares CloneSlide, a SlidePage subclass that adds only an empty constructor and no state or
 * behavior of its own.
 */
#region


#endregion

namespace Com.Zenvelin.MateFiles.Pages
{
    #region using

    using System.Drawing.Text;
    using System.Windows;
    using Newtonsoft.Json;

    using Com.Zenvelin.Utils;

    #endregion

    public class CloneSlide : SlidePage
    {
        #region 构造函数

        public CloneSlide()
        {
        }

        #endregion
    }
}
