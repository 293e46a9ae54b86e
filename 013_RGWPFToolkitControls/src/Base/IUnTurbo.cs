using System.Collections.Generic;
using System.Windows;

namespace RG.WPF.Toolkit.Base
{
    /// <summary>
    /// 不参与快速书写(Turbo)的窗口或画布：报告自己的快速书写区域和需要排除的区域
    /// </summary>
    public interface IUnTurbo
    {
        /// <summary>
        /// 快速书写区域，Rect.Empty 表示没有
        /// </summary>
        Rect TurboRegion { get; }

        /// <summary>
        /// 不允许快速书写的区域
        /// </summary>
        List<Rect> UnTurboRegions { get; }
    }
}
