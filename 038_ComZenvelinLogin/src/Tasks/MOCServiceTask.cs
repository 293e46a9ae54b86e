using Com.Zenvelin.Login.Dictionaries;

namespace Com.Zenvelin.Login.Tasks
{
    /// <summary>
    /// 系统唤醒后重新向服务查询登录用户的信息
    /// </summary>
    public class MOCServiceTask : LogObject
    {
        private static MOCServiceTask instance;

        public static MOCServiceTask Instance()
        {
            return instance ?? (instance = new MOCServiceTask());
        }

        public void QueryUserInfoByMOCService()
        {
            Log.Info("QueryUserInfoByMOCService IsLogin:" + GlobalProperty.Instance.IsLogin);
            LoginTask.Instance().RefreshUserInfo();
        }
    }
}
