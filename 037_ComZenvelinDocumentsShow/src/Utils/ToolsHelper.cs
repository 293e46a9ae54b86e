/*
 * Runs actions on the WPF application's UI dispatcher and logs any exception they throw instead of
 * passing it to the caller. DispatcherInvoke blocks the caller until the action has run, while
 * DispatcherBeginInvoke queues the action and returns at once.
 */
using Com.Zenvelin.Utils;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Com.Zenvelin.DocumentsShow.Utils
{
    public class ToolsHelper
    {
        /// <summary>
        /// 切换顶层执行UI回调
        /// </summary>
        /// <param name="action">回调</param>
        public static void DispatcherInvoke(Action action)
        {
            // A null action is ignored and nothing is queued on the dispatcher.
            if (action == null)
            { 
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    action?.Invoke();
                }
                catch (Exception ex)
                {
                    // The log line names the action's method, and the exception is not rethrown.
                    Com.Zenvelin.Utils.LogUtil.Log.Error("DispatcherInvoke: " + action.Method.ToString() + "; Error: " + ex.GetBaseException());
                }
            });
        }

        public static void DispatcherBeginInvoke(Action action)
        {
            if (action == null)
                return;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    action?.Invoke();
                }
                catch (Exception ex)
                {
                    Com.Zenvelin.Utils.LogUtil.Log.Error("DispatcherBeginInvoke: " + action.Method.ToString() + "; Error: " + ex.GetBaseException());
                }
            }));
        }
    }
}
