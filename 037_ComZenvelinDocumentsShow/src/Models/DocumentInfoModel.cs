/*
 * Holds the state of one opened document: its path, file hash, window handle, file type, display
 * window, open state, source type, screen rectangle, a cache of loaded thumbnails and the three
 * prompt windows that can belong to it. Dispose is the teardown path. It runs once, clears the
 * thumbnail cache at once, and hands the window cleanup to ToolsHelper.DispatcherInvoke. That
 * cleanup returns the display window through WindowProvider.Instance.CloseAndAddWhiteboardWindow
 * and closes whichever prompts exist.
 */
using Com.Zenvelin.DocumentsShow.Windows;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using Com.Zenvelin.DocumentsShow.TipWindows;
using SD = System.Drawing;
using Com.Zenvelin.DocumentsShow.Utils;
namespace Com.Zenvelin.DocumentsShow.Models
{
    /// <summary>
    /// 打开的文件信息
    /// </summary>
    public class DocumentInfoModel : IDisposable
    {
        public string OpenFilePath = string.Empty;
        public string FileMd5 = string.Empty;
        public IntPtr DocumentWindowHanlde = IntPtr.Zero;
        public FileType FileType = FileType.NotSupport;
        public DocumentShowWindow DocumentShowWindow;
        public OpenDocumentStates OpenDocumentState;
        public OpenDocSourceTypes OpenDocSourceType;
        public SD.Rectangle WindowShowRect = SD.Rectangle.Empty;
        /// <summary>
        /// Thumbnails already loaded, keyed by an int. Dispose empties it, so it must not be read
        /// as still complete after disposal.
        /// </summary>
        public Dictionary<int, string> AlreadyLoadThums = new Dictionary<int, string>();// 已经加载过的缩略图
        public bool IsDispose = false;
        public InputPasswordWindow InputPasswordWindow;
        public OpenMessageWindow OpenMessageWindow;
        public FileOpenBoxWindow FileOpenBoxWindow;

        public void Dispose()
        {
            if (this.IsDispose)
            {
                return;
            }

            // The flag is set before any teardown, so a second or nested Dispose call returns at
            // the guard above and cleans up nothing twice.
            this.IsDispose = true;

            if (this.AlreadyLoadThums != null)
            {
                this.AlreadyLoadThums.Clear();
            }

            ToolsHelper.DispatcherInvoke(new Action(() =>
            {
                // The show window is handed back to WindowProvider and then dropped from this
                // model, so later reads of DocumentShowWindow give null.
                WindowProvider.Instance.CloseAndAddWhiteboardWindow(this.DocumentShowWindow);
                this.DocumentShowWindow = null;

                if (this.InputPasswordWindow != null)
                {
                    this.InputPasswordWindow?.Close();
                }

                if (this.OpenMessageWindow != null)
                {
                    this.OpenMessageWindow?.Close();
                }

                if (this.FileOpenBoxWindow != null)
                {
                    this.FileOpenBoxWindow?.Close();
                }

            }));
        }
    }
}
