/*
 * Wraps the application dispatcher so callers can check whether they are on the UI thread and run
 * work there, either blocking until it finishes or queued.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace RG.WPF.Chemist.Utils
{
    public static class UIUtil
    {
        public static bool IsInUIThread()
        {
            return Application.Current.Dispatcher.Thread == Thread.CurrentThread;
        }

        /// <summary>
        /// Runs the action on the UI thread and blocks the caller until it finishes.
        /// </summary>
        public static void RunInUIFirst(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            Application.Current.Dispatcher.Invoke(action, priority);
        }

        /// <summary>
        /// Queues the action and returns at once; when a token source is given, the queued work can
        /// be cancelled through its token.
        /// </summary>
        public static void RunInUI(Action action, DispatcherPriority priority = DispatcherPriority.Normal, CancellationTokenSource tokenSource = null)
        {
            if (tokenSource == null)
            {
                Application.Current.Dispatcher.BeginInvoke(action, priority);
            }
            else
            {
                Application.Current.Dispatcher.InvokeAsync(action, priority, tokenSource.Token);
            }
        }

        /// <summary>
        /// Same as above, but the argument is captured in a closure and passed to the action on the
        /// UI thread.
        /// </summary>
        public static void RunInUI<T>(Action<T> action, T t, DispatcherPriority priority = DispatcherPriority.Normal, CancellationTokenSource tokenSource = null)
        {
            if (tokenSource == null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    action(t);
                }), priority);
            }
            else
            {
                Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    action(t);
                }), priority, tokenSource.Token);
            }
        }
    }
}
