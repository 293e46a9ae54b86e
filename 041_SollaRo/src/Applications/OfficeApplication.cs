using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Com.Zenvelin;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel.NetMsgModel;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using SollaRo.Utils;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;

namespace SollaRo.Applications
{
    /// <summary>
    /// PPT控制器：跟踪打开的文稿与放映，把PPT的变化发给教学黑板(MateAddin)，执行远程控制的命令
    /// </summary>
    public class OfficeApplication : LogObject
    {
        private static OfficeApplication instance;

        private Application application;

        public static OfficeApplication GetInstance()
        {
            if (instance == null)
                instance = new OfficeApplication();
            return instance;
        }

        /// <summary>
        /// 打开的文稿
        /// </summary>
        public List<PPTVariableInfo> PPTVariableInfos { get; } = new List<PPTVariableInfo>();

        /// <summary>
        /// 加载项已卸载，管道断开后不再重连
        /// </summary>
        public bool IsDisposePPTAddIn { get; private set; }

        /// <summary>
        /// 最近激活的文稿窗口句柄
        /// </summary>
        public IntPtr ActivedWindowHandle { get; private set; }

        /// <summary>
        /// 逐页导出缩略图的定时器，教学黑板回复PPTCurr后停止
        /// </summary>
        public System.Timers.Timer ThumsTimer { get; set; }

        /// <summary>
        /// 接上宿主的文稿与放映事件
        /// </summary>
        public void Init(Application app)
        {
            application = app;
            application.AfterPresentationOpen += OnPresentationOpened;
            application.AfterNewPresentation += OnPresentationOpened;
            application.PresentationClose += OnPresentationClose;
            application.SlideShowBegin += OnSlideShowBegin;
            application.SlideShowNextSlide += OnSlideShowNextSlide;
            application.SlideShowEnd += OnSlideShowEnd;
            application.WindowBeforeDoubleClick += OnWindowBeforeDoubleClick;
        }

        public void Dispose()
        {
            IsDisposePPTAddIn = true;
            StopThums();
            if (application != null)
            {
                application.AfterPresentationOpen -= OnPresentationOpened;
                application.AfterNewPresentation -= OnPresentationOpened;
                application.PresentationClose -= OnPresentationClose;
                application.SlideShowBegin -= OnSlideShowBegin;
                application.SlideShowNextSlide -= OnSlideShowNextSlide;
                application.SlideShowEnd -= OnSlideShowEnd;
                application.WindowBeforeDoubleClick -= OnWindowBeforeDoubleClick;
            }
            SendPPTMsgToMateAddin("", PPTToMateAddinMsgTypes.AddInShutdown, new PPTToMateAddInShutdownModel { IsMicrosoftOpenPPT = Constants.IsMicrosoftOpenPPT }.ToString());
        }

        #region 文稿
        /// <summary>
        /// 文稿的信息，没有时登记一个(消息Key为文稿全名的MD5)
        /// </summary>
        public PPTVariableInfo GetPPTVarInfo(Presentation presentation)
        {
            var info = PPTVariableInfos.FirstOrDefault(p => p.PPTPresentation == presentation);
            if (info == null)
            {
                info = new PPTVariableInfo(presentation)
                {
                    PresentationMD5 = MD5Util.Str2MD5(presentation.FullName),
                    PPTFullName = presentation.FullName,
                    IsMicrosoftOpenPPT = Constants.IsMicrosoftOpenPPT
                };
                PPTVariableInfos.Add(info);
            }
            return info;
        }

        public PPTVariableInfo GetPPtVarInfoToKey(string key)
        {
            return PPTVariableInfos.FirstOrDefault(p => p.PresentationMD5 == key);
        }

