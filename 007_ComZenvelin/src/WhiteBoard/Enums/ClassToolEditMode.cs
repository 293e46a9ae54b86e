namespace Com.Zenvelin.WhiteBoard.Enums {
    /// <summary>
    /// 编辑模式
    /// </summary>
    public enum ClassToolEditMode {
        /// <summary>
        /// 默认状态
        /// </summary>
        Default,
        /// <summary>
        /// 手写
        /// </summary>
        Handwriting,
        /// <summary>
        /// 电子笔
        /// </summary>
        Penwriting,
        /// <summary>
        /// 键盘输入
        /// </summary>
        KeyboardInput
    }
}
