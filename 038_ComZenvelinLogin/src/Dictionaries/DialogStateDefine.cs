namespace Com.Zenvelin.Login.Dictionaries
{
    /// <summary>
    /// 主窗口显示的界面(MainViewModel.CurControl)，0、1与Constants.PageControlType的LOGIN、LOGOUT相同
    /// </summary>
    public enum DialogStateDefine
    {
        LoginState = 0,
        LogoutState = 1,
        RegisterState = 2,
        ForgetPwdState = 3,
        SimpleQrCodeLoginState = 4,
        CodeLoginState = 5,
    }
}

namespace Com.Zenvelin.Login
{
    /// <summary>
    /// 资源登录窗口切到主窗口的界面
    /// </summary>
    public enum SwitchControlType
    {
        Register = Dictionaries.DialogStateDefine.RegisterState,
        ForgetPssword = Dictionaries.DialogStateDefine.ForgetPwdState,
    }
}
