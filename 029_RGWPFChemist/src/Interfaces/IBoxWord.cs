/*
 * Adds to a box document a recolour that takes only the new brush.
 */
using System.Windows.Media;

namespace RG.WPF.Chemist.Interfaces
{
    public interface IBoxWord : IBoxDocument
    {
        // 改变颜色
        void ChangeColor(Brush brush);
    }
}
