using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.DataModel
{
    /// <summary>
    /// 登录服务返回的token
    /// </summary>
    public class AccessToken : ResultBase
    {
        /// <summary>
        /// 未登录
        /// </summary>
        public static AccessToken Empty { get; } = new AccessToken();

        [JsonProperty("access_token")]
        public string Token { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// 有效时长(秒)
        /// </summary>
        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }

        /// <summary>
        /// 既没有token也没有refresh token(未登录)；token失效被清空后仍可用refresh token刷新
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Token) && string.IsNullOrEmpty(RefreshToken);
        }
    }
}
