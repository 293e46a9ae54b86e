/*
 * Classifies one hand-drawn WPF ink stroke as a line, circle, ellipse or convex polygon of 3 to 10
 * corners, and returns its key points for later snapping. Recognition calls OtherRecognise, which
 * samples the stroke into integer points with GetPoints and passes them to CheckGeometryV2; any
 * exception there is logged and treated as "not recognised". CheckGeometryV2 first tests for a
 * nearly straight stroke. It then requires at most two self-crossings, trims the overlapping head
 * and tail, and checks that the stroke is closed. Douglas-Peucker simplification with corner
 * pruning (DouglasPeukerPro) then decides between a least-squares circle or ellipse fit on the
 * convex hull and a polygon made from the hull of the simplified corners. The RecognizedShape is
 * passed by ref through these steps and collects the Type and HotPoints, which ShapeCorrect then
 * adjusts.
 */
namespace Zenvelin.Internal.Ink.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Ink;
    using System.Windows.Media;
    using Zenvelin.Internal.Ink;
    using Com.Zenvelin.Utils;
    using System.Reflection;
    using Com.Zenvelin.Internal.Ink;

    public class ShapeRecogniser
    {
        /// <summary>
        /// Logger for this type; OtherRecognise writes the stack trace of any exception raised
        /// during recognition here.
        /// </summary>
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Backing field for the lazily created shared instance; it is created on the first read of
        /// Instance.
        /// </summary>
        private static ShapeRecogniser instance;
        /// <summary>
        /// Lower bound, in stroke units, for the Douglas-Peucker split distance, and the chord
        /// distance below which DouglasPeukerPro drops a corner once more than three corners
        /// remain.
        /// </summary>
        private const double DISTANCE_THRESHOLD_MIN = 10.0;

        // 计数距离与笔画长度的比
        private const double DISTANCE_THRESHOLD_RATIO = 0.09;
        // 五边形计数距离与笔画长度的比
        private const double DISTANCE_THRESHOLD_RATIO_5 = 0.11;
        // 平移操作未进行的最大点数
        private const int POINTS_COUNT_MAX = 500;
        /// <summary>
        /// Shared recogniser. The class keeps no per-stroke state in fields, so one object serves
        /// every call.
        /// </summary>
        public static ShapeRecogniser Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ShapeRecogniser();
                }
                return instance;
            }
        }

        /// <summary>
        /// Returns a filled RecognizedShape when the stroke is classified, or null otherwise.
        /// LastPoint is set to the stroke's final stylus point before classification, so it holds
        /// the raw pen-up position whatever shape is found.
        /// </summary>
        public RecognizedShape Recognition(Stroke stroke)
        {
            RecognizedShape rShape = null;
            var shape = new RecognizedShape();
            var lastStylusPoint = stroke.StylusPoints.LastOrDefault();
            var pointEnd = new Point(lastStylusPoint.X, lastStylusPoint.Y);
            shape.LastPoint = pointEnd;
            if (this.OtherRecognise(stroke, ref shape))
            {
                rShape = shape;
            }

            return rShape;
        }
        /// <summary>
        /// Wraps sampling and classification so that any exception ends as false, which makes
        /// Recognition return null instead of propagating the error.
        /// </summary>
        private bool OtherRecognise(Stroke stroke, ref RecognizedShape shape)
        {
            try
            {
                Point[] points = GetPoints(stroke);
                return this.CheckGeometryV2(points, ref shape);
            }
            catch (Exception ee)
            {
                log.Error(ee.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// 获取点集
        /// </summary>
        /// <param name="stroke"></param>
        /// <returns></returns>
        private Point[] GetPoints(Stroke stroke)
        {
            // 取点太多影响下面纠正算法确认边角是否是角
            int step = Math.Max(stroke.StylusPoints.Count / POINTS_COUNT_MAX, 1);
            // Sampling step example: 1499 stylus points give step 1499 / 500 = 2, so about 750
            // points are kept; fewer than 1000 points give step 1 and every point is kept.
            List<Point> list = new List<Point>();
            for (int i = 0; i < stroke.StylusPoints.Count; i += step)
            {
                // Coordinates are truncated to whole numbers, so later equality checks and the
                // crossing index pairs work on integer-valued points.
                list.Add(new Point((int)stroke.StylusPoints[i].X, (int)stroke.StylusPoints[i].Y));
            }
            // The final stylus point is always appended, so the sampled path ends where the pen
            // lifted even when the step skips it.
            list.Add(new Point((int)stroke.StylusPoints[stroke.StylusPoints.Count - 1].X, (int)stroke.StylusPoints[stroke.StylusPoints.Count - 1].Y));
            var max = list.Count;

            List<Point> listn = new List<Point>();

            for (int i = 0; i < max - 1; i++)
            {
                if (list[i] != list[i + 1])
                {
                    listn.Add(list[i]);
                    i++;
                }
            }
            list = listn;
            return list.ToArray();
        }

        /// <summary>
        /// 优化版
        /// </summary>
        /// <param name="points"></param>
        /// <param name="shape"></param>
        /// <returns></returns>
        private bool CheckGeometryV2(Point[] points, ref RecognizedShape shape)
        {
            // Fewer than two points cannot form a segment, so the stroke is rejected before any
            // length or ratio is computed.
            if (points.Length < 2)
            {
                return false;
            }

            // Path length is compared with the straight distance between the ends. For example,
            // length 105 over a chord of 100 gives 1.05 < 1.1 and is a line, while 110 over 100
            // gives exactly 1.1 and goes on to the closed-shape tests. A zero chord skips the line
            // test, which also avoids dividing by zero.
            double pointsLength = AlgorithmUtil.GetCureTotalLength(points);
            double dis = (points[0] - points[points.Length - 1]).Length;
            if (dis != 0 && pointsLength / dis < 1.1)
            {
                Point pTemp1 = points[0]; //直线起点
                Point pTemp2 = points[points.Length - 1]; //直线终点
                shape.Type = ShapeType.Line;
                shape.HotPoints.Add(pTemp1);
                shape.HotPoints.Add(pTemp2);
                ShapeCorrect.LineCorrect(ref shape);
                return true;
            }

            // Keys are (segment index, segment index) pairs stored as Points. More than two
            // self-crossings means the stroke loops too often to be one closed figure, so it falls
            // through to Other.
            Dictionary<Point, Point> crossPoints = this.GetCureCrossPoints(points);
            if (crossPoints.Count <= 2)
            {
                // The 20% trim removes overlapping head and tail before the closure test, so a
                // shape drawn past its start point still counts as closed.
                Point[] pointsAfterCut = this.CutCureEndPoints(points, 0.2);
                pointsLength = AlgorithmUtil.GetCureTotalLength(pointsAfterCut);
                dis = (pointsAfterCut[0] - pointsAfterCut[pointsAfterCut.Length - 1]).Length;

                // Closure test after trimming. For example, a path 400 long whose ends are 40
                // apart gives a ratio of 10 > 8 and is treated as closed; ends that meet exactly
                // (dis == 0) also pass.
                if (dis == 0 || pointsLength / dis > 8)
                {
                    double angleDegree;
                    // 圆形图形顶点少，但形状确认 
                    Point[] points2 = this.DouglasPeukerPro(pointsAfterCut, out angleDegree);
                    int pointsCount = points2.Length;
                    //圆形特征 
                    if ((pointsCount <= 4 && angleDegree > 0.5 * pointsCount) || (pointsCount > 4 && angleDegree >= 0.5 * pointsCount))
                    {
                        // The circle is fitted to the convex hull of the trimmed stroke rather
                        // than to every point, so inward wobbles of the pen do not pull the fit.
                        Point[] hull = this.ConvexHull(pointsAfterCut);

                        Point center = new Point(0, 0);
                        Point vertexA = new Point(0, 0);
                        Point vertexB = new Point(0, 0);
                        double radiusX = 0;
                        double radiusY = 0;
                        double angle = 0;
                        bool fitCircleSuccess = this.LeastSquaresFit(hull, ref center, ref radiusX, ref radiusY, ref angle, ref vertexA, ref vertexB);
                        // Fits with either radius above 9999 are rejected, and a NaN radius also
                        // fails these comparisons. Either way control moves on to the polygon test
                        // below.
                        if (fitCircleSuccess && radiusX <= 9999 && radiusY <= 9999)
                        {
                            shape.Center = center;

                            // Radii within 10% of each other count as nearly equal, and radiusX is
                            // then set to the larger one. Only when the two values end up equal is
                            // the result a Circle, as when LeastSquaresFit has already given both
                            // the same fitted radius.
                            bool isGlosser = (radiusX > radiusY) ? radiusX < 1.1 * radiusY : radiusY < 1.1 * radiusX;
                            if (isGlosser)
                            {
                                radiusX = radiusX > radiusY ? radiusX : radiusY;
                            }

                            if (radiusX == radiusY)
                            {
                                shape.Type = ShapeType.Circle;
                                // Circle hot points are the four axis-aligned points on the
                                // circle: right, below, left and above the center in WPF screen
                                // coordinates.
                                shape.HotPoints.Add(new Point(shape.Center.X + radiusX, shape.Center.Y));
                                shape.HotPoints.Add(new Point(shape.Center.X, shape.Center.Y + radiusY));
                                shape.HotPoints.Add(new Point(shape.Center.X - radiusX, shape.Center.Y));
                                shape.HotPoints.Add(new Point(shape.Center.X, shape.Center.Y - radiusY));
                            }
                            else
                            {
                                shape.Type = ShapeType.Ellipse;
                                // A 180° rotation about the center reflects each vertex through
                                // it, so the four ellipse hot points are the two measured vertices
                                // and their opposite points.
                                Matrix matrix = new Matrix();
                                matrix.RotateAt(180, center.X, center.Y);
                                shape.HotPoints.Add(vertexA);
                                shape.HotPoints.Add(vertexB);
                                shape.HotPoints.Add(matrix.Transform(vertexA));
                                shape.HotPoints.Add(matrix.Transform(vertexB));
                            }

                            return true;
                        }
                    }

                    // Polygon corners are the convex hull of the simplified corners, so any
                    // concave corner is dropped and the hull's point count decides the type.
                    Point[] polygonHull = this.ConvexHull(points2);
                    if (polygonHull.Length > 2)
                    {
                        // Hot points are added in hull order, starting from the corner nearest the
                        // first simplified point, before ShapeCorrect adjusts them.
                        foreach (var ms in polygonHull)
                        {
                            shape.HotPoints.Add(ms);
                        }

                        // Hulls with more than 10 points get no Type here but still keep their hot
                        // points and return true.
                        switch (polygonHull.Length)
                        {
                            case 3:
                                shape.Type = ShapeType.Triangle;
                                ShapeCorrect.TriangleCorrect(ref shape);
                                break;
                            case 4:
                                shape.Type = ShapeType.Quadrilateral;
                                ShapeCorrect.QuadrangleCorrect(ref shape);
                                break;
                            case 5:
                                shape.Type = ShapeType.Pentagon;
                                ShapeCorrect.RegularPolygonCorrect(ref shape);
                                break;
                            case 6:
                                shape.Type = ShapeType.Hexagon;
                                ShapeCorrect.RegularPolygonCorrect(ref shape);
                                break;
                            case 7:
                                shape.Type = ShapeType.Heptagonal;
                                ShapeCorrect.RegularPolygonCorrect(ref shape);
                                break;
                            case 8:
                                shape.Type = ShapeType.Octagonal;
                                ShapeCorrect.RegularPolygonCorrect(ref shape);
                                break;
                            case 9:
                                shape.Type = ShapeType.Enneagon;
                                ShapeCorrect.RegularPolygonCorrect(ref shape);
                                break;
                            case 10:
                                shape.Type = ShapeType.Decagonal;
                                ShapeCorrect.RegularPolygonCorrect(ref shape);
                                break;
                        }

                        return true;
                    }
                }
            }

            // Reached when the stroke is neither a line nor a closed shape, or when the polygon
            // hull has two or fewer points.
            shape.Type = ShapeType.Other;

            return false;
        }
        /// <summary>
        /// 拟合椭圆
        /// </summary>
        /// <param name="points">点集</param>
        private void FitEllipse(Point[] points, ref Point center, ref double a, ref double b, ref double angle, ref Point pointA, ref Point pointB)
        {
            // Center is taken from the segment-weighted midpoint estimate, and it replaces
            // whatever center the caller passed in.
            Point center_point = this.GetCurveCenter(points);
            center = center_point;

            // 求每个点到中心距离
            var linq = points.Select(p => new { Length = (p - center_point).Length, p });
            // 按距离远近排序
            var order = linq.OrderByDescending(p => p.Length).FirstOrDefault().p;
            var Length = linq.OrderByDescending(p => p.Length).FirstOrDefault().Length;

            var secondOrder = linq.OrderBy(p => p.Length).FirstOrDefault().p;
            var secondLength = linq.OrderBy(p => p.Length).FirstOrDefault().Length;
            // 最大距离
            a = Length;
            // 最小距离
            b = secondLength;

            var vecor = new Vector(1, 0);
            angle = Vector.AngleBetween(order - center, vecor);
            pointA = order;
            pointB = secondOrder;
        }

        /// <summary>
        /// 圆弧图形中心确认算法
        /// </summary>
        /// <param name="points">初始点阵</param>
        /// <returns>中心点坐标</returns>
        private Point GetCurveCenter(Point[] points)
        {
            // A single point is its own center; for longer inputs the consecutive-pair loop below
            // needs at least one pair.
            if (points.Length == 1)
            {
                return points[0];
            }
            List<Point> list = new List<Point>();
            List<Point> listR = new List<Point>();
            foreach (var point in points)
            {
                // list holds points 0..n-2 and listR holds points 1..n-1, so index i pairs each
                // point with its successor.
                list.Add(point);
                listR.Add(point);
            }
            list.Remove(list.LastOrDefault());
            listR.RemoveAt(0);
            List<Point> listPF = new List<Point>();
            List<Point> listPS = new List<Point>();
            List<Point> listPC = new List<Point>();
            double i_x1 = 0, i_y1 = 0, i_x2 = 0, i_y2 = 0;
            // Each segment's midpoint is weighted by its horizontal extent for X and by its
            // vertical extent for Y. Example: (0,0),(10,0),(10,10) give midpoints (5,0) and (10,5)
            // with extents (10,0) and (0,10), so X = 5·10/10 = 5 and Y = 5·10/10 = 5, giving
            // center (5,5).
            for (int i = 0; i < list.Count; i++) // 连线坐标公式推算
            {
                Point p = new Point((list[i].X + listR[i].X) / 2, (list[i].Y + listR[i].Y) / 2);
                Point p2 = new Point(Math.Abs(list[i].X - listR[i].X), Math.Abs(list[i].Y - listR[i].Y));
                listPC.Add(p);
                listPS.Add(p2);
                i_x1 += p.X * p2.X;
                i_y1 += p.Y * p2.Y;
                i_x2 += p2.X;
                i_y2 += p2.Y;
            }
            // The weighted averages are truncated to integers, in line with the integer sampling
            // in GetPoints.
            Point center = new Point((int)(i_x1 / i_x2), (int)(i_y1 / i_y2));
            return center;
        }

        /// <summary>
        /// 裁剪头尾
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        private Point[] CutCureEndPoints(Point[] points, double threshold)
        {
            // Finds the closest pair of points where i lies in the head and j lies in the tail,
            // each searched only until its arc passes threshold × total length. With threshold 0.2
            // and a path 500 long, each end is searched over at most roughly its first 100 units
            // of arc.
            double pointsLength = AlgorithmUtil.GetCureTotalLength(points);
            int beginTemp = -1;
            int endTemp = -1;
            double disTemp = double.MaxValue;
            int nTemp = points.Length;
            int mid = (int)(0.5 * nTemp);
            for (int i = 0; i < mid; i++)
            {
                // j runs backward from the last point but stays above mid, so a pair never joins
                // two points from the same half.
                for (int j = nTemp - 1; j > mid; j--)
                {
                    double distemp = (points[i] - points[j]).Length;
                    if (distemp < disTemp)
                    {
                        beginTemp = i;
                        endTemp = j;
                        disTemp = distemp;
                    }

                    // The tail arc from j is measured after j has been tested, so the first point
                    // beyond the 20% arc is still considered before the break.
                    double tempCover = AlgorithmUtil.GetCureTotalLength(points.Skip(j).ToArray());
                    if (tempCover > threshold * pointsLength)
                    {
                        break;
                    }
                }

                double tempHead = AlgorithmUtil.GetCureTotalLength(points.Take(i + 1).ToArray());
                if (tempHead > threshold * pointsLength)
                {
                    break;
                }
            }

            // If a real self-crossing lies within two segment indices of the closest pair, both
            // ends are snapped to the crossing point and that pair of indices is used instead.
            // This writes into the array the caller passed in.
            var crossPoints = this.GetCureCrossPoints(points);
            foreach (var cow in crossPoints)
            {
                if (Math.Abs(cow.Key.X - beginTemp) <= 2 && Math.Abs(cow.Key.Y - endTemp) <= 2)
                {
                    points[(int)cow.Key.X] = cow.Value;
                    points[(int)cow.Key.Y] = cow.Value;
                    beginTemp = (int)cow.Key.X;
                    endTemp = (int)cow.Key.Y;
                    break;
                }
            }
            // Returns the inclusive slice from beginTemp to endTemp, dropping the overlapping head
            // and tail.
            return points.Take(endTemp + 1).Skip(beginTemp).ToArray();
        }

        /// <summary>
        /// 获取交点（交点索引 交点）
        /// </summary>
        /// <param name="points">点集</param>
        /// <returns></returns>
        private Dictionary<Point, Point> GetCureCrossPoints(Point[] points)
        {
            // Each key is Point(i, j), meaning segment i (points i to i+1) crosses segment j.
            // Since each pair is visited once, no key is added twice.
            Dictionary<Point, Point> dics = new Dictionary<Point, Point>();
            for (int i = 0; i < points.Length - 1; i++)
            {
                // j runs up to the last segment. Adjacent segments share an endpoint, which gives
                // a zero cross product in IsCross, so they never count as crossing.
                for (int j = i + 1; j < points.Length - 1; j++)
                {
                    if (this.IsCross(points[i], points[i + 1], points[j], points[j + 1], out Point pCross))
                    {
                        dics.Add(new Point(i, j), pCross);
                    }
                }
            }

            return dics;
        }
        /// <summary>
        /// 判断是否相交  
        /// </summary>
        /// <param name="a">第一条线的起始点</param>
        /// <param name="b">第一条线的结束点</param>
        /// <param name="c">第二条线的起始点</param>
        /// <param name="d">第二条线的结束点</param>
        /// <param name="p_cross">交点坐标</param>
        /// <returns></returns>
        private bool IsCross(Point a, Point b, Point c, Point d, out Point p_cross)
        {
            // Straddle test: the ends of CD must lie strictly on opposite sides of AB, and the
            // ends of AB strictly on opposite sides of CD. Touching or collinear segments give a
            // zero product and count as not crossing.
            Vector vAB = b - a;
            Vector vAc = c - a;
            Vector vAd = d - a;
            double t1 = Vector.CrossProduct(vAB, vAc);
            double t2 = Vector.CrossProduct(vAB, vAd);
            if (t1 * t2 >= 0)
            {
                p_cross = new Point();
                return false;
            }

            Vector vCd = d - c;
            Vector vCa = a - c;
            Vector vCb = b - c;
            double t3 = Vector.CrossProduct(vCd, vCa);
            double t4 = Vector.CrossProduct(vCd, vCb);
            if (t3 * t4 >= 0)
            {
                p_cross = new Point();
                return false;
            }

            //水平方向上 |AO1|/|AB| * (Bx - Ax) = Ax - AO1x
            //垂直方向上 |AO1|/|AB| * (By - Ay) = Ay - AO1y
            double t5 = Math.Abs(t3 / (t2 - t1));
            double t6 = t5 * (b.X - a.X);
            double t7 = t5 * (b.Y - a.Y);
            p_cross = new Point(a.X + t6, a.Y + t7);
            return true;
        }

        /// <summary>
        /// 道格拉斯普克算法
        /// </summary>
        /// <param name="points">点集</param>
        /// <param name="index">开始索引</param>
        /// <param name="iCornerList">折点队列</param>
        /// <returns></returns>
        private List<Point[]> DouglasPeuker(Point[] points, int index, ref List<int> iCornerList)
        {
            // Recursive simplification. Each call returns the kept chords for its sub-path and
            // appends the absolute indices of their endpoints to iCornerList. index is the offset
            // of this sub-path in the top-level array.
            List<Point[]> result = new List<Point[]>() { points };
            double disMax = 0.0;
            int farthestIndex = 0;
            // A two-point piece is already a chord; only its start index is recorded.
            if (points.Length == 2)
            {
                List<Point[]> result1 = new List<Point[]>() { points };
                iCornerList.Add(index);
                return result1;
            }

            double curTotalLength = AlgorithmUtil.GetCureTotalLength(points);
            // Split threshold example: a path 200 long gives max(0.09 × 200, 10) = 18, while a
            // path 100 long gives max(9, 10) = 10.
            double threshold = Math.Max(DISTANCE_THRESHOLD_RATIO * curTotalLength, DISTANCE_THRESHOLD_MIN);
            for (int i = 0; i < result.Count; ++i)
            {
                for (int j = 0; j < result[i].Length - 1; ++j)
                {
                    // Distance is measured to the infinite line through the sub-path's first and
                    // last points, and the last point itself is not tested.
                    double dis = this.GetDistanceFromPointToLineV2(result[i][j], result[i][0], result[i].LastOrDefault());
                    if (dis > disMax)
                    {
                        farthestIndex = j;
                        disMax = dis;
                    }
                }
            }

            if (disMax >= threshold)
            {
                // Both halves share the farthest point, so the split index appears in both
                // recursive results. DouglasPeukerPro removes those duplicates with Distinct.
                Point[] subline1 = points.Take(farthestIndex + 1).ToArray();
                List<Point[]> resultSubline1 = this.DouglasPeuker(subline1, index, ref iCornerList);
                Point[] subline2 = points.Skip(farthestIndex).Take(points.Length - farthestIndex).ToArray();
                List<Point[]> resultSubline2 = this.DouglasPeuker(subline2, index + farthestIndex, ref iCornerList);
                List<Point[]> resultSub = new List<Point[]>();
                foreach (var item in resultSubline1)
                {
                    resultSub.Add(item);
                }

                foreach (var item in resultSubline2)
                {
                    resultSub.Add(item);
                }

                return resultSub;
            }
            else
            {
                Point[] result2 = new Point[2];
                result2[0] = points[0];
                result2[1] = points.LastOrDefault();
                List<Point[]> resultSub = new List<Point[]>() { result2 };
                iCornerList.Add(index);
                // The end index is offset by index so that it refers to the top-level array.
                iCornerList.Add(points.Length - 1 + index);
                return resultSub;
            }
        }
        /// <summary>
        /// 道格拉斯普克算法 增加比对
        /// </summary>
        /// <param name="points">点集</param>
        /// <param name="k">圆弧特征折点数</param>
        /// <returns></returns>
        private Point[] DouglasPeukerPro(Point[] points, out double k)
        {
            List<int> iCornerList = new List<int>();
            // Corner points are the first point of each chord plus the end of the last chord.
            // iCornerList holds their indices into points, so the two lists are used side by side
            // below.
            List<Point[]> cornerGroup = this.DouglasPeuker(points, 0, ref iCornerList);
            iCornerList = iCornerList.Distinct().ToList();
            List<Point> resultPointList = new List<Point>();
            for (int i = 0; i < cornerGroup.Count; i++)
            {
                resultPointList.Add(cornerGroup[i][0]);
                if (i == cornerGroup.Count - 1)
                {
                    resultPointList.Add(cornerGroup[i][1]);
                }
            }

            // With fewer than 3 corners there is nothing to judge. k is set to positive infinity,
            // which makes CheckGeometryV2 try a circle fit, and the original points are returned.
            if (resultPointList.Count < 3)
            {
                k = double.PositiveInfinity;
                return points;
            }

            List<double> degreeList = new List<double>();

            // Each pass scores every corner and removes at most one, the corner whose bend is
            // smallest relative to its arcs. It stops when no removal rule applies or fewer than 3
            // corners remain.
            while (resultPointList.Count >= 3)
            {
                degreeList = new List<double>();
                double curTotalLength = AlgorithmUtil.GetCureTotalLength(points);
                double threshold = 0;
                double disC = 0;
                double distanceRatio = double.PositiveInfinity;
                double kTemp = 0;
                double aLen = 0;
                double bLen = 0;
                double degree1 = double.MinValue;
                double degree2 = double.MinValue;
                double degree = 1;
                double degree3 = 1;
                int remove = 0;
                for (int i = 0; i < iCornerList.Count; ++i)
                {
                    // Neighbour indices wrap around, so the corner list is treated as a closed
                    // loop and the first and last corners are each other's neighbours.
                    int indexA = (i - 1 + resultPointList.Count) % resultPointList.Count;
                    int indexB = (i + 1 + resultPointList.Count) % resultPointList.Count;
                    int corneredArcIndex1 = iCornerList[indexA];
                    int corneredIndex = iCornerList[i];
                    int corneredArcIndex2 = iCornerList[indexB];
                    Point a = points[corneredArcIndex1];
                    Point b = points[corneredIndex];
                    Point c = points[corneredArcIndex2];
                    //偏置距离
                    double dis = 0.2;
                    List<Point> points1 = new List<Point>();
                    // Walks backward from the corner toward the previous corner, first to measure
                    // the whole arc and then again to stop once 20% of that arc is covered. The
                    // point reached gives the local left tangent vLeft.
                    int offset1 = (corneredIndex - (corneredArcIndex1 - 1) + points.Length) % points.Length;
                    int element1 = corneredIndex;
                    for (int j = 0; j < offset1; ++j)
                    {
                        element1 = (corneredIndex - j + points.Length) % points.Length;
                        points1.Add(points[element1]);
                    }

                    double totalLength1 = AlgorithmUtil.GetCureTotalLength(points1.ToArray());
                    points1 = new List<Point>();
                    for (int j = 0; j < offset1; ++j)
                    {
                        element1 = (corneredIndex - j + points.Length) % points.Length;
                        points1.Add(points[element1]);
                        double temp = AlgorithmUtil.GetCureTotalLength(points1.ToArray());
                        if (temp > dis * totalLength1)
                        {
                            break;
                        }
                    }

                    Vector vLeft = points[element1] - points[corneredIndex];
                    List<Point> points2 = new List<Point>();
                    int element2 = corneredIndex;
                    // Same walk forward toward the next corner, giving the local right tangent
                    // vRight from the first 20% of that arc.
                    int offset2 = (corneredArcIndex2 + 1 - corneredIndex + points.Length) % points.Length;
                    for (int j = 0; j < offset2; ++j)
                    {
                        element2 = (corneredIndex + j + points.Length) % points.Length;
                        points2.Add(points[element2]);
                    }

                    double totalLength2 = AlgorithmUtil.GetCureTotalLength(points2.ToArray());
                    element2 = corneredIndex;
                    points2 = new List<Point>();
                    for (int j = 0; j < offset2; ++j)
                    {
                        element2 = (corneredIndex + j + points.Length) % points.Length;
                        points2.Add(points[element2]);
                        double temp = AlgorithmUtil.GetCureTotalLength(points2.ToArray());
                        if (temp > dis * totalLength2)
                        {
                            break;
                        }
                    }

                    Vector vRight = points[element2] - points[corneredIndex];
                    // degreeTemp is the angle between the local tangents at the corner; arcDegree
                    // is the angle between the chords to the two neighbouring corners. degreeLeft
                    // and degreeRight measure how far each tangent turns from its chord.
                    double degreeTemp = Math.Abs(Vector.AngleBetween(vLeft, vRight));
                    Vector vleft2 = points[corneredArcIndex1] - points[corneredIndex];
                    Vector vright2 = points[corneredArcIndex2] - points[corneredIndex];
                    double arcDegree = Math.Abs(Vector.AngleBetween(vleft2, vright2));
                    double degreeLeft = Math.Abs(Vector.AngleBetween(vLeft, vleft2));
                    double degreeRight = Math.Abs(Vector.AngleBetween(vRight, vright2));

                    // 判断是否符合圆弧度特征
                    k = double.PositiveInfinity;
                    // A nearly straight local angle (>175°) scores infinity, and a local angle
                    // sharper than the chord angle scores 0, which means a true corner. Otherwise,
                    // for example degreeTemp 150, arcDegree 120, degreeLeft 15 and degreeRight 15
                    // give (30 + 30) / 30 = 2, which is above 0.8 and counts as arc-like.
                    if (degreeTemp > 175)
                    {
                        k = double.PositiveInfinity;
                    }
                    else if (degreeTemp < arcDegree)
                    {
                        k = 0;
                    }
                    else
                    {
                        //包络强度=∑（最大转角角度-内部最小角度）/（180-最大转角角度）
                        k = (Math.Max(degreeTemp - arcDegree, 0) + degreeLeft + degreeRight) / (180 - degreeTemp);
                    }

                    degreeList.Add(k);
                    // disC is the corner's distance from the chord joining its neighbours, and
                    // disL is the arc length on both sides. Their ratio is small for corners that
                    // barely bend the path.
                    disC = this.GetDistanceFromPointToLineV2(b, a, c);
                    double disL = totalLength1 + totalLength2;

                    double distanceRatio2 = double.PositiveInfinity;
                    // Arc lengths are normalised by the average arc per corner. For example, a
                    // total length 400 with 5 corners gives an average of 80, so an arc of 20
                    // becomes 0.25.
                    double aLen2 = totalLength1 / (curTotalLength / resultPointList.Count);
                    double bLen2 = totalLength2 / (curTotalLength / resultPointList.Count);
                    if (disL == 0)
                    {
                        distanceRatio2 = double.PositiveInfinity;
                    }
                    else
                    {
                        distanceRatio2 = disC / disL;
                    }

                    // Only the corner with the smallest ratio is kept as the removal candidate.
                    // threshold, kTemp, degree2, degree and degree3 hold its chord distance,
                    // strength, chord angle and the two normalised arc lengths.
                    if (distanceRatio2 < distanceRatio)
                    {
                        threshold = disC;
                        distanceRatio = distanceRatio2;
                        remove = i;
                        kTemp = k;
                        aLen = totalLength1 / (curTotalLength / resultPointList.Count);
                        bLen = totalLength2 / (curTotalLength / resultPointList.Count);
                        degree1 = degreeTemp;
                        degree2 = arcDegree;
                        degree = aLen2;
                        degree3 = bLen2;
                    }
                }
                int tempPointsCount = resultPointList.Count;

                // Removal rules in order: a ratio below 0.11 with more than 4 corners; below 0.09
                // with exactly 4; a chord distance under 10 with more than 3; a ratio below 0.15
                // with 4 corners when the corner is arc-like and its chord angle exceeds 140°; or
                // a normalised arc below 0.2 (4 corners) or 0.3 (more than 4).
                if (tempPointsCount > 4 && distanceRatio < DISTANCE_THRESHOLD_RATIO_5)
                {
                    resultPointList.RemoveAt(remove);
                    iCornerList.RemoveAt(remove);
                }
                else if (tempPointsCount == 4 && distanceRatio < DISTANCE_THRESHOLD_RATIO)
                {
                    resultPointList.RemoveAt(remove);
                    iCornerList.RemoveAt(remove);
                }
                else if (tempPointsCount > 3 && threshold < DISTANCE_THRESHOLD_MIN)
                {
                    resultPointList.RemoveAt(remove);
                    iCornerList.RemoveAt(remove);
                }
                else if (tempPointsCount == 4 && distanceRatio < 0.15 && kTemp > 0.8 && degree2 > 140)
                {
                    resultPointList.RemoveAt(remove);
                    iCornerList.RemoveAt(remove);
                }
                else if (tempPointsCount == 4 && (degree < 0.2 || degree3 < 0.2))
                {
                    resultPointList.RemoveAt(remove);
                    iCornerList.RemoveAt(remove);
                }
                else if (tempPointsCount > 4 && (degree < 0.3 || degree3 < 0.3))
                {
                    resultPointList.RemoveAt(remove);
                    iCornerList.RemoveAt(remove);
                }
                else
                {
                    break;
                }
            }

            // The output k counts the corners scored above 0.8 in the last pass, meaning the
            // arc-like corners; infinite scores count too.
            k = degreeList.Where(p => p > 0.8).Count();

            // The corner list is rotated so that the corner nearest the stroke's first point comes
            // first, keeping the drawing order.
            Point p1 = points[0];
            int index = 0;
            double dis1 = double.MaxValue;
            for (int i = 0; i < resultPointList.Count; i++)
            {
                double dis_ = (resultPointList[i] - p1).Length;
                if (dis_ < dis1)
                {
                    dis1 = dis_;
                    index = i;
                }
            }

            List<Point> result = new List<Point>();
            if (index != 0)
            {
                List<Point> resultGroup1 = resultPointList.GetRange(0, index);
                List<Point> resultGroup2 = resultPointList.GetRange(index, resultPointList.Count - index);
                result.AddRange(resultGroup2);
                result.AddRange(resultGroup1);
            }
            else
            {
                result = resultPointList;
            }

            return result.ToArray();
        }

        /// <summary>
        /// 获取点到线段距离 叉积法求平行四边形面积 然后除以底
        /// </summary>
        /// <param name="p0">点坐标</param>
        /// <param name="p1">线段起点</param>
        /// <param name="p2">线段终点</param>
        /// <returns></returns>
        private double GetDistanceFromPointToLineV2(Point p0, Point p1, Point p2)
        {
            // Returns the distance from p0 to the infinite line through p1 and p2: the
            // parallelogram area over the base length. Example: p0(0,5), p1(-10,0), p2(10,0) give
            // |100| / 20 = 5. If p1 and p2 coincide, the result is the distance to p1.
            Vector ab = p1 - p2;
            Vector ac = p1 - p0;
            Vector ad = p2 - p0;
            double distanceResult = 0;
            if (ab.Length == 0)
            {
                distanceResult = ac.Length;
            }
            else
            {
                distanceResult = Math.Abs(Vector.CrossProduct(ac, ad)) / ab.Length;
            }
            return distanceResult;
        }
        /// <summary>
        /// 凸包算法
        /// </summary>
        /// <param name="points">图形的全部点集</param>
        /// <returns></returns>
        private Point[] ConvexHull(Point[] points)
        {
            // Graham scan. hull_points keeps a copy of the input, which is returned unchanged when
            // fewer than two other points exist and whose first point fixes the rotation of the
            // result.
            Point[] vSet = points; //顶点集合
            Point[] hull_points = new Point[vSet.Length];//缓存 最后数据返回
            Array.Copy(vSet, hull_points, vSet.Length);

            // The pivot is the point with the smallest Y (ties broken by smallest X), so every
            // other point has Y ≥ the pivot's and its polar angle lies in [0°, 180°].
            int n = this.GetBottomPoint(vSet);
            Point p0 = vSet[n];
            List<Point> pSet_ = vSet.ToList();
            pSet_.RemoveAt(n);
            vSet = pSet_.ToArray();
            Point[] set1 = this.SortByPolarAngleCos(vSet, p0);
            if (set1.Length < 2)
            {
                return hull_points;
            }

            // The stack is seeded with the pivot and the first two points in angle order.
            List<Point> retList = new List<Point> { p0, set1[0], set1[1] };

            for (int i = 2; i < set1.Length; ++i)
            {
                var a = retList.ElementAt(retList.Count - 1);
                var b = retList.ElementAt(retList.Count - 2);
                Vector ab = set1[i] - b;
                Vector ac = a - b;
                // m is the cross product of (candidate - b) and (top - b). While it is ≥ 0 the top
                // point is popped, so points on a straight run are dropped and only strict turns
                // stay on the hull.
                double m = Vector.CrossProduct(ab, ac);

                while (m >= 0 && retList.Count >= 3)
                {
                    retList.RemoveAt(retList.Count - 1);
                    a = retList.ElementAt(retList.Count - 1);
                    b = retList.ElementAt(retList.Count - 2);
                    ab = set1[i] - b;
                    ac = a - b;
                    m = Vector.CrossProduct(ab, ac);
                }

                retList.Add(set1[i]);
            }
            //排同坐标
            Point pf = hull_points[0];
            int nearestIndex = 0;
            double dis = double.MaxValue;
            for (int i = 0; i < retList.Count; i++)
            {
                double dis_ = (retList[i] - pf).Length;
                if (dis_ < dis)
                {
                    dis = dis_;
                    nearestIndex = i;
                }
            }
            List<Point> resultBack = new List<Point>();

            if (nearestIndex != 0)
            {
                List<Point> pfGroup1 = retList.GetRange(0, nearestIndex);
                List<Point> pfGroup2 = retList.GetRange(nearestIndex, retList.Count - nearestIndex);
                resultBack.AddRange(pfGroup2);
                resultBack.AddRange(pfGroup1);
            }
            else
            {
                resultBack = retList;
            }

            return resultBack.ToArray();
        }

        /// <summary>
        /// 返回极坐标角度的余弦值，降序排列
        /// </summary>
        /// <param name="list">原始点集</param>
        /// <param name="pc">基点</param>
        /// <returns></returns>
        private Point[] SortByPolarAngleCos(Point[] list, Point pc)
        {
            // Sorts points by the cosine of their angle from pc, largest first. Within [0°, 180°]
            // this orders them by increasing angle. A point equal to pc gets cosine 1.0 and sorts
            // first.
            List<double> cosSet = new List<double>();
            List<int> indexSet = new List<int>();
            List<double> lenSet = new List<double>();
            for (int i = 0; i < list.Length; i++)
            {
                indexSet.Add(i);
                Vector vector = list[i] - pc;
                double tempLen = vector.Length;
                lenSet.Add(tempLen);
                if (tempLen == 0)
                {
                    cosSet.Add(1.0);
                }
                else
                {
                    cosSet.Add(vector.X / tempLen);
                }
            }

            // Insertion sort over three parallel lists (cosine, original index, length). Equal
            // cosines put the farther point first.
            for (int i = 0; i < list.Length - 1; i++)
            {
                int j = i + 1;
                while (j > 0)
                {
                    if (cosSet[j] > cosSet[j - 1] || (cosSet[j] == cosSet[j - 1] && lenSet[j] > lenSet[j - 1]))
                    {
                        //按顺序遍历，如果该元素(值设为x)不比它的上一个元素(值设为y)小，则交换
                        double tempVal_cos = cosSet[j];
                        int tempVal_index = indexSet[j];
                        double tempLen = lenSet[j];
                        cosSet[j] = cosSet[j - 1];
                        indexSet[j] = indexSet[j - 1];
                        lenSet[j] = lenSet[j - 1];
                        cosSet[j - 1] = tempVal_cos;
                        indexSet[j - 1] = tempVal_index;
                        lenSet[j - 1] = tempLen;
                        j--;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            List<Point> descCosPoints = new List<Point>();
            foreach (var item in indexSet)
            {
                descCosPoints.Add(list[item]);
            }
            return descCosPoints.ToArray();
        }

        /// <summary>
        /// 得到Y值最小的点（Y相同时取X最小）
        /// </summary>
        /// <param name="list"> 点集 </param>
        /// <returns></returns>
        private int GetBottomPoint(Point[] list)
        {
            int index = 0;
            for (int i = 0; i < list.Length; i++)
            {
                // Smallest Y wins, and on equal Y the smaller X wins; the first such point found
                // is kept.
                if (list[i].Y < list[index].Y || (list[i].Y == list[index].Y && list[i].X < list[index].X))
                {
                    index = i;
                }
            }

            return index;
        }

        private bool LeastSquaresFit(Point[] points, ref Point center, ref double radiusX, ref double radiusY, ref double angle, ref Point pointA, ref Point pointB)
        {
            Console.WriteLine("最小二乘法拟合成圆");
            // At least three points are needed for the circle fit, so fewer returns false and
            // CheckGeometryV2 moves on to the polygon test.
            if (points.Length < 3)
            {
                return false;
            }

            double a = 0;
            double b = 0;
            double c = 0;
            double d = 0;
            double e = 0;
            double k = 0;
            double m = 0;
            double n = 0;
            double p = 0;
            double r = 0;
            double s = 0;
            double x = 0;
            int nCount = points.Length;
            for (int i = 0; i < nCount; i++)
            {
                // Running sums: d = Σx, e = Σy, k = Σx², m = Σy², n = Σx³, p = Σy³, r = Σxy, s =
                // Σxy², x = Σx²y.
                double y = points[i].X;
                double z = points[i].Y;
                double temp1 = y * y;
                double temp2 = z * z;
                d += y;
                e += z;
                k += temp1;
                m += temp2;
                n += temp1 * y;
                p += temp2 * z;
                r += y * z;
                s += y * temp2;
                x += temp1 * z;
            }

            // Solves x² + y² + aa·x + bb·y + cc = 0 by least squares. The center is (-aa/2, -bb/2)
            // and the radius c is sqrt(aa² + bb² - 4cc)/2; a negative value under the root gives
            // NaN, which the caller's radius checks reject.
            double x1 = nCount * k - d * d;
            double y1 = nCount * r - d * e;
            double x2y2 = nCount * n + nCount * s - (k + m) * d;
            double y2 = nCount * m - e * e;
            double x1y2 = nCount * x + nCount * p - (k + m) * e;
            double aa = (x1y2 * y1 - x2y2 * y2) / (x1 * y2 - y1 * y1);
            double bb = (x1y2 * x1 - x2y2 * y1) / (y1 * y1 - y2 * x1);
            double cc = -(aa * d + bb * e + k + m) / (nCount);
            a = aa / -2;
            b = bb / -2;
            c = Math.Sqrt(aa * aa + bb * bb - 4 * cc) / 2;
            double maxRadius = 0;
            bool isAChoose = false;
            double minRadius = 9999;
            angle = 0;
            center = new Point(a, b);
            Point pointftemp = new Point();
            double perg = 0;
            double peri = 0;
            double peta = 0;
            // FitEllipse replaces center with the segment-weighted estimate and sets pointB to the
            // nearest point; the loop below measures radii from that center.
            this.FitEllipse(points, ref center, ref perg, ref peri, ref peta, ref pointftemp, ref pointB);
            Vector vecor = new Vector(1, 0);
            // The farthest point gives maxRadius, pointA and the angle. Because of the else, a
            // point is tested for minRadius only when it is not a new maximum.
            for (int i = 0; i < nCount; i++)
            {
                Vector vectorTemp = points[i] - center;
                double distance = vectorTemp.Length;
                if (distance > maxRadius)
                {
                    maxRadius = distance;
                    isAChoose = points[i].X - a > points[i].Y - b;
                    angle = Vector.AngleBetween(vectorTemp, vecor);
                    pointA = points[i];
                }
                else if (distance < minRadius)
                {
                    minRadius = distance;
                    pointB = points[i];
                }
            }

            var totalDis = (points[nCount - 1] - points[0]).Length;

            // Example: max 55 and min 50 give a ratio of 1.1, inside (0.7, 1.3), so both radii
            // become the fitted circle radius c. Otherwise the max and min distances become the
            // radii.
            double rate = maxRadius / minRadius;
            if (rate < 1.3 && rate > 0.7)
            {
                radiusX = radiusY = c;
                pointA = pointB;
            }
            else
            {
                // isAChoose compares the farthest point's X offset with its Y offset from the
                // least-squares center, and that decides whether the longer radius goes to X or to
                // Y.
                if (isAChoose)
                {
                    radiusX = maxRadius;
                    radiusY = minRadius;
                }
                else
                {
                    radiusX = minRadius;
                    radiusY = maxRadius;
                }
            }

            return true;
        }

        public bool move = false;
    }

}
