using Com.Zenvelin.Constant;
using Com.Zenvelin.Web;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace RG.WPF.Math.Controls.Tool
{
    /// <summary>
    /// 网络画板接口：访问码、资源分类树、分类下的资源。应答为 {"response":{"content":...}}，
    /// 分类与资源的应答原文返回，由调用方解析
    /// </summary>
    public class NetPadWebInterfaces : HttpInterfaces
    {
        private static readonly object objlock = new object();
        private static NetPadWebInterfaces main;

        /// <summary>
        /// 单例
        /// </summary>
        public static NetPadWebInterfaces Main
        {
            get
            {
                if (main == null)
                {
                    lock (objlock)
                    {
                        if (main == null)
                            main = new NetPadWebInterfaces();
                    }
                }
                return main;
            }
        }

        private NetPadWebInterfaces() : base(Constants.BaseUrl, 10)
        {
        }

        /// <summary>
        /// 获取网络画板页面(netpad/index.html)的访问码，失败时为null
        /// </summary>
        public async Task<string> GetCode()
        {
            try
            {
                string result = await GetString("/netpad/getCode");
                return string.IsNullOrEmpty(result) ? null : JObject.Parse(result)["response"]?["content"]?["code"]?.ToString();
            }
            catch (Exception ex)
            {
                Log.Error("GetCode", ex);
                return null;
            }
        }

        /// <summary>
        /// 获取资源分类树，response.content 为分类列表
        /// </summary>
        public Task<string> GetAssorts()
        {
            return GetString("/netpad/getAssorts");
        }

        /// <summary>
        /// 分页获取分类下的资源，response.content.data 为资源列表
        /// </summary>
        /// <param name="id">分类ID</param>
        /// <param name="page">页码，从1开始</param>
        /// <param name="size">每页数量</param>
        public Task<string> GetAssortsResource(string id, int page, int size)
        {
            return GetString($"/netpad/getAssortsResource?id={Uri.EscapeDataString(id ?? "")}&page={page}&size={size}");
        }

        /// <summary>
        /// Get请求，返回应答原文；请求失败时为空串（调用方解析时报错并记录）
        /// </summary>
        private async Task<string> GetString(string url)
        {
            UpdateSignHeaders(null);
            var response = await GetAsync(url);
            if (!response.Success)
            {
                Log.Error($"NetPadWebInterfaces {url}: {response.Code} {response.Message}");
                return string.Empty;
            }
            return await response.Content.ReadAsStringAsync();
        }
    }
}
