namespace Com.Zenvelin.WhiteBoard {
    /// <summary>
    /// 漫游类型
    /// </summary>
    public enum RoamType {

        /// <summary>
        /// 手势
        /// </summary>
        Gesture = 0,

        /// <summary>
        /// 鼠标
        /// </summary>
        Mouse
    }
}
