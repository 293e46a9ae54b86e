using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.Utils;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Login.ViewModels
{
    /// <summary>
    /// 登录：扫码登录(二维码轮询)、密码登录、验证码登录
    /// </summary>
    public class LoginViewModel : NotifyObject
    {
        private bool scaningQrCode;
        private bool needManualRefresh;
        private bool inDeviceLogining;
        private bool isShowUserLoadingTip;
        private bool showQrMsg;
        private bool loginFailTip;
        private bool needNoNetTips;
        private bool isEnableViewbox = true;
        private bool isCodeSelect;
        private bool isOpenResourceCodeSelect;
        private bool isInput;
        private ImageSource qrImage;
        private string code;
        private string errorMsg;
        private string codeMsg;
        private string codeErrorMsg;
        private string codePhoneError;
        private string headBgColor;
        private int codeSeconds;

        public GlobalProperty Global => GlobalProperty.Instance;

        public string Phone
        {
            get => Global.Phone;
            set
            {
                Global.Phone = value;
                RaisePropertyChanged("Phone");
                RaisePropertyChanged("IsPhone");
            }
        }

        public string Password
        {
            get => Global.Password;
            set
            {
                Global.Password = value;
                RaisePropertyChanged("Password");
            }
        }

        public bool IsPhone => RegularUtil.GetPhoneRegular(Phone);

        public string Code { get => code; set => Update(ref code, value); }

        public string ErrorMsg { get => errorMsg; set => Update(ref errorMsg, value); }

        /// <summary>
        /// 获取验证码按钮上的倒计时
        /// </summary>
        public string CodeMsg { get => codeMsg; set => Update(ref codeMsg, value); }

        public string CodeErrorMsg { get => codeErrorMsg; set => Update(ref codeErrorMsg, value); }

        public string CodePhoneError { get => codePhoneError; set => Update(ref codePhoneError, value); }

        public string HeadBgColor { get => headBgColor; set => Update(ref headBgColor, value); }

        /// <summary>
        /// 手机号框正在输入(不是从登录过的账号中选择)
        /// </summary>
        public bool IsInput { get => isInput; set => Update(ref isInput, value); }

        public bool IsEnableViewbox { get => isEnableViewbox; set => Update(ref isEnableViewbox, value); }

        public bool IsCodeSelect { get => isCodeSelect; set => Update(ref isCodeSelect, value); }

        public bool IsOpenResourceCodeSelect { get => isOpenResourceCodeSelect; set => Update(ref isOpenResourceCodeSelect, value); }

        public bool IsShowUserLoadingTip { get => isShowUserLoadingTip; set => Update(ref isShowUserLoadingTip, value); }

        /// <summary>
        /// 二维码过期或获取失败，需要点击刷新
        /// </summary>
        public bool NeedManualRefresh { get => needManualRefresh; set => Update(ref needManualRefresh, value); }

        public bool LoginFailTip { get => loginFailTip; set => Update(ref loginFailTip, value); }

        public bool NeedNoNetTips { get => needNoNetTips; set => Update(ref needNoNetTips, value); }

        /// <summary>
        /// 二维码已被扫描，等待手机端确认
        /// </summary>
        public bool ShowQrMsg { get => showQrMsg; set => Update(ref showQrMsg, value); }

        /// <summary>
        /// 扫码确认后正在登录
        /// </summary>
        public bool InDeviceLogining { get => inDeviceLogining; set => Update(ref inDeviceLogining, value); }

        public ImageSource QrImage { get => qrImage; set => Update(ref qrImage, value); }

        /// <summary>
        /// 置为true开始获取二维码并轮询扫码结果，置为false停止
        /// </summary>
        public bool ScaningQrCode
        {
            get => scaningQrCode;
            set
            {
                if (scaningQrCode == value)
                {
                    return;
                }
                scaningQrCode = value;
                RaisePropertyChanged("ScaningQrCode");
                if (value)
                {
                    Task.Run(ScanQrCode);
                }
                else
                {
                    QRCodeAuthInterfaces.Main.TokenSource?.Cancel();
                }
            }
        }

        private async Task ScanQrCode()
        {
            if (Global.IsLogin)
            {
                scaningQrCode = false;
                return;
            }
            ShowQrMsg = false;
            Auth2QrCode qrCode = await QrCodeInterfaces.Main.GetQrCode();
            if (!scaningQrCode)
            {
                return;
            }
            if (qrCode == null || string.IsNullOrEmpty(qrCode.DeviceCode))
            {
                Log.Info("获取二维码失败：" + qrCode?.Message);
                NeedNoNetTips = Global.IsNetError;
                LoginFailTip = !Global.IsNetError;
                StopScan(true);
                return;
            }
            Application.Current?.Dispatcher.Invoke(() => QrImage = ImageUtil.Str2QRCdeoImg(qrCode.VerificationUri));
            DateTime expires = DateTime.Now.AddSeconds(qrCode.ExpiresIn > 0 ? qrCode.ExpiresIn : 300);
            int interval = Math.Max(qrCode.Interval, 1) * 1000;
            while (scaningQrCode && DateTime.Now < expires)
            {
                await Task.Delay(interval);
                if (!scaningQrCode)
                {
                    return;
                }
                Auth2QrCode result = await QRCodeAuthInterfaces.Main.GetToken("/auth/v1/token", qrCode.DeviceCode, "");
                if (result == null)
                {
                    // 已取消
                    return;
                }
                if (result.Code == Auth2QrCode.WaitScan)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(result.AccessToken))
                {
                    Log.Info("扫码登录失败：" + result.Code + " " + result.Message);
                    LoginFailTip = true;
                    break;
                }
                ShowQrMsg = true;
                InDeviceLogining = true;
                try
                {
                    AccessToken token = await LoginTask.Instance().LoginByQrCode(result);
                    LoginFailTip = token == null;
                }
                finally
                {
                    InDeviceLogining = false;
                    ShowQrMsg = false;
                }
                StopScan(LoginFailTip);
                return;
            }
            // 二维码过期
            StopScan(scaningQrCode);
        }

        private void StopScan(bool needRefresh)
        {
            scaningQrCode = false;
            RaisePropertyChanged("ScaningQrCode");
            NeedManualRefresh = needRefresh;
        }

        /// <summary>
        /// 密码登录
        /// </summary>
        public void BeginLogin()
        {
            if (string.IsNullOrWhiteSpace(Phone) || string.IsNullOrWhiteSpace(Password))
            {
                ErrorMsg = SR.GetString("Login.LoginInputNull");
                return;
            }
            if (!IsPhone)
            {
                ErrorMsg = SR.GetString("a_405");
                return;
            }
            ErrorMsg = string.Empty;
            LoginTask.Instance().Login(Phone, Password).ContinueWith(t => LoginEnd(t, m => ErrorMsg = m));
        }

        /// <summary>
        /// 获取验证码，60秒内不能再次获取
        /// </summary>
        public void GetCode()
        {
            if (!IsPhone)
            {
                CodePhoneError = SR.GetString("a_405");
                return;
            }
            if (codeSeconds > 0)
            {
                return;
            }
            CodePhoneError = string.Empty;
            CodeErrorMsg = string.Empty;
            AuthInterfaces.Main.GetCode(Phone, CodeType.Registe).ContinueWith(t =>
            {
                if (!t.Result.Success)
                {
                    CodeErrorMsg = t.Result.Message;
                    return;
                }
                for (codeSeconds = 60; codeSeconds > 0; codeSeconds--)
                {
                    CodeMsg = codeSeconds + "s";
                    Task.Delay(1000).Wait();
                }
                CodeMsg = string.Empty;
            });
        }

        /// <summary>
        /// 验证码登录
        /// </summary>
        public void BeginCodeLogin()
        {
            if (!IsPhone)
            {
                CodePhoneError = SR.GetString("a_405");
                return;
            }
            if (string.IsNullOrWhiteSpace(Code))
            {
                CodeErrorMsg = SR.GetString("Login.LoginInputNull");
                return;
            }
            CodeErrorMsg = string.Empty;
            LoginTask.Instance().LoginByCode(Phone, Code).ContinueWith(t => LoginEnd(t, m => CodeErrorMsg = m));
        }

        private void LoginEnd(Task<AccessToken> task, Action<string> showError)
        {
            if (task.IsFaulted || task.Result == null)
            {
                Log.Error("登录失败", task.Exception);
                showError(LoginTask.Instance().LastMessage ?? "登录失败，请稍后重试");
                return;
            }
            Password = "";
            Code = string.Empty;
        }
    }
}
