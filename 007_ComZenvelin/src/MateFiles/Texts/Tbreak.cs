using Com.Zenvelin.MateFiles.Shapes;

namespace Com.Zenvelin.MateFiles.Texts
{
    /// <summary>
    /// 文字中的换行
    /// </summary>
    public class Tbreak : Shape
    {
        public override ShapeType Name => ShapeType.tbreak;
    }
}
