/*
 * Lists the whiteboard tools; None shares Pointer's value 0, so the two are interchangeable.
 */
namespace Com.Zenvelin.WhiteBoard.Enums
{
    public enum ToolType
    {
        Pointer = 0,
        Pen,
        Eraser,
        Lasso,
        /// <summary>
        /// 没有画图工具 (即指针)
        /// </summary>
        None = Pointer,
    }
}
