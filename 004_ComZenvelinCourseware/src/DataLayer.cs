using Com.Zenvelin.Constant;

namespace Com.Zenvelin.Courseware
{
    /// <summary>
    /// 资源库的配置读写：iibMate.ini 的 Default 节，经 GlobalConfig 读写
    /// </summary>
    public class DataLayer
    {
        private static DataLayer instance;

        public static DataLayer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DataLayer();
                }
                return instance;
            }
        }

        /// <summary>
        /// 配置项的值，没有时为 ""
        /// </summary>
        public string GetConfig(string key)
        {
            return GlobalConfig.GetConfigValue(key, "");
        }

        public bool SetConfig(string key, string value)
        {
            GlobalConfig.UpdateConfig(key, value);
            return true;
        }
    }
}
