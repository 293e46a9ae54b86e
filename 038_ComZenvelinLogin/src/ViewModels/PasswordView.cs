namespace Com.Zenvelin.Login.ViewModels
{
    /// <summary>
    /// 忘记密码：带入登录页已输入的手机号
    /// </summary>
    public class PasswordView : NotifyObject
    {
        private string phone;

        public string Phone { get => phone; set => Update(ref phone, value); }
    }
}
