/*
 * Exposes a WhiteBoardCanvas to UI Automation, reporting its class name to automation clients as
 * "UICanvas".
 */
using System.Windows.Automation.Peers;

namespace Com.Zenvelin.WhiteBoard
{
    internal class UICanvasPeer : FrameworkElementAutomationPeer
    {
        public UICanvasPeer(WhiteBoardCanvas owner) 
            : base(owner) 
        {            
        }

        protected override string GetClassNameCore() 
        {
            return "UICanvas";
        }
    }
}
