using System.Windows.Input.StylusPlugIns;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// Stylus plug-in that reports pen down and move. Both events are raised on the pen thread,
    /// so handlers post their UI work to the dispatcher.
    /// </summary>
    public class InkPassThroughProcess : StylusPlugIn
    {
        public delegate void StylusHandle(RawStylusInput rawStylusInput);

        public event StylusHandle StylusDownHandle;

        public event StylusHandle StylusMoveHandle;

        protected override void OnStylusDown(RawStylusInput rawStylusInput)
        {
            base.OnStylusDown(rawStylusInput);
            StylusDownHandle?.Invoke(rawStylusInput);
        }

        protected override void OnStylusMove(RawStylusInput rawStylusInput)
        {
            base.OnStylusMove(rawStylusInput);
            StylusMoveHandle?.Invoke(rawStylusInput);
        }
    }
}
