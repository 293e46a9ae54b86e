using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// 面包屑导航：路径各级横向排列，选中某一级即导航到它
    /// </summary>
    public class BreadcrumbNavigation : ListBox
    {
        public BreadcrumbNavigation()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }
}
