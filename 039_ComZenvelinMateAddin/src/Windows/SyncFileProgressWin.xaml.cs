/*
 * Shows progress for one save-to-cloud operation identified by model.Uuid. The constructor
 * displays either the cloud panel or the local panels according to IsCloudFile. Cancelling sends a
 * CancelUpload message through the pipe, and for local files it also tells the presentation side
 * that saving was cancelled. It then closes the window. Any close resets both progress bars and
 * removes this window's entry from PPTMsgDeal's DicSyncWin.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.WhiteBoard;
using Com.Zenvelin.MateAddin.Utils;
using Com.Zenvelin.MateAddin.Dictionaries;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// SyncFileProgressWin.xaml 的交互逻辑
    /// </summary>
    public partial class SyncFileProgressWin : Window
    {
        /// <summary>
        /// Sent as FilePath in the cancel message in place of model.FilePath. It stays empty unless
        /// assigned from outside this class.
        /// </summary>
        public string SaveFilePath = string.Empty;
        /// <summary>
        /// 同步文件模块
        /// </summary>
        public PPTSaveToCloudModel model;
        /// <summary>
        /// key标识
        /// </summary>
        public string key;
        /// <summary>
        /// 同步文件窗口
        /// </summary>
        /// <param name="_model"></param>
        /// <param name="_key"></param>
        public SyncFileProgressWin(PPTSaveToCloudModel _model, string _key)
        {
            InitializeComponent();
            model = _model;
            key = _key;
            // A cloud file shows only cloudBd. A local file shows localBd together with
            // localBackground.
            if(_model.IsCloudFile)
            {
                cloudBd.Visibility = Visibility.Visible;
                localBd.Visibility = Visibility.Collapsed;
                localBackground.Visibility = Visibility.Collapsed; ;
            }
            else
            {
                localBd.Visibility = Visibility.Visible;
                cloudBd.Visibility = Visibility.Collapsed;
                localBackground.Visibility = Visibility.Visible;
            }
            // Subscribing to Closed makes the cleanup run on every close, not only on cancel.
            this.Closed += SyncFileProgressWin_Closed;
        }

        private void SyncFileProgressWin_Closed(object sender, EventArgs e)
        {
            filePro.Value = 0d;
            fileCloudPro.Value = 0d;
            // The entry is keyed by model.Uuid, the same key the cancel message carries.
            PPTMsgDeal.Instance.DicSyncWin.Remove(model.Uuid);
        }

        #region 界面操作
        /// <summary>
        /// 取消同步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Btn_Close(object sender, RoutedEventArgs e)
        {
            this.UserSpaceNoEnoughBd.Visibility = Visibility.Collapsed;
            LogUtil.Log.Debug(model.Uuid + $" 取消同步 "+ model.FilePath);
            // The cancel message carries the model's Uuid and IsCloudFile, SaveFilePath as its
            // path, and zero for progress and source.
            string msg = JsonConvert.SerializeObject(new PPTSaveToCloudModel() { Uuid = model.Uuid, FilePath = SaveFilePath, SetType = MsgType.CancelUpload,DProgress=0,SendSource =0,IsCloudFile=model.IsCloudFile});
            PipeInterfaces.Instances().SendPPTSaveToCloud(msg);
            // Only local saves also notify the presentation side, which is sent the whole original
            // model under key.
            if (!model.IsCloudFile)
            {
                PPTMsgDeal.Instance.SendMateMsgToPPT(key, MateAddinToPPTMsgTypes.SaveToFileCancel, JsonConvert.SerializeObject(model));
            }
            // Close raises Closed, which performs the reset and dictionary removal.
            Close();
        }
        #endregion
    }
}
