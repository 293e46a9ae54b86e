using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login.ViewModels
{
    /// <summary>
    /// 注册：手机号加验证码，验证通过即以该账号登录
    /// </summary>
    public class RegisterViewModel : NotifyObject
    {
        private string phone;
        private string code;
        private string errorMsg;
        private bool isFirst = true;

        /// <summary>
        /// 还没有开始注册(未获取过验证码)
        /// </summary>
        public bool IsFirst { get => isFirst; set => Update(ref isFirst, value); }

        public string Phone { get => phone; set => Update(ref phone, value); }

        public string Code { get => code; set => Update(ref code, value); }

        public string ErrorMsg { get => errorMsg; set => Update(ref errorMsg, value); }

        public void GetCode()
        {
            if (!RegularUtil.GetPhoneRegular(Phone))
            {
                ErrorMsg = SR.GetString("a_405");
                return;
            }
            ErrorMsg = string.Empty;
            IsFirst = false;
            AuthInterfaces.Main.GetCode(Phone, CodeType.Registe).ContinueWith(t =>
            {
                if (!t.Result.Success)
                {
                    ErrorMsg = t.Result.Message;
                }
            });
        }

        public void Register()
        {
            if (!RegularUtil.GetPhoneRegular(Phone) || string.IsNullOrWhiteSpace(Code))
            {
                ErrorMsg = SR.GetString("Login.LoginInputNull");
                return;
            }
            LoginTask.Instance().LoginByCode(Phone, Code).ContinueWith(t =>
            {
                if (t.Result == null)
                {
                    ErrorMsg = LoginTask.Instance().LastMessage;
                    return;
                }
                IsFirst = true;
                Code = string.Empty;
            });
        }
    }
}
