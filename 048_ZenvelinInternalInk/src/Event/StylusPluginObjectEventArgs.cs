using System;

namespace Com.Zenvelin.Internal.Event
{
    /// <summary>
    /// 点击了 InkConstants.StylusPlugInObject 所记录的控件
    /// </summary>
    public class StylusPluginObjectEventArgs : EventArgs
    {
    }
}
