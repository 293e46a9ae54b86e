using System.Windows;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Controls;

namespace RG.WPF.Toolkit.StylusplugIn
{
    /// <summary>
    /// 在普通窗口里关闭笔迹穿透：StylusPlugIn 控件不再把自己交给白板处理，笔直接操作控件
    /// </summary>
    public static class DisableSylusPlugInFrameworkElementHelper
    {
        /// <summary>
        /// Marks the content and every stylus plug-in control under it as a normal window. Only
        /// elements already in the visual tree are reached.
        /// </summary>
        public static void DisableAllSylusPlugInFrameworkElementInContent(UIElement content)
        {
            var elements = ControlsTool.GetChildObjects<FrameworkElement>(content);
            if (content is FrameworkElement self)
                elements.Add(self);
            foreach (var element in elements)
            {
                switch (element)
                {
                    case StylusPlugInBorder border: border.IsNormalWindow = true; break;
                    case StylusPlugInButton button: button.IsNormalWindow = true; break;
                    case StylusPlugInCheckBox checkBox: checkBox.IsNormalWindow = true; break;
                    case StylusPlugInGrid grid: grid.IsNormalWindow = true; break;
                    case StylusPlugInLabel label: label.IsNormalWindow = true; break;
                    case StylusPlugInTextBlock textBlock: textBlock.IsNormalWindow = true; break;
                    case StylusPlugInToggleButton toggleButton: toggleButton.IsNormalWindow = true; break;
                }
            }
        }
    }
}
