using System.Windows.Controls.Primitives;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// Switch-style toggle button; the look comes from the style in use.
    /// </summary>
    public class RGToggleButton : ToggleButton
    {
    }
}
