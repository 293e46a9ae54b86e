using System.Windows.Ink;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// 笔的绘制属性：WPF 的 DrawingAttributes 加上笔的类型与同时书写的笔数
    /// </summary>
    public class PenDrawingAttributes : DrawingAttributes
    {
        /// <summary>
        /// 笔的类型
        /// </summary>
        public PenType PenType { get; set; } = PenType.StrokeLine;

        /// <summary>
        /// 同时存在笔迹的最大数量
        /// </summary>
        public int PenCount { get; set; } = 1;

        public bool UseQuad { get; set; }

        /// <summary>
        /// DrawingAttributes.Clone copies the object member by member, so the pen fields come along.
        /// </summary>
        public new PenDrawingAttributes Clone()
        {
            return (PenDrawingAttributes)base.Clone();
        }
    }
}
