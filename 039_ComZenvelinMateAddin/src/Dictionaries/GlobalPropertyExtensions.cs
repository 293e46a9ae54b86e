using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.MateAddin.Windows;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.MateAddin.Dictionaries
{
    /// <summary>
    /// 教学黑板自己的全局属性，挂在共用的 GlobalProperty(Com.Zenvelin.DocumentsShow.Models) 上
    /// </summary>
    public static class GlobalPropertyExtensions
    {
        private static PPTBannerWindow bannerWin;
        private static BLLCloudFile bllCloud;
        private static DisplayConfigTopologyId? pptWindowRole;

        extension(GlobalProperty property)
        {
            /// <summary>
            /// 云空间不足提示窗口，置空后下次使用时重新创建
            /// </summary>
            public PPTBannerWindow BannerWin
            {
                get
                {
                    if (bannerWin == null)
                    {
                        bannerWin = new PPTBannerWindow();
                    }
                    return bannerWin;
                }
                set { bannerWin = value; }
            }

            /// <summary>
            /// 云盘文件操作对象
            /// </summary>
            public BLLCloudFile BLLCloud
            {
                get
                {
                    if (bllCloud == null)
                    {
                        bllCloud = new BLLCloudFile(true);
                    }
                    return bllCloud;
                }
            }

            /// <summary>
            /// 当前投影方式(仅电脑屏幕/复制/扩展/仅第二屏幕)，获取失败为null
            /// </summary>
            public DisplayConfigTopologyId? PPTWindowRole
            {
                get { return pptWindowRole; }
                set { pptWindowRole = value; }
            }
        }
    }
}
