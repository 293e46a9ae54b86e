using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.DocumentsShow.Utils;
using Com.Zenvelin.MateAddin.Windows;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.PPTAddInEvent;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Chemist;
using RG.WPF.Chemist.Controls;
using RG.WPF.Chemist.Models;
using RG.WPF.SolidGeometry.Constans;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using MathWindow = Com.Zenvelin.WhiteBoard.Tools.ClassTools.MathWindow;

namespace Com.Zenvelin.MateAddin.Utils
{
    /// <summary>
    /// 处理PPT发来的消息(放映白板、课堂工具窗口、保存进度)，并把教学黑板的消息发回PPT。
    /// 两端的消息都放在 "PPTMateAddinMsgType" 键下，经登录程序转发
    /// </summary>
    public class PPTMsgDeal
    {
        #region 单例
        private static PPTMsgDeal instance;

        public static PPTMsgDeal Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PPTMsgDeal();
                }
                return instance;
            }
        }

        private PPTMsgDeal()
        {
        }
        #endregion

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly object lockObj = new object();

        /// <summary>
        /// 打开的演示文稿，按消息Key保存
        /// </summary>
        private readonly Dictionary<string, PPTVariableInfo> pptVariableInfos = new Dictionary<string, PPTVariableInfo>();

        /// <summary>
        /// 窗口表，第一次用到窗口时才创建
        /// </summary>
        private static class WindowTables
        {
            public static readonly Dictionary<string, WhiteBoardWindow> WhiteBoardWindows = new Dictionary<string, WhiteBoardWindow>();

            public static readonly Dictionary<string, SyncFileProgressWin> SyncWins = new Dictionary<string, SyncFileProgressWin>();
        }

        /// <summary>
        /// 放映中的白板，按消息Key保存
        /// </summary>
        private Dictionary<string, WhiteBoardWindow> WhiteBoardWindows
        {
            get { return WindowTables.WhiteBoardWindows; }
        }

        /// <summary>
        /// 保存到云的进度窗口，按文件Uuid保存
        /// </summary>
        public Dictionary<string, SyncFileProgressWin> DicSyncWin
        {
            get { return WindowTables.SyncWins; }
        }

        #region 演示文稿信息
        /// <summary>
        /// 取Key对应的演示文稿信息，没有时新建(教学黑板晚于PPT启动时也能处理)
        /// </summary>
        public PPTVariableInfo GetPPTVariableInfo(string key)
        {
            key = key ?? string.Empty;
            lock (lockObj)
            {
                PPTVariableInfo info;
                if (!pptVariableInfos.TryGetValue(key, out info))
                {
                    info = new PPTVariableInfo { PPTMateKey = key };
                    pptVariableInfos[key] = info;
                }
                return info;
            }
        }

        public List<PPTVariableInfo> GetPPTVariableInfos()
        {
            lock (lockObj)
            {
                return pptVariableInfos.Values.ToList();
            }
        }

        public WhiteBoardWindow GetWhiteBoardWindow(string key)
        {
            WhiteBoardWindow window;
            WhiteBoardWindows.TryGetValue(key ?? string.Empty, out window);
            return window;
        }
        #endregion

        #region PPT->教学黑板
        /// <summary>
        /// 处理PPT消息，界面操作转到UI线程
        /// </summary>
        public void DealPPTMsg(PPTToMateAddinMsgModel pptModel)
        {
            if (pptModel == null)
            {
                log.Info("DealPPTMsg pptModel Is Null");
                return;
            }
            log.Info($"DealPPTMsg: {pptModel.PPTMsgType}, Key: {pptModel.Key}");
            PPTVariableInfo pptInfo = GetPPTVariableInfo(pptModel.Key);
            if (!string.IsNullOrEmpty(pptModel.PPTFullName))
            {
                pptInfo.PPTFullName = pptModel.PPTFullName;
            }
            switch (pptModel.PPTMsgType)
            {
                case PPTToMateAddinMsgTypes.AfterPresentationOpen:
                    AfterPresentationOpen(pptInfo, pptModel.Message);
                    break;
                case PPTToMateAddinMsgTypes.PresentationClose:
                case PPTToMateAddinMsgTypes.PresentationCloseFinal:
                    ToolsHelper.DispatcherInvoke(() => SlideShowEnd(pptInfo));
                    lock (lockObj)
                    {
                        pptVariableInfos.Remove(pptInfo.PPTMateKey);
                    }
                    break;
                case PPTToMateAddinMsgTypes.SlideShowBegin:
                    ToolsHelper.DispatcherInvoke(() => SlideShowBegin(pptInfo, pptModel.Message));
                    break;
                case PPTToMateAddinMsgTypes.SlideShowOnNext:
                case PPTToMateAddinMsgTypes.SlideShowOnPrevious:
                case PPTToMateAddinMsgTypes.SlideShowNext:
                case PPTToMateAddinMsgTypes.SlideShowNextClearAutm:
                case PPTToMateAddinMsgTypes.SlideShowNextIndexChange:
                    ToolsHelper.DispatcherInvoke(() => SlideShowNext(pptInfo, pptModel.Message));
                    break;
                case PPTToMateAddinMsgTypes.SlideShowEnd:
                    ToolsHelper.DispatcherInvoke(() => SlideShowEnd(pptInfo));
                    break;
                case PPTToMateAddinMsgTypes.SetPPTThumbsToMate:
                    ToolsHelper.DispatcherInvoke(() =>
                    {
                        var thumbs = JsonConvert.DeserializeObject<SetPPTThumbsToMateModel>(pptModel.Message);
                        GetWhiteBoardWindow(pptInfo.PPTMateKey)?.SetThums(thumbs.Path, thumbs.Index);
                    });
                    break;
                case PPTToMateAddinMsgTypes.HideThumbsLoading:
                    ToolsHelper.DispatcherInvoke(() => GetWhiteBoardWindow(pptInfo.PPTMateKey)?.HidePageList(false));
                    break;
                case PPTToMateAddinMsgTypes.ShowOrHideWhiteBoard:
                    ToolsHelper.DispatcherInvoke(() => ShowOrHideWhiteBoard(pptInfo, JsonConvert.DeserializeObject<ShowOrHideWhiteBoardModel>(pptModel.Message).IsShow));
                    break;
                case PPTToMateAddinMsgTypes.ReturnToDesk:
                    ToolsHelper.DispatcherInvoke(() =>
                    {
                        WhiteBoardWindow window = GetWhiteBoardWindow(pptInfo.PPTMateKey);
                        if (window != null)
                        {
                            window.WindowState = WindowState.Minimized;
                        }
                    });
                    break;
                case PPTToMateAddinMsgTypes.ShowClassTool:
                    ToolsHelper.DispatcherInvoke(() => ShowClassTool(pptInfo, JsonConvert.DeserializeObject<ShowClassToolWindowModel>(pptModel.Message)));
                    break;
                case PPTToMateAddinMsgTypes.DoProgress:
                    ToolsHelper.DispatcherInvoke(() => ShowSyncWin(pptInfo, pptModel.Message));
                    break;
                case PPTToMateAddinMsgTypes.AddInShutdown:
                    ToolsHelper.DispatcherInvoke(() => Application.Current.Shutdown());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 演示文稿打开：记下窗口句柄，后台检查Office授权和已知卡顿版本并提示
        /// </summary>
        private void AfterPresentationOpen(PPTVariableInfo pptInfo, string message)
        {
            var openModel = JsonConvert.DeserializeObject<PPTToMateAfterPresentationOpenModel>(message);
            pptInfo.PresentationHandle = openModel.PresentationHandle;
            pptInfo.IsMicrosoftOpenPPT = openModel.IsMicrosoftOpenPPT;
            Task.Run(() => CheckPPTTips(pptInfo, openModel));
        }

        private void CheckPPTTips(PPTVariableInfo pptInfo, PPTToMateAfterPresentationOpenModel openModel)
        {
            try
            {
                bool isOffice = openModel.IsMicrosoftOpenPPT == true;
                string dotStr = "";
                bool noLicensed = false;
                if (isOffice && PPTUtil.CheckIsInstallOffice())
                {
                    var licenseStates = PPTUtil.CheckOfficeIsLicensed(ref dotStr, openModel.OpenPPTExeDirectoryPath);
                    noLicensed = licenseStates == PPTUtil.OfficeLicenseStates.NoActivate || licenseStates == PPTUtil.OfficeLicenseStates.EvaluationMode;
                }
                string actualVersion;
                bool stuckVersion = isOffice
                    ? PPTUtil.IsProblemVersionInOffice(out actualVersion, openModel.Version, openModel.OpenPPTExeDirectoryPath)
                    : PPTUtil.IsProblemVersionInWPS(out actualVersion, openModel.Version, openModel.OpenPPTExeDirectoryPath);
                ToolsHelper.DispatcherInvoke(() =>
                {
                    if (noLicensed)
                    {
                        NoLicensedMessageBoxHelper.Instance.ShowMsg(pptInfo, NoLicensedMessageBox.MsgTypes.LicensedTip);
                    }
                    if (stuckVersion)
                    {
                        NoLicensedMessageBoxHelper.Instance.ShowMsg(pptInfo, NoLicensedMessageBox.MsgTypes.SuckVersionTip);
                    }
                });
            }
            catch (Exception ex)
            {
                log.Error("CheckPPTTips Error: " + ex.GetBaseException());
            }
        }

        /// <summary>
        /// 放映开始：预创建的白板盖在放映窗口上，把白板句柄回传PPT
        /// </summary>
        private void SlideShowBegin(PPTVariableInfo pptInfo, string message)
        {
            var beginModel = JsonConvert.DeserializeObject<PPTToMateSlideShowBeginModel>(message);
            pptInfo.IsSlideShowed = true;
            pptInfo.SlideShowHandle = beginModel.SlideIntPtr;

            WhiteBoardWindow window = GetWhiteBoardWindow(pptInfo.PPTMateKey);
            if (window == null)
            {
                window = PreWhiteBoardManager.Instance.GetFreeWhiteboardWindow();
                WhiteBoardWindows[pptInfo.PPTMateKey] = window;
            }
            window.PPTMateKey = pptInfo.PPTMateKey;
            window.SetOwner(beginModel.SlideFormIntPtr != IntPtr.Zero ? beginModel.SlideFormIntPtr : beginModel.SlideIntPtr);
            window.SetPageCount(beginModel.SlidePageCount);
            SetSlideIndex(window, beginModel.CurrentPlayIndex);
            window.Show();
            window.boardControl.CheckOfficeIsLicensed(pptInfo.IsMicrosoftOpenPPT == true);

            SendMateMsgToPPT(pptInfo.PPTMateKey, MateAddinToPPTMsgTypes.SlideShowBegin,
                JsonConvert.SerializeObject(new MateSlideShowBeginModel { WhiteBoardWindowHandle = new WindowInteropHelper(window).Handle }));
            WhiteboardBackToPPTHelper.Instance.SlideShowBegin(beginModel.SlideIntPtr);
            // 为下一次放映预创建
            PreWhiteBoardManager.Instance.CreateWhiteboardWin();
        }

        private void SlideShowNext(PPTVariableInfo pptInfo, string message)
        {
            WhiteBoardWindow window = GetWhiteBoardWindow(pptInfo.PPTMateKey);
            if (window != null)
            {
                SetSlideIndex(window, JsonConvert.DeserializeObject<PPTToMateSlideShowNextModel>(message).CurrentPlayIndex);
            }
        }

        /// <summary>
        /// PPT的放映进度从1起，白板页从0起
        /// </summary>
        private void SetSlideIndex(WhiteBoardWindow window, int currentPlayIndex)
        {
            if (currentPlayIndex > 0)
            {
                window.boardCanvas.SlideIndex = currentPlayIndex - 1;
            }
        }

        /// <summary>
        /// 放映结束：白板收起放回预创建队列
        /// </summary>
        private void SlideShowEnd(PPTVariableInfo pptInfo)
        {
            WhiteBoardWindow window = GetWhiteBoardWindow(pptInfo.PPTMateKey);
            if (!pptInfo.IsSlideShowed && window == null)
            {
                return;
            }
            pptInfo.IsSlideShowed = false;
            WhiteboardBackToPPTHelper.Instance.SlideShowEnd(pptInfo.SlideShowHandle);
            if (window != null)
            {
                WhiteBoardWindows.Remove(pptInfo.PPTMateKey);
                window.Close();
                PreWhiteBoardManager.Instance.AddWhiteboardWindow(window);
            }
        }

        private void ShowOrHideWhiteBoard(PPTVariableInfo pptInfo, bool isShow)
        {
            WhiteBoardWindow window = GetWhiteBoardWindow(pptInfo.PPTMateKey);
            if (window == null)
            {
                return;
            }
            if (isShow)
            {
                window.Show();
                window.WindowState = WindowState.Normal;
                window.Activate();
            }
            else
            {
                window.Hide();
            }
        }

        /// <summary>
        /// 打开课堂工具窗口：插入时把数据和图片发给PPT，取消时通知PPT恢复原来的图形
        /// </summary>
        private void ShowClassTool(PPTVariableInfo pptInfo, ShowClassToolWindowModel tool)
        {
            string key = pptInfo.PPTMateKey;
            IntPtr owner = tool.PresentationHandle != IntPtr.Zero ? tool.PresentationHandle : pptInfo.PresentationHandle;
            string data = tool.Data ?? string.Empty;
            Action cancelAction = () => SendMateMsgToPPT(key, MateAddinToPPTMsgTypes.CancelClassTool,
                JsonConvert.SerializeObject(new MateCancelInsertClassToolModel { ClassToolKey = tool.ClassToolKey, PresentationHandle = tool.PresentationHandle }));
            Action<string, string> insertAction = (json, imagePath) => SendMateMsgToPPT(key, MateAddinToPPTMsgTypes.InsertClassTool, GetInsertClassToolMsg(tool, json, imagePath));

            var downloadType = OnlineDownloadBoxHelper.GetOnlineDownloadTypeByShowClassToolType(tool.ShowClassToolType);
            if (downloadType != Constants.OnlineDownloadTypes.NONE && OnlineDownloadBoxHelper.Show(downloadType, pptInfo))
            {
                return;
            }
            switch (tool.ShowClassToolType)
            {
                case ShowClassToolTypes.Hanzi:
                    var hanziWindow = new HanziWindow(data, true, tool.Ratio, tool.BaseHeight, cancelAction, insertAction);
                    hanziWindow.Show();
                    SetOwner(hanziWindow, owner);
                    break;
                case ShowClassToolTypes.ECDict:
                    var ecdictWindow = new ECDictWindow(data, tool.Ratio, tool.BaseHeight, cancelAction, insertAction);
                    ecdictWindow.Show();
                    SetOwner(ecdictWindow, owner);
                    break;
                case ShowClassToolTypes.Letter:
                    var letterWindow = new LetterWindow(data, tool.Ratio, tool.BaseHeight, cancelAction, insertAction);
                    letterWindow.Show();
                    SetOwner(letterWindow, owner);
                    break;
                case ShowClassToolTypes.Physics:
                    var physicsWindow = new PhysicsToolSelectWindow(owner, cancelAction, insertAction);
                    physicsWindow.Show();
                    SetOwner(physicsWindow, owner);
                    break;
                case ShowClassToolTypes.PhysicsLine:
                    var lineWindow = new PhysicsLineWindow(data, true, tool.Ratio, tool.BaseHeight, cancelAction, insertAction);
                    lineWindow.Show();
                    SetOwner(lineWindow, owner);
                    break;
                case ShowClassToolTypes.PhysicsFlatThrow:
                    var throwWindow = new PhysicsThrowWindow(data, true, tool.Ratio, tool.BaseHeight, cancelAction, insertAction);
                    throwWindow.Show();
                    SetOwner(throwWindow, owner);
                    break;
                case ShowClassToolTypes.Geometry:
                    var geometryWindow = new SolidGeometry(owner, cancelAction, insertAction);
                    geometryWindow.Show();
                    SetOwner(geometryWindow, owner);
                    break;
                case ShowClassToolTypes.Poetry:
                    PoetrySearchWindow poetryWindow = PoetrySearchWindow.Instance;
                    poetryWindow.CancelAction = cancelAction;
                    poetryWindow.InsertAction = insertAction;
                    poetryWindow.setOwner(owner);
                    poetryWindow.Show();
                    SetOwner(poetryWindow, owner);
                    break;
                case ShowClassToolTypes.Math:
                    MathWindow mathWindow = MathWindow.Instance;
                    mathWindow.SetTargetScene(RG.WPF.Math.Controls.Enum.TARGETSCENE.PPT);
                    mathWindow.ParentHandel = owner;
                    // 单例窗口关闭只是隐藏，先清掉上次打开时的订阅
                    mathWindow.ClearAllEvent();
                    mathWindow.CancelAction = cancelAction;
                    mathWindow.InsertAction = insertAction;
                    mathWindow.OnInsertPPTClick += (s, e) =>
                    {
                        new MathInsertWindow(mathWindow.NowCode, mathWindow.CheckedResourceId, mathWindow.CheckedName, data, true, tool.Ratio, tool.BaseHeight, cancelAction, insertAction);
                    };
                    mathWindow.Show();
                    SetOwner(mathWindow, owner);
                    break;
                case ShowClassToolTypes.Chemist:
                    ChemistWindow.InitFormulaLibs();
                    RWord word = string.IsNullOrEmpty(data) ? null : JsonConvert.DeserializeObject<RWord>(data, new JsonRWordConverter());
                    ChemistWindow.ShowWin(null, word != null, word, null);
                    ChemistWindow chemistWindow = ChemistWindow.Instance;
                    // 关闭只是隐藏窗口：关闭时取消，插入后不再取消
                    CancelEventHandler closing = null;
                    closing = (s, e) => { chemistWindow.Closing -= closing; cancelAction(); };
                    chemistWindow.Closing += closing;
                    chemistWindow.InsertAction = (id, rword, isModified, w) =>
                    {
                        chemistWindow.Closing -= closing;
                        insertAction(JsonConvert.SerializeObject(rword), SaveChemistImage(rword));
                    };
                    SetOwner(chemistWindow, owner);
                    break;
                default:
                    log.Info("ShowClassTool Not Support: " + tool.ShowClassToolType);
                    break;
            }
        }

        /// <summary>
        /// 化学式画成透明底的png，返回路径
        /// </summary>
        private static string SaveChemistImage(RWord word)
        {
            var document = new BoxDocument(word);
            document.Measure(document.Size);
            document.Arrange(new Rect(document.Size));
            Directory.CreateDirectory(Constants.TempFolder);
            string path = Path.Combine(Constants.TempFolder, Guid.NewGuid() + ".png");
            using (var stream = File.Create(path))
            {
                ControlsTool.GenerateImage(ControlsTool.RenderVisaulToBitmap(document, (int)Math.Ceiling(document.Size.Width), (int)Math.Ceiling(document.Size.Height)), ControlsTool.ImageFormat.PNG, stream);
            }
            return path;
        }

        /// <summary>
        /// 工具窗口短暂置顶后挂到PPT窗口下
        /// </summary>
        private void SetOwner(Window window, IntPtr owner)
        {
            window.Topmost = true;
            WindowUtil.SetOwnerHandle(window, owner);
            window.Topmost = false;
        }

        /// <summary>
        /// 插入课堂工具的消息。选择类工具插入的是选中的那一种：
        /// 物理运动按数据有无 Lines 分为线性/平抛运动，立体几何按数据的 Type 分为立方体/圆锥/圆柱
        /// </summary>
        public static string GetInsertClassToolMsg(ShowClassToolWindowModel tool, string data, string imagePath)
        {
            ShowClassToolTypes insertType = tool.ShowClassToolType;
            if (insertType == ShowClassToolTypes.Physics || insertType == ShowClassToolTypes.Geometry)
            {
                var info = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
                insertType = insertType == ShowClassToolTypes.Physics
                    ? (info.ContainsKey("Lines") ? ShowClassToolTypes.PhysicsLine : ShowClassToolTypes.PhysicsFlatThrow)
                    : (ShowClassToolTypes)Enum.Parse(typeof(ShowClassToolTypes), Enum.Parse(typeof(GeometryType), info["Type"].ToString()).ToString());
            }
            return JsonConvert.SerializeObject(new MateInsertClassToolModel
            {
                ClassToolKey = tool.ClassToolKey,
                ShowClassToolType = insertType,
                PresentationHandle = tool.PresentationHandle,
                Data = data,
                ImagePath = imagePath,
                Ratio = tool.Ratio,
                BaseHeight = tool.BaseHeight
            });
        }

        /// <summary>
        /// 保存到云的进度窗口，进度由登录程序经管道发来(SendPPTSaveToCloud)
        /// </summary>
        private void ShowSyncWin(PPTVariableInfo pptInfo, string message)
        {
            var saveModel = JsonConvert.DeserializeObject<PPTSaveToCloudModel>(message);
            if (saveModel == null || saveModel.Uuid == null || DicSyncWin.ContainsKey(saveModel.Uuid))
            {
                return;
            }
            var progressWin = new SyncFileProgressWin(saveModel, pptInfo.PPTMateKey) { ShowInTaskbar = false };
            DicSyncWin[saveModel.Uuid] = progressWin;
            progressWin.Show();
            UtilTools.SetWindowAboveInPPT(pptInfo.PPTMateKey, new WindowInteropHelper(progressWin).Handle, pptInfo.PresentationHandle);
        }
        #endregion

        #region 教学黑板->PPT
        /// <summary>
        /// 发消息给PPT：登录程序按类型 MATE_MSG_MATE_ADDIN_TO_PPT 转给PPT插件
        /// </summary>
        public void SendMateMsgToPPT(string key, MateAddinToPPTMsgTypes msgType, string message)
        {
            PPTVariableInfo pptInfo;
            lock (lockObj)
            {
                pptVariableInfos.TryGetValue(key ?? string.Empty, out pptInfo);
            }
            var model = new MateAddinToPPTMsgModel
            {
                Key = key,
                MateAddinMsgType = msgType,
                Message = message ?? string.Empty,
                PPTFullName = pptInfo?.PPTFullName,
                SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")
            };
            string msgParams = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "type", PipeMsgType.MATE_MSG_MATE_ADDIN_TO_PPT },
                { "PPTMateAddinMsgType", model }
            });
            log.Info("SendMateMsgToPPT: " + msgType + ", Key: " + key);
            PipeInterfaces.Instances().SendMsg(msgParams);
        }

        /// <summary>
        /// 白板翻页：消息为 "True"(下一页)、"False"(上一页)或页号(从0起)
        /// </summary>
        public void WhiteBoardChangePage(string key, WhiteBoardChangePageEventArgs e)
        {
            SendMateMsgToPPT(key, MateAddinToPPTMsgTypes.WhiteBoardChangePage, e.Index >= 0 ? e.Index.ToString() : e.Next.ToString());
        }

        public void Next(string key)
        {
            WhiteBoardChangePage(key, new WhiteBoardChangePageEventArgs(true, -1));
        }

        public void Previous(string key)
        {
            WhiteBoardChangePage(key, new WhiteBoardChangePageEventArgs(false, -1));
        }

        /// <summary>
        /// 请PPT从第index张起生成缩略图
        /// </summary>
        public void StartPowerPointImage(WhiteBoardWindow window, int index)
        {
            SendMateMsgToPPT(window.PPTMateKey, MateAddinToPPTMsgTypes.StartLoadPPTThums, index.ToString());
        }

        public void StopPowerPointImage(WhiteBoardWindow window)
        {
            SendMateMsgToPPT(window.PPTMateKey, MateAddinToPPTMsgTypes.StopLoadPPTThums, string.Empty);
        }
        #endregion
    }
}
