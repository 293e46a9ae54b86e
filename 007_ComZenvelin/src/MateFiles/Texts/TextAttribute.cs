namespace Com.Zenvelin.MateFiles.Texts {
    /// <summary>
    /// 文本属性枚举
    /// </summary>
    public enum TextAttribute {
        /// <summary>
        /// 字号
        /// </summary>
        FontSizeAttribute = 40006,

        /// <summary>
        /// 字体名称
        /// </summary>
        FontNameAttribute = 40005,

        /// <summary>
        /// 字体颜色
        /// </summary>
        ForegroundColorAttribute = 40008,
    }
}
