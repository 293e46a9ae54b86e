/*
 * Provides one shared client for the AI web endpoints, built on HttpInterfaces and created lazily
 * at the configured base URL. Signing headers are refreshed through UpdateSignHeaders before each
 * GET and before the recognition-result POST, so those requests carry current values.
 */
using Com.Zenvelin.AiApi.Model;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Web;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Com.Zenvelin.AiApi
{
    public class AIWebInterfaces : Com.Zenvelin.Web.HttpInterfaces
    {
        private static readonly object objlock = new object();
        private static AIWebInterfaces main;
        public static AIWebInterfaces Main
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                if (main == null)
                {
                    lock (objlock)
                    {
                        if (main == null)
                            main = new AIWebInterfaces();
                    }
                }
                return main;
            }
        }

        private AIWebInterfaces() : base(Constants.BaseUrl, 10)
        {

        }

        protected override async Task<T> GetAsync<T>(string url)
        {
            this.UpdateSignHeaders(null);
            return await base.GetAsync<T>(url);
        }
        #region AI接口
        /// <summary>
        /// 多闻算法接口识别结果查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<DuoWenRecognizeContent> GetDuowenResult(DuowenQueryModel model)
        {
            DuoWenRecognizeContent result = new DuoWenRecognizeContent();
            try
            {
                this.UpdateSignHeaders(null);
                // Sends the model as a JSON string under a form-urlencoded content type; on any
                // exception the initial empty object is returned with Message NetworkException.
                result = await this.PostUrlMetod<DuoWenRecognizeContent>("/olcr", JsonConvert.SerializeObject(model), "application/x-www-form-urlencoded");
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                this.Log.Error("UploadDotData", ex);
                result.Message = "NetworkException";
            }
            return result;
        }
        #endregion
    }
}
