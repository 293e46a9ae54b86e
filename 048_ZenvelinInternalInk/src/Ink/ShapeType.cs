namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// 智能笔识别出的图形类型
    /// ShpEphemeral is the value of a shape nothing was decided for yet, and the whiteboard treats it
    /// as no shape. The recogniser names a few kinds differently from the whiteboard that draws them;
    /// those names share one value.
    /// </summary>
    public enum ShapeType
    {
        ShpEphemeral = 0,
        NONE,
        Other,
        /// <summary>
        /// 线段
        /// </summary>
        Linesegment,
        Line = Linesegment,
        Circle,
        Ellipse,
        /// <summary>
        /// 三角形，由 ShapeCorrect 再细分
        /// </summary>
        Triangle,
        Right,
        Acute,
        Obtuse,
        Isoceles,
        Equilateral,
        /// <summary>
        /// 四边形
        /// </summary>
        Quadrangle,
        Quadrilateral = Quadrangle,
        Square,
        Rectangle,
        Rectangle2,
        Rhombus,
        Rhomboid,
        Parallelogram,
        Isosceles,
        Pentagon,
        ConcavePentagon,
        Hexagon,
        Hexagon2,
        Heptagon,
        Heptagonal = Heptagon,
        Heptagon2,
        Octagon,
        Octagonal = Octagon,
        Enneagon,
        Decagonal,
        Star,
        Star2,
        Star3,
        Star4,
        ConcaveStar,
    }
}
