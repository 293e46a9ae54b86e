using Com.Zenvelin.Login.DataModel;
using System;
using System.ComponentModel;

namespace Com.Zenvelin.Login.Tasks.VersionTask
{
    /// <summary>
    /// 版本检测任务
    /// </summary>
    public interface IVersionTask
    {
        /// <summary>
        /// Mirrors ITask's IsInit, but this interface does not extend ITask.
        /// </summary>
        bool IsInit { get; }

        /// <summary>
        /// 当前版本
        /// </summary>
        string CurrentVersion { get; }

        /// <summary>
        /// 进度值
        /// </summary>
        double ProValue { get; set; }

        /// <summary>
        /// 是否存在新版本
        /// </summary>
        bool HasNewVersion { get; set; }

        /// <summary>
        /// 正在下载中
        /// </summary>
        bool InDownLoading { get; set; }

        /// <summary>
        /// 已下载完成
        /// </summary>
        bool HasDownloaded { get; set; }

        /// <summary>
        /// 正在初始化中
        /// </summary>
        bool InLoading { get; set; }

        /// <summary>
        /// 是否有错误
        /// </summary>
        bool HasError { get; set; }

        /// <summary>
        /// 显示出来的提示
        /// </summary>
        string OperaContent { get; }

        /// <summary>
        /// 更新的版本信息
        /// </summary>
        AppVersion UpdateVersion { get; set; }

        /// <summary>
        /// 安装好的版本信息
        /// </summary>
        string InstalledVersion { get; set; }

        /// <summary>
        /// 升级完成后是否重启软件
        /// </summary>
        bool IsRestartSoftware { get; set; }

        /// <summary>
        /// 正在安装中
        /// </summary>
        bool InInstalling { get; set; }

        /// <summary>
        /// Read-only to callers; the implementer decides when the update counts as a minimum
        /// required version.
        /// </summary>
        bool IsMinUpdateVersion { get; }

        void Init();
        void UnInit();
        void CheckVersion();
        void StartDownLoad();
        void StopDownLoad();
        void CheckedDownLoadCompleted();
        /// <summary>
        /// Compares the installed version with the update version before installing.
        /// </summary>
        bool CheckInstalledVersionUpUpdateVersion();
        string GetUpdateVersionFullPath();
        string GetInstallVersionFullPath();
        /// <summary>
        /// Raised when a download finishes; AsyncCompletedEventArgs carries Cancelled and Error, so
        /// handlers should check them before using the file.
        /// </summary>
        event EventHandler<AsyncCompletedEventArgs> DownCompletedEvent;
        /// <summary>
        /// GetVersionEvent and GetVersionFailEvent report the two outcomes of CheckVersion.
        /// </summary>
        event EventHandler GetVersionEvent;
        event EventHandler GetVersionFailEvent;
    }
}
