/*
 * Defines two attached double properties that markup can set on any element, so templates can bind
 * to per-element stroke thicknesses instead of fixed values.
 */
using System.Windows;
namespace RG.WPF.Toolkit.Controls.Helper
{
    public class RadioButtonHelper
    {
        /// <summary>
        /// Reads back 1.0 on any element where it was never set; the metadata carries no layout or
        /// render flags, so changes reach the visuals only through bindings that read it.
        /// </summary>
        public static readonly DependencyProperty OuterEllipseStrokeThicknessProperty =
                    DependencyProperty.RegisterAttached("OuterEllipseStrokeThickness", typeof(double), typeof(RadioButtonHelper),
                    new FrameworkPropertyMetadata(1.0));
        public static double GetOuterEllipseStrokeThickness(DependencyObject obj)
        {
            return (double)obj.GetValue(OuterEllipseStrokeThicknessProperty);
        }
        public static void SetOuterEllipseStrokeThickness(DependencyObject obj , double value)
        {
            obj.SetValue(OuterEllipseStrokeThicknessProperty, value);
        }
        /// <summary>
        /// Reads back 4.0 when unset; the getters unbox to double, which matches the registered
        /// property type.
        /// </summary>
        public static readonly DependencyProperty CheckStrokeThicknessProperty =
        DependencyProperty.RegisterAttached("CheckStrokeThickness", typeof(double), typeof(RadioButtonHelper),
        new FrameworkPropertyMetadata(4.0));
        public static double GetCheckStrokeThickness(DependencyObject obj)
        {
            return (double)obj.GetValue(CheckStrokeThicknessProperty);
        }
        public static void SetCheckStrokeThickness(DependencyObject obj, double value)
        {
            obj.SetValue(CheckStrokeThicknessProperty, value);
        }


    }

}
