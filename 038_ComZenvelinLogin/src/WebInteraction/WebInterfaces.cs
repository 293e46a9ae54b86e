using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Com.Zenvelin.Login.WebInteraction
{
    /// <summary>
    /// 业务服务接口(Constants.BaseUrl)：版本、云空间、系统通知、用户配置
    /// </summary>
    public class WebInterfaces : HttpInterfaces
    {
        private static WebInterfaces main;

        public static WebInterfaces Main
        {
            get
            {
                if (main == null)
                {
                    main = new WebInterfaces();
                }
                return main;
            }
        }

        /// <summary>
        /// 网络状态变化(是否断网，本机IP)
        /// </summary>
        public event Action<bool, List<string>> OnNetChangedHandle;

        private WebInterfaces() : base(Constants.BaseUrl, 20)
        {
        }

        /// <summary>
        /// 获取程序的升级信息
        /// </summary>
        public async Task<ResultBase<AppVersion>> GetAppFilePage(string appType, string version)
        {
            var dict = new Dictionary<string, object>
            {
                { "appType", appType },
                { "appVersion", version },
                { "sn", Constants.PlatformInfo.DeviceId },
            };
            return await Post<ResultBase<AppVersion>>("/service-file/appFile/getLatest", dict);
        }

        /// <summary>
        /// 获取云空间大小
        /// </summary>
        public async Task<ResultBase<StorageInfo>> GetStorageInfo()
        {
            return await Post<ResultBase<StorageInfo>>("/service-file/storage/get", new Dictionary<string, object>());
        }

        /// <summary>
        /// 获取系统通知
        /// </summary>
        public async Task<ResultBase<string>> GetSystemNotice()
        {
            return await Post<ResultBase<string>>("/service-file/notice/get", new Dictionary<string, object>());
        }

        /// <summary>
        /// 获取同步配置数据
        /// </summary>
        public async Task<ResultBase<Dictionary<string, object>>> GetUserConfig()
        {
            return await Post<ResultBase<Dictionary<string, object>>>("/service-file/userConf/get", new Dictionary<string, object>());
        }

        /// <summary>
        /// 设置同步配置信息
        /// </summary>
        public async Task<ResultBase<object>> SetUserConfig(string propertyName, object propertyValue)
        {
            var dict = new Dictionary<string, object>()
            {
                ["propertyName"] = propertyName,
                ["propertyValue"] = propertyValue
            };
            return await Post<ResultBase<object>>("/service-file/userConf/set", dict);
        }

        private async Task<T> Post<T>(string url, Dictionary<string, object> dict) where T : ResultBase, new()
        {
            try
            {
                // 没有网络直接返回
                if (GlobalProperty.Instance.IsNetError)
                {
                    return new T { Message = "网络异常，请检查网络设置" };
                }
                var result = await PostUrlMetod<T>(url, dict);
                // 2401：token已失效，通知各客户端
                if (result.Code == ErrorCode.Unauthorized)
                {
                    PipeInterfaces.Instances().PushTokenInvalid(Token);
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.Error(url, ex);
                return new T { Message = "系统异常，请稍后重试" };
            }
        }

        protected override void OnNetChanged(bool isNetError)
        {
            base.OnNetChanged(isNetError);
            GlobalProperty.Instance.IsNetError = isNetError;
            PipeInterfaces.Instances().SendNetError(isNetError);
            OnNetChangedHandle?.Invoke(isNetError, new List<string> { GlobalProperty.Instance.CurIP });
        }
    }
}
