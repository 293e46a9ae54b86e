/*
 * Keeps a small pool of DocumentShowWindow instances for reuse, and loads the Word and PDF
 * title-bar icons when the single instance is built. CloseAndAddWhiteboardWindow either closes a
 * window for good or closes it and keeps it in the pool, depending on how many windows are pooled.
 * GetFreeDocumentShowWindow takes a pooled window that is neither shown nor closing, or builds a
 * new one, and then resets its tool, resize mode, closing flag and topmost state.
 * CreateWhiteboardWin fills the pool up to one window on the UI thread.
 */
using Com.Zenvelin.Utils;
using Com.Zenvelin.DocumentsShow.Windows;
using Com.Zenvelin.WhiteBoard;
using System.Collections.Generic;
using System.Windows;
using System;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using System.Reflection;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.DocumentsShow.Utils
{
    public class WindowProvider
    {
        /// <summary>
        /// Loaded in the private constructor from pack URIs in the DocumentsShow assembly's
        /// Resources folder.
        /// </summary>
        public BitmapFrame Pdf_logo;
        
        public BitmapFrame Word_logo;


        #region 单例
        private static WindowProvider instance;
        public static WindowProvider Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WindowProvider();
                }
                return instance;
            }
            // The setter can replace the instance. Setting it to null makes the next read build a
            // fresh one, which loads the icons again.
            set { instance = value; }
        }
        #endregion

      
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

       
        /// <summary>
        /// Pool of windows available for reuse, shared by all three methods.
        /// </summary>
        private List<DocumentShowWindow> provideWindows = new List<DocumentShowWindow>();

        private WindowProvider()
        {
            //设置标题栏图片
            Uri iconUri = new Uri("pack://application:,,,/Com.Zenvelin.DocumentsShow;component/Resources/word_logo.ico", UriKind.RelativeOrAbsolute);
            Word_logo = BitmapFrame.Create(iconUri);
           
            Uri iconUri2 = new Uri("pack://application:,,,/Com.Zenvelin.DocumentsShow;component/Resources/pdf_logo.ico", UriKind.RelativeOrAbsolute);
            Pdf_logo = BitmapFrame.Create(iconUri2);
        }


        /// <summary>
        /// 删除白板的窗口
        /// </summary>
        /// <param name="window"></param>
        public void CloseAndAddWhiteboardWindow(DocumentShowWindow window)
        {
            if (window == null)
            {
                return;
            }
             
            // With two or more windows already pooled, IsCloseToHideMode is cleared, WM_CLOSE is
            // sent, and Close is called if the window is not already closing. The window is not
            // added to the pool.
            if (provideWindows.Count() >= 2)
            {
                log.Debug("关闭文档窗口");
                window.IsCloseToHideMode = false;
                NativeMethods.SendMessage(window.WindowHandle, Messages.WM_CLOSE, 0, 0);
                if (!window.IsCloseing && window != null)
                {
                    window.Close();
                }
            }
            else
            {
                log.Debug("隐藏文档窗口");
                if (!window.IsCloseing)
                {
                    window?.Close();
                }
                // The Contains check keeps the same window from being pooled twice.
                if (!provideWindows.Contains(window))
                {
                    provideWindows.Add(window);
                }
            }

        }


        /// <summary>
        /// 加载一个可用的文档显示窗口
        /// </summary>
        /// <returns></returns>
        public DocumentShowWindow GetFreeDocumentShowWindow()
        {
            DocumentShowWindow window = null;

            List<DocumentShowWindow> freeWindows = provideWindows.Where(p => p.IsWindowShow == false && p.IsCloseing == false).ToList();

            if (freeWindows != null && freeWindows.Count > 0)
            {
                log.Debug("使用残留的文档白板");
                window = freeWindows.FirstOrDefault();
                // Taken out of the pool so the same window is not handed out twice.
                provideWindows.Remove(window);
            }
            else
            {
                log.Debug("创建新的文档白板");
                window = new DocumentShowWindow();
            }
            // The pen tool is active when GlobalConfig.IsScreen is true; otherwise no tool is set.
            window.boardCanvas.SetActiveTool(GlobalConfig.IsScreen == true ? "pen" : null);
            window.ResizeMode = ResizeMode.CanMinimize;
            window.IsCloseing = false;
            window.Topmost = true;
            return window;
        }

        public void CreateWhiteboardWin()
        {
           
            // The work is queued off the caller's thread, but the windows are built through the
            // dispatcher, because WPF windows must be created on the UI thread.
            Task.Run(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Adds windows until the pool holds at least one. If a window is already
                    // pooled, nothing is created.
                    while (provideWindows.Count < 1)
                    {
                        //创建白板窗口 
                        DocumentShowWindow board = new DocumentShowWindow();
                        provideWindows.Add(board);
                    }
                });
            });
        }
    }
}
