/*
 * Manages local copies of a poem's background-music and recitation audio files in the poetry
 * resources folder, downloading missing ones from the server in the background.
 * CheckToDownloadResource builds the local file name from the PoetryInfo, and when the file is
 * absent it starts BGMFileDownload or ReaderFileDownload, which map the name to a server URL and
 * download into a '.temp' file. A per-name status dictionary marks names as Downloading, so a
 * second request is ignored until OnDownloadFileCompleted renames the temp file on success, raises
 * OnFileDownloaded and resets the status to None. Leftover '.temp' files are deleted both at
 * construction and at process exit.
 */
namespace RG.WPF.Poetry.Controls
{
    using Com.Zenvelin.Constant;
    using Com.Zenvelin.SQLite.Model;
    using Com.Zenvelin.Utils;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Text.RegularExpressions;

    /// <summary>
    /// 文件下载管理者
    /// </summary>
    public class MediaFileMananger
    {
        /// <summary>
        /// 下载通知事件
        /// </summary>
        public EventHandler OnFileDownloaded;

        /// <summary>
        /// 单例对象
        /// </summary>
        private static MediaFileMananger instance = null;

        /// <summary>
        /// 单例锁
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// 文件操作锁
        /// </summary>
        private static readonly object lockfile = new object();

        /// <summary>
        /// 日志记录
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 资源文件夹
        /// </summary>
        private string audiofilepath = Constants.PoetryResources + "\\";

        /// <summary>
        /// 后台下载
        /// </summary>
        private Dictionary<string, FileStatus> mediafiles = new Dictionary<string, FileStatus>();

        /// <summary>
        /// 下载客户端列表
        /// </summary>
        private List<WebClient> clients = new List<WebClient>();

        /// <summary>
        /// Bgm默认存放路径
        /// </summary>
        private string bgmUrl = Constants.BaseUrl + "/ext-res/soundtrack/";

        /// <summary>
        /// reader默认存放路径
        /// </summary>
        private string readUrl = Constants.BaseUrl + "/ext-res/recite/";

        /// <summary>
        /// 构造函数
        /// </summary>
        public MediaFileMananger()
        {
            // The folder is created first because Directory.GetFiles below throws on a missing
            // directory; then '.temp' files left from an interrupted earlier run are removed, so a
            // partial download is not mistaken for a finished file.
            FileUtil.CreateDirectory(Constants.PoetryResources);
            var oldtemps = Directory.GetFiles(audiofilepath, "*.temp");
            foreach (var item in oldtemps)
            {
                File.Delete(this.GetAbsolutePath(item));
            }

            //// 监听进程
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(this.CurrentDomain_ProcessExit);
        }

        /// <summary>
        /// Gets 实例属性
        /// </summary>
        /// <value>实例对象</value>
        public static MediaFileMananger Instance
        {
            get
            {
                // The lock makes creation happen once even when several threads ask for the
                // instance at the same time.
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = new MediaFileMananger();
                    }
                }

