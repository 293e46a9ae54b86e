using System;
using System.IO;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.MateFiles
{
    /// <summary>
    /// 云端白板文件的本地缓存: 按用户分开的缓存目录 (文件 *.ijson) 与缩略图目录
    /// </summary>
    public class CloudHelper
    {
        private static CloudHelper helper;

        /// <summary>
        /// 未 Init 时为公共根目录
        /// </summary>
        public string CacheFolder { get; private set; } = Constants.CacheFolder;

        public string ThumbsFolder { get; private set; } = Constants.ThumbsFolder;

        public static CloudHelper Instances()
        {
            if (helper == null)
            {
                helper = new CloudHelper();
            }
            return helper;
        }

        /// <summary>
        /// 切换到该用户的目录
        /// </summary>
        public void Init(object userId)
        {
            CacheFolder = Path.Combine(Constants.CacheFolder, userId?.ToString() ?? "");
            ThumbsFolder = Path.Combine(Constants.ThumbsFolder, userId?.ToString() ?? "");
        }

        /// <summary>
        /// 读取缓存目录中的全部文件, 读不出的跳过
        /// </summary>
        public FileCollection GetFileCaches()
        {
            var files = new FileCollection();
            if (!Directory.Exists(CacheFolder))
            {
                return files;
            }
            foreach (var path in Directory.GetFiles(CacheFolder, "*.ijson"))
            {
                var file = FileContent.Create(path);
                if (file != null)
                {
                    files.Add(file);
                }
            }
            return files;
        }

        /// <summary>
        /// 把页面缩略图 (png 流) 存到缩略图目录, 文件名为页 Id, 返回路径; 失败返回空串
        /// </summary>
        public string SaveSliderThumbWithMemoryStream(MemoryStream stream, SlidePage page)
        {
            try
            {
                FileUtil.CreateDirectory(ThumbsFolder);
                string path = Path.Combine(ThumbsFolder, page.Id + ".png");
                File.WriteAllBytes(path, stream.ToArray());
                return path;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("SaveSliderThumbWithMemoryStream", ex);
                return "";
            }
        }
    }
}
