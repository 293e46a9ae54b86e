/*
 * Enumerates shape kinds; members get implicit values counting up from 0 in declaration order, so
 * reordering or inserting members changes their numbers.
 */
namespace Com.Zenvelin.MateFiles.Shapes {
    /// <summary>
    /// 图形类型
    /// </summary>
    public enum ShapeType {
        /// <summary>
        /// Value 0, the default of any unset ShapeType.
        /// </summary>
        none,

        text,

        fontAtom,

        tbreak,

        textarea,

        tspan,

        image,

        strokePlusLine,

        highLightPen,

        svg,

        polyLine,

        geometry,
        chineseBrushPen,
        hanzi,
        sixiansange,
        wordcard,
        solidgeometry,
        plaingeometry,

        poetrycard,
        poetrypreview,

        physicsline,

        physicsFlatThrow,

        math,
        mathCard,

        chemist,

        bgImageCard,
    }
}