                return instance;
            }
        }

        public String BgmPath(PoetryInfo info)
        {
            if (info == null)
            {
                return "";
            }
            else
            {
                string Bgm = info.BackgroundMusic;

                if (!string.IsNullOrEmpty(Bgm))
                {
                    // Every non-digit is stripped and the rest parsed as an integer, so leading
                    // zeros vanish: a value of 'bgm007' gives 7 and the file name 'bgm_7.mp3'. The
                    // same rule is repeated in CheckToDownloadResource and must stay identical
                    // there, or the path returned here will not match the downloaded file.
                    string item = "bgm_" + int.Parse(Regex.Replace(Bgm, "[^0-9]+", "")) + ".mp3";
                    return Path.Combine(Constants.PoetryResources, item);
                }
            }

            return "";
        }

        public String ReaderPath(PoetryInfo info)
        {
            if (info == null)
            {
                return "";
            }
            else
            {
                // Any non-empty IsWavCorrect value yields a path here, whereas
                // CheckToDownloadResource downloads only when it equals "1", so the returned file
                // may not exist.
                if (!string.IsNullOrEmpty(info.IsWavCorrect))
                {
                    string item = "reader_" + info.Id + ".mp3";
                    return Path.Combine(Constants.PoetryResources, item);
                }
            }

            return "";
        }

        public void CheckToDownloadResource(PoetryInfo info)
        {
            if (info == null)
            {
                log.Error("CheckToDownloadResource info is null");
                return;
            }
            // While the global network-error flag is set nothing is downloaded and the skipped
            // request is not remembered, so a later call is needed to fetch the files.
            if (GlobalNotifyProperty.NetError)
            {
                log.Error("CheckToDownloadResource NetError");
                return;
            }

            string Bgm = info.BackgroundMusic;

            if (!string.IsNullOrEmpty(Bgm))
            {
                string item = "bgm_" + int.Parse(Regex.Replace(Bgm, "[^0-9]+", "")) + ".mp3";
                string bgmPath = Path.Combine(Constants.PoetryResources, item);
                // An existing final file counts as complete; downloads go to a '.temp' name and
                // are renamed only on success, so a file this class leaves at this path is a
                // finished one.
                if (!File.Exists(bgmPath))
                {
                    log.InfoFormat("bgmPath {0} 不存在 ， 即将下载 ", bgmPath);
                    this.BGMFileDownload(item);
                }
            }

            if (!string.IsNullOrEmpty(info.IsWavCorrect))
            {
                if (info.IsWavCorrect.Equals("1"))
                {
                    string item = "reader_" + info.Id + ".mp3";
                    string readPath = Path.Combine(Constants.PoetryResources, item);
                    if (!File.Exists(readPath))
                    {
                        log.InfoFormat("readPath {0} 不存在 ， 即将下载 ", readPath);
                        this.ReaderFileDownload(item);
                    }
                }
                else
                {
                    log.Error("诗词Wav没有，不下载了 ");
                }
            }
        }

        /// <summary>
        /// 程序关闭的时候执行
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        private void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            // Disposing the clients first and then deleting every '.temp' file means no unfinished
            // download is carried into the next run as a file.
            foreach (var item in this.clients)
            {
                item.Dispose();
            }

            var temps = Directory.GetFiles(audiofilepath, "*.temp");
            foreach (var item in temps)
            {
                File.Delete(this.GetAbsolutePath(item));
            }
        }

        /// <summary>
        /// 获取媒体文件状态
        /// </summary>
        /// <param name="filename">完整路径文件名</param>
        /// <returns>文件下载状态</returns>
        public FileStatus GetMediaFileStatus(string filename)
        {
            // Looking up an unknown name also adds it with status None, so the dictionary gains an
            // entry for every name ever queried.
            if (mediafiles.ContainsKey(filename))
            {
                return mediafiles[filename];
            }
            else
            {
                mediafiles.Add(filename, FileStatus.None);
                return FileStatus.None;
            }
        }

        /// <summary>
        /// 基础音乐文件下载
        /// </summary>
        /// <param name="filename">文件名</param>
        public void BGMFileDownload(string filename)
        {
            if (this.GetMediaFileStatus(filename) == FileStatus.None)
            {
                var wc = new WebClient();
                clients.Add(wc);//加入列表
                // The status is set to Downloading before the request starts, so a second call for
                // the same name while this one runs sees a non-None status and does nothing.
                mediafiles[filename] = FileStatus.Downloading;
                // The 4-character 'bgm_' prefix is cut off for the server: 'bgm_7.mp3' is fetched
                // from bgmUrl + '7.mp3' and saved locally as 'bgm_7.mp3.temp'. Each WebClient is
                // kept in clients so it can be disposed at exit.
                wc.DownloadFileAsync(new Uri(this.bgmUrl + filename.Substring(4)), this.GetAbsolutePath(filename + ".temp").Trim());
                wc.DownloadFileCompleted += (s, e) =>
                {
                    OnDownloadFileCompleted(filename, e);
                };
            }
        }

        /// <summary>
        /// 朗读文件下载
        /// </summary>
        /// <param name="filename">文件名</param>
        public void ReaderFileDownload(string filename)
        {
            if (this.GetMediaFileStatus(filename) == FileStatus.None)
            {
                var wc = new WebClient();
                clients.Add(wc);//加入列表
                mediafiles[filename] = FileStatus.Downloading;
                // 'reader_' is 7 characters, so for Id 42 the URL ends in 'recite/42.mp3' and the
                // temporary file is 'reader_42.mp3.temp'.
                wc.DownloadFileAsync(new Uri((this.readUrl + filename.Substring(7)).Trim()), this.GetAbsolutePath(filename + ".temp").Trim());
                wc.DownloadFileCompleted += (s, e) =>
                {
                    OnDownloadFileCompleted(filename, e);
                };
            }
        }

        /// <summary>
        /// 下载完成的回调事件
        /// </summary>
        /// <param name="sender">回调对象</param>
        /// <param name="e">回调事件参数</param>
        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The lock serializes completions so two finishing downloads do not rename files and
            // update the status dictionary at the same moment.
            lock (lockfile)
            {
                // The sender is the file name captured by the download methods' lambdas, not the
                // WebClient, so it serves as the key into mediafiles and the base of both the temp
                // and final file names.
                string s = sender as string;

                ////检查文件状态
                if (e.Cancelled == false && e.Error == null)//正常情况
                {  //正常的话，重命名
                    if (mediafiles.ContainsKey(s))
                    {
                        mediafiles[s] = FileStatus.Completed;
                        // Only on success is the temp file moved to its final name, which is what
                        // makes the File.Exists checks meaningful; on error or cancellation the
                        // temp file stays until the next construction or process exit removes it.
                        File.Move(this.GetAbsolutePath(s + ".temp"), this.GetAbsolutePath(s));
                    }
                }
                else
                {//有错误的话，记录问题
                    LogUtil.Log.Error(string.Format("DowloadError. file:{0},erro:{1},Cancelled:{2}", s, e.Error?.Message, e.Cancelled.ToString()));
                }
                // Subscribers receive the file name as sender plus the completion arguments, so
                // they can tell success from failure by Error and Cancelled.
                this.OnFileDownloaded?.Invoke(s, e);//通知更新
                // Resetting to None on every outcome lets a failed or cancelled name be requested
                // again; a successful one is not re-fetched by CheckToDownloadResource because the
                // final file now exists.
                mediafiles[s] = FileStatus.None;//这一步很重要，就是不管连接正常与否都要把该连接给移除了
            }
        }

        /// <summary>
        /// 转换成绝对路径
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns>绝对路径</returns>
        private string GetAbsolutePath(string filename)
        {
            // Paths from Directory.GetFiles already include the resource folder and are returned
            // as given; a bare name such as 'bgm_7.mp3' is prefixed with the folder and made
            // absolute.
            if (filename.Contains(this.audiofilepath))
            {
                return filename;
            }

            return Path.GetFullPath(audiofilepath + filename);
        }
    }
}
