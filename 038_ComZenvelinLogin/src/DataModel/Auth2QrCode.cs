using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.DataModel
{
    /// <summary>
    /// 扫码登录(设备码方式)：申请二维码的返回，以及轮询token的返回
    /// </summary>
    public class Auth2QrCode : ResultBase
    {
        /// <summary>
        /// 等待扫码确认的返回码
        /// </summary>
        public const int WaitScan = 1601;

        [JsonProperty("device_code")]
        public string DeviceCode { get; set; }

        [JsonProperty("user_code")]
        public string UserCode { get; set; }

        /// <summary>
        /// 二维码内容
        /// </summary>
        [JsonProperty("verification_uri")]
        public string VerificationUri { get; set; }

        /// <summary>
        /// 二维码有效时长(秒)
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// 轮询间隔(秒)
        /// </summary>
        [JsonProperty("interval")]
        public int Interval { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
