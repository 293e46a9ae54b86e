using System;
using System.Runtime.InteropServices;
using RG.WPF.Toolkit.InputPaneRcw;

namespace RG.WPF.Toolkit
{
    /// <summary>
    /// 触摸键盘：取得给定窗口的系统输入面板(Windows 10 及以上)
    /// </summary>
    public class TouchKeyboardEventManager : IDisposable
    {
        private readonly IntPtr windowHandle;
        private IInputPane2 inputPane;

        public TouchKeyboardEventManager(IntPtr windowHandle)
        {
            this.windowHandle = windowHandle;
        }

        /// <summary>
        /// Created on first use through the InputPane activation factory and then reused.
        /// </summary>
        public IInputPane2 GetInputPane()
        {
            if (inputPane == null)
            {
                var interopId = typeof(IInputPaneInterop).GUID;
                Marshal.ThrowExceptionForHR(RoGetActivationFactory("Windows.UI.ViewManagement.InputPane", ref interopId, out object factory));
                var paneId = typeof(IInputPane2).GUID;
                inputPane = (IInputPane2)((IInputPaneInterop)factory).GetForWindow(windowHandle, ref paneId);
                Marshal.ReleaseComObject(factory);
            }
            return inputPane;
        }

        public void Dispose()
        {
            if (inputPane != null)
            {
                Marshal.ReleaseComObject(inputPane);
                inputPane = null;
            }
        }

        [DllImport("combase.dll", PreserveSig = true)]
        private static extern int RoGetActivationFactory([MarshalAs(UnmanagedType.HString)] string activatableClassId, [In] ref Guid iid,
            [MarshalAs(UnmanagedType.IInspectable)] out object factory);
    }
}
