/*
 * A BaseBoxLine fixed at level 0.
 */
using System.Windows.Controls;

namespace RG.WPF.Chemist.Controls
{
    /// <summary>
    /// RBox基线
    /// </summary>
    public class BoxLine : BaseBoxLine
    {
        public BoxLine()
            : base(0)
        {
        }
    }
}
