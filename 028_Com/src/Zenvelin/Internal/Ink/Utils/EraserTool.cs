/*
 * Removes the part of an ink stroke that falls inside an eraser's swept area and returns the
 * surviving pieces as separate stylus point collections. The static SubPointForArea lazily creates
 * one shared instance, runs the instance method, and copies that instance's change flag into its
 * out parameter. The instance method walks the stroke segment by segment. For each segment it asks
 * TryGetCrossPointAllType for entry and exit points against either a rectangle sweep or a
 * circle-and-parallelogram sweep. It cuts the stroke at those points, giving the new end points
 * linearly interpolated pressure, keeps cut-off heads of two or more points and continues on the
 * remaining tail.
 */
using log4net;
using Com.Zenvelin.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Zenvelin.Internal.Ink.Utils
{
    public class EraserTool
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created on the first static call and reused afterwards; its bChangeFlag carries the
        /// result back to the static caller.
        /// </summary>
        private static EraserTool instance = null;
        /// <summary>
        /// Set true when any point or segment of the stroke lay inside the eraser; reset at the
        /// start of each instance run.
        /// </summary>
        private bool bChangeFlag = false;
        public bool BChangeFlag
        {
            get { return bChangeFlag; }
            private set { bChangeFlag = value; }
        }

        public EraserTool()
        { }
        public static List<StylusPointCollection> SubPointForArea(StylusPointCollection point_list, Com.Zenvelin.Internal.EraserInfo eraserInfo, out bool bChangeFlag)
        {
            bChangeFlag = false;
            if (instance == null)
            {
                instance = new EraserTool();
            }
            // The instance overload resets and sets the shared flag, which is read back straight
            // after the call.
            List<StylusPointCollection> ret = instance.SubPointForArea(point_list, eraserInfo);
            bChangeFlag = instance.BChangeFlag;
            return ret;
        }

        private List<StylusPointCollection> SubPointForArea(StylusPointCollection point_list, Com.Zenvelin.Internal.EraserInfo eraserInfo)
        {
            bChangeFlag = false;
            List<StylusPointCollection> ret = new List<StylusPointCollection>();
            // Null or empty strokes give an empty list with the flag left false.
            if (point_list == null || point_list.Count < 1)
            {
                return ret;
            }
            try
            {
                StylusPointCollection spc = point_list;
                // A one-point stroke survives only if its point lies outside the eraser geometry;
                // otherwise nothing is returned and the stroke counts as changed.
                if (spc.Count < 2)//点笔迹判断
                {
                    if (!eraserInfo.GetGeometry().FillContains(spc[0].ToPoint()))
                    {
                        ret.Add(spc);
                    }
                    else
                    { bChangeFlag = true; }

                    return ret;
                }

                // i advances only when a segment misses the eraser; after a cut, spc is replaced
                // by the tail and i restarts at 0. For A,B,C,D where B-C enters the eraser at X
                // and leaves at Y, the head [A,B,X] is stored and the walk resumes from Y.
                for (int i = 0; i < spc.Count - 1; )
                {
                    StylusPoint p1 = spc[i];
                    StylusPoint p2 = spc[i + 1];
                    Point? cross1, cross2;
                    // The cross-point methods order their results so cross1 is never farther from
                    // p1 than cross2.
                    if (TryGetCrossPointAllType(p1.ToPoint(), p2.ToPoint(), eraserInfo, out cross1, out cross2))
                    {
                        Point intersRt1 = cross1.Value;
                        Point intersRt2 = cross2.Value;
                        double len = (p1.ToPoint() - p2.ToPoint()).Length;
                        // Pressure is interpolated linearly by distance from p1: with pressures
                        // 0.8 and 0.4 over a length of 10, a crossing 2.5 from p1 gets 0.8 - 0.4 /
                        // 10 * 2.5 = 0.7.
                        double t = p1.PressureFactor - p2.PressureFactor;
                        StylusPointCollection spc1 = (StylusPointCollection)spc.SubList(0, i + 1);
                        spc = (StylusPointCollection)spc.SubList(i + 1, -1);
                        // The entry crossing is appended to the head unless CompareToPoint matches
                        // it to p1, so the end point is not repeated.
                        if (!PointUtil.CompareToPoint(intersRt1, p1.ToPoint()))
                        {
                            double len1 = (intersRt1 - p1.ToPoint()).Length;
                            double p = p1.PressureFactor - t / len * len1;
                            // StylusPoint is a struct, so this is a copy of p1 that keeps its
                            // other values while only position and pressure change.
                            StylusPoint polygonPoint = p1;
                            polygonPoint.X = intersRt1.X;
                            polygonPoint.Y = intersRt1.Y;
                            polygonPoint.PressureFactor = (float)p;
                            spc1.Add(polygonPoint);
                        }
                        i = 0;
                        if (!PointUtil.CompareToPoint(intersRt2, p2.ToPoint()))
                        {
                            // The exit crossing is also measured from p1 to stay on the same
                            // linear scale: 7.5 from p1 in the example above gives 0.5.
                            double len1 = (intersRt2 - p1.ToPoint()).Length;
                            double p = p1.PressureFactor - t / len * len1;
                            StylusPoint polygonPoint2 = p2;
                            polygonPoint2.X = intersRt2.X;
                            polygonPoint2.Y = intersRt2.Y;
                            polygonPoint2.PressureFactor = (float)p;
                            // Placing the exit crossing at index 0 makes it the start of the tail,
                            // which the restarted walk tests first.
                            spc.Insert(0, polygonPoint2);
                        }

                        // A one-point head cannot draw a segment and is dropped, though the stroke
                        // is still marked changed.
                        if (spc1.Count > 1)
                        {
                            ret.Add(spc1);
                        }
                        bChangeFlag = true;
                    }
                    else
                    {
                        i++;
                    }
                }//for (int i = 0; i < spc.Count - 1; )
                // The tail left after the last cut, or the whole stroke if nothing crossed, is
                // kept when it has two or more points.
                if (spc.Count > 1)
                {
                    ret.Add(spc);
                }
            }
            catch (Exception ex)
            {
                // On an exception the pieces gathered so far are returned and the current tail is
                // lost.
                log.Error("SubPointForArea", ex);
            }

            return ret;
        }

        /// <summary>
        /// 获取线段与矩型的交点
        /// </summary>
        /// <param name="l1"></param>
        /// <param name="l2"></param>
        /// <param name="eraserInfo"></param>
        /// <returns></returns>
        private bool TryGetCrossPoint(Point l1, Point l2, Com.Zenvelin.Internal.EraserInfo eraserInfo, out Point? dst1, out Point? dst2)
        {
            dst1 = null;
            dst2 = null;
            bool hasJoin = false;
            try
            {
                // Rectangle eraser: one rectangle around the start point, one around the end
                // point, and a quadrilateral joining them.
                Point[] points = GetRectanglePoints(eraserInfo._bgnPoint, eraserInfo._width, eraserInfo._height);
                Parallelogram rect1 = new Parallelogram { TopLeft = points[0], TopRight = points[1], BottomRight = points[2], BottomLeft = points[3] };

                points = GetRectanglePoints(eraserInfo._endPoint, eraserInfo._width, eraserInfo._height);
                Parallelogram rect2 = new Parallelogram { TopLeft = points[0], TopRight = points[1], BottomRight = points[2], BottomLeft = points[3] };

                Vector derectVec = eraserInfo.derectVec;
                Parallelogram rect3;
                #region
                // When derectVec's X and Y share a sign, the TopRight and BottomLeft corners are
                // joined, otherwise TopLeft and BottomRight, so the bridge spans the corners lying
                // across the direction of motion.
                if (derectVec.X * derectVec.Y > 0)
                {
                    rect3 = new Parallelogram
                    {
                        TopLeft = rect1.TopRight,
                        BottomLeft = rect1.BottomLeft,
                        TopRight = rect2.TopRight,
                        BottomRight = rect2.BottomLeft
                    };
                }
                else
                {
                    rect3 = new Parallelogram
                    {
                        TopLeft = rect1.TopLeft,
                        BottomLeft = rect1.BottomRight,
                        TopRight = rect2.TopLeft,
                        BottomRight = rect2.BottomRight
                    };
                }
                #endregion

                // Shapes are tried in order, and the first whose Ret is 2 supplies both crossings
                // directly; a Ret above 0 only marks a join, and those crossings are combined
                // below.
                CrossPoint crossRect1 = PointUtil.GetCrossPoint(l1, l2, rect1);
                hasJoin = hasJoin || crossRect1.Ret > 0;
                if (crossRect1.Ret == 2)
                {
                    dst1 = crossRect1.Dst;
                    dst2 = crossRect1.Dst2;
                    return true;
                }

                CrossPoint crossRect2 = PointUtil.GetCrossPoint(l1, l2, rect2);
                hasJoin = hasJoin || crossRect2.Ret > 0;
                if (crossRect2.Ret == 2)
                {
                    dst1 = crossRect2.Dst;
                    dst2 = crossRect2.Dst2;
                    return true;
                }

                CrossPoint crossRect3 = PointUtil.GetCrossPoint(l1, l2, rect3);
                hasJoin = hasJoin || crossRect3.Ret > 0;
                if (crossRect3.Ret == 2)
                {
                    dst1 = crossRect3.Dst;
                    dst2 = crossRect3.Dst2;
                    return true;
                }
                // With only partial joins, dst1 is the candidate nearest l1 and dst2 the one
                // nearest l2; the result is true only when they differ, since equal points would
                // cut nothing.
                if (hasJoin)
                {
                    dst1 = GetMinDistancePoint(l1,
                        crossRect1.Dst,
                        crossRect1.Dst2,
                        crossRect2.Dst,
                        crossRect2.Dst2,
                        crossRect3.Dst,
                        crossRect3.Dst2).Value;
                    dst2 = GetMinDistancePoint(l2,
                        crossRect1.Dst,
                        crossRect1.Dst2,
                        crossRect2.Dst,
                        crossRect2.Dst2,
                        crossRect3.Dst,
                        crossRect3.Dst2).Value;
                }

                return hasJoin && !PointUtil.CompareToPoint(dst1.Value, dst2.Value);
            }
            finally
            {
                // This runs on every exit, including the early returns, and swaps the out values
                // so dst1 is never farther from l1; the caller sees the swap because out
                // parameters refer to its variables.
                if (dst1 != null && dst2 != null)
                {
                    if (PointUtil.Distance(l1, dst2.Value) < PointUtil.Distance(l1, dst1.Value))
                    {
                        Point? tmp = dst1;
                        dst1 = dst2;
                        dst2 = tmp;
                    }
                }
            }
        }
        /// <summary>
        ///　获取矩型的四个顶点坐标
        /// </summary>
        /// <param name="point"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
         private Point[] GetRectanglePoints(Point point, double width, double height)
        {
            // A null result makes the caller's points[0] throw; the exception reaches
            // SubPointForArea's catch.
            if (width < 0 || height < 0)
            {
                return null;
            }
            double tmpH = height;
            double tmpW = width;
            // width and height act as half-extents: centre (10,10) with 2 and 1 gives (8,9),
            // (12,9), (12,11), (8,11) in top-left, top-right, bottom-right, bottom-left order.
            Point[] rt = new Point[] { point + new Vector(-tmpW, -tmpH),
                                        point + new Vector(tmpW,-tmpH),
                                        point+ new Vector(tmpW,tmpH),
                                        point + new Vector(-tmpW,tmpH)
                                      };
            return rt;
        }

        /// <summary>
        /// 获取点集中离点最近的点
        /// </summary>
        /// <param name="point">比较的点</param>
        /// <param name="Objs">坐标集</param>
        /// <returns></returns>
        private Point? GetMinDistancePoint(Point point, params Point?[] Objs)
        {
            Point? ret = null;
            Double distance = 999999;
            foreach (var itm in Objs)
            {
                // Null candidates and candidates equal to default(Point), that is (0,0), are
                // skipped; if all are skipped, null is returned and the callers' .Value throws.
                if (itm == null || itm.Value == default(Point))
                {
                    continue;
                }
                // The first usable candidate sets the distance, so the starting 999999 never
                // limits the result; ties keep the earlier candidate.
                if (ret == null)
                {
                    ret = itm;
                    distance = PointUtil.Distance(point, itm.Value);
                }
                else if (distance > PointUtil.Distance(point, itm.Value))
                {
                    distance = PointUtil.Distance(point, itm.Value);
                    ret = itm;
                }
            }
            return ret;
        }

        /// <summary>
        /// 获取线段与椭圆形的交点
        /// </summary>
        /// <param name="l1"></param>
        /// <param name="l2"></param>
        /// <param name="eraserInfo"></param>
        /// <returns></returns>
        private bool TryGetCrossPoint2(Point l1, Point l2, Com.Zenvelin.Internal.EraserInfo eraserInfo, out Point? dst1, out Point? dst2)
        {
            dst1 = null;
            dst2 = null;
            bool hasJoin = false;
            try
            {
                // Other eraser types: circles of radius _width at the start and endwidth at the
                // end, joined by the parallelogram EraserInfo supplies, checked in the same order
                // as the rectangle version.
                Ellipse bgnellipse = new Ellipse { Center = eraserInfo._bgnPoint, Radius = eraserInfo._width };
                Ellipse endElipse = new Ellipse { Center = eraserInfo._endPoint, Radius = eraserInfo.endwidth };

                Parallelogram rect3 = eraserInfo.GetParallelogram();

                CrossPoint crossBgn = PointUtil.GetCrossPoint(l1, l2, bgnellipse);
                hasJoin = hasJoin || crossBgn.Ret > 0;
                if (crossBgn.Ret == 2)
                {
                    dst1 = crossBgn.Dst;
                    dst2 = crossBgn.Dst2;
                    return true;
                }

                CrossPoint crossEnd = PointUtil.GetCrossPoint(l1, l2, endElipse);
                hasJoin = hasJoin || crossEnd.Ret > 0;
                if (crossEnd.Ret == 2)
                {
                    dst1 = crossEnd.Dst;
                    dst2 = crossEnd.Dst2;
                    return true;
                }

                CrossPoint crossRect = PointUtil.GetCrossPoint(l1, l2, rect3);
                hasJoin = hasJoin || crossRect.Ret > 0;
                if (crossRect.Ret == 2)
                {
                    dst1 = crossRect.Dst;
                    dst2 = crossRect.Dst2;
                    return true;
                }
                if (hasJoin)
                {
                    dst1 = GetMinDistancePoint(l1,
                        crossBgn.Dst,
                        crossBgn.Dst2,
                        crossEnd.Dst,
                        crossEnd.Dst2,
                        crossRect.Dst,
                        crossRect.Dst2).Value;
                    dst2 = GetMinDistancePoint(l2,
                        crossBgn.Dst,
                        crossBgn.Dst2,
                        crossEnd.Dst,
                        crossEnd.Dst2,
                        crossRect.Dst,
                        crossRect.Dst2).Value;
                }

                return hasJoin && !PointUtil.CompareToPoint(dst1.Value, dst2.Value);
            }
            catch (Exception ex)
            {
                // Here exceptions are logged, and the result is true only if a join was found and
                // both out points were already set.
                log.Error("TryGetCrossPoint2", ex);
                if (dst1 == null || dst2 == null)
                {
                    hasJoin = false;
                }
                return hasJoin;
            }
            finally
            {
                if (dst1 != null && dst2 != null)
                {
                    if (PointUtil.Distance(l1, dst2.Value) < PointUtil.Distance(l1, dst1.Value))
                    {
                        Point? tmp = dst1;
                        dst1 = dst2;
                        dst2 = tmp;
                    }
                }
            }
        }

        /// <summary>
        /// 按擦子类型判断擦子区域与线段是否有交点
        /// </summary>
        /// <param name="l1"></param>
        /// <param name="l2"></param>
        /// <param name="eraserInfo"></param>
        /// <param name="dst1"></param>
        /// <param name="dst2"></param>
        /// <returns></returns>
        private bool TryGetCrossPointAllType(Point l1, Point l2, Com.Zenvelin.Internal.EraserInfo eraserInfo, out Point? dst1, out Point? dst2)
        {
            // Rectangle erasers use the rectangle sweep; every other type goes to the circle-based
            // check.
            if (eraserInfo._eraserType == Com.Zenvelin.Internal.EraserType.Rectangle)
            {
                return TryGetCrossPoint(l1, l2, eraserInfo, out dst1, out dst2);
            }
            return TryGetCrossPoint2(l1, l2, eraserInfo, out dst1, out dst2);
        }
    }

}
