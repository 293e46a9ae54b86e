/*
 * Tracks several simultaneous touch traces and sorts their combined motion into Move, Zoom, Rotate
 * or None, filling one shared result with key points and per-event deltas. Points enter through
 * SetGestureRecognition, which feeds each one to Input on a single static instance, so traces and
 * previous-delta state persist across calls. A finger's first point only registers its trace
 * through InitTrace. Later points update the raw and resampled paths, speeds, turn masks and the
 * picked fast, slow, far and partner fingers, then choose a mode. CreateParams fills GestureDelta
 * for that mode, and an Up point does this once more before DeleteTrace drops the finger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Zenvelin.Internal.Ink.Utils
{
    /// <summary>
    /// 多手指触控识别
    /// </summary>
    public class GestureRecognition
    {
		#region private filed
		/// <summary>
		/// Touch ids currently tracked; whether an id is here decides if Input starts a new trace
		/// or extends one.
		/// </summary>
		private List<int> touchIdList;

        /// <summary>
        /// Every point ever passed to Input, from all fingers; only its count is read, to detect
        /// the very first point.
        /// </summary>
        private List<Point> pTotalList;
        /// <summary>
        /// Raw points per touch id. InitTrace stores the same list object here and in
        /// resamplePListList, so appends through either key show up in both.
        /// </summary>
        private Dictionary<int, List<Point>> pListList;
        /// <summary>
        /// Timestamps per touch id, appended in step with pListList so both lists share indices.
        /// </summary>
        private Dictionary<int, List<int>> timeListList;
        /// <summary>
        /// Latest speed per touch id, taken over a sliding window of up to 20 raw points.
        /// </summary>
        private Dictionary<int, double> speedList;
        /// <summary>
        /// Fingers picked on the latest Input call; CreateParams and ZoomOrRotate use these ids to
        /// index the per-finger dictionaries.
        /// </summary>
        private int fastestId = 0;
        private int slowestId = 0;
        private int farthestId = 0;
        private int farFarthestId = 0;
        private Dictionary<int, bool> isMoveList;
        private Dictionary<int, List<Point>> resamplePListList;
        /// <summary>
        /// Spacing for AppendResamplePoints: a gap longer than this is split into steps of this
        /// length.
        /// </summary>
        private const double d = 10;
        /// <summary>
        /// Center of the latest resampled points at the previous GetMoveParams call; null until the
        /// first Move delta.
        /// </summary>
        private Point? prevMovePoint = null;
        /// <summary>
        /// Distance between the far finger and its partner at the previous GetZoomParams call; zero
        /// means there is no baseline yet.
        /// </summary>
        private double lengthPrev = 0;
        private Dictionary<int, double> totalLengthList;
        /// <summary>
        /// Per-id anchor positions that CalEachOtherDistances reads in Center mode.
        /// </summary>
        private Dictionary<int, Point> centerPList;
        /// <summary>
        /// Step vectors between consecutive resampled points per id, seeded with a zero vector by
        /// InitTrace; the last entry is what each new step is compared against.
        /// </summary>
        private Dictionary<int, List<Vector>> vectorListList;
        /// <summary>
        /// Vector from the rotation center to the fast finger at the previous GetRotateParams call;
        /// nothing in this class clears it, so it carries over between gestures.
        /// </summary>
        private Vector? vectorPrev = null;
        private DistanceMode distanceMode = DistanceMode.Center;
        /// <summary>
        /// Per-id turn angles in degrees between each new resampled step and the step before it,
        /// stored as 0 while that id's turn mask is not positive.
        /// </summary>
        private Dictionary<int, List<double>> thetaSelfListList;
        private Dictionary<int, double> thetaSelfMeanList;
        /// <summary>
        /// Per-id turn mask: at 1, turn angles count. A sharp turn sets it negative, and each batch
        /// of new resampled points raises every mask by one until it is back at 1.
        /// </summary>
        private Dictionary<int, int> turnPointMaskList;
        private Dictionary<int, bool> sameDeflectionSelfList;
        /// <summary>
        /// 曲率
        /// </summary>
        private Dictionary<int, double> curvatureList;
        /// <summary>
        /// The one result object, returned on every call and updated in place, so callers always
        /// receive the same reference.
        /// </summary>
        private GestureRecognize result;
        #endregion

        #region constructor
        public GestureRecognition()
        {
            this.touchIdList = new List<int>();
            this.pTotalList = new List<Point>();
            this.pListList = new Dictionary<int, List<Point>>();
            this.timeListList = new Dictionary<int, List<int>>();
            this.speedList = new Dictionary<int, double>();
            this.isMoveList = new Dictionary<int, bool>();
            this.resamplePListList = new Dictionary<int, List<Point>>();
            centerPList = new Dictionary<int, Point>();
            totalLengthList = new Dictionary<int, double>();
            vectorListList = new Dictionary<int, List<Vector>>();
            thetaSelfListList = new Dictionary<int, List<double>>();
            thetaSelfMeanList = new Dictionary<int, double>();
            turnPointMaskList = new Dictionary<int, int>();
            sameDeflectionSelfList = new Dictionary<int, bool>();
            curvatureList = new Dictionary<int, double>();
            result = new GestureRecognize();
        }
        #endregion
        #region public methods
        /// <summary>
        /// Shared instance created on first use; all callers of SetGestureRecognition feed the same
        /// traces and the same previous-delta state.
        /// </summary>
        private static GestureRecognition instance;

        /// <summary>
        /// 把一组触点依次送入全局的手势识别，返回最后的识别结果
        /// </summary>
        public static GestureRecognize SetGestureRecognition(List<TouchPositionInfo> touchPositions)
        {
            if (instance == null)
            {
                instance = new GestureRecognition();
            }
            // With an empty list the current result is returned untouched.
            GestureRecognize ret = instance.result;
            foreach (var touch in touchPositions)
            {
                // Input always returns the same result object, so after the loop it reflects every
                // point in order.
                ret = instance.Input(touch.TouchId, touch.Timestamp, touch.Point, touch.PointState);
            }
            return ret;
        }
        #endregion
        #region private methods
        /// <summary>
        /// Processes one touch point and returns the shared result. A trace must already exist from
        /// an earlier point with this id before its points update speeds and modes. An Up point
        /// ends the trace, but only after a final CreateParams.
        /// </summary>
        private GestureRecognize Input(int id, int timestamp, Point point, PointState pointState)
        {
            var pointData = new TouchPointData(id, timestamp, point, pointState);
            pTotalList.Add(point);
            // Only the first point ever seen sets all four key points; DeleteTrace does not clear
            // pTotalList, so this runs once per instance.
            if (pTotalList.Count == 1)
            {
                result.FarthestPoint = point;
                result.SlowestPoint = point;
                result.FastestPoint = point;
                result.FarFarthestPoint = point;
            }
            // A new id's first point only creates its trace; the result comes back unchanged, with
            // no mode or delta computed for it.
            if (!touchIdList.Contains(id))
            {
                InitTrace(pointData);
                return result;
            }

            // Number of tracked fingers including this one, counted before any trace is removed.
            int pointNum = this.pListList.Count;
            var pList = pListList[id];
            pList.Add(point);
            timeListList[id].Add(timestamp);
            // The speed window is the latest up to 20 raw points and their matching timestamps.
            // Example: a GetCureTotalLength of 40 over a timestamp span of 200 gives 0.2, above
            // the 0.08 move threshold.
            double totalLength = AlgorithmUtil.GetCureTotalLength(pList.Skip(Math.Max(pList.Count - 20, 0)).ToArray());
            int totalTime = timeListList[id][timeListList[id].Count - 1] - timeListList[id][Math.Max(timeListList[id].Count - 20, 0)];
            // Equal first and last timestamps would divide by zero, so the speed is taken as 0.
            if (totalTime == 0)
            {
                speedList[id] = 0;
            }
            else
            {
                double speed = totalLength / totalTime;
                speedList[id] = speed;
            }
            if (speedList[id] < 0.08)
            {
                isMoveList[id] = false;
            }
            else
            {
                isMoveList[id] = true;
            }
            // Ascending by speed; fingers with equal speed keep their order in speedList.
            var speedListList = speedList.OrderBy(x => x.Value).ToArray();
            fastestId = speedListList.Last().Key;
            // With more than two fingers, slowestId is the last finger in ascending speed order
            // seen before the first one with more than 5 raw points. If the slowest finger already
            // has more than 5, slowestId stays the slowest finger.
            slowestId = speedListList[0].Key;
            if (pointNum > 2)
            {
                foreach (var item in speedListList)
                {
                    if (pListList[item.Key].Count > 5)
                    {
                        break;
                    }
                    slowestId = item.Key;
                }
            }
            else
            {
                slowestId = speedListList[0].Key;
            }
            var fastestP = pListList[fastestId].LastOrDefault();
            var slowestP = pListList[slowestId].LastOrDefault();
            result.FastestPoint = fastestP;
            result.SlowestPoint = slowestP;

            // Distances between every pair of fingers, using distanceMode, which is Center.
            var eachOtherDistances = CalEachOtherDistances(id, distanceMode);
            if (pointNum == 1)
            {
                farthestId = id;
                farFarthestId = id;
            }
            else if (pointNum == 2)
            {
                // With two fingers, the slower one is treated as the far finger and the faster one
                // as its partner.
                farthestId = slowestId;
                farFarthestId = fastestId;
            }
            else
            {
                // With three or more, the far finger has the largest trimmed mean distance to the
                // others, and its partner is the finger farthest from it.
                var distMeanList = GetDistMeanList(pointNum, eachOtherDistances).OrderBy(p => p.Value);
                farthestId = distMeanList.Last().Key;
                farFarthestId = eachOtherDistances[farthestId].OrderBy(p => p.Value).Last().Key;
            }
            var farthestP = resamplePListList[farthestId].LastOrDefault();
            var farFarthestP = resamplePListList[farFarthestId].LastOrDefault();
            result.FarthestPoint = farthestP;
            result.FarFarthestPoint = farFarthestP;
            // On lift, deltas are computed once more for the mode still in effect; then Mode
            // resets to None and all of this finger's data is removed.
            if (pointState == PointState.Up)
            {
                CreateParams();
                result.ResamplePoint = resamplePListList[id].LastOrDefault();
                result.Mode = Gesture.None;
                DeleteTrace(id);
                return result;
            }
            // Copy taken before appending, so its count marks where the new resampled points
            // begin.
            var prevResamplePointList = resamplePListList[id].ToList();
            var resamplePointList = AppendResamplePoints(resamplePListList[id], point);
            result.ResamplePoint = resamplePListList[id].LastOrDefault();
            if (prevResamplePointList.Count == resamplePointList.Count)
            {
                CreateParams();
                return result;
            }
            else if (prevResamplePointList.Count < resamplePointList.Count)
            {
                double theta = 0;
                // Each batch of new resampled points moves every finger's mask one step toward 1,
                // capped at 1. Example: with 2 fingers, a sharp turn sets the mask to -3, which
                // needs four batches to return to 1.
                foreach (var item in turnPointMaskList.ToList())
                {
                    int mask = turnPointMaskList[item.Key];
                    turnPointMaskList[item.Key] = Math.Min(mask + 1, 1);
                }
                // Starts one before the old count, so the first new segment is measured from the
                // last old point.
                for (int i = prevResamplePointList.Count - 1; i < resamplePointList.Count; i++)
                {
                    var p1 = resamplePointList[i - 1];
                    var p2 = resamplePointList[i];
                    var v = p2 - p1;
                    if (resamplePListList[id].Count == 1)
                    {
                        theta = 0;
                    }
                    else
                    {
                        // Signed angle in degrees between the new step and the previous one;
                        // beyond ±90 counts as a sharp turn.
                        theta = Vector.AngleBetween(v, vectorListList[id].LastOrDefault());
                        if (Math.Abs(theta) > 90)
                        {
                            // With more fingers the mask goes more negative, so the turn stays
                            // masked for more batches.
                            turnPointMaskList[id] = -1 * pointNum - 1;
                        }
                    }
                    vectorListList[id].Add(v);
                    // Gives 0 while the mask is zero or negative and 1 once it is back at 1, so
                    // angles are stored as 0 while masked.
                    double mask2 = LimitMaxMin(turnPointMaskList[id], 0, 1);
                    thetaSelfListList[id].Add(theta * mask2);

                }
            }
            if (pointNum == 1)
            {
                // speedList[id] is the only finger's speed. Below 0.05 the previous
                // Mode is kept.
                if (speedList[id] < 0.05)
                {
                }
                else
                {
                    result.Mode = Gesture.Move;
                }
            }
            else
            {
                // Speed of the far finger, which need not be the fastest finger.
                double fastSpeed = speedList[farthestId];
                double slowSpeed = speedList[slowestId];
                // If the far finger is nearly still, the previous Mode is kept.
                if (fastSpeed < 0.1)
                {
                }
                else if (slowSpeed < 0.05 && fastSpeed > 0.1)
                {
                    // One finger nearly still while the far finger moves.
                    result.Mode = ZoomOrRotate();
                }
                else
                {
                    // Both masks come from the current finger's turn mask. When that mask is not
                    // positive, both vectors become zero, AngleBetween yields 0, and the previous
                    // Mode is kept.
                    var mask = LimitMaxMin(turnPointMaskList[id], 0, 1);
                    Vector v1 = vectorListList[farthestId].LastOrDefault() * mask;
                    var mask2 = LimitMaxMin(turnPointMaskList[id], 0, 1);
                    Vector v2 = vectorListList[farFarthestId].LastOrDefault() * mask2;
                    // Signed angle in degrees between the two fingers' last steps. Any value below
                    // 70, every negative one included, reads as Move; 70 and above goes to
                    // ZoomOrRotate.
                    double theta = Vector.AngleBetween(v1, v2);

                    if (theta == 0)
                    {

                    }
                    else if (theta < 70)
                    {
                        result.Mode = Gesture.Move;
                    }
                    else
                    {
                        result.Mode = ZoomOrRotate();
                    }
                }
            }
            CreateParams();
            return result;
        }

        /// <summary>
        /// Classifies multi-finger motion by where each finger's latest resampled step points
        /// relative to a center given by GetPointsCenter. A step toward the center gives a small
        /// angle (Zoom below 20 degrees); a step across it gives a large one (Rotate above 50). The
        /// mean is signed, so opposite angles can cancel. A mean in between triggers a retry that
        /// uses the far finger's second-to-last raw point as center, and if that is still in
        /// between, the current Mode is kept.
        /// </summary>
        private Gesture ZoomOrRotate()
        {
            Gesture ret = Gesture.None;
            List<Point> ps = new List<Point>();
            foreach (var item in resamplePListList)
            {
                ps.Add(item.Value.LastOrDefault());
            }
            var center = AlgorithmUtil.GetPointsCenter(ps);
            List<double> angles = new List<double>();
            foreach (var item in resamplePListList)
            {
                if (item.Value.Count < 3)
                {
                }
                else
                {
                    // Angle at the second-to-last point between the direction to the center and
                    // the last step; fingers with fewer than 3 resampled points are skipped.
                    int n = item.Value.Count;
                    Vector v1 = center - item.Value[n - 2];
                    Vector v2 = item.Value[n - 1] - item.Value[n - 2];
                    double angle = Vector.AngleBetween(v1, v2);
                    angles.Add(angle);
                }
            }

            // If every finger was skipped this is 0/0, which is NaN; both comparisons fail, so the
            // retry branch runs.
            double meanAngle = angles.Sum() / angles.Count();
            if (meanAngle > 50)
            {
                ret = Gesture.Rotate;
            }
            else if (meanAngle < 20)
            {
                ret = Gesture.Zoom;
            }
            else
            {
                var list = pListList[farthestId];
                center = list[list.Count - 2];
                angles = new List<double>();
                foreach (var item in resamplePListList)
                {
                    if (item.Value.Count < 3)
                    {
                    }
                    else
                    {
                        int n = item.Value.Count;
                        Vector v1 = center - item.Value[n - 2];
                        Vector v2 = item.Value[n - 1] - item.Value[n - 2];
                        double angle = Vector.AngleBetween(v1, v2);
                        angles.Add(angle);
                    }
                }

                meanAngle = angles.Sum() / angles.Count();
                if (meanAngle > 50)
                {
                    ret = Gesture.Rotate;
                }
                else if (meanAngle < 20)
                {
                    ret = Gesture.Zoom;
                }
                else
                {
                    ret = result.Mode;
                }
            }
            return ret;
        }

        /// <summary>
        /// Clamps value into [max, min] with the arguments as given: called with (0, 1), it maps
        /// negatives to 0 and values above 1 to 1. A value of exactly 0 skips the lower bound and
        /// stays 0.
        /// </summary>
        private double LimitMaxMin(double value, double max, double min)
        {
            value = Math.Min(value, min);
            if (value != 0)
            {
                value = Math.Max(value, max);
            }
            return value;
        }
        /// <summary>
        /// Fills GestureDelta for the current Mode; with None, no delta is touched, so earlier
        /// values stay in the result.
        /// </summary>
        private void CreateParams()
        {
            switch (result.Mode)
            {
                case Gesture.None:
                    result.Mode = Gesture.None;
                    break;
                case Gesture.Rotate:
                    GetRotateParams();
                    break;
                case Gesture.Move:
                    GetMoveParams();
                    break;
                case Gesture.Zoom:
                    GetZoomParams();
                    break;
            }

        }
        /// <summary>
        /// Modifies and returns the list passed in. A gap to the new point longer than d becomes
        /// floor(gap/d) points spaced d apart from the last point, and any remainder shorter than a
        /// full step is dropped. Example: a 25-unit gap gives scale 0.4 and points at 10 and 20
        /// units along, and the new point itself is not added. A gap of d or less appends the point
        /// as is.
        /// </summary>
        private List<Point> AppendResamplePoints(List<Point> points, Point point)
        {
            var p1 = points.LastOrDefault();
            var p2 = point;
            double distance = AlgorithmUtil.GetCureTotalLength(new[]{
                p1,p2
            });
            if (distance > d)
            {
                double scale = d / distance;
                int pointNum = (int)(distance / d);
                for (int j = 0; j < pointNum; j++)
                {
                    double x = p1.X + (p2.X - p1.X) * scale * (j + 1);
                    double y = p1.Y + (p2.Y - p1.Y) * scale * (j + 1);
                    points.Add(new Point(x, y));
                }
            }
            else
            {
                points.Add(point);
            }
            return points;
        }

        /// <summary>
        /// Rotation delta: the signed angle in degrees through which the vector from the center of
        /// the other fingers (far finger excluded) to the fast finger has turned since the previous
        /// call. RotateCenter receives the radius from that center to the fast finger.
        /// </summary>
        private void GetRotateParams(bool init = false)
        {
            var fastest = resamplePListList[fastestId].LastOrDefault();
            List<Point> ps = new List<Point>();
            foreach (var item in resamplePListList)
            {
                if (item.Key != farthestId)
                {
                    ps.Add(item.Value.LastOrDefault());
                }
            }
            var center = AlgorithmUtil.GetPointsCenter(ps);
            double radius = AlgorithmUtil.GetCureTotalLength(new[] { center, fastest });
            // The first call only records the baseline vector and reports no rotation.
            if (init || vectorPrev == null)
            {
                vectorPrev = fastest - center;
                result.GestureDelta.RotateCenter = radius;
                result.GestureDelta.Rotation = 0;
            }
            else
            {
                // The delta is only updated when ps is non-empty, which means at least one tracked
                // finger other than the farthest remains.
                if (ps.Count > 0)
                {
                    var v = fastest - center;
                    result.GestureDelta.RotateCenter = radius;
                    double ratate = Vector.AngleBetween(v, vectorPrev.Value);
                    // A turn larger than 20 degrees in one call is reported as 0, but vectorPrev
                    // still moves to v, so the next delta is measured from here.
                    if (ratate > 20 || ratate < -20)
                    {
                        ratate = 0;
                    }
                    result.GestureDelta.Rotation = ratate;
                    vectorPrev = v;
                }
            }
        }

        /// <summary>
        /// Zoom delta: the far-finger-to-partner distance divided by that distance at the previous
        /// call, used as an equal X and Y scale. ScaleCenter is the center of every finger's latest
        /// resampled point. Example: 120 then 150 gives Scale (1.25, 1.25).
        /// </summary>
        private void GetZoomParams(bool init = false)
        {
            var fastest = resamplePListList[farthestId].LastOrDefault();
            var slowest = resamplePListList[farFarthestId].LastOrDefault();
            double length = AlgorithmUtil.GetCureTotalLength(new[] { fastest, slowest });
            List<Point> ps = new List<Point>();
            foreach (var item in resamplePListList.Values)
            {
                ps.Add(item.LastOrDefault());
            }
            var centerPoint = AlgorithmUtil.GetPointsCenter(ps);
            result.GestureDelta.ScaleCenter = centerPoint;
            // With no baseline, or a zero one, unit scale is reported and the current distance is
            // recorded.
            if (init || lengthPrev == 0)
            {
                result.GestureDelta.Scale = new Vector(1, 1);
                lengthPrev = length;
            }
            else
            {
                // With fewer than two resampled points on the far finger, Scale and lengthPrev
                // keep their previous values.
                if (resamplePListList[farthestId].Count < 2)
                {
                }
                else
                {
                    if (lengthPrev == 0)
                    {
                        result.GestureDelta.Scale = new Vector(1, 1);
                    }
                    else
                    {
                        double scale = length / lengthPrev;
                        result.GestureDelta.Scale = new Vector(scale, scale);
                    }
                    lengthPrev = length;
                }
            }
        }

        /// <summary>
        /// Move delta: the change in the center of every finger's latest resampled point since the
        /// previous call. The first call reports zero and only records the center. prevMovePoint is
        /// not cleared when a gesture ends, so a later move's first delta is measured from the
        /// earlier gesture's last center.
        /// </summary>
        private void GetMoveParams(bool init = false)
        {
            List<Point> ps = new List<Point>();
            foreach (var item in resamplePListList.Values)
            {
                ps.Add(item.LastOrDefault());
            }
            var center = AlgorithmUtil.GetPointsCenter(ps);
            if (init || prevMovePoint == null)
            {
                prevMovePoint = center;
                result.GestureDelta.Translation = new Vector(0, 0);
            }
            else
            {
                result.GestureDelta.Translation = center - prevMovePoint.Value;
                prevMovePoint = center;
            }
        }

        /// <summary>
        /// 获得其它点到某个点的距离的均值
        /// 目标点到其它点的距离求和，在减去到最远点的距离的结果/ （总点数-2），这里减2是防止结果为0
        ///  Dictionary<int, Dictionary<int, double>> 第二个点到其它点的距离
        /// </summary>
        /// <param name="traceNum"></param>
        /// <param name="distArr"> 每个点到剩余点的距离（含目标点到起始点）{每个点：｛剩余点的距离｝}</param>
        /// <returns></returns>
        private Dictionary<int, double> GetDistMeanList(int traceNum, Dictionary<int, Dictionary<int, double>> distArr)
        {
            // Trimmed mean per finger: its distances to the others, minus the largest, divided by
            // traceNum - 2 (at least 1). Example: with 3 fingers and distances 4 and 10, the
            // result is (14 - 10) / 1 = 4. Input calls this only with three or more fingers, so
            // Max always has values.
            Dictionary<int, double> distMeanList = new Dictionary<int, double>();
            foreach (var item in distArr)
            {
                //每个点到剩余点的距离（含目标点到起始点）
                distMeanList.Add(item.Key, 0);
                var dist = item.Value.Values;
                double distSum = dist.Sum();
                double distMax = dist.Max();
                int denominator = Math.Max(traceNum - 2, 1);
                distMeanList[item.Key] = (distSum - distMax) / denominator;
            }
            return distMeanList;
        }

        /// <summary>
        ///  id到其它点的距离
        /// </summary>
        /// <param name="id"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        private Dictionary<int, Dictionary<int, double>> CalEachOtherDistances(int id, DistanceMode mode = DistanceMode.Center)
        {
            Dictionary<int, Point> pList = new Dictionary<int, Point>();
            switch (mode)
            {
                case DistanceMode.Center:
                    // In Center mode the positions are each finger's first touch point, because
                    // centerPList is set only in InitTrace and is never updated.
                    pList = centerPList;
                    break;
                // Last mode uses each finger's latest raw point instead.
                case DistanceMode.Last:
                    foreach (var item in pListList)
                    {
                        pList.Add(item.Key, item.Value.LastOrDefault());
                    }
                    break;
            }

            // For every finger, Euclidean distances to each other finger, so each pair appears
            // twice, once under each id.
            Dictionary<int, Dictionary<int, double>> distance = new Dictionary<int, Dictionary<int, double>>();
            foreach (var item in pList)
            {
                distance.Add(item.Key, new Dictionary<int, double>());
                foreach (var item2 in pList)
                {
                    if (item.Key != item2.Key)
                    {
                        distance[item.Key].Add(item2.Key, (item.Value - item2.Value).Length);
                    }
                }
            }
            return distance;
        }

        /// <summary>
        /// Creates every per-id entry for a new trace, each only if missing, so a repeated call
        /// leaves existing data alone.
        /// </summary>
        private void InitTrace(TouchPointData touchPoint)
        {
            if (touchPoint == null)
            {
                return;
            }

            int touchId = touchPoint.TouchId;
            int timestamp = touchPoint.Timestamp;
            Point point = touchPoint.Point;
            PointState pointState = touchPoint.PointState;

            if (!this.touchIdList.Contains(touchId))
            {
                this.touchIdList.Add(touchId);
            }
            if (!pListList.ContainsKey(touchId))
            {
                // One list object serves as both the raw and the resampled path, seeded with the
                // first point.
                List<Point> list = new List<Point>();
                list.Add(point);
                pListList[touchId] = list;
                resamplePListList[touchId] = list;
            }
            if (!timeListList.ContainsKey(touchId))
            {
                List<int> list = new List<int>();
                list.Add(timestamp);
                timeListList.Add(touchId, list);
            }
            if (!speedList.ContainsKey(touchId))
            {
                speedList.Add(touchId, 0);
            }
            if (!isMoveList.ContainsKey(touchId))
            {
                isMoveList.Add(touchId, false);
            }
            if (!centerPList.ContainsKey(touchId))
            {
                centerPList.Add(touchId, point);
            }
            if (!totalLengthList.ContainsKey(touchId))
            {
                totalLengthList.Add(touchId, 0);
            }
            if (!vectorListList.ContainsKey(touchId))
            {
                var list = new List<Vector>();
                // The zero seed vector makes the first real step's turn angle come out as 0.
                list.Add(point - point);
                vectorListList.Add(touchId, list);
            }
            if (!thetaSelfListList.ContainsKey(touchId))
            {
                var list = new List<double>();
                list.Add(0);
                thetaSelfListList.Add(touchId, list);
            }
            if (!thetaSelfMeanList.ContainsKey(touchId))
            {
                thetaSelfMeanList.Add(touchId, 0);
            }
            if (!turnPointMaskList.ContainsKey(touchId))
            {
                // A starting mask of 1 lets turn angles count from the first step.
                turnPointMaskList.Add(touchId, 1);
            }
            if (!sameDeflectionSelfList.ContainsKey(touchId))
            {
                sameDeflectionSelfList.Add(touchId, true);
            }
            if (!curvatureList.ContainsKey(touchId))
            {
                curvatureList.Add(touchId, 0);
            }
        }

        /// <summary>
        ///  删除移除点的相关数据，若touchIdList中有点移除，则从所有容器中移除
        /// </summary>
        /// <param name="id"></param>
        private void DeleteTrace(int id)
        {

            // centerPList is cleared here too, so a lifted finger no longer takes part in
            // Center-mode distances.
            touchIdList.Remove(id);
            centerPList.Remove(id);
            // Removing this key also drops the list shared with pListList; pTotalList and the
            // previous-delta fields stay as they are.
            resamplePListList.Remove(id);
            pListList.Remove(id);
            timeListList.Remove(id);
            speedList.Remove(id);
            isMoveList.Remove(id);
            totalLengthList.Remove(id);
            vectorListList.Remove(id);
            thetaSelfListList.Remove(id);
            thetaSelfMeanList.Remove(id);
            turnPointMaskList.Remove(id);
            sameDeflectionSelfList.Remove(id);
            curvatureList.Remove(id);
        }
        #endregion
    }
    #region Definition
    #region GestureRecognize

    /// <summary>
    /// Shared result: Mode and GestureDelta describe the latest classification, and the points are
    /// the latest positions of the picked fingers.
    /// </summary>
    public class GestureRecognize
    {
        public Gesture Mode { get; set; }
        public GestureDelta GestureDelta { get; set; } = new GestureDelta();
        /// <summary>
        /// Latest resampled point of the finger from the most recent call.
        /// </summary>
        public Point ResamplePoint { get; set; }
        public Point FastestPoint { get; set; }
        public Point SlowestPoint { get; set; }
        public Point FarthestPoint { get; set; }
        public Point FarFarthestPoint { get; set; }
    }

    public class GestureDelta
    {
        public Vector Translation { get; set; }//平移向量
        public double Rotation { get; set; }//旋转角度
        /// <summary>
        /// GetRotateParams stores the distance from the rotation center to the fast finger here.
        /// </summary>
        public double RotateCenter { get; set; }//旋转圆心
        public Vector Scale { get; set; }//缩放中步长
        public Point ScaleCenter { get; set; }//缩放中心
        public Vector Expansion { get; set; }
    }
    public class TouchPointData
    {
        public int TouchId { get; set; }
        public Point Point { get; set; }
        public PointState PointState { get; set; }
        /// <summary>
        /// 一个微软提供的Point数据的属性，不过测量后发现这个属性的100毫秒多数时候会大于30万。貌似跟最大值的设定有关，
        /// 基于图形显示的需求，在不溢出时，对它进行了一些处理，如原数据只有12-20万，就会被放大
        /// </summary>
        public int Timestamp { get; set; }
        public TouchPointData(int touchId, int Timestamp, Point point, PointState pointState)
        {
            this.TouchId = touchId;
            this.Timestamp = Timestamp;
            this.Point = point;
            this.PointState = pointState;
        }
    }
    #endregion
    #endregion
}
