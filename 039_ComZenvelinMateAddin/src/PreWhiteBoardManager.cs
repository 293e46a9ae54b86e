/*
 * Keeps a queue of whiteboard windows built ahead of time, so a caller can take one ready-made
 * instead of waiting for construction. CreateWhiteboardWin tops the queue up on the UI dispatcher
 * from a background task. GetFreeWhiteboardWindow takes the head window if it is not closing,
 * otherwise builds a new one, and then applies the same display settings to either. One lazily
 * created instance holds the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateAddin.Windows;
using log4net;

namespace Com.Zenvelin.MateAddin
{
    /// <summary>
    /// 预创建白板管理
    /// </summary>
    public class PreWhiteBoardManager 
    {
        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
        // 静态实例
        private static PreWhiteBoardManager instance;

        // 预创建白板窗体
        private Queue<WhiteBoardWindow> preWhiteboardWindows;

        // 属性 静态实例
        public static PreWhiteBoardManager Instance
        {
            get
            {
                // Created on first access with no lock; the setter can replace or clear the shared
                // instance.
                if (instance == null)
                {
                    instance = new PreWhiteBoardManager();
                }
                return instance;
            }
            set
            {
                instance = value;
            }
        }

    

        // 预创建白板窗体
        public Queue<WhiteBoardWindow> PreWhiteboardWindows
        {
            get
            {
                // The queue is created on first read, so callers get an empty queue rather than
                // null unless null was assigned through the setter.
                if (preWhiteboardWindows == null)
                {
                    preWhiteboardWindows = new Queue<WhiteBoardWindow>();
                }
                return preWhiteboardWindows;
            }
            set
            {
                preWhiteboardWindows = value;
            }
        }

        // 构造函数
        private PreWhiteBoardManager()
        {    
        }

        /// <summary>
        /// 添加新的白板到队列
        /// </summary>
        /// <param name="window"></param>
        public void AddWhiteboardWindow(WhiteBoardWindow window)
        {
            if (window == null)
            {
                // Null windows are ignored rather than queued.
                return;
            }

            PreWhiteboardWindows.Enqueue(window);
        }

        /// <summary>
        /// 获取预创建白板
        /// </summary>
        /// <returns></returns>
        public WhiteBoardWindow GetFreeWhiteboardWindow()
        {
            WhiteBoardWindow window=null;

            // 预创建队列中有白板，并且白板不处于关闭状态
            if (PreWhiteboardWindows != null && PreWhiteboardWindows.Count > 0 && !PreWhiteboardWindows.Peek().IsClosing)
            {
                // Only the head is checked; a closing head stays in the queue and a new window is
                // built instead.
                log.Debug("使用残留的白板");
                window = PreWhiteboardWindows.Dequeue();
            }
            else
            {
                log.Debug("创建新的白板");
                window = new WhiteBoardWindow();
            }

            // 是在大屏批注下，默认使用画笔
            window.boardCanvas.SetActiveTool(GlobalConfig.IsScreen == true ? "pen" : null);
            // Every returned window, queued or new, is made minimizable only, restored to normal
            // size, hidden from the taskbar and kept on top.
            window.ResizeMode = System.Windows.ResizeMode.CanMinimize;
            window.WindowState = System.Windows.WindowState.Normal;
            window.ShowInTaskbar = false;
            window.Topmost = true;
            return window;
        }

        /// <summary>
        /// 异步创建白板
        /// </summary>
        public void CreateWhiteboardWin()
        {
            Task.Run(() =>
            {
                // WPF windows must be created on the UI thread, so construction is marshalled
                // through the dispatcher; Task.Run only lets this call return at once.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Tops the queue up to one window; a non-empty queue is left unchanged.
                    while (PreWhiteboardWindows.Count < 1)
                    {
                        WhiteBoardWindow win = new WhiteBoardWindow();
                        PreWhiteboardWindows.Enqueue(win);
                        // Tag marks the window as pre-created.
                        win.Tag = "Pre";
                    }
                });
            });

        }

    }
}
