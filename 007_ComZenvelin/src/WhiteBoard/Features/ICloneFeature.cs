using System.Windows;
using System.Windows.Ink;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;

namespace Com.Zenvelin.WhiteBoard.Features {
    /// <summary>
    /// 克隆功能接口
    /// </summary>
    public interface ICloneFeature {
        /// <summary>
        /// DOT类型
        /// </summary>
        DotOperaType? DotType { get; }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <param name="srcAtom">原件</param>
        /// <param name="location">当前点</param>
        /// <returns></returns>
        IAtom Clone(IAtom srcAtom, Point location);
    }
}