        /// <summary>
        /// 文稿打开或新建：登记窗口句柄，通知教学黑板
        /// </summary>
        public void OnPresentationOpened(Presentation presentation)
        {
            var info = GetPPTVarInfo(presentation);
            info.PresentationWindowHandle = presentation.Windows.Count > 0 ? (IntPtr)presentation.Windows[1].HWND : IntPtr.Zero;
            ActivedWindowHandle = info.PresentationWindowHandle;
            var model = new PPTToMateAfterPresentationOpenModel
            {
                PresentationHandle = info.PresentationWindowHandle,
                OpenPPTExeDirectoryPath = application?.Path ?? "",
                Version = application?.Version,
                IsMicrosoftOpenPPT = Constants.IsMicrosoftOpenPPT,
                WindowRole = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator) ? WindowsBuiltInRole.Administrator : WindowsBuiltInRole.User
            };
            SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.AfterPresentationOpen, model.ToString());
        }

        private void OnPresentationClose(Presentation presentation)
        {
            var info = PPTVariableInfos.FirstOrDefault(p => p.PPTPresentation == presentation);
            if (info == null)
            {
                return;
            }
            PPTVariableInfos.Remove(info);
            SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.PresentationClose, "");
        }

        /// <summary>
        /// 文稿编辑窗口句柄
        /// </summary>
        public IntPtr GetPPTPreWindowHandle(Presentation presentation)
        {
            return GetPPTVarInfo(presentation).PresentationWindowHandle;
        }

        /// <summary>
        /// 窗口所在的顶层窗口
        /// </summary>
        public IntPtr GetPPTFileWnHwnd(IntPtr hwnd)
        {
            IntPtr parent = hwnd;
            while (parent != IntPtr.Zero)
            {
                hwnd = parent;
                parent = NativeMethods.GetParent(hwnd);
            }
            return hwnd;
        }

        /// <summary>
        /// 编辑窗口里当前的幻灯片，没有时为null
        /// </summary>
        public Slide GetSelectedSilde()
        {
            try
            {
                return application.ActiveWindow.View.Slide as Slide;
            }
            catch (Exception ex)
            {
                Log.Debug("GetSelectedSilde: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 在index处插入空白页
        /// </summary>
        public Slide AddSlide(int index, Presentation presentation)
        {
            return presentation.Slides.Add(index, PpSlideLayout.ppLayoutBlank);
        }

        /// <summary>
        /// 在当前页之后插入空白页
        /// </summary>
        public Slide AddSlideToNext(Presentation presentation)
        {
            var slide = GetSelectedSilde();
            return AddSlide((slide?.SlideIndex ?? presentation.Slides.Count) + 1, presentation);
        }

        public void ClearEditAndSelectedShape()
        {
            ShapeTools.Editing = false;
            try
            {
                application.ActiveWindow.Selection.Unselect();
            }
            catch (Exception ex)
            {
                Log.Debug("ClearEditAndSelectedShape: " + ex.Message);
            }
        }

        public void SetShpaeVisible(Shape shape, MsoTriState visible)
        {
            shape.Visible = visible;
        }

        public void MinimizePPT()
        {
            application.WindowState = PpWindowState.ppWindowMinimized;
        }

        /// <summary>
        /// 激活文稿：放映中激活放映窗口
        /// </summary>
        public void ActivePPT(string fullName)
        {
            var info = PPTVariableInfos.FirstOrDefault(p => p.PPTPresentation.FullName == fullName);
            if (info == null)
            {
                return;
            }
            if (info.PPTSlideShowWindow != null)
            {
                ActivePPT(info.PPTSlideShowWindow);
                return;
            }
            info.PPTPresentation.Windows[1].Activate();
            ActivedWindowHandle = info.PresentationWindowHandle;
            if (ActivedWindowHandle != IntPtr.Zero)
            {
                NativeMethods.SetForegroundWindow(ActivedWindowHandle);
            }
        }

        public void ActivePPT(SlideShowWindow slideShowWindow)
        {
            slideShowWindow.Activate();
            if (slideShowWindow.HWND != 0)
            {
                NativeMethods.SetForegroundWindow((IntPtr)slideShowWindow.HWND);
            }
        }

        public void PPTSetActiveAndSetFocus(PPTVariableInfo info)
        {
            if (info.PPTSlideShowWindow != null)
            {
                ActivePPT(info.PPTSlideShowWindow);
            }
        }

        /// <summary>
        /// 资源库、云盘要打开的PPT：Active 时打开(已打开的激活)，RequestPlay 时打开并放映
        /// </summary>
        public void OpenDownloadFile(PPTDownloadFileMsg msg)
        {
            if (msg.Request != RequestType.Active && msg.Request != RequestType.RequestPlay)
            {
                return;
            }
            if (PPTVariableInfos.Any(p => p.PPTPresentation.FullName == msg.ActualPath))
            {
                ActivePPT(msg.ActualPath);
            }
            else
            {
                application.Presentations.Open(msg.ActualPath);
            }
            if (msg.Request == RequestType.RequestPlay)
            {
                StartPlay(msg.ActualPath);
            }
        }
        #endregion

        #region 课堂工具
        /// <summary>
        /// 让教学黑板打开课堂工具窗口；插入图片时按默认比例适配页面
        /// </summary>
        public void ShowClassToolWindow(ShowClassToolWindowModel showClassTool)
        {
            var info = GetPPTVarInfo(application.ActivePresentation);
            if (string.IsNullOrEmpty(showClassTool.ClassToolKey))
            {
                showClassTool.ClassToolKey = Guid.NewGuid().ToString();
            }
            if (showClassTool.Ratio == 0)
            {
                showClassTool.Ratio = 0.42f;
            }
            showClassTool.PresentationHandle = info.PresentationWindowHandle;
            SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.ShowClassTool, showClassTool.ToString());
        }

        /// <summary>
        /// 双击插入的课堂工具图片重新编辑：图片隐藏并按新的课堂工具key记下，教学黑板带着图片上的数据打开它的工具；
        /// 新图插在它的位置上后删掉它，取消时恢复显示(MateAddinMsgDealHelper)
        /// </summary>
        private void OnWindowBeforeDoubleClick(Selection sel, ref bool cancel)
        {
            if (sel.Type != PpSelectionType.ppSelectionShapes || sel.ShapeRange.Count != 1 || !sel.ShapeRange[1].Name.StartsWith("classtool-")
                || !Enum.TryParse(sel.ShapeRange[1].Name.Substring("classtool-".Length), true, out ShowClassToolTypes type))
            {
                return;
            }
            cancel = true;
            Shape shape = sel.ShapeRange[1];
            var showClassTool = new ShowClassToolWindowModel
            {
                ClassToolKey = Guid.NewGuid().ToString(),
                //立体几何图片由几何工具重新生成
                ShowClassToolType = type == ShowClassToolTypes.Cube || type == ShowClassToolTypes.Cone || type == ShowClassToolTypes.Cylinder ? ShowClassToolTypes.Geometry : type,
                Data = shape.Tags["data"]
            };
            GetPPTVarInfo(application.ActivePresentation).EditClassToolShapes[showClassTool.ClassToolKey] = shape;
            ShapeTools.Editing = true;
            ShapeTools.EditShapeLeft = shape.Left;
            ShapeTools.EditShapeTop = shape.Top;
            SetShpaeVisible(shape, MsoTriState.msoFalse);
            ShowClassToolWindow(showClassTool);
        }

        /// <summary>
        /// 发消息给教学黑板：登录程序按类型拉起MateAddin并原样转发
        /// </summary>
        public void SendPPTMsgToMateAddin(string key, PPTToMateAddinMsgTypes msgType, string message)
        {
            var model = new PPTToMateAddinMsgModel
            {
                Key = key,
                PPTMsgType = msgType,
                Message = message,
                PPTFullName = GetPPtVarInfoToKey(key)?.PPTFullName,
                SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")
            };
            Log.Debug($"SendPPTMsgToMateAddin: {msgType} {key}");
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "type", PipeMsgType.PPTToMateAddinMsg },
                { "PPTMateAddinMsgType", model }
            }));
        }
        #endregion

        #region 放映
        private void OnSlideShowBegin(SlideShowWindow slideShowWindow)
        {
            var info = GetPPTVarInfo(slideShowWindow.Presentation);
            info.IsSlideShowed = true;
            info.PPTSlideShowWindow = slideShowWindow;
            info.PPTSlideShowWindowHwnd = (IntPtr)slideShowWindow.HWND;
            info.PPTSlideShowWindowFormHwnd = GetPPTFileWnHwnd(info.PPTSlideShowWindowHwnd);
            var model = new PPTToMateSlideShowBeginModel
            {
                SlideIntPtr = info.PPTSlideShowWindowHwnd,
                SlideFormIntPtr = info.PPTSlideShowWindowFormHwnd,
                SlidePageCount = slideShowWindow.Presentation.Slides.Count,
                CurrentPlayIndex = slideShowWindow.View.CurrentShowPosition
            };
            SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.SlideShowBegin, model.ToString());
        }

        /// <summary>
        /// 翻页：一秒内教学黑板要求过翻页的算作跳转
        /// </summary>
        private void OnSlideShowNextSlide(SlideShowWindow slideShowWindow)
        {
            var info = GetPPTVarInfo(slideShowWindow.Presentation);
            var model = new PPTToMateSlideShowNextModel
            {
                AdvanceOnClick = (DateTime.Now - info.NextDateTime).TotalSeconds < 1,
                CurrentPlayIndex = slideShowWindow.View.CurrentShowPosition
            };
            SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.SlideShowNext, model.ToString());
        }

        private void OnSlideShowEnd(Presentation presentation)
        {
            var info = PPTVariableInfos.FirstOrDefault(p => p.PPTPresentation == presentation);
            if (info == null)
            {
                return;
            }
            StopThums();
            if (!info.IsMateSlideShowEndPPT)
            {
                SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.SlideShowEnd, "");
            }
            info.SlideShowEndDispose();
        }

        private PPTVariableInfo PlayingInfo => PPTVariableInfos.FirstOrDefault(p => p.PPTSlideShowWindow != null);

        /// <summary>
        /// 放映跳到第index页(从0起)
        /// </summary>
        public void GotoPage(int index)
        {
            PlayingInfo?.PPTSlideShowWindow.View.GotoSlide(index + 1);
        }

        public void Next()
        {
            PlayingInfo?.PPTSlideShowWindow.View.Next();
        }

        public void Pre()
        {
            PlayingInfo?.PPTSlideShowWindow.View.Previous();
        }

        /// <summary>
        /// 放映文稿(空为当前文稿)
        /// </summary>
        public void StartPlay(string fullName)
        {
            var presentation = string.IsNullOrEmpty(fullName)
                ? application.ActivePresentation
                : PPTVariableInfos.FirstOrDefault(p => p.PPTPresentation.FullName == fullName)?.PPTPresentation;
            if (presentation == null)
            {
                Log.Info("StartPlay: no presentation " + fullName);
                return;
            }
            if (presentation.SlideShowWindow != null)
            {
                ActivePPT(presentation.SlideShowWindow);
                return;
            }
            presentation.SlideShowSettings.Run();
        }

        /// <summary>
        /// 结束放映
        /// </summary>
        /// <param name="fullName">结束这个文稿的放映；空时 isAll 为真结束全部放映，否则结束当前的</param>
        /// <param name="isAll"></param>
        /// <param name="isReply">结束后把当前文稿信息回给远程控制端</param>
        public void StopPlay(string fullName, bool isAll, bool isReply = true)
        {
            var playing = PPTVariableInfos.Where(p => p.PPTSlideShowWindow != null
                && (string.IsNullOrEmpty(fullName) ? isAll || p == PlayingInfo : p.PPTPresentation.FullName == fullName)).ToList();
            foreach (var info in playing)
            {
                info.PPTSlideShowWindow.View.Exit();
            }
            if (isReply && playing.Any())
            {
                ReplyBasicInfo();
            }
        }

        /// <summary>
        /// 把当前文稿(放映中的优先)的信息回给登录程序(远程控制端)
        /// </summary>
        public void ReplyBasicInfo()
        {
            var info = PlayingInfo ?? PPTVariableInfos.LastOrDefault();
            var pptInfo = new Info4Pipe
            {
                FullName = info?.PPTPresentation.FullName ?? "",
                MD5 = info?.PresentationMD5 ?? "",
                InfoActionType = PPTActionType.ResoponseInfo,
                CurPageIndex = info?.PPTSlideShowWindow?.View.CurrentShowPosition ?? -1,
                TotalPageCount = info?.PPTPresentation.Slides.Count ?? 0,
                PlayWndHandle = info?.PPTSlideShowWindowHwnd ?? IntPtr.Zero,
                PresentationFileHandle = info?.PresentationWindowHandle ?? IntPtr.Zero,
                OpenedPPTFile = PPTVariableInfos.Select(p => p.PPTPresentation.FullName).ToList(),
                IsMicrosoftOpenPPT = Constants.IsMicrosoftOpenPPT
            };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "type", PipeMsgType.AllProcessMsg | PipeMsgType.Encode },
                { "PPT", pptInfo }
            }));
        }
        #endregion

        #region 缩略图
        /// <summary>
        /// 从startIndex页(从0起)到endIndex页(-1为最后一页)逐页导出缩略图给教学黑板，导完通知隐藏加载动画
        /// </summary>
        public void StartPowerPointImage(SlideShowWindow slideShowWindow, int startIndex, int endIndex)
        {
            StopThums();
            var presentation = slideShowWindow.Presentation;
            var info = GetPPTVarInfo(presentation);
            int count = presentation.Slides.Count;
            int last = endIndex < 0 || endIndex >= count ? count - 1 : endIndex;
            string folder = Path.Combine(Path.GetTempPath(), "SollaRo", info.PresentationMD5);
            Directory.CreateDirectory(folder);
            int index = Math.Max(0, startIndex);
            var timer = new System.Timers.Timer(100);
            timer.Elapsed += (s, e) => UtilTools.DispatcherInvoke(() =>
            {
                if (ThumsTimer != timer)
                {
                    return;
                }
                if (index > last)
                {
                    StopThums();
                    SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.HideThumbsLoading, "");
                    return;
                }
                var slide = presentation.Slides[index + 1];
                string path = Path.Combine(folder, index + ".png");
                slide.Export(path, "PNG", 320, (int)(320 * slide.CustomLayout.Height / slide.CustomLayout.Width));
                SendPPTMsgToMateAddin(info.PresentationMD5, PPTToMateAddinMsgTypes.SetPPTThumbsToMate, new SetPPTThumbsToMateModel { Path = path, Index = index }.ToString());
                index++;
            });
            ThumsTimer = timer;
            timer.Start();
        }

        private void StopThums()
        {
            ThumsTimer?.Stop();
            ThumsTimer?.Dispose();
            ThumsTimer = null;
        }
        #endregion
    }
}
