/*
 * Describes one eraser sweep from a begin point to an end point, with a half-width at each end,
 * and turns it into shapes. GetParallelogram moves both points sideways, at right angles to the
 * sweep, by _width at the begin and by endwidth at the end. GetGeometry takes those four corners
 * and joins them with two straight sides and a round cap at each end, which gives a closed outline
 * shaped like a capsule. If the two points coincide, the direction falls back to (0,1). _height
 * and _eraserType are stored and printed by ToString, but neither shape uses them.
 */
namespace Com.Zenvelin.Internal
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using Com.Zenvelin.Internal.Ink;
    using System.Windows.Shapes;
    using global::Zenvelin.Internal.Ink.Utils;

    public struct EraserInfo
    {        
        public Point _bgnPoint, _endPoint;
        public double _width, _height;
        public double endwidth;
        public EraserType _eraserType;

        public Vector derectVec { get { return _endPoint - _bgnPoint; } }

        public EraserInfo(Point bgnPoint, Point endPoint, double width, double height, EraserType eraserType = EraserType.Rectangle, double endWidth = -1)
        {
            _bgnPoint = bgnPoint;
            _endPoint = endPoint;
            _width = width;
            _height = height;
            _eraserType = eraserType;
            // An endWidth of zero or less, including the default of -1, makes the end as wide as
            // the begin. For example, width 5 with endWidth -1 gives endwidth 5.
            endwidth = endWidth > 0 ? endWidth : _width;
        }

        public override string ToString()
        {
            return string.Format("[eraserType:{0},bgnPoint:{1},endPoint:{2},width:{3},height:{4}]", _eraserType, _bgnPoint, _endPoint, _width, _height);
        }

        /// <summary>
        /// 获取该擦除区域所对应的几何图形（两端为圆弧的平行四边形）
        /// </summary>
        public Geometry GetGeometry()
        {
            var parallelogram = GetParallelogram();
            var sg = new StreamGeometry();
            // Turns the sweep into a unit direction. A zero-length sweep uses (0,1) instead of
            // dividing by zero.
            var baseVec = derectVec.Length > 0 ? derectVec / derectVec.Length : new Vector(0.0, 1.0);
            // Tip of the begin cap: it lies behind the begin point along the direction, at
            // distance _width. Tracing begin (0,0), end (10,0) and width 2 gives (-2,0).
            var end2 = _bgnPoint + new Vector(-baseVec.X, -baseVec.Y) * _width;
            // Tip of the end cap: it lies past the end point at distance endwidth. With endwidth 2
            // in the same trace this is (12,0).
            var end = _endPoint + new Vector(baseVec.X, baseVec.Y) * endwidth;

            var points = new Point[]
            {
                parallelogram.TopLeft,
                parallelogram.TopRight,
                end,
                parallelogram.BottomRight,
                parallelogram.BottomLeft,
                end2,
                parallelogram.TopLeft
            };
            //生成路径
            using (var sgc = sg.Open())
            {
                // The figure is filled and closed, so the outline ends back at TopLeft.
                sgc.BeginFigure(points[0], true, true);

                sgc.LineTo(points[1], true, true);
                // Together with the next arc, this runs from TopRight through the tip to
                // BottomRight. The trace gives (10,2), (12,0) and (10,-2), two quarter circles of
                // radius endwidth around the end point.
                sgc.ArcTo(points[2], new Size(endwidth, endwidth), 0.0, false, SweepDirection.Counterclockwise, true, true);
                sgc.ArcTo(points[3], new Size(endwidth, endwidth), 0.0, false, SweepDirection.Counterclockwise, true, true);
                sgc.LineTo(points[4], true, true);
                // Same cap at the begin: BottomLeft, then the tip end2, then TopLeft, each arc
                // with radius _width.
                sgc.ArcTo(points[5], new Size(_width, _width), 0.0, false, SweepDirection.Counterclockwise, true, true);
                sgc.ArcTo(points[6], new Size(_width, _width), 0.0, false, SweepDirection.Counterclockwise, true, true);
            }

            return sg;
        }
        /// <summary>
        /// 将该矩形转化为平行四边形，方便后续的几何运算
        /// </summary>
        internal Parallelogram GetParallelogram()
        {
            // The corners use the same unit direction and zero-length fallback as GetGeometry.
            // Rotating that direction by a right angle gives (0,1) for a sweep along x. With width
            // 2, TopLeft is (0,2) and BottomLeft is (0,-2).
            var baseVec = derectVec.Length > 0 ? derectVec / derectVec.Length : new Vector(0.0, 1.0);
            var parallelogram = new Parallelogram()
            {
                TopLeft = _bgnPoint + new Vector(-baseVec.Y, baseVec.X) * _width,
                BottomLeft = _bgnPoint + new Vector(baseVec.Y, -baseVec.X) * _width,
                TopRight = _endPoint + new Vector(-baseVec.Y, baseVec.X) * endwidth,
                BottomRight = _endPoint + new Vector(baseVec.Y, -baseVec.X) * endwidth
            };
            return parallelogram;
        }
    }
}
