// Plain stand-in for the Office core ribbon and shape enums (office.dll, Microsoft.Office.Core; not served): what the
// PowerPoint add-in 041 and the VSTO ribbon stand-in pass around. No Office host stands behind it.
#pragma warning disable 1591

namespace Microsoft.Office.Core
{
    /// <summary>
    /// The host's handle on a loaded ribbon; a tab is named by its control id.
    /// </summary>
    public interface IRibbonUI
    {
        void ActivateTab(string ControlID);
    }

    public enum RibbonControlSize
    {
        RibbonControlSizeRegular = 0,
        RibbonControlSizeLarge = 1
    }

    /// <summary>
    /// Values as the Office enum has them.
    /// </summary>
    public enum MsoZOrderCmd
    {
        msoBringToFront = 0,
        msoSendToBack = 1,
        msoBringForward = 2,
        msoSendBackward = 3,
        msoBringInFrontOfText = 4,
        msoSendBehindText = 5
    }
}
