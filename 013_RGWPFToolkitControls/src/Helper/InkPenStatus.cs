using System.Collections.Generic;
using Com.Zenvelin.Internal.Ink;

namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// 笔迹状态
    /// </summary>
    public class InkPenStatus
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="canAdjustPenSize">可以调节笔粗细</param>
        /// <param name="canAdjustPenColor">可以调节笔颜色</param>
        /// <param name="curPen">笔锋</param>
        /// <param name="supportPenType">支持的笔类型</param>
        public InkPenStatus(bool canAdjustPenSize, bool canAdjustPenColor, PenDrawingAttributes curPen, params PenType[] supportPenType)
        {
            // Only CanAdjustPenSize stays settable after construction; the other values are fixed
            // here.
            this.CanAdjustPenSize = canAdjustPenSize;
            this.CanAdjustPenColor = canAdjustPenColor;
            this.CurPen = curPen;
            // The list is a fresh copy, so later changes to the caller's array do not reach it; an
            // empty params array leaves it empty.
            this.SupportPenType = new List<PenType>();
            // AddRange throws if supportPenType is passed as a null array rather than omitted.
            this.SupportPenType.AddRange(supportPenType);
        }
        /// <summary>
        /// 可以调节宽度
        /// </summary>
        public bool CanAdjustPenSize { get; set; }
        /// <summary>
        /// 可以调节颜色
        /// </summary>
        public bool CanAdjustPenColor { get; private set; }
        /// <summary>
        /// 当前笔，线条的属性
        /// </summary>
        public PenDrawingAttributes CurPen { get; private set; }
        /// <summary>
        /// 支持的笔形状
        /// </summary>
        public List<PenType> SupportPenType { get; private set; }

    }
}
