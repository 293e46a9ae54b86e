/*
 * Event handlers for the add-in's PowerPoint ribbon. Load initializes DataLayer and rewrites
 * several labels and tooltips; Close uninitializes DataLayer and then, depending on a config
 * value, may end host processes. The subject-tool buttons share one pattern: refuse while the
 * active presentation is in slide show, clear ShapeTools.Editing, then ask OfficeApplication to
 * open a class tool window for one ShowClassToolTypes value, with most of them sending a dot model
 * first. Login, logout and save talk to another process through PipeInterfaces messages, and most
 * handlers catch and log exceptions so they do not reach the ribbon host.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools.Ribbon;
using log4net;
using log4net.Core;
using Newtonsoft.Json;
using SollaRo.Utils;
using SollaRo.Applications;
using SollaRo.Dictionaries;
using Com.Zenvelin;
using Com.Zenvelin.Login;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.SC.Network;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.Utils;

namespace SollaRo
{
    public partial class MateRibbon
    {
        /// <summary>
        /// 强制关闭ppt进程的配置项的字符串
        /// </summary>
        private string forcedClosePPTStr = "ForcedClosePPT";

        /// <summary>
        /// One logger for the whole class, named after MateRibbon through reflection on the
        /// declaring type.
        /// </summary>
        private ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Called by the designer's parameterless constructor through this(factory);
        /// InitializeComponent runs only after this base initialization, so the controls do not
        /// exist yet inside this body.
        /// </summary>
        public MateRibbon(RibbonFactory factory)
            : base(factory)
        {
        }

        /// <summary>
        /// 检查PPT是否处于放映状态
        /// </summary>
        /// <returns>真：处于放映状态。假：未处于放映</returns>
        private bool CheckIsSlideAndShowMessage()
        {
            // Every subject-tool handler calls this first, so a tool window can never be opened
            // during a slide show of the active presentation.
            PPTVariableInfo info = OfficeApplication.GetInstance().GetPPTVarInfo(Globals.ThisAddIn.Application.ActivePresentation);
            if (info.IsSlideShowed)
            {
                // The tip is shown and true is still returned, so callers only need to return and
                // need no message of their own.
                TipWindow.Show("PPT处于放映状态，不允许操作", null, 2);
            }
            return info.IsSlideShowed;
        }

        #region 顶部区域操作
        private void Login_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                log.Info("MateRibbon Login_Click");
                // Asks the other process to show its login window only when no user is known;
                // GetLoginInfo below is requested in both cases.
                if (GlobalProperty.Instance.UserInfo.IsEmpty())
                {
                    //点登录的时候没有打开登录框，手动发消息打开
                    PipeInterfaces.Instances().SendIsPPTOpenLoginWindow(true);
                }
                // Runs for logged-in users too, so a click also refreshes the login information.
                LoginAppTask.GetLoginTaskInt().GetLoginInfo();
            }
            catch(Exception ex)
            {
                log.Error($"MateRibbon Login_Click Error: {ex}.");
            }
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogOutBtn_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                log.Info("MateRibbon LogOutBtn_Click");
                // Logout goes first, then after a 20 ms pause on the calling thread the login
                // window request, so the two pipe messages are sent in that order and apart in
                // time.
                PipeInterfaces.Instances().SendLogout(null);
                Thread.Sleep(20);
                //退出登录的时候没有打开登录框，手动发消息打开
                PipeInterfaces.Instances().SendIsPPTOpenLoginWindow(true);
            }
            catch (Exception ex)
            {
                log.Error($"MateRibbon LogOutBtn_Click Error: {ex}.");
            }
        } 
        #endregion

        #region 工具区域操作
        /// <summary>
        /// 汉字 按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnChn_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // If the presentation is in slide show, nothing is logged and ShapeTools.Editing
                // is left unchanged.
                if (CheckIsSlideAndShowMessage())
                {
                    return;
                }
                log.Info("MateRibbon BtnChn_Click");
                // Every tool handler clears this flag before the tool window is requested.
                ShapeTools.Editing = false;
                ShowClassToolWindowModel showClassTool = new ShowClassToolWindowModel();
                showClassTool.ShowClassToolType = ShowClassToolTypes.ChnTool;
                OfficeApplication.GetInstance().ShowClassToolWindow(showClassTool);
            }
            catch (Exception ex)
            {
                log.Error($"MateRibbon btnChn_Click Error: {ex.GetBaseException()}");
            }
        }
        #endregion

        #region 工具区域操作
        private void MateRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            log.Info("--------------------------MateRibbon_Load--------------------------");
            // The designer stores these tooltips with literal backslash-r-backslash-n text; here
            // they are replaced with real line breaks that split each tip over three lines.
            this.btnPhoto.SuperTip = "将手机相册中用于\r\n课堂展示的图片插\r\n入课件";
            btnTakePicture.SuperTip = "调用手机相机，将\r\n课本内容拍照插入\r\n课件";
            BtnScan.SuperTip = "调用手机相机，将\r\n课本上的图片扫描\r\n进课件";
            btnLiteracy.SuperTip = "调用手机相机，将\r\n课文内容识别为文\r\n字插入课件";
            // Labels get a trailing line break here, after InitializeComponent, so whatever the
            // designer set is overridden at each load.
            btnSave.Label = "保存到\r\n我的资源";
            btnInsertResouce.Label = "插入资源\r\n";
            menuClassActions.Label = "课堂活动\r\n";
            MenuMyPhone.Label = "我的手机\r\n";
            // The designer's fixed version text is replaced with Constants.ProductVersion, so the
            // menu always shows the running build.
            BtnVersion.Label = $"软件版本V{Constants.ProductVersion}";

            // Paired with UnInit in MateRibbon_Close; anything that uses DataLayer from the ribbon
            // relies on this having run.
            DataLayer.Instance.Init();
        }

        private void MateRibbon_Close(object sender, EventArgs e)
        {
            log.Info("--------------------------MateRibbon_Close--------------------------");
            // DataLayer is torn down before any process is ended, so it is not interrupted by
            // KillPPT.
            DataLayer.Instance.UnInit();
            
            KillPPT();
        }

        private void KillPPT()
        {
            // Default delay of 200 ms before any process is ended; WaitOne below treats it as
            // milliseconds.
            int waitTimeDefault = 2 * 100;

            // The config value has the form "type-delay", and "1-200" is used when the key is
            // absent or its value is empty.
            string configValue = GlobalConfig.GetConfigValue(forcedClosePPTStr, $"1-{waitTimeDefault.ToString()}");
            if (string.IsNullOrEmpty(configValue))
            {
                configValue = $"1-{waitTimeDefault.ToString()}";
            }
            string isCloseType = "1";
            int waitTime = waitTimeDefault;
            try
            {
                // Example: "2-500" gives type "2" and a 500 ms delay. "3" with no dash sets type
                // "3", then indexing [1] throws; the catch logs it and the delay stays 200.
                // "2-abc" fails TryParse, which sets 0, so it is reset to 200.
                string[] configTypes = configValue.Split('-');
                isCloseType = configTypes[0];
                if (!int.TryParse(configTypes[1], out waitTime))
                {
                    waitTime = waitTimeDefault;
                }
            }catch(Exception exp)
            {
                LogUtil.WriteLog($"Read KillPPT Config Error: {exp.ToString()}");
            }
            //兼容冷聊
            if (Constants.IsMicrosoftOpenPPT == null)
            {
                LogUtil.WriteLog("Constants.IsMicrosoftOpenPPT == null return");
                return;
            }

            LogUtil.WriteLog($"关闭ppt进程的配置项：{isCloseType}-{waitTime.ToString()}");
            // Type "0" never ends a process. Type "1" goes on only when IsMicrosoftOpenPPT is
            // false, and type "2" only when it is true. Any other value, "3" included, always goes
            // on. A value other than 1, 2 or 3 still waits below but ends nothing.
            switch (isCloseType)
            {
                case "0":
                    return;
                case "1":
                    if (Constants.IsMicrosoftOpenPPT == false)
                    {
                        break;
                    }
                    return;
                case "2":
                    if (Constants.IsMicrosoftOpenPPT == true)
                    {
                        break;
                    }
                    return;
                default:
                    break;
            }
            // The event is never set, so this simply blocks the closing thread for the full
            // waitTime before any process is ended.
            System.Threading.AutoResetEvent are = new System.Threading.AutoResetEvent(false);
            are.WaitOne(waitTime);
            are.Dispose();

            LogUtil.WriteLog("执行关闭ppt进程");

            // Types "1" and "3" end "wpp" processes, and only when IsMicrosoftOpenPPT is false.
            if (isCloseType == "3" || isCloseType == "1")
            {
                //杀掉与我们加载相同路径的wpp进程
                if (Constants.IsMicrosoftOpenPPT == false)
                {
                    Process[] wppProcesss = Process.GetProcessesByName("wpp");
                    foreach (Process p in wppProcesss)
                    {
                        string pFileName = p.MainModule.FileName;
                        // Case-insensitive substring match of the executable path against
                        // PPTExeDirectoryPath, so only processes started from that directory are
                        // ended and others with the same name survive.
                        if (pFileName.ToLower().Contains(GlobalProperty.Instance.PPTExeDirectoryPath.ToLower()))
                        {
                            log.Info($"Kill wpp: {pFileName}");
                            p.Kill();
                        }
                    }
                }
            }

            // Types "2" and "3" end "powerpnt" processes, and only when IsMicrosoftOpenPPT is
            // true, matched by directory in the same way.
            if (isCloseType == "3" || isCloseType == "2")
            {
                if (Constants.IsMicrosoftOpenPPT == true)
                {
                    Process[] powerpointProcesss = Process.GetProcessesByName("powerpnt");
                    foreach (Process p in powerpointProcesss)
                    {
                        string pFileName = p.MainModule.FileName;
                        if (pFileName.ToLower().Contains(GlobalProperty.Instance.PPTExeDirectoryPath.ToLower()))
                        {
                            log.Info($"Kill powerpoint: {pFileName}");
                            p.Kill();
                        }
                    }
                }
            }
        }       

        /// <summary>
        /// 几何  按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnGeometryClick(object sender, RibbonControlEventArgs e)
        {
            try
            {
                if (CheckIsSlideAndShowMessage())
                {
                    return;
                }
                log.Info("MateRibbon BtnGeometryClick");
                ShapeTools.Editing = false;
                ShowClassToolWindowModel showClassTool = new ShowClassToolWindowModel();
                showClassTool.ShowClassToolType = ShowClassToolTypes.Geometry;
                OfficeApplication.GetInstance().ShowClassToolWindow(showClassTool);
            }
            catch (Exception ex)
            {
                log.Error($"MateRibbon btnGeometry_Click Error: {ex.GetBaseException()}");
            }
        }
        /// <summary>
        /// 词典 按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnWordsClick(object sender, RibbonControlEventArgs e)
        {
            try
            {
                if (CheckIsSlideAndShowMessage())
                {
                    return;
                }
                log.Info("MateRibbon BtnWordsClick");
                // Dictionary, four-line, math, physics, poetry and chemistry send a dot model
                // before opening; the Chinese-character and geometry handlers do not.
                GernerMethod.SendDotModel(DotOperaType.MateRibbonBtnWords, 0);
                ShapeTools.Editing = false;
                ShowClassToolWindowModel showClassTool = new ShowClassToolWindowModel();
                showClassTool.ShowClassToolType = ShowClassToolTypes.Words;
                OfficeApplication.GetInstance().ShowClassToolWindow(showClassTool);
            }
            catch (Exception ex)
            {
                log.Error($"MateRibbon btnWords_Click Error: {ex.GetBaseException()}");
            }
        }
        /// <summary>
        /// 四线 按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn4LineClick(object sender, RibbonControlEventArgs e)
        {
            try
            {
                if (CheckIsSlideAndShowMessage())
                {
                    return;
                }
                log.Info("MateRibbon btn4Line_Click");
                GernerMethod.SendDotModel(DotOperaType.MateRibbonBtn4Line, 0);
                ShapeTools.Editing = false;
                ShowClassToolWindowModel showClassTool = new ShowClassToolWindowModel();
                showClassTool.ShowClassToolType = ShowClassToolTypes.Words4Line;
                OfficeApplication.GetInstance().ShowClassToolWindow(showClassTool);
            }
            catch (Exception ex)
            {
                log.Error($"MateRibbon btn4Line_Click Error: {ex.GetBaseException()}");
            }
        }
        #endregion
        
        /// <summary>
        /// 帮助  按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnHelp_Click(object sender, RibbonControlEventArgs e)
        {
            log.Info("MateRibbon BtnHelp_Click");
            // Help needs neither login nor a slide-show check.
            NetWorkUtil.OpenUrlAndSetForeground(Constants.HelpUrl, false);
        }

        /// <summary>
        /// 资源  按钮被点击，保存资源
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSave_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                log.Info("MateRibbon BtnSave_Click");

                // Read before the login check, so an error here is reported through the catch as a
                // failed sync even when the user is not logged in.
                PPTVariableInfo presentationInfo = OfficeApplication.GetInstance().GetPPTVarInfo(Globals.ThisAddIn.Application.ActivePresentation);

                string path = presentationInfo.PPTPresentation.FullName;

                // Not logged in: the login window and login info are requested and the save stops,
                // so the user has to click Save again after logging in.
                if (GlobalProperty.Instance.UserInfo.IsEmpty())
                {
                    log.Info("GetLogin Msg");
                    //点登录的时候没有打开登录框，手动发消息打开
                    PipeInterfaces.Instances().SendIsPPTOpenLoginWindow(true);
                    LoginAppTask.GetLoginTaskInt().GetLoginInfo();
                    return;
                }

                // Substring test of the full path against the user's resource folder, built from
                // the user Id. Outside it, the file is sent for upload; inside it, the
                // presentation is saved in place.
                if (!presentationInfo.PPTPresentation.FullName.Contains(
                    Constants.GetMyResourceFolder(Dictionaries.GlobalProperty.Instance.UserInfo.Id)))
                {
                    if (Path.GetExtension(path).ToLower() != ".pptx" && Path.GetExtension(path).ToLower() != ".ppt")
                    {
                        //没有.ppt/.pptx后缀的，说明是新建未保存的文件
                        path = path + ".pptx";
                        log.Debug($"新建文稿的PPT，设置对应窗体句柄");
                        OfficeApplication.GetInstance().OnPresentationOpened(presentationInfo.PPTPresentation);
                    }

                    log.Debug($"本地文件另存为到我的资源，显示模态窗体 {path}");

                    // The presentation's MD5 serves as the Uuid, and the same JSON goes both to
                    // the mate add-in as a DoProgress message and over the pipe as a save-to-cloud
                    // request.
                    string postJson = JsonConvert.SerializeObject(
                    new PPTSaveToCloudModel()
                    {
                        Uuid = presentationInfo.PresentationMD5,
                        FilePath = path,
                        SetType = MsgType.StartPost
                    });
                    OfficeApplication.GetInstance().SendPPTMsgToMateAddin(presentationInfo.PresentationMD5, PPTToMateAddinMsgTypes.DoProgress, postJson);
                    
                    PipeInterfaces.Instances().SendPPTSaveToCloud(postJson);
                }
                else
                {
                    //---常用操作：保存（当前文件归属于我的资源）
                    presentationInfo.PPTPresentation.Save();
                    // A successful in-place save sends a dot model with 1; the upload path sends
                    // none here.
                    GernerMethod.SendDotModel(DotOperaType.GeneralOperatePPTSave,1);
                }
            }
            catch (Exception ex)
            {
                log.Error($"btnSave_Click Error: {ex.GetBaseException()}");
                // Any exception in either path, including a failed Save, sends the dot model with
                // 0 and shows the retry tip.
                GernerMethod.SendDotModel(DotOperaType.GeneralOperatePPTSave, 0);
                TipWindow.Show("同步失败，请重试", null, 3);
            }
        }

        /// <summary>
        /// 公式  按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mathBtn_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                if (CheckIsSlideAndShowMessage())
                {
                    return;
                }
                log.Info("MateRibbon mathBtn_Click");
                GernerMethod.SendDotModel(DotOperaType.MateRibbonBtnMath, 0);
                ShapeTools.Editing = false;
                ShowClassToolWindowModel showClassTool = new ShowClassToolWindowModel();
                showClassTool.ShowClassToolType = ShowClassToolTypes.Math;
                OfficeApplication.GetInstance().ShowClassToolWindow(showClassTool);
            }
            catch (Exception ex)
            {
                log.Error($"MateRibbon mathBtn_Click Error: {ex.GetBaseException()}");
            }
        }

        /// <summary>
        /// 物理运动图  按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPhysics_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                if (CheckIsSlideAndShowMessage())
                {
                    return;
                }
                log.Info("MateRibbon btnPhysics_Click");
                GernerMethod.SendDotModel(DotOperaType.MateRibbonBtnPhysical, 0);
                ShapeTools.Editing = false;
                ShowClassToolWindowModel showClassTool = new ShowClassToolWindowModel();
                showClassTool.ShowClassToolType = ShowClassToolTypes.Physics;
                OfficeApplication.GetInstance().ShowClassToolWindow(showClassTool);
            }
            catch (Exception ex)
            {
                log.Error($"MateRibbon btnPhysics_Click Error: {ex.GetBaseException()}");
            }
        }

        /// <summary>
        /// 古诗文 按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPoetry_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                if (CheckIsSlideAndShowMessage())
                {
                    return;
                }
                log.Info("MateRibbon btnPoetry_Clicks");
                GernerMethod.SendDotModel(DotOperaType.MateRibbonBtnPoetry, 0);
                ShapeTools.Editing = false;
                ShowClassToolWindowModel showClassTool = new ShowClassToolWindowModel();
                showClassTool.ShowClassToolType = ShowClassToolTypes.Poetry;
                OfficeApplication.GetInstance().ShowClassToolWindow(showClassTool);
            }
            catch (Exception ex)
            {
                log.Error($"MateRibbon btnPoetry_Click Error: {ex.GetBaseException()}");
            }
        }

        /// <summary>
        /// Same pattern as the other subject tools, opening the chemistry tool window.
        /// </summary>
        private void chemistBtn_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                if (CheckIsSlideAndShowMessage())
                {
                    return;
                }
                log.Info("MateRibbon chemistBtn_Click");
                GernerMethod.SendDotModel(DotOperaType.MateRibbonBtnChemist, 0);
                ShapeTools.Editing = false;
                ShowClassToolWindowModel showClassTool = new ShowClassToolWindowModel();
                showClassTool.ShowClassToolType = ShowClassToolTypes.Chemist;
                OfficeApplication.GetInstance().ShowClassToolWindow(showClassTool);
            }
            catch (Exception ex)
            {
                log.Error($"MateRibbon chemistBtn_Click Error: {ex.GetBaseException()}");
            }
        }
    }

}
