using System.Windows.Ink;
using System.Windows.Input;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// InkControl 收集到的一笔
    /// </summary>
    public class CsStroke : Stroke
    {
        public CsStroke(StylusPointCollection stylusPoints)
            : base(stylusPoints)
        {
        }
    }
}
