/*
 * A sealed, concrete ClassToolBase that adds nothing, for places that need only the base behavior.
 */
using System.Windows.Automation.Peers;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.WhiteBoard.Enums;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public sealed class DefaultClassToolBase : ClassToolBase
    {
        public DefaultClassToolBase() : base()
        {
        }
    }
}
