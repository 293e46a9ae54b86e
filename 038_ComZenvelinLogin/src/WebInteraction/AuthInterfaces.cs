using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Com.Zenvelin.Login.WebInteraction
{
    /// <summary>
    /// 登录服务接口(Constants.AuthBaseUrl)：账号登录、验证码、刷新token、用户信息
    /// </summary>
    public class AuthInterfaces : HttpInterfaces
    {
        private static AuthInterfaces main;

        public static AuthInterfaces Main
        {
            get
            {
                if (main == null)
                {
                    main = new AuthInterfaces();
                }
                return main;
            }
        }
        const string clientid = "YOUR_CLIENT_ID";
        const string clientSecret = "YOUR_CLIENT_SECRET";

        private AuthInterfaces() : base(Constants.AuthBaseUrl, 20)
        {
        }

        /// <summary>
        /// 密码登录
        /// </summary>
        public Task<AccessToken> Login(string phone, string pwd)
        {
            return GetToken(new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", phone },
                { "password", pwd },
            });
        }

        /// <summary>
        /// 验证码登录
        /// </summary>
        public Task<AccessToken> LoginByCode(string phone, string code)
        {
            return GetToken(new Dictionary<string, string>
            {
                { "grant_type", "sms_code" },
                { "username", phone },
                { "code", code },
            });
        }

        /// <summary>
        /// 用refresh token换新的token
        /// </summary>
        public Task<AccessToken> RefleshToken(string refreshToken)
        {
            return GetToken(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", refreshToken },
            });
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        public Task<ResultBase<object>> GetCode(string phone, CodeType type)
        {
            return Post<ResultBase<object>>("/auth/v1/sms/code", new Dictionary<string, object> { { "phone", phone }, { "type", (int)type } });
        }

        /// <summary>
        /// 获取当前登录用户的信息
        /// </summary>
        public Task<ResultBase<UserModel>> GetUserInfo()
        {
            return Post<ResultBase<UserModel>>("/auth/v1/user/info", new Dictionary<string, object>());
        }

        /// <summary>
        /// 修改姓名
        /// </summary>
        public Task<ResultBase<object>> EditName(string name)
        {
            return Post<ResultBase<object>>("/auth/v1/user/edit", new Dictionary<string, object> { { "name", name } });
        }

        /// <summary>
        /// 退出学校
        /// </summary>
        public Task<ResultBase<object>> LeaveSchool(long schoolId)
        {
            return Post<ResultBase<object>>("/auth/v1/user/school/leave", new Dictionary<string, object> { { "schoolId", schoolId } });
        }

        /// <summary>
        /// 查询我的资源中是否有文件
        /// </summary>
        public Task<ResultBase<List<object>>> GetMyResourceIsData()
        {
            return Post<ResultBase<List<object>>>("/service-file/myResource/list", new Dictionary<string, object> { { "pageIndex", 0 }, { "pageSize", 1 } });
        }

        private async Task<AccessToken> GetToken(Dictionary<string, string> dict)
        {
            try
            {
                dict["client_id"] = clientid;
                dict["client_secret"] = clientSecret;
                var response = await MainClient.PostAsync("/auth/v1/token", new FormUrlEncodedContent(dict));
                string content = await response.Content.ReadAsStringAsync();
                AccessToken token = response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<AccessToken>(content) : null;
                if (token == null)
                {
                    token = new AccessToken { Code = (int)response.StatusCode, Message = response.ReasonPhrase };
                }
                token.Success = !string.IsNullOrEmpty(token.Token);
                return token;
            }
            catch (Exception ex)
            {
                Log.Error("GetToken", ex);
                return new AccessToken { Message = "网络异常，请检查网络设置", Success = false };
            }
        }

        private async Task<T> Post<T>(string url, Dictionary<string, object> dict) where T : ResultBase, new()
        {
            try
            {
                return await PostUrlMetod<T>(url, dict);
            }
            catch (Exception ex)
            {
                Log.Error(url, ex);
                return new T { Message = "系统异常，请稍后重试" };
            }
        }
    }
}
