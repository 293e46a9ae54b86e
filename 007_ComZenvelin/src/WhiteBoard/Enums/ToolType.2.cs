namespace Com.Zenvelin.WhiteBoard.Enums {
    /// <summary>
    /// 工具类型
    /// </summary>
    public enum ToolType {

        /// <summary>
        /// 指针
        /// </summary>
        Pointer = 0,

        /// <summary>
        /// 笔
        /// </summary>
        Pen = 1,

        /// <summary>
        /// 板擦
        /// </summary>
        Eraser = 2,

        /// <summary>
        /// 套索
        /// </summary>
        Lasso = 3
    }
}
