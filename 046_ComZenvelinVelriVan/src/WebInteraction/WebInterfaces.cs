using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Com.Zenvelin.VelriVan.WebInteraction
{
    /// <summary>
    /// 主程序的业务接口(Constants.BaseUrl)：云空间、用户配置、问卷
    /// </summary>
    public class WebInterfaces : HttpInterfaces
    {
        private static WebInterfaces main;

        public static WebInterfaces Instances()
        {
            if (main == null)
            {
                main = new WebInterfaces();
            }
            return main;
        }

        private WebInterfaces() : base(Constants.BaseUrl, 20)
        {
        }

        /// <summary>
        /// 登录程序推送的网络状态
        /// </summary>
        public void NetChanged(bool isNetError)
        {
            OnNetChanged(isNetError);
        }

        /// <summary>
        /// 获取云空间大小
        /// </summary>
        public Task<ResultBase<StorageInfo>> GetStorageInfo()
        {
            return Post<ResultBase<StorageInfo>>("/service-file/storage/get", new Dictionary<string, object>());
        }

        /// <summary>
        /// 获取同步配置数据
        /// </summary>
        public Task<ResultBase<Dictionary<string, object>>> GetUserConfig()
        {
            return Post<ResultBase<Dictionary<string, object>>>("/service-file/userConf/get", new Dictionary<string, object>());
        }

        /// <summary>
        /// 设置同步配置信息
        /// </summary>
        public Task<ResultBase<object>> SetUserConfig(string propertyName, object propertyValue)
        {
            var dict = new Dictionary<string, object>()
            {
                ["propertyName"] = propertyName,
                ["propertyValue"] = propertyValue
            };
            return Post<ResultBase<object>>("/service-file/userConf/set", dict);
        }

        /// <summary>
        /// 提交问卷评分(BannerModel的Score、AllowCall)
        /// </summary>
        public Task<ResultBase<object>> CommitBannerInfo(int score, int allowCall)
        {
            var dict = new Dictionary<string, object>()
            {
                ["score"] = score,
                ["allowCall"] = allowCall
            };
            return Post<ResultBase<object>>("/service-file/survey/commit", dict);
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
                // 2401：token已失效，交给登录程序
                if (result.Code == 2401)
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
        }
    }
}
