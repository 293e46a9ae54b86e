/*
 * Abstract base for modules shown as separate windows. Subclasses supply display state, size,
 * native handle and ShowWindow. The base fixes the type to Window and provides the Closed event.
 */
using System;
using System.Windows;
using System.Windows.Media;
namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// 窗口模块类
    /// </summary>
    public abstract class WindowModule : Module, IWindowModule
    {
        public abstract int Visibility { get; }

        public abstract bool Enabled { get; }
        public abstract ImageSource Icon { get; }
        public abstract string FontIcon { get; }
        public abstract bool IsSelect { get; set; }
        public abstract short Size   {  get; }
        public abstract IntPtr Window {get; }

        protected virtual void OnClosed(EventArgs e)
        {
            // Raises Closed with this module as sender; with no subscribers it does nothing.
            Closed?.Invoke(this, e);
        }

        public abstract void ShowWindow();


        public event EventHandler Closed;

        public override ModuleType ModuleType => ModuleType.Window;
    }
}
