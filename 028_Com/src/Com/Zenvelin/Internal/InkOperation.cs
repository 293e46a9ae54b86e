/*
 * Builds WPF stroke geometry from stylus points, shaping the per-point PressureFactor first to
 * fake brush effects. These include a tapered pen head over the last RearPointCount points and a
 * softened width that follows stroke speed. The shaping methods change the given
 * StylusPointCollection in place, writing each StylusPoint back after editing it. They then hand
 * the points to a stroke node iterator that outlines the geometry and its bounds. All tuning
 * values are read from InkConstants at call time.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Collections.Generic;
using Com.Zenvelin.Internal.Ink;
using System.Threading;
using Zenvelin.Internal.Ink.Utils;

namespace Com.Zenvelin.Internal
{
    public static class InkOperation
    {

        public static double GetPointLength(IList<StylusPoint> stylusPoints, int bgnIndex = 0)
        {
            return StrokeNodeOperations.GetPointLength(stylusPoints, bgnIndex);
        }

        /// <summary>
        /// Chooses a pressure-shaping path from the pen type. StrokeLine and StrokePlusLine both
        /// take the soft-pressure path, and types without a case get the plain outline with
        /// pressure left as recorded.
        /// </summary>
        public static bool CreateGeometry(StylusPointCollection stylusPoints, PenDrawingAttributes penDrawing, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            var created = false;
            switch (penDrawing.PenType)
            {
                case Internal.Ink.PenType.HeadLine:
                    created = CreateHeadGeometry(stylusPoints, penDrawing, true, out geometry, out bounds);break;
                case Internal.Ink.PenType.DoubleHeadLine:
                    created = CreateDouleHeadGeometry(stylusPoints, penDrawing, true, out geometry, out bounds);break;
                case Internal.Ink.PenType.StrokeLine:
                    created = CreateStrokeGeometry(stylusPoints, penDrawing, true, out geometry, out bounds);break;
                case Internal.Ink.PenType.StrokePlusLine:
                    created = CreateStrokeGeometry(stylusPoints, penDrawing, true, out geometry, out bounds);break;
                default:
                    // The cast selects the DrawingAttributes overload, so this call goes straight
                    // to the iterator instead of back into this dispatcher.
                    created = CreateGeometry(stylusPoints, (DrawingAttributes)penDrawing, true, out geometry, out bounds);break;
            }
            return created;
        }

        public static void RestStylusCollectionPressure(StylusPointCollection stylusPoints, float pressure= 0.5f)
        {
            // Clamps the pressure to the range 0.1 to 1, so 0 becomes 0.1 and 1.5 becomes 1.
            pressure = Math.Max(0.1f, pressure);
            pressure = Math.Min(1.0f, pressure);
            for (int i = 0; i < stylusPoints.Count; i++)
            {
                var point = stylusPoints[i];
                point.PressureFactor = pressure;
                // StylusPoint is a struct, so the changed copy has to be stored back into the
                // collection.
                stylusPoints[i] = point;
            }
        }

        public static bool CreateGeometry(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            StrokeNodeIterator iterator;
            // Builds the outline from each point's position and PressureFactor together with the
            // drawing attributes. It always returns true.
            iterator = StrokeNodeIterator.GetIterator(stylusPoints, drawingAttributes);
            StrokeRenderer.CalcGeometryAndBounds(iterator, drawingAttributes, true, out geometry, out bounds);
            return true;
        }

        public static bool CreateHeadGeometry(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            // Every point is first reset to 0.5, so the body of the stroke has an even width and
            // only the tail tapers.
            RestStylusCollectionPressure(stylusPoints);
            int tipBgnIndex = 0;
            if (stylusPoints.Count > InkConstants.RearPointCount)
                tipBgnIndex = stylusPoints.Count - InkConstants.RearPointCount;
            // The length runs over the tail only, so the size of the taper step depends on how far
            // the pen moved in the last points.
            double allLength = GetPointLength(stylusPoints, tipBgnIndex);
            //多少宽度比减少一个单位
            double scalInc = (1 - InkConstants.MinHeadScal) / 2 / allLength;
            // Example: with MinHeadScal 0.3 and a tail 35 units long, scalInc is 0.35 / 35 = 0.01.
            // Starting from 0.5, the pressure falls by 0.01 per unit moved and reaches 0.15 at the
            // last point, which is half of MinHeadScal.
            StylusPoint prePoint = stylusPoints[tipBgnIndex];
            for (int i = tipBgnIndex + 1; i < stylusPoints.Count; i++)
            {
                StylusPoint nowPoint = stylusPoints[i];
                var len = (nowPoint.ToPoint() - prePoint.ToPoint()).Length;
                // A point that repeats its predecessor's position copies its pressure and does not
                // become the new reference point, so the taper only advances with real movement.
                if (len == 0)
                {
                    nowPoint.PressureFactor = prePoint.PressureFactor;
                    stylusPoints[i] = nowPoint;
                    continue;
                }
                else
                {
                    nowPoint.PressureFactor = Math.Max(0.001f, prePoint.PressureFactor - (float)Math.Round(scalInc * len, 9));
                    stylusPoints[i] = nowPoint;
                    prePoint = nowPoint;
                }
            }
            return CreateGeometry(stylusPoints, drawingAttributes, calculateBounds, out geometry, out bounds);
        }

        public static bool CreateDouleHeadGeometry(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            int tipBgnIndex = 0;
            if (stylusPoints.Count > InkConstants.RearPointCount)
                tipBgnIndex = stylusPoints.Count - InkConstants.RearPointCount;
            double allLength = GetPointLength(stylusPoints, tipBgnIndex);
            //多少宽度比减少一个单位
            double scalInc = (1 - InkConstants.MinHeadScal) / allLength;
            // Example: with MinHeadScal 0.3, scalInc is 0.7 / allLength / 2 * 1.2 = 0.42 /
            // allLength. The pressure is not reset first, so the taper starts from the tail's
            // existing pressure.
            scalInc = scalInc / 2 * 1.2;
            StylusPoint prePoint = stylusPoints[tipBgnIndex];
            for (int i = tipBgnIndex + 1; i < stylusPoints.Count; i++)
            {
                StylusPoint nowPoint = stylusPoints[i];
                var len = (nowPoint.ToPoint() - prePoint.ToPoint()).Length;
                if (len == 0)
                {
                    nowPoint.PressureFactor = prePoint.PressureFactor;
                    stylusPoints[i] = nowPoint;
                    continue;
                }
                else
                {
                    // The step is rounded to 3 decimals and the pressure never drops below
                    // MinHeadScal / 2, which is 0.15 at the default.
                    nowPoint.PressureFactor = (float)Math.Max(prePoint.PressureFactor - (float)Math.Round(scalInc * len, 3), InkConstants.MinHeadScal / 2);
                    Console.WriteLine("PressureFactor:" + nowPoint.PressureFactor);
                    stylusPoints[i] = nowPoint;
                    prePoint = nowPoint;
                }
            }
            return CreateGeometry(stylusPoints, drawingAttributes, calculateBounds, out geometry, out bounds);
        }

        public static bool CreateStrokeGeometry(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            if (stylusPoints == null)
                throw new ArgumentNullException("stylusPoints");
            // Passes the stroke height as the width reference, starting at 0.5 and shaping every
            // point.
            UpdateSoftPressFactor(stylusPoints, drawingAttributes.Height, 0.5f);
            return CreateGeometry(stylusPoints, drawingAttributes, calculateBounds, out geometry, out bounds);
        }

        public static bool CreateStrokePlusGeometry(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            try
            {
                // The soft pass covers the points before the tail, and the head taper covers the
                // tail. With 8 or fewer points, headStartIndex is 0, so the soft pass only sets
                // the first point to 0.5 and the head taper then runs over the whole stroke.
                int headStartIndex = 0;
                if (stylusPoints.Count > InkConstants.RearPointCount)
                    headStartIndex = stylusPoints.Count - InkConstants.RearPointCount;

                if (stylusPoints.Count > 0)
                {
                    var penWidth = UpdateSoftPressFactor(stylusPoints, drawingAttributes.Width, 0.5f, headStartIndex);
                    // The taper starts from the pressure the soft pass ended on, so the body flows
                    // into the head without a jump.
                    UpdateHeadPressFactor(stylusPoints, headStartIndex ,penWidth);
                }
                Thread.Sleep(1);
                return CreateGeometry(stylusPoints, drawingAttributes, calculateBounds, out geometry, out bounds);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // On any exception, geometry is null, bounds are Rect.Empty and the result is
                // false, so callers must check the return value.
                geometry = null;bounds = Rect.Empty;return false;
            }
        }

        public static float GetCursize(double curLenth, double width,double lastPressure, bool isFirstPoint =false)
        {
            isFirstPoint = false;
            // isFirstPoint is reset above, so every call blends with lastPressure. Example:
            // curLenth 2, width 8 and lastPressure 0.5 give 1 - 0.25 = 0.75, then 0.375 after
            // halving, then 0.375 * 0.282 + 0.5 * 0.718 ≈ 0.46.
            double scal = Math.Round(Math.Max(1.0d - curLenth / width, InkConstants.MinWidthScal), 2);
            scal = Math.Min(scal, InkConstants.MaxWidthScal);
            
            scal = scal/2;
            if(!isFirstPoint)
            {
                // Faster movement, meaning a longer step relative to the width, gives a thinner
                // target, limited below by MinWidthScal / 2. Blending with the previous pressure
                // keeps width changes gradual.
                scal = scal * InkConstants.WeightRatio + lastPressure * InkConstants.PreWeightRatio;
            }
            else
            {
                scal = Math.Max(scal, lastPressure* InkConstants.PreWeightRatio);
            }
            return (float)Math.Round(scal, 2);
        }

        public static List<StylusPointCollection> SubPointForArea(StylusPointCollection point_list, EraserInfo eraserInfo, out bool bChangeFlag)
        {
            return global::Zenvelin.Internal.Ink.Utils.EraserTool.SubPointForArea(point_list, eraserInfo, out bChangeFlag);
        }

        /// <summary>
        /// Scans every stylus device of every tablet and returns null when no device has the id.
        /// </summary>
        public static StylusDevice GetStylusDevice(int stylusId)
        {
            TabletDeviceCollection tabletDevices = Tablet.TabletDevices;
            for (int i = 0; i < tabletDevices.Count; i++)
            {
                TabletDevice tabletDevice = tabletDevices[i];
                if (tabletDevice.StylusDevices.Count < 1) continue;
                for (int j = 0; j < tabletDevice.StylusDevices.Count; j++)
                {
                    StylusDevice stylusDevice = tabletDevice.StylusDevices[j];
                    if (stylusId == stylusDevice.Id)
                        return stylusDevice;
                }
            }
            return null;
        }

        private static void UpdateHeadPressFactor(StylusPointCollection stylusPoints, int tipBgnIndex, float bgnPressfure = 0.5f)
        {
            double allLength = StrokeNodeOperations.GetPointLength(stylusPoints, tipBgnIndex);
            //多少宽度比减少一个单位
            double scalInc = (bgnPressfure- InkConstants.MinHeadScal/2) / allLength;
            // The first tail point is set to the start pressure, so the taper runs from there down
            // to MinHeadScal / 2.
            StylusPoint firstPoint = stylusPoints[tipBgnIndex];
            firstPoint.PressureFactor = bgnPressfure;
            stylusPoints[tipBgnIndex] = firstPoint;
            StylusPoint prePoint = firstPoint;
            for (int i = tipBgnIndex + 1; i < stylusPoints.Count; i++)
            {
                StylusPoint nowPoint = stylusPoints[i];
                var len = (nowPoint.ToPoint() - prePoint.ToPoint()).Length;
                if (len == 0)
                {
                    nowPoint.PressureFactor = prePoint.PressureFactor;
                    stylusPoints[i] = nowPoint;
                }
                else
                {
                    // Each step cuts the pressure in proportion to the distance moved, rounded to
                    // 3 decimals. Example: a start of 0.46 with MinHeadScal 0.3 over a tail 31
                    // units long gives scalInc 0.01, reaching the 0.15 floor at the end.
                    nowPoint.PressureFactor = (float)Math.Max(prePoint.PressureFactor - (float)Math.Round(scalInc * len, 3), InkConstants.MinHeadScal/2);
                    stylusPoints[i] = nowPoint;
                    prePoint = nowPoint;
                }
            }
        }
       
        /// <summary>
        /// Shapes pressure for points 0 to endIndex - 1 and returns the last pressure it applied. A
        /// negative endIndex means the whole collection. An endIndex of 0 only sets the first
        /// point.
        /// </summary>
        private static float UpdateSoftPressFactor(StylusPointCollection stylusPoints,double width, float prePenWidth, float endIndex=-1)
        {
            if(endIndex<0) {
                endIndex = stylusPoints.Count;
            }
            // The first point is forced to the starting pressure, so every stroke begins at the
            // same width.
            StylusPoint prePoint = stylusPoints[0];
            if(prePoint.PressureFactor!= prePenWidth)
            {
                prePoint.PressureFactor = prePenWidth;
                stylusPoints[0]= prePoint;
            }
            for (int i = 1; i < endIndex; i++)
            {
                StylusPoint nowPoint = stylusPoints[i];
                Vector offVector = nowPoint.ToPoint() - prePoint.ToPoint();
                var len = offVector.Length;
                if (len == 0)
                {
                    nowPoint.PressureFactor = prePoint.PressureFactor;
                    stylusPoints[i] = nowPoint;
                    continue;
                }
                // The last two points before endIndex keep the previous pressure. Example: with
                // endIndex 10, points 8 and 9 copy point 7's value.
                if (i > endIndex - 3)
                {
                    nowPoint.PressureFactor = prePoint.PressureFactor;
                }
                else
                {
                    // The i < 2 flag has no effect, because GetCursize resets it.
                    float scal = GetCursize(offVector.Length, width, prePoint.PressureFactor, i < 2);
                    nowPoint.PressureFactor = scal;
                }
                
                stylusPoints[i] = nowPoint;
                prePoint = nowPoint;
            }
            // This is the pressure of the last point that moved, and CreateStrokePlusGeometry uses
            // it to start the head taper.
            return prePoint.PressureFactor;
        }
    }
}
