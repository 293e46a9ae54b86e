using Com.Zenvelin.DataModel;

namespace SollaRo.Dictionaries
{
    /// <summary>
    /// 加载项的全局属性
    /// </summary>
    public class GlobalProperty
    {
        private static GlobalProperty instance;

        private UserModel userInfo = UserModel.Empty;

        public static GlobalProperty Instance
        {
            get
            {
                if (instance == null)
                    instance = new GlobalProperty();
                return instance;
            }
        }

        /// <summary>
        /// 登录用户，未登录为 UserModel.Empty
        /// </summary>
        public UserModel UserInfo
        {
            get { return userInfo; }
            set { userInfo = value ?? UserModel.Empty; }
        }

        /// <summary>
        /// 宿主(PowerPoint/WPS)程序所在文件夹
        /// </summary>
        public string PPTExeDirectoryPath { get; set; } = "";
    }
}
