using EventCore;

namespace Com.Zenvelin.MateAddin.Events
{
    /// <summary>
    /// 登录状态改变(登录、退出登录、Token失效)
    /// </summary>
    public class LoginEventData : EventData
    {
    }
}
