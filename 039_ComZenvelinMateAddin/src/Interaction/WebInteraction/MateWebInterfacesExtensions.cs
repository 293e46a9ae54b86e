using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Zenvelin.DocumentsShow.Interaction.WebInteraction;
using Com.Zenvelin.DocumentsShow.Interaction.WebInteraction.Model;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;

namespace Com.Zenvelin.MateAddin.Interaction.WebInteraction
{
    /// <summary>
    /// 教学黑板用到的接口，挂在共用的 MateWebInterfaces(Com.Zenvelin.DocumentsShow) 上
    /// </summary>
    public static class MateWebInterfacesExtensions
    {
        /// <summary>
        /// 云图片引用到白板：pictureId 为白板上图片元素的Id
        /// </summary>
        public static async Task<ResultBase<CloudImgModel>> GetImageToWhriteBoard(this MateWebInterfaces web, long fileId, string pictureId)
        {
            var result = new ResultBase<CloudImgModel>();
            try
            {
                var dict = new Dictionary<string, string>
                {
                    { "fileId", fileId.ToString() },
                    { "pictureId", pictureId }
                };
                var response = await web.GetDownloadFile(dict, "/service-file/whiteboard/quote");
                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<ResultBase<CloudImgModel>>(await response.Content.ReadAsStringAsync());
                }
                result.Code = response.Code;
                result.Message = response.Message;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("GetImageToWhriteBoard", ex);
                result.Message = "系统异常，请稍后重试";
            }
            return result;
        }

        /// <summary>
        /// 提交评分：score 1-10，isReturnVisit 1 愿意参与回访，0 不愿意
        /// </summary>
        public static Task<ResultBase<object>> CommitBannerInfo(this MateWebInterfaces web, int score, int isReturnVisit)
        {
            string body = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "score", score },
                { "isReturnVisit", isReturnVisit }
            });
            return web.PostUrlMetod<ResultBase<object>>("/service-user/banner/commit", body);
        }
    }
}
