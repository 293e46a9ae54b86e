/*
 * Keeps one record per document path and drives showing each document in a window, choosing what
 * to do from a state computed from the file on disk and the stored record. ShowDocument checks
 * that state, acts on it by opening a window, bringing one forward, or showing a tip or message
 * window, then re-checks and returns the new state. GetDocumentInfo creates records on first
 * lookup, keyed by the exact path string, and CloseDocument disposes and removes them.
 * SetDocumentState is the single place state changes are announced through
 * DocumentStateChangeEvent. ShowOpenMessageWindow and SetWindowForeground re-invoke themselves on
 * the application dispatcher when called from another thread.
 */
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.DocumentsShow.TipWindows;
using Com.Zenvelin.DocumentsShow.Utils;
using Com.Zenvelin.DocumentsShow.Windows;
using static Com.Zenvelin.Internal.InkControl;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using static Com.Zenvelin.DocumentsShow.TipWindows.TipMessageWindow;

namespace Com.Zenvelin.DocumentsShow
{
    /// <summary>
    /// 文件服务操作
    /// </summary>
    public class DocumentShowHelper
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static DocumentShowHelper instance;

        public static DocumentShowHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DocumentShowHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Keyed by the path string exactly as passed, so two spellings of the same file get
        /// separate records.
        /// </summary>
        private Dictionary<string, DocumentInfoModel> documentInfos = new Dictionary<string, DocumentInfoModel>();
        /// <summary>
        /// Raised only by SetDocumentState, and only when a record's state really changes; it
        /// carries the old state, the new state and the record's source type.
        /// </summary>
        public event EventHandler<DocumentStateChangeModel> DocumentStateChangeEvent;
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 展示文件放映
        /// </summary>
        /// <param name="docPath">文件绝对路径</param>
        /// <param name="openDocSourceType">文档打开来源</param>
        /// <returns></returns>
        public OpenDocumentStates ShowDocument(string docPath, OpenDocSourceTypes openDocSourceType = OpenDocSourceTypes.None, bool onlyGetState = false)
        {
            try
            {
                // When onlyGetState is set, this state is returned without opening or showing any
                // window, though the check may still create a record for the path.
                var docState = CheckDocumentState(docPath);
                if (onlyGetState)
                {
                    return docState;
                }
                log.Info("DocumentShowHelper OpenDocumentStates Start:" + docPath + " State: " + docState);
                var documentInfo = GetDocumentInfo(docPath);
                // The source type is stored only while it is still None, so the first call that
                // names a source keeps it and later calls cannot overwrite it.
                if (documentInfo.OpenDocSourceType == OpenDocSourceTypes.None)
                {
                    documentInfo.OpenDocSourceType = openDocSourceType;
                }
                var fileName = Path.GetFileName(docPath);
                switch (docState)
                {
                    case OpenDocumentStates.None:
                        // No state yet, so the document window is built, which moves the record to
                        // StartLoadOpening.
                        ShowDocumentWindow(docPath);
                        break;
                    case OpenDocumentStates.FileNotExists:
                        // The loading box is closed and the state is announced before
                        // CloseDocument disposes the record, so the next call for this path starts
                        // from a fresh record.
                        CloseFileOpenBoxWindow(docPath);
                        SetDocumentState(docPath, OpenDocumentStates.FileNotExists);
                        TipMessageWindow.Show("文件不存在", fileName);
                        CloseDocument(docPath);
                        break;
                    case OpenDocumentStates.IncorrectFormat:
                        // The IncorrectFormat state stays on the record; the message window's Ok
                        // and Cancel handlers both close the record later.
                        SetDocumentState(docPath, OpenDocumentStates.IncorrectFormat);
                        ShowOpenMessageWindow("该格式不受支持，请尝试其他方式打开", docPath);
                        break;
                    case OpenDocumentStates.NeedOperate:
                        // The Office or WPS dialog was already brought forward during the state
                        // check; only a tip is shown here and no state is stored.
                        CloseFileOpenBoxWindow(docPath);
                        TipMessageWindow.Show("请先处理office或wps的弹窗提示", fileName);
                        break;
                    case OpenDocumentStates.StartLoadOpening:
                        // A load is already in progress, so the existing window is raised instead
                        // of a second one being opened.
                        SetWindowForeground(docPath);
                        CloseFileOpenBoxWindow(docPath);
                        break;
                    case OpenDocumentStates.InputPassword:
                        SetWindowForeground(docPath);
                        CloseFileOpenBoxWindow(docPath);
                        break;
                    case OpenDocumentStates.OpenFail:
                        // After a failure, a new window is built only when neither window exists;
                        // an existing document window takes priority over the message window when
                        // deciding what to raise.
                        var openDocumentInfo = GetDocumentInfo(docPath);
                        if (openDocumentInfo.DocumentShowWindow == null && openDocumentInfo.OpenMessageWindow == null)
                        {
                            ShowDocumentWindow(docPath);
                        }
                        else if (openDocumentInfo.DocumentShowWindow != null)
                        {
                            SetWindowForeground(docPath);
                        }
                        else if (openDocumentInfo.OpenMessageWindow != null)
                        {
                            NativeMethods.SetForegroundWindow(new WindowInteropHelper(openDocumentInfo.OpenMessageWindow).Handle);
                        }
                        break;
                    case OpenDocumentStates.Opened:
                        // The record can say Opened while holding no window, in which case the
                        // window is rebuilt rather than raised.
                        if (GetDocumentInfo(docPath).DocumentShowWindow == null)
                        {
                            ShowDocumentWindow(docPath);
                        }
                        else
                        {
                            SetWindowForeground(docPath);
                        }
                        CloseFileOpenBoxWindow(docPath);
                        break;
                    case OpenDocumentStates.Closing:
                        CloseFileOpenBoxWindow(docPath);
                        TipMessageWindow.Show("该文件正在结束放映中，请稍候...", fileName);
                        break;
                    default:
                        break;
                }
                // Re-read so the caller sees the state after the action; for example, None becomes
                // StartLoadOpening once ShowDocumentWindow has set it.
                docState = CheckDocumentState(docPath);
                log.Info("DocumentShowHelper OpenDocumentStates End:" + docPath + " State: " + docState);
                return docState;
            }
            catch (Exception ex)
            {
                log.Error("DocumentShowHelper ShowDocument Error: " + ex);
                // Any exception is logged and reported with a value of 0, and the loading box is
                // closed; the returned OpenFail is not stored on the record.
                GernerMethod.SendDotModel(DotOperaType.DOCUMENT_SHOW, docPath, 0);
                CloseFileOpenBoxWindow(docPath);
                return OpenDocumentStates.OpenFail;
            }
        }

