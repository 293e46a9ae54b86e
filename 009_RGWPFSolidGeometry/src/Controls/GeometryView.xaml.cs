/*
 * Code-behind for a user control whose click handler chooses a shape by comparing the text in the
 * clicked item's Tag.
 */
using RG.WPF.SolidGeometry.Constans;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// GeometryView.xaml 的交互逻辑
    /// </summary>
    public partial class GeometryView : UserControl
    {
        public GeometryView()
        {
            InitializeComponent();
        }

        private void Geometry_Click(object sender, RoutedEventArgs e)
        {
            var ct = sender as ContentControl;
            // Expects the sender to be a ContentControl with a non-null Tag; any other sender
            // throws here.
            var tag = ct.Tag.ToString();

            // Interpolating the enum gives its name, so this matches the text "Cube"; the cone
            // case is matched against the literal "CircularCone".
            if (tag == $"{GeometryType.Cube}")
            {

            }
            else if (tag == $"{GeometryType.Cylinder}")
            {

            }
            else if (tag == "CircularCone")
            {

            }
        }
    }
}
