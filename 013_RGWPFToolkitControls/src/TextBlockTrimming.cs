using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// Single-line text block that ends text too long for it with an ellipsis.
    /// </summary>
    public class TextBlockTrimming : TextBlock
    {
        public TextBlockTrimming()
        {
            TextTrimming = TextTrimming.CharacterEllipsis;
            TextWrapping = TextWrapping.NoWrap;
        }
    }
}