        public void CloseDocument(string docPath)
        {
            // Paths with no record are ignored.
            if (documentInfos.ContainsKey(docPath))
            {
                documentInfos[docPath].Dispose();
                documentInfos.Remove(docPath);
            }
        }

        public void CloseAllDocument()
        {
            // Iterates over a copied list, because removing entries from a dictionary while
            // enumerating it directly would throw.
            foreach (var item in documentInfos.Select(p => p).ToList())
            {
                item.Value.Dispose();
                documentInfos.Remove(item.Key);
            }
        }

        /// <summary>
        /// 获取文件信息
        /// </summary>
        /// <param name="docPath"></param>
        /// <returns></returns>
        public DocumentInfoModel GetDocumentInfo(string docPath)
        {
            // Every lookup has a side effect: a missing path gets a new record, and a disposed
            // record still in the dictionary is dropped and replaced.
            if (documentInfos.ContainsKey(docPath))
            {
                if (documentInfos[docPath].IsDispose)
                {
                    documentInfos.Remove(docPath);
                }
                else
                {
                    return documentInfos[docPath];
                }
            }
            documentInfos[docPath] = new DocumentInfoModel();
            var documentInfo = documentInfos[docPath];
            documentInfo.OpenFilePath = docPath;
            // The key is computed only when the new record has no value yet and the file exists;
            // for a missing file it stays unset.
            if (string.IsNullOrEmpty(documentInfo.FileMd5) && File.Exists(docPath))
            {
                FileInfo fileInfo = new FileInfo(docPath);
                // The hash input is the path plus the creation and last-write times to the
                // millisecond, not the file's content, so the value changes when the file is
                // rewritten or reached by another path string.
                string hashSource = docPath + fileInfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss:fff") + fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss:fff");
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(hashSource));
                StringBuilder stringBuilder = new StringBuilder();
                // Each hash byte becomes two lowercase hex digits, so the 16-byte MD5 gives a
                // 32-character string.
                for (int i = 0; i < hash.Length; i++)
                {
                    stringBuilder.Append(hash[i].ToString("x2"));
                }
                documentInfo.FileMd5 = stringBuilder.ToString();
            }
            return documentInfos[docPath];
        }

        public Dictionary<string, DocumentInfoModel> GetDocumentInfos()
        {
            // Returns a new dictionary without disposed records; adding or removing entries later
            // does not affect it, though the record objects themselves are shared.
            return documentInfos.Where(p => !p.Value.IsDispose).ToDictionary(p => p.Key, p => p.Value);
        }

        public void InitEventBus()
        {
            DataLayer.Instance.InitEvent();
        }

        public void UnInitEventBus()
        {
            DataLayer.Instance.UnInitEvent();
        }
        public void ShowOpenMessageWindow(string message, string docPath)
        {
            // Off the dispatcher thread, the call is passed to ToolsHelper.DispatcherInvoke to run
            // again on that thread, and this call returns.
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                ToolsHelper.DispatcherInvoke(() =>
                {
                    ShowOpenMessageWindow(message, docPath);
                });
                return;
            }
            // The loading box is closed before the message appears, so the two are never shown
            // together.
            CloseFileOpenBoxWindow(docPath);
            var documentInfo = GetDocumentInfo(docPath);
            // Each record keeps one message window; a later call only brings it forward, even when
            // the message text differs.
            if (documentInfo.OpenMessageWindow == null)
            {
                var fileName = Path.GetFileName(docPath);
                OpenMessageWindow window = new OpenMessageWindow();
                // Removing each handler before adding it keeps exactly one subscription per event.
                window.OkEvent -= OpenMessageWindow_OkEvent;
                window.OkEvent += OpenMessageWindow_OkEvent;
                window.CancelEvent -= OpenMessageWindow_CancelEvent;
                window.CancelEvent += OpenMessageWindow_CancelEvent;
                // Stored on the record so the OpenFail branch and later calls find this window
                // rather than creating another.
                documentInfo.OpenMessageWindow = window;
                // The handlers below treat their string argument as the document path; Owner is
                // null when no document window exists.
                OpenMessageWindow.OpenMessageModel openMessage = new OpenMessageWindow.OpenMessageModel
                {
                    FirstMessage = message,
                    SecondMessage = fileName,
                    FileKey = docPath,
                    Owner = documentInfo.DocumentShowWindow
                };
                window.ShowMsg(openMessage);
            }
            else
            {
                NativeMethods.SetForegroundWindow(new WindowInteropHelper(documentInfo.OpenMessageWindow).Handle);
            }
        }

        public void SetDocumentState(string docPath, OpenDocumentStates openDocumentState)
        {
            DocumentStateChangeModel documentStateChangeModel = new DocumentStateChangeModel();
            documentStateChangeModel.DocFilePath = docPath;
            // Looking up the record here creates one if the path has none.
            var documentInfo = GetDocumentInfo(docPath);
            // Setting the same state again raises no event.
            if (documentInfo.OpenDocumentState == openDocumentState)
            {
                return;
            }
            documentStateChangeModel.OpenDocumentOriginalState = documentInfo.OpenDocumentState;
            documentStateChangeModel.OpenDocumentState = openDocumentState;
            documentStateChangeModel.OpenDocSourceType = documentInfo.OpenDocSourceType;
            documentInfo.OpenDocumentState = openDocumentState;
            DocumentStateChangeEvent?.Invoke(this, documentStateChangeModel);
        }

        public void CloseFileOpenBoxWindow(string docPath)
        {
            var documentInfo = GetDocumentInfo(docPath);
            // Null-safe close; clearing the reference makes repeated calls harmless.
            documentInfo.FileOpenBoxWindow?.CloseMsg();
            documentInfo.FileOpenBoxWindow = null;
        }

        public void SetWindowForeground(string docPath)
        {
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                ToolsHelper.DispatcherInvoke(() =>
                {
                    SetWindowForeground(docPath);
                });
                return;
            }
            var documentInfo = GetDocumentInfo(docPath);
            if (documentInfo.DocumentShowWindow != null)
            {
                // Topmost is switched on and then off around SetForegroundWindow, so the window is
                // lifted above others without staying pinned on top.
                documentInfo.DocumentShowWindow.WindowState = WindowState.Maximized;
                documentInfo.DocumentShowWindow.Topmost = true;
                NativeMethods.SetForegroundWindow(documentInfo.DocumentWindowHanlde);
                documentInfo.DocumentShowWindow.Topmost = false;
            }
        }

        /// <summary>
        /// 显示窗口
        /// </summary>
        /// <param name="docPath"></param>
        private void ShowDocumentWindow(string docPath)
        {
            // The order matters: the state is set to StartLoadOpening first, so a ShowDocument
            // call for the same path made while this runs takes the branch that raises the
            // existing window.
            var fileName = Path.GetFileName(docPath);
            var documentInfo = GetDocumentInfo(docPath);
            try
            {
                SetDocumentState(docPath, OpenDocumentStates.StartLoadOpening);
                FileOpenBoxWindow fileOpenBoxWindow = new FileOpenBoxWindow();
                fileOpenBoxWindow.ShowMsg(fileName);
                documentInfo.FileOpenBoxWindow = fileOpenBoxWindow;
                DocumentShowWindow documentWindow = WindowProvider.Instance.GetFreeDocumentShowWindow();
                documentInfo.FileType = GetFileyTypeByPath(docPath);
                // Jxzx is applied to every window first and replaced only for Office files.
                documentWindow.boardCanvas.SetInkControlType(AppTypeEnum.Jxzx);
                if (documentInfo.FileType == FileType.OFFICE)
                {
                    documentWindow.Icon = WindowProvider.Instance.Word_logo;
                    documentWindow.boardCanvas.SetInkControlType(AppTypeEnum.Com_Zenvelin_DocumentViewer_Word);
                }
                else if (documentInfo.FileType == FileType.PDF)
                {
                    documentWindow.Icon = WindowProvider.Instance.Pdf_logo;
                }
                documentWindow.OpenFilePath = docPath;
                documentInfo.DocumentShowWindow = documentWindow;
                documentWindow.Title = $"<{fileName}>-课堂小助";
                // Owner is set only after Show, because WPF throws when a window is given an owner
                // that has not been shown yet.
                documentWindow.Show();
                documentInfo.FileOpenBoxWindow = fileOpenBoxWindow;
                documentInfo.FileOpenBoxWindow.Owner = documentWindow;
                DpiUtil.UpdateWindowSize(documentWindow);
                // The native handle exists only after Show has created the window.
                IntPtr windowHandle = new WindowInteropHelper(documentWindow).Handle;
                documentInfo.DocumentWindowHanlde = windowHandle;
                documentWindow.WindowHandle = windowHandle;
                documentWindow.WindowState = WindowState.Maximized;
                NativeMethods.SetForegroundWindow(documentInfo.DocumentWindowHanlde);
                documentWindow.Topmost = false;
                NativeMethods.GetWindowRect(documentInfo.DocumentWindowHanlde, out LRect rect);
                // Converts edge coordinates to a size; for example, Left 0 and Right 1920 give a
                // width of 1920.
                documentInfo.WindowShowRect = new Rectangle(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
                documentWindow.SetPageCount(1);
                documentWindow.LoadDocument("");
                WhiteboardBackToDocumentHelper.Instance.SlideShowBegin(documentInfo.DocumentWindowHanlde);
                log.Debug(string.Format("打开放映窗口了...放映窗口句柄：{0},windowState:{1}", windowHandle, documentWindow.WindowState));
            }
            catch (Exception ex)
            {
                // The record is given OpenFail and then disposed by CloseDocument;
                // ShowOpenMessageWindow then creates a new record for the path, and that new
                // record holds the message window.
                log.Error(string.Format("ShowDocumentWindow Error: {0}", ex));
                GernerMethod.SendDotModel(DotOperaType.DOCUMENT_SHOW, docPath, 0);
                SetDocumentState(docPath, OpenDocumentStates.OpenFail);
                CloseFileOpenBoxWindow(docPath);
                CloseDocument(docPath);
                ShowOpenMessageWindow("打开失败，请尝试其他方式打开", docPath);
            }
        }

        /// <summary>
        /// 检查文档状态
        /// </summary>
        /// <param name="docPath"></param>
        /// <returns></returns>
        private OpenDocumentStates CheckDocumentState(string docPath)
        {
            // Checks run in this order: existence, format, an open Office or WPS dialog, and
            // finally the stored record state.
            if (!File.Exists(docPath))
            {
                return OpenDocumentStates.FileNotExists;
            }
            FileType fileType = GetFileyTypeByPath(docPath);
            if (fileType == FileType.UNKOWN)
            {
                return OpenDocumentStates.IncorrectFormat;
            }
            // The dialog check applies only to Office files.
            if (fileType == FileType.OFFICE && WpsOfficeHelper.Instance.CheckOfficeWpsMessageboxAndSetForeground())
            {
                return OpenDocumentStates.NeedOperate;
            }
            return GetDocumentInfo(docPath).OpenDocumentState;
        }


        /// <summary>
        /// The type detected from the file's content comes first; the extension is used only when
        /// detection gives OLE or UNKOWN. For example, a .docx detected as UNKOWN gives OFFICE, a
        /// PDF named .doc gives PDF, and a .txt gives UNKOWN.
        /// </summary>
        private FileType GetFileyTypeByPath(string docPath)
        {
            // Lowercased so that ".PDF" and ".pdf" compare the same.
            string fileExtension = Path.GetExtension(docPath).ToLower();
            var fileType = FileUtil.GetActualFileType(docPath);
            LogUtil.Log.Debug(String.Format("GetFileyTypeByPath docPath:{0}, FileType:{1}", docPath, fileType));
            switch (fileType)
            {
                case FileType.DOC:
                case FileType.OFFICE:
                    return FileType.OFFICE;
                case FileType.PDF:
                    return FileType.PDF;
                case FileType.OLE:
                case FileType.UNKOWN:
                    if (fileExtension == ".doc" || fileExtension == ".docx")
                    {
                        return FileType.OFFICE;
                    }
                    if (fileExtension == ".pdf")
                    {
                        return FileType.PDF;
                    }
                    break;
                // Any other detected type is treated as UNKOWN, whatever the extension.
                default:
                    break;
            }
            return FileType.UNKOWN;
        }

        private void OpenMessageWindow_OkEvent(object sender, string e)
        {
            // Passes the path in quotes to explorer.exe so that paths with spaces stay one
            // argument, then disposes the record.
            FileUtil.StartProcess("explorer.exe", "\"" + e + "\"");
            CloseDocument(e);
        }

        private void OpenMessageWindow_CancelEvent(object sender, string e)
        {
            // Cancel only disposes the record, so the next ShowDocument for this path starts
            // fresh.
            CloseDocument(e);
        }
    }
}
