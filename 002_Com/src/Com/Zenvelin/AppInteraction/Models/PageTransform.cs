/*
 * Holds a page's scale, rotation angle, margin and current transform matrix as plain settable
 * values.
 */
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.AppInteraction.Models
{
    public class PageTransform
    {
        public double Scale { get; set; }
        public double RotateAngle { get; set; }
        public Thickness Margin { get; set; }
        public Matrix CurMatrix { get; set; }
    }
}
