using System.IO;
using Com.Zenvelin.Constant;

namespace SollaRo.Utils
{
    /// <summary>
    /// 加载项用到的文件夹
    /// </summary>
    public static class PPTConstants
    {
        /// <summary>
        /// 加载项所在文件夹(登录程序也在这里)
        /// </summary>
        public static string LocalFolder => Constants.LocalFolder;

        /// <summary>
        /// 头像文件夹，以分隔符结尾
        /// </summary>
        public static string HeadFolder
        {
            get
            {
                string folder = Path.Combine(Constants.BaseFolder, "Head");
                Directory.CreateDirectory(folder);
                return folder + Path.DirectorySeparatorChar;
            }
        }
    }
}
