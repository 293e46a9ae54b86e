/*
 * Requests a QR login device code from the authorisation server through one lazily created shared
 * instance, sending the current view name along with the client id. The base client is constructed
 * with 5 where QRCodeAuthInterfaces passes 25.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Com.Zenvelin.Login.WebInteraction
{
    public class QrCodeInterfaces : HttpInterfaces
    {
        private static QrCodeInterfaces main;
        public static QrCodeInterfaces Main
        {
            get
            {
                if (main == null)
                {
                    main = new QrCodeInterfaces();
                }
                return main;
            }
        }
        const string clientid = "YOUR_CLIENT_ID";
        const string clientSecret = "YOUR_CLIENT_SECRET";
        private QrCodeInterfaces() : base(Constants.AuthBaseUrl, 5)
        {
        }

        /// <summary>
        /// A ThreadAbortException is only logged, and the method then returns null. Any other
        /// exception returns a failed result with a fixed message.
        /// </summary>
        public async Task<Auth2QrCode> GetQrCode()
        {
            try
            {
                Dictionary<string, object> dict = new Dictionary<string, object>()
                {
                    { "client_id", clientid },
                    { "response_type", "device_code" },
                    { "view_name", GlobalProperty.Instance.ViewName }
                };
                Auth2QrCode auth2Token = await PostUrlMetod<Auth2QrCode>("/auth/v1/device/code", dict);
                return auth2Token;
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                Log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error("", ex);
                return new Auth2QrCode() { Message = "系统异常，请稍后重试", Success = false };
            }

            return null;
        }

        /// <summary>
        /// Serialises the parameter dictionary to JSON and passes that string, with the content
        /// type, to the base overload.
        /// </summary>
        protected async override Task<T> PostUrlMetod<T>(string url, Dictionary<string, object> dict, string contentType = "application/x-www-form-urlencoded")
        {
            string postData = JsonConvert.SerializeObject(dict);
            var result = await base.PostUrlMetod<T>(url, postData, contentType);
            return result;
        }
    }
}
