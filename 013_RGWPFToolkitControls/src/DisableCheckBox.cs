using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// Check box carrying the brushes its template uses for the checked, unchecked and disabled
    /// looks.
    /// </summary>
    public class DisableCheckBox : CheckBox
    {
        public static readonly DependencyProperty CheckedBackgroundProperty =
            DependencyProperty.Register("CheckedBackground", typeof(Brush), typeof(DisableCheckBox), new PropertyMetadata(null));

        public Brush CheckedBackground
        {
            get { return (Brush)GetValue(CheckedBackgroundProperty); }
            set { SetValue(CheckedBackgroundProperty, value); }
        }

        public static readonly DependencyProperty CheckedBorderBrushProperty =
            DependencyProperty.Register("CheckedBorderBrush", typeof(Brush), typeof(DisableCheckBox), new PropertyMetadata(null));

        public Brush CheckedBorderBrush
        {
            get { return (Brush)GetValue(CheckedBorderBrushProperty); }
            set { SetValue(CheckedBorderBrushProperty, value); }
        }

        public static readonly DependencyProperty CheckedForegroundProperty =
            DependencyProperty.Register("CheckedForeground", typeof(Brush), typeof(DisableCheckBox), new PropertyMetadata(null));

        public Brush CheckedForeground
        {
            get { return (Brush)GetValue(CheckedForegroundProperty); }
            set { SetValue(CheckedForegroundProperty, value); }
        }

        public static readonly DependencyProperty UncheckedBackgroundProperty =
            DependencyProperty.Register("UncheckedBackground", typeof(Brush), typeof(DisableCheckBox), new PropertyMetadata(null));

        public Brush UncheckedBackground
        {
            get { return (Brush)GetValue(UncheckedBackgroundProperty); }
            set { SetValue(UncheckedBackgroundProperty, value); }
        }

        public static readonly DependencyProperty UncheckedBorderBrushProperty =
            DependencyProperty.Register("UncheckedBorderBrush", typeof(Brush), typeof(DisableCheckBox), new PropertyMetadata(null));

        public Brush UncheckedBorderBrush
        {
            get { return (Brush)GetValue(UncheckedBorderBrushProperty); }
            set { SetValue(UncheckedBorderBrushProperty, value); }
        }

        public static readonly DependencyProperty UncheckedForegroundProperty =
            DependencyProperty.Register("UncheckedForeground", typeof(Brush), typeof(DisableCheckBox), new PropertyMetadata(null));

        public Brush UncheckedForeground
        {
            get { return (Brush)GetValue(UncheckedForegroundProperty); }
            set { SetValue(UncheckedForegroundProperty, value); }
        }

        public static readonly DependencyProperty DisableBackgroundProperty =
            DependencyProperty.Register("DisableBackground", typeof(Brush), typeof(DisableCheckBox), new PropertyMetadata(null));

        public Brush DisableBackground
        {
            get { return (Brush)GetValue(DisableBackgroundProperty); }
            set { SetValue(DisableBackgroundProperty, value); }
        }

        public static readonly DependencyProperty DisableBorderBrushProperty =
            DependencyProperty.Register("DisableBorderBrush", typeof(Brush), typeof(DisableCheckBox), new PropertyMetadata(null));

        public Brush DisableBorderBrush
        {
            get { return (Brush)GetValue(DisableBorderBrushProperty); }
            set { SetValue(DisableBorderBrushProperty, value); }
        }

        public static readonly DependencyProperty DisableForegroundProperty =
            DependencyProperty.Register("DisableForeground", typeof(Brush), typeof(DisableCheckBox), new PropertyMetadata(null));

        public Brush DisableForeground
        {
            get { return (Brush)GetValue(DisableForegroundProperty); }
            set { SetValue(DisableForegroundProperty, value); }
        }
    }
}
