using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Zenvelin.Login.Tasks
{
    /// <summary>
    /// 登录程序的token与用户服务：登录、刷新token、用户信息、登出，登录过的账号存在本地库UserInfo表
    /// </summary>
    public class LoginTask : LogObject
    {
        private static LoginTask instance;
        private UserInfo loginUser = UserInfo.Empty;

        public static LoginTask Instance()
        {
            return instance ?? (instance = new LoginTask());
        }

        private LoginTask()
        {
        }

        private BLLBase<UserInfo> UserBll => new BLLBase<UserInfo>("UserInfo");

        /// <summary>
        /// 当前登录的账号(带本次输入的密码，用于弱密码提示)
        /// </summary>
        public UserInfo LoginUser
        {
            get { return loginUser; }
        }

        /// <summary>
        /// 最近一次登录失败的原因
        /// </summary>
        public string LastMessage { get; private set; }

        /// <summary>
        /// 登录过的账号
        /// </summary>
        public List<UserInfo> GetOldUserInfo()
        {
            try
            {
                return UserBll.All();
            }
            catch (Exception ex)
            {
                Log.Error("GetOldUserInfo", ex);
                return new List<UserInfo>();
            }
        }

        /// <summary>
        /// 保存账号：按手机号找到已有的记录则更新，否则新增
        /// </summary>
        public void UpdateUserinfo(UserInfo user)
        {
            try
            {
                var old = GetOldUserInfo().FirstOrDefault(u => u.Phone == user.Phone);
                if (old == null)
                {
                    UserBll.Add(user);
                }
                else
                {
                    user.LocalId = old.LocalId;
                    UserBll.Update(user);
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateUserinfo", ex);
            }
        }

        /// <summary>
        /// 密码登录
        /// </summary>
        public async Task<AccessToken> Login(string phone, string pwd)
        {
            var token = await AuthInterfaces.Main.Login(phone, pwd);
            return await LoginEnd(token, phone, pwd);
        }

        /// <summary>
        /// 验证码登录
        /// </summary>
        public async Task<AccessToken> LoginByCode(string phone, string code)
        {
            var token = await AuthInterfaces.Main.LoginByCode(phone, code);
            return await LoginEnd(token, phone, null);
        }

        /// <summary>
        /// 扫码登录拿到token后
        /// </summary>
        public Task<AccessToken> LoginByQrCode(Auth2QrCode qrCode)
        {
            var token = new AccessToken { Token = qrCode.AccessToken, RefreshToken = qrCode.RefreshToken, Success = true };
            return LoginEnd(token, null, null);
        }

        /// <summary>
        /// 用保存的refresh token重新登录；失败返回null
        /// </summary>
        public Task<AccessToken> AsyncRefleshToken(string refreshToken, int windowType, bool isPPTstart)
        {
            if (string.IsNullOrWhiteSpace(refreshToken))
            {
                return null;
            }
            Log.Info($"AsyncRefleshToken windowType:{windowType} isPPTstart:{isPPTstart}");
            return AuthInterfaces.Main.RefleshToken(refreshToken).ContinueWith(t => LoginEnd(t.Result, null, null)).Unwrap();
        }

        /// <summary>
        /// token失效后用当前的refresh token刷新
        /// </summary>
        public void RefleshToken()
        {
            AsyncRefleshToken(GlobalProperty.Instance.TokenModel.RefreshToken, 0, false);
        }

        /// <summary>
        /// 重新获取用户信息并发给各客户端
        /// </summary>
        public void RefreshUserInfo()
        {
            if (!GlobalProperty.Instance.IsLogin)
            {
                return;
            }
            AuthInterfaces.Main.GetUserInfo().ContinueWith(t =>
            {
                if (t.Result.Success && t.Result.Content != null)
                {
                    GlobalProperty.Instance.CurUser = t.Result.Content;
                    PipeInterfaces.Instances().SendUserInfo(GlobalProperty.Instance.CurUser.StrMsg());
                }
            });
        }

        /// <summary>
        /// 登出：清除token和当前用户，保存的账号不再自动登录
        /// </summary>
        public void Logout()
        {
            var user = GetOldUserInfo().FirstOrDefault(u => u.Phone == GlobalProperty.Instance.CurUser.Phone);
            if (user != null)
            {
                user.Token = "";
                UpdateUserinfo(user);
            }
            SetToken(null);
            GlobalProperty.Instance.CurUser = UserModel.Empty;
            loginUser = UserInfo.Empty;
        }

        /// <summary>
        /// 取到token后读用户信息。成功则设置token与用户、保存账号并发给各客户端，返回token；失败返回null
        /// </summary>
        private async Task<AccessToken> LoginEnd(AccessToken token, string phone, string pwd)
        {
            if (token == null || string.IsNullOrEmpty(token.Token))
            {
                Log.Info("登录失败：" + token?.Message);
                LastMessage = token?.Message;
                return null;
            }
            SetToken(token.Token);
            var userResult = await AuthInterfaces.Main.GetUserInfo();
            if (!userResult.Success || userResult.Content == null)
            {
                Log.Info("获取用户信息失败：" + userResult.Message);
                LastMessage = userResult.Message;
                SetToken(null);
                return null;
            }
            var user = userResult.Content;
            GlobalProperty.Instance.LoginTime = DateTime.Now;
            loginUser = new UserInfo
            {
                Id = user.Id,
                Phone = string.IsNullOrEmpty(user.Phone) ? phone : user.Phone,
                Name = user.Name,
                Pwd = pwd,
                Token = token.RefreshToken,
                LoginTime = GlobalProperty.Instance.LoginTime.ToString("yyyy-MM-dd HH:mm:ss"),
                IsAutoLogin = true,
                IsRemember = true,
            };
            UpdateUserinfo(loginUser);
            GlobalProperty.Instance.TokenModel = token;
            GlobalProperty.Instance.CurUser = user;
            PipeInterfaces.Instances().SendToken(token.Token);
            PipeInterfaces.Instances().SendUserInfo(user.StrMsg());
            return token;
        }

        private static void SetToken(string token)
        {
            AuthInterfaces.Main.SetToken(token);
            WebInterfaces.Main.SetToken(token);
            QRCodeAuthInterfaces.Main.SetToken(token);
        }
    }
}
