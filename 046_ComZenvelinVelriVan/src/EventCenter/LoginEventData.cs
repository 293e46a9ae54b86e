using Com.Zenvelin.DataModel;
using EventCore;

namespace Com.Zenvelin.VelriVan.EventCenter
{
    /// <summary>
    /// 登录用户变化事件：GlobalProperty.UserInfo 每次赋值时按类型发出
    /// </summary>
    public class LoginEventData : EventData
    {
        public LoginEventData(UserModel userInfo)
        {
            UserInfo = userInfo;
        }

        public UserModel UserInfo { get; private set; }
    }
}
