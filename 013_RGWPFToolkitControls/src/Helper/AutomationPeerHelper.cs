using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// 通过 UI 自动化触发控件，与用户点击走同一条路径
    /// </summary>
    public static class AutomationPeerHelper
    {
        /// <summary>
        /// Buttons are invoked, so their Click handlers and commands run; toggle buttons and check
        /// boxes are toggled. Elements offering neither pattern are left alone.
        /// </summary>
        public static void InvokeIt(UIElement element)
        {
            if (element == null)
                return;
            var peer = UIElementAutomationPeer.CreatePeerForElement(element);
            if (peer?.GetPattern(PatternInterface.Invoke) is IInvokeProvider invokeProvider)
            {
                invokeProvider.Invoke();
            }
            else if (peer?.GetPattern(PatternInterface.Toggle) is IToggleProvider toggleProvider)
            {
                toggleProvider.Toggle();
            }
        }
    }
}
