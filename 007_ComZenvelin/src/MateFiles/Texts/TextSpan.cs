/*
 * A text shape that reports ShapeType.tspan and otherwise takes all its behaviour from FontAtom;
 * it also holds a logger named after its type.
 */
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using log4net;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;

namespace Com.Zenvelin.MateFiles.Texts
{
    public class TextSpan : FontAtom
    {
        private readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public override ShapeType Name
        {
            get { return ShapeType.tspan; }
        }
    }
}
