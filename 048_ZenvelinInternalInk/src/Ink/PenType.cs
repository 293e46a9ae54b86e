namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// 笔的类型
    /// The pen radios of the pen setting panel carry these numbers as their Tag (1 hard pen, 2 Chinese
    /// brush, 3 plain pen, 5 highlighter), and the number is sent as the turbo stylus type. Names that
    /// the callers use for the same pen share its value.
    /// </summary>
    public enum PenType
    {
        /// <summary>
        /// 笔锋线
        /// </summary>
        StrokeLine = 0,
        /// <summary>
        /// 硬笔（带笔锋的线）
        /// </summary>
        StrokePlusLine = 1,
        HardPenWritingPen = StrokePlusLine,
        /// <summary>
        /// 毛笔
        /// </summary>
        BrushPen = 2,
        SignaturePen = BrushPen,
        /// <summary>
        /// 普通线
        /// </summary>
        PolyLine = 3,
        /// <summary>
        /// 单头笔锋
        /// </summary>
        HeadLine = 4,
        /// <summary>
        /// 荧光笔
        /// </summary>
        HighlighterPen = 5,
        HighlightPen = HighlighterPen,
        HighLightPen = HighlighterPen,
        Higlighter = HighlighterPen,
        /// <summary>
        /// 双头笔锋
        /// </summary>
        DoubleHeadLine = 6,
        /// <summary>
        /// 压感笔
        /// </summary>
        PressurePen = 7,
        Stroke = 8,
        /// <summary>
        /// 水彩笔
        /// </summary>
        WaterBrush = 9,
        Water = WaterBrush,
        Calligraphy = 10,
        Calligraphy1 = 11,
        Line = 12,
        Rough = 13,
        TellBoard = 14,
        NormalPen = 15,
        NormalPencil = 16,
        PenPPTToFreetouch = 17,
        Normal = 18,
    }
}
