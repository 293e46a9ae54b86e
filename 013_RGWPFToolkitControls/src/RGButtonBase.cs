using System.Windows.Controls;
using System.Windows;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// Concrete ButtonBase adding no behavior, usable directly or as a base.
    /// </summary>
    public class RGButtonBase : System.Windows.Controls.Primitives.ButtonBase
    {

        public RGButtonBase()
        {

        }
    }
}
