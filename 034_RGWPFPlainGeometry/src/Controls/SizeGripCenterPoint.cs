/*
 * A grip control for a center point. It only registers its own default style, and Location
 * positions it on a Canvas.
 */
using System.Windows;

namespace RG.WPF.PlainGeometry.Controls
{
    public class SizeGripCenterPoint : BaseSizeGripControl
    {
        static SizeGripCenterPoint()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SizeGripCenterPoint), new FrameworkPropertyMetadata(typeof(SizeGripCenterPoint)));
        }

        public SizeGripCenterPoint()
        {
        }
    }
}
