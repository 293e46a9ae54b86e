using System;
using System.Runtime.InteropServices;

namespace RG.WPF.Toolkit.InputPaneRcw
{
    /// <summary>
    /// Windows.UI.ViewManagement.IInputPane2：显示或隐藏触摸键盘
    /// </summary>
    [ComImport, Guid("8A6B3F26-7090-4793-944C-C3F2CDE26276"), InterfaceType(ComInterfaceType.InterfaceIsIInspectable)]
    public interface IInputPane2
    {
        [return: MarshalAs(UnmanagedType.U1)]
        bool TryShow();

        [return: MarshalAs(UnmanagedType.U1)]
        bool TryHide();
    }

    /// <summary>
    /// IInputPaneInterop：取得属于某个窗口的输入面板
    /// </summary>
    [ComImport, Guid("75CF2C57-9195-4931-8332-F0B409E916AF"), InterfaceType(ComInterfaceType.InterfaceIsIInspectable)]
    internal interface IInputPaneInterop
    {
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object GetForWindow(IntPtr appWindow, [In] ref Guid riid);
    }
}
