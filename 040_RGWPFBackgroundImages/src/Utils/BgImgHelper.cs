using RG.WPF.BackgroundImages.Interfaces;
using RG.WPF.BackgroundImages.Models;
using RG.WPF.BackgroundImages.UIControls;

namespace RG.WPF.BackgroundImages.Utils
{
    /// <summary>
    /// 背景图帮助类
    /// </summary>
    public static class BgImgHelper
    {
        /// <summary>
        /// 依据背景图类型创建背景图页面
        /// </summary>
        /// <param name="bgImgType">背景图类型</param>
        /// <returns>背景图页面，未知类型返回null</returns>
        public static IBgImgPage GetBgImgPage(BgImgTypes bgImgType)
        {
            switch (bgImgType)
            {
                case BgImgTypes.Stave:
                    return new StaveBgImgView();
                case BgImgTypes.Letter:
                    return new LetterBgImgView();
                case BgImgTypes.Matts:
                    return new MattsBgImgView();
                case BgImgTypes.MattsLetter:
                    return new MattsLetterBgImgView();
                default:
                    return null;
            }
        }
    }
}
