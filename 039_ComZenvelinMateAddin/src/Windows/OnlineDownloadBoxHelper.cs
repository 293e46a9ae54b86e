/*
 * Shows and drives one shared download-progress box for online tools, kept in static fields so
 * every call works on the same window. Show records the requested type, creates the box on first
 * use and places it above the presentation, then registers progress and timeout callbacks on the
 * shared download helper and asks it to start. The callbacks arrive off the UI thread and are
 * passed through the dispatcher. There they update the progress bar, close the box once the tool
 * is usable, or show an error that closes it two seconds later. Closing the box disposes the
 * helper and resets the type to NONE and the box to null.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.MateAddin.Models;
using Com.Zenvelin.MateAddin.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin.MateAddin.Windows
{
    public class OnlineDownloadBoxHelper
    {
        /// <summary>
        /// The type whose progress the box currently shows; callbacks for any other type are
        /// ignored, and it goes back to NONE when the box closes.
        /// </summary>
        private static Constants.OnlineDownloadTypes onlineDownloadType = Constants.OnlineDownloadTypes.NONE;

        /// <summary>
        /// Null whenever no box is open; the Closed handler set in Show resets it, so the next Show
        /// builds a fresh window.
        /// </summary>
        private static OnlineDownloadBox onlineDownloadBox = null;

        private static OnlineDownloadHelper onlineDownloadHelper = new OnlineDownloadHelper();

        /// <summary>
        /// 根据网络浏览器加载工具类型，获得 OnlineDownloadTypes 类型
        /// </summary>
        /// <param name="showClassToolTypes"></param>
        /// <returns></returns>
        public static Constants.OnlineDownloadTypes GetOnlineDownloadTypeByShowClassToolType(ShowClassToolTypes showClassToolTypes)
        {
            // Only WEBPAGE maps to a download type; every other tool type yields NONE.
            if (showClassToolTypes == ShowClassToolTypes.WEBPAGE)
            {
                return Constants.OnlineDownloadTypes.WEBPAGE;
            }
            return Constants.OnlineDownloadTypes.NONE;
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="downloadType"></param>
        /// <param name="pptInfo"></param>
        /// <returns></returns>
        public static bool Show(Constants.OnlineDownloadTypes downloadType, PPTVariableInfo pptInfo)
        {
            // When this check returns true, no box is opened and the method returns false.
            if (Constants.CheckOnlineDownloadDataIsCanUse(downloadType))
            {
                return false;
            }
            // Computed before the field is overwritten; true when the box was showing another type
            // or none, which decides below whether the progress is reset.
            bool isAction = (onlineDownloadType != downloadType);
            onlineDownloadType = downloadType;
            if (onlineDownloadBox == null)
            {
                onlineDownloadBox = new OnlineDownloadBox();
                onlineDownloadBox.ShowInTaskbar = false;
                // Resets all shared state when the window closes, by any path, so a later Show
                // starts over with a new box.
                onlineDownloadBox.Closed += (sender, e) =>
                {
                    onlineDownloadHelper?.Dispose();
                    onlineDownloadType = Constants.OnlineDownloadTypes.NONE;
                    onlineDownloadBox = null;
                };
                AdjustBoxState(true);
                onlineDownloadBox.Show();
                IntPtr handle = new WindowInteropHelper(onlineDownloadBox).Handle;
                // The native handle exists only after Show, so placing the box above the
                // presentation window must come after it.
                UtilTools.SetWindowAboveInPPT(pptInfo.PPTMateKey, handle, pptInfo.PresentationHandle);
            }
            onlineDownloadBox.lblSecondMsg.Text = GetSecondMsg(downloadType);
            // Progress goes back to 0 and the download panel returns only when the type changes; a
            // repeated Show for the same type keeps the current progress.
            if (isAction)
            {
                onlineDownloadBox.fileCloudPro.Value = 0;
                AdjustBoxState(true);
            }
            // The callbacks are registered again on every Show, before the start message is sent.
            onlineDownloadHelper.Initial(OnlineDownladProgressAction, OnlineDownloadTimerOutAction);
            onlineDownloadHelper.SendStartDownloadMsg(downloadType);
            return true;
        }

        /// <summary>
        /// 在线工具下载进度响应
        /// </summary>
        /// <param name="info"></param>
        private static void OnlineDownladProgressAction(OnlineDownloadHelper.OnlineDownloadInfo info)
        {
            // Quick check off the UI thread; it is repeated inside the dispatcher because the type
            // can change, or the box close, between the two.
            if (onlineDownloadType != info.DownloadType)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (onlineDownloadType == info.DownloadType)
                {
                    if (onlineDownloadBox != null)
                    {
                        onlineDownloadBox.fileCloudPro.Value = info.ProgressValue;
                    }
                    // Example: progress 40 and not usable keeps the download panel; progress 100
                    // and usable closes the box; progress 100 and not usable falls through to the
                    // failure steps, and any other step leaves the box as it is.
                    if (info.IsCanUse || info.ProgressValue < 100)
                    {
                        AdjustBoxState(true);
                        if (info.IsCanUse)
                        {
                            onlineDownloadBox?.Close();
                        }
                    }
                    else if (info.DownloadStep == Constants.OnlineDownloadSteps.CONNECT_SERVER_FAILURE)
                    {
                        AdjustBoxState(false, "网络不给力，请稍后再试！");
                    }
                    else if (info.DownloadStep == Constants.OnlineDownloadSteps.LOAD_BROWSER_FAILURE)
                    {
                        AdjustBoxState(false, "加载失败，请稍后再试！");
                    }
                }
            });
        }

        /// <summary>
        /// 调整根据不同加载状态显示不同提示
        /// </summary>
        /// <param name="isDownload"></param>
        /// <param name="errorStr"></param>
        private static void AdjustBoxState(bool isDownload, string errorStr = "下载失败，请稍后再试！")
        {
            // The error text is written even when switching back to the download panel, where it
            // is hidden, so the default message is put back.
            if (onlineDownloadBox != null)
            {
                onlineDownloadBox.spDownload.Visibility = isDownload ? Visibility.Visible : Visibility.Hidden;
                onlineDownloadBox.spError.Visibility = isDownload ? Visibility.Hidden : Visibility.Visible;
                onlineDownloadBox.lblErrorInfo.Text = errorStr;
            }
            if (!isDownload)
            {
                // Error states close the box after 2000 ms; the close runs on the UI thread and is
                // skipped if the box is already null.
                Task.Delay(2000).ContinueWith((t) =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        onlineDownloadBox?.Close();
                    });
                });
            }
        }

        /// <summary>
        /// 默认提示
        /// </summary>
        /// <param name="onlineDownloadType"></param>
        /// <returns></returns>
        private static string GetSecondMsg(Constants.OnlineDownloadTypes onlineDownloadType)
        {
            if (onlineDownloadType == Constants.OnlineDownloadTypes.WEBPAGE)
            {
                return "正在下载网络画板工具，下载完成后即可使用";
            }
            return "正在下载工具，下载完成后即可使用";
        }

        /// <summary>
        /// 下载超时执行
        /// </summary>
        /// <param name="timeroutTypes"></param>
        private static void OnlineDownloadTimerOutAction(List<Constants.OnlineDownloadTypes> timeroutTypes)
        {
            // Each timed-out type is checked again, and only the type currently shown gets the
            // network error and the delayed close.
            foreach (Constants.OnlineDownloadTypes timerOutOnlineDownloadType in timeroutTypes)
            {
                Constants.CheckOnlineDownloadDataIsCanUse(timerOutOnlineDownloadType);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (onlineDownloadType == timerOutOnlineDownloadType)
                    {
                        AdjustBoxState(false, "网络不给力，请稍后再试！");
                    }
                });
            }
        }
    }
}
