/*
 * Downloads an image from a URL with WebRequest and returns it, or null if anything fails. The
 * string overload only builds a Uri and passes it to the Uri overload, which does the work.
 * Callers can change the request before it is sent and can replace the default decoding.
 */
using System;
using System.Drawing;
using System.Net;

namespace Com.Zenvelin.Extensions
{
    public static class ImageExtensions
    {
        /// <summary>
        /// 通过网络地址获取指定的图像
        /// </summary>
        /// <param name="url"></param>
        /// <param name="requestAction"></param>
        /// <param name="responseFunc"></param>
        /// <returns></returns>
        public static Image GetImageFromNet(this string url, Action<WebRequest> requestAction = null, Func<WebResponse, Image> responseFunc = null)
        {
            // The Uri is built outside the try block, so a malformed string throws here instead of
            // returning null.
            return GetImageFromNet(new Uri(url), requestAction, responseFunc);
        }

        /// <summary>
        /// 通过网络地址获取指定的图像
        /// </summary>
        /// <param name="url"></param>
        /// <param name="requestAction"></param>
        /// <param name="responseFunc"></param>
        /// <returns></returns>
        public static Image GetImageFromNet(this Uri url, Action<WebRequest> requestAction = null, Func<WebResponse, Image> responseFunc = null)
        {
            Image image;
            try
            {
                var request = WebRequest.Create(url);

                if (requestAction != null)
                {
                    // Runs before GetResponse, so headers, credentials or timeouts set here apply
                    // to the request.
                    requestAction(request);
                }

                // The response is disposed when this block ends, so responseFunc must finish
                // reading the stream before it returns.
                using (var response = request.GetResponse())
                {
                    if (responseFunc != null)
                    {
                        image = responseFunc(response);
                    }
                    else
                    {
                        image = Image.FromStream(response.GetResponseStream());
                    }
                }
            }
            catch
            {
                // Any exception from creating the request, the request callback, the network or
                // decoding ends up here as a null result.
                image = null;
            }

            return image;
        }
    }
}
