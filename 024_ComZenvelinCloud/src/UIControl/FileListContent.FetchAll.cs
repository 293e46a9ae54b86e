/*
 * Fetches the user's cloud file list and merges it into the shared CloudGlobal.Instance.AllModels
 * collection, alongside helpers for logout reset, stopping the refresh timer, the network-error
 * prompt and a pipe notification. AsyncGetAllMedel links each returned item to its parent and
 * then, on the UI dispatcher, updates known models in place, inserts new ones and drops Normal or
 * Select items the server no longer lists. LastCheckTime is shared state: each successful fetch
 * stores it, and LoginOut resets it to null. An Unauthorized reply stops further polling through
 * UnInitTimer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.DataModel.NetMsgModel;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using EventCore;
using RG.WPF.Toolkit.Controls;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent
    {
        private static bool isFirstDown = true;

        /// <summary>
        /// Passes LastCheckTime only when isUsedInCloud is true, otherwise null. The merge is
        /// queued with BeginInvoke, so this method can finish before AllModels changes, and all
        /// list changes run on the dispatcher thread.
        /// </summary>
        private async Task AsyncGetAllMedel(bool isUsedInCloud = true)
        {
            ResultBase<CloudFileCollection> resultTask = await CloudDiskWebInterfaces.Main.GetUserFileList(null, isUsedInCloud ? LastCheckTime : null);
            if (resultTask.Success)
            {
                this.log.Debug("GetUserFileList AllModel Success");
                // Stores the server's LastModifiedTime as the check time for the next call.
                this.LastCheckTime = resultTask.LastModifiedTime;
                resultTask.Content.ToList().ForEach(delegate(CloudFileModel g)
                {
                    // Root items get a synthetic directory parent with Id 0 and ParentId -1,
                    // because no root entry comes back in the list. Other items look for their
                    // parent in this same response, so a parent missing from the batch leaves
                    // ParentModel null.
                    if (g.ParentId == 0L)
                    {
                        g.ParentModel = new CloudFileModel
                        {
                            Id = 0L,
                            Name = "我的课件",
                            IsDir = true,
                            ParentId = -1L
                        };
                        return;
                    }
                    g.ParentModel = resultTask.Content.FirstOrDefault((CloudFileModel f) => f.Id == g.ParentId);
                });
                // An empty response marks the cloud as empty and clears the local list. The
                // dispatcher step then finds Count 0 and assigns the empty response collection.
                if (resultTask.Content.Count <= 0)
                {
                    Constants.IsCloudEmpty = new bool?(true);
                    CloudGlobal.Instance.AllModels.Clear();
                }
                this.log.Debug("Cloud AllModel BeginInvoke Begin");
                Application.Current.Dispatcher.BeginInvoke(new Action(delegate()
                {
                    if (CloudGlobal.Instance.AllModels.Count > 0)
                    {
                        // index counts every item in the response, including skipped ones. A new
                        // file is inserted at its position in the response, or appended when that
                        // position is past the end of the local list.
                        var index = 0;
                        lock (CloudGlobal.Instance.AllModels)
                        {
                            resultTask.Content.ToList().ForEach(delegate(CloudFileModel r)
                            {
                                // Only root items, and items whose parent is also in this
                                // response, are merged. Any other item is neither updated nor
                                // inserted, but index still advances past it.
                                if (resultTask.Content.ToList().Exists((CloudFileModel ist) => ist.Id == r.ParentId) || r.ParentId == 0L)
                                {
                                    var g = CloudGlobal.Instance.AllModels.FirstOrDefault((CloudFileModel model) => model.Id == r.Id);
                                    if (g != null)
                                    {
                                        g.Name = r.Name;
                                        g.ParentId = r.ParentId;
                                        g.Md5 = r.Md5;
                                        g.FileAddress = r.FileAddress;
                                        // Items in UpLoad or UpLoading state keep their local
                                        // LastModifiedDate instead of taking the server's value.
                                        if (g.HasSync != HasSync.UpLoad && g.HasSync != HasSync.UpLoading)
                                        {
                                            g.LastModifiedDate = r.LastModifiedDate;
                                            g.Md5 = r.Md5;
                                        }
                                        g.FileAddress = r.FileAddress;
                                        //如果封面已修改，则重新获取封面地址
                                        if (g.ThumbnailAdress != r.ThumbnailAdress)
                                        {
                                            g.ThumbnailAdress = r.ThumbnailAdress;
                                            g.IsUpdateThumb = true;
                                        }
                                        g.FileSize = r.FileSize;
                                    }
                                    else
                                    {
                                        CloudGlobal.Instance.AllModels.Insert(Math.Min(index, CloudGlobal.Instance.AllModels.Count), r);
                                    }
                                }
                                index++;
                            });
                        }
                        this.log.Debug("Cloud lock AllModel End");
                    }
                    else
                    {
                        // When the local list is empty, the response collection object itself
                        // becomes AllModels. No per-item merge happens.
                        CloudGlobal.Instance.AllModels = resultTask.Content;
                    }
                    // Iterates over a copy so that Remove on AllModels does not disturb the
                    // enumeration. Items in any sync state other than Normal or Select stay even
                    // when the server omits them.
                    new List<CloudFileModel>(CloudGlobal.Instance.AllModels).ForEach(delegate(CloudFileModel f)
                    {
                        if (f.HasSync == HasSync.Normal || f.HasSync == HasSync.Select)
                        {
                            if (resultTask.Content.Find((CloudFileModel x) => x.Id == f.Id) == null)
                            {
                                CloudGlobal.Instance.AllModels.Remove(f);
                            }
                        }
                    });
                    // Reruns the active search so its results reflect the refreshed list. This
                    // happens only in cloud use, with a parent control and non-empty search text.
                    if (isUsedInCloud && parentControl != null && !string.IsNullOrEmpty(txtSearch.Text))
                    {
                        parentControl.SearchModel();
                    }
                    BasicUtil.SetThreads(DeleteSplData);
                    this.log.Debug("Cloud AllModel BeginInvoke End");
                }), new object[0]);
            }
            else if (resultTask.Code == ErrorCode.NoUpateData)
            {
                // No new data leaves LastCheckTime and AllModels untouched.
                return;
            }
            else if (resultTask.Code == ErrorCode.Unauthorized)
            {
                // Stops the refresh timer, so no further fetches are scheduled after an
                // unauthorized reply.
                this.UnInitTimer();
            }
            else
            {
                this.log.Error("GetAllModel:" + resultTask.Message);
            }
        }

        //cloud标记为初始化完成
        private void SendInitedMsg(bool inited)
        {
            // The message is wrapped in a dictionary keyed by "type" and by the message type's
            // name, then sent as JSON over the named pipe.
            var reqMsg = new PPTDownloadFileMsg
            {
                Request = RequestType.IsCloudOpened,
                CloudInitialied = inited
            };
            Dictionary<string, object> data = new Dictionary<string, object>()
             {
                 { "type", PipeMsgType.C_S_PPT_CourseWare},
                 { PipeMsgType.C_S_PPT_CourseWare.ToString(), reqMsg}
             };
            PipeInterfaces.Instances().SendMsg(Newtonsoft.Json.JsonConvert.SerializeObject(data));
        }
        //网络异常时的提示框
        private bool ShowNetErrorMsg()
        {
            // Returns false after showing the prompt, so callers can abort the operation. It
            // returns true when the network is fine.
            if (CloudGlobal.Instance.IsNetError)
            {
                if (parentWindow != null)
                {
                    // Centres the prompt horizontally, 30 px below the window top. For example,
                    // Left 100 and ActualWidth 800 give x = 100 + 400 - 108 = 392.
                    NetErrorWindow.Show("当前网络异常，请稍后再试", this, 1, false, parentWindow.Left + parentWindow.ActualWidth / 2 - 108, parentWindow.Top + 30);
                }
                else
                {
                    // With no parent window, passes true and a 0,0 position instead of computed
                    // coordinates.
                    NetErrorWindow.Show("当前网络异常，请稍后再试", this, 1, true, 0, 0);
                }
                // Closes the context, new-item and file-operation popups so none stays open over
                // the error prompt.
                popLVMouseRightDown.IsOpen = false;
                parentControl.popNew.IsOpen = false;
                popFileOperate.IsOpen = false;
                return false;
            }
            return true;
        }

        //退出登录时页面的初始化
        public void LoginOut()
        {
            breadPath.SelectedIndex = 0;
            // A null check time makes the next fetch pass null instead of a timestamp.
            LastCheckTime = null;
            isLastbreadPath = true;
            downLoadFiles.Clear();
            FilesUpLoading.Clear();
            CrumbPaths.Clear();
            breadPath.ItemsSource = null;
            CloudGlobal.Instance.FilesDownloading.Clear();
            // Signals the autoreflesh and autoupload handles after the lists are cleared.
            autoreflesh.Set();
            autoupload.Set();
        }
        /// <summary>
        /// 停止获取云课件的定时器
        /// </summary>
        public void UnInitTimer()
        {
            this.log.Debug("Cloud UnInitTimer");
            // The null check lets this run repeatedly, and PopFileOperate_Opened uses
            // TimerData?.Stop for the same reason.
            if (TimerData != null)
            {
                TimerData.Stop();
            }
            TimerData = null;
        }

        //资源库保存资源，将我的资源切回到根目录
        public void GoToMyResource(object sender, IEventData eventData)
        {
            this.log.Debug("资源库保存资源，将我的资源切回到根目录");
            // Empties the visible list, then selecting breadcrumb 0 moves the view back to the
            // root.
            CloudGlobal.Instance.ShowFileModels.Clear();
            breadPath.SelectedIndex = 0;
        }

        //防止触发ListFiles_PriviewMouseLeftButtonDown方法
        private void PopFileOperate_Opened(object sender, EventArgs e)
        {
            isDownOnFiles = false;
            // Turning off hit testing and stopping the timer keep the list from reacting or
            // refreshing while the popup is open. startPos records the mouse position relative to
            // listView at that moment.
            listView.IsHitTestVisible = false;
            TimerData?.Stop();
            startPos = Mouse.GetPosition(listView);
        }
    }
}
