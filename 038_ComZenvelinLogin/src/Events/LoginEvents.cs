using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.DataModel;
using EventCore;

namespace Com.Zenvelin.Login.Events
{
    /// <summary>
    /// token变更：登录成功时带新的token，登出或失败时为空token
    /// </summary>
    public class LoginEventData : EventData
    {
        public LoginEventData(AccessToken token)
        {
            Token = token ?? AccessToken.Empty;
        }

        public AccessToken Token { get; private set; }
    }

    /// <summary>
    /// 用户主动退出登录
    /// </summary>
    public class LogoutEventData : EventData
    {
    }

    /// <summary>
    /// 当前用户变更，未登录时为UserModel.Empty
    /// </summary>
    public class UserEventData : EventData
    {
        public UserEventData(UserModel user)
        {
            User = user;
        }

        public UserModel User { get; private set; }
    }

    /// <summary>
    /// 移动端下课
    /// </summary>
    public class AfterClassEventData : EventData
    {
    }

    /// <summary>
    /// 账号在另一台设备登录
    /// </summary>
    public class UserAnotherLoginEventData : EventData
    {
    }

    /// <summary>
    /// 移动端请求了大屏的交互信息
    /// </summary>
    public class AppRequestedEventData : EventData
    {
    }

    /// <summary>
    /// 托盘图标显示或隐藏
    /// </summary>
    public class ShowNotifyIconEventData : EventData
    {
        public ShowNotifyIconEventData(bool isVisible)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; private set; }
    }

    /// <summary>
    /// 文件传输进度(0-1)
    /// </summary>
    public class TransferFileProgressEventData : EventData
    {
        public TransferFileProgressEventData(double progressValue, string fileName)
        {
            ProgressValue = progressValue;
            FileName = fileName;
        }

        public double ProgressValue { get; private set; }

        public string FileName { get; private set; }
    }
}
