using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Com.Zenvelin.Internal.Ink;
using Zenvelin.Internal.Ink.Utils;
using Xunit;

namespace Ink.Tests
{
    // ShapeRecogniser.Recognition takes a WPF Stroke (PresentationCore, which Mono cannot load), so these
    // tests call the point-list step it hands the stroke's points to, CheckGeometryV2.
    public class ShapeRecogniserTests
    {
        private static RecognizedShape Recognise(Point[] points, out bool recognised)
        {
            var method = typeof(ShapeRecogniser).GetMethod("CheckGeometryV2", BindingFlags.NonPublic | BindingFlags.Instance);
            var args = new object[] { points, new RecognizedShape() };
            recognised = (bool)method.Invoke(ShapeRecogniser.Instance, args);
            return (RecognizedShape)args[1];
        }

        // A hand-drawn outline: a little wobble, and the pen runs a bit past where it started.
        private static Point[] Polygon(params Point[] corners)
        {
            var rnd = new Random(1);
            var pts = corners.Concat(new[] { corners[0], corners[1] }).ToArray();
            return Enumerable.Range(0, pts.Length - 1)
                .SelectMany(i => Enumerable.Range(0, 20).Select(k => pts[i] + (pts[i + 1] - pts[i]) * (k / 20.0)))
                .Take(corners.Length * 20 + 4)
                .Select(p => new Point((int)(p.X + rnd.Next(-1, 2)), (int)(p.Y + rnd.Next(-1, 2))))
                .ToArray();
        }

        [Fact]
        public void DrawnCircleIsACircleAroundItsCentre()
        {
            var rnd = new Random(2);
            var points = Enumerable.Range(0, 68)
                .Select(i => i * 2 * Math.PI / 64)
                .Select(a => new Point((int)(300 + 100 * Math.Cos(a) + rnd.Next(-1, 2)), (int)(200 + 100 * Math.Sin(a) + rnd.Next(-1, 2))))
                .ToArray();

            var shape = Recognise(points, out bool recognised);

            Assert.True(recognised);
            Assert.Equal(ShapeType.Circle, shape.Type);
            Assert.InRange(shape.Center.X, 290, 310);
            Assert.InRange(shape.Center.Y, 190, 210);
            Assert.Equal(4, shape.HotPoints.Count);
            // The whiteboard's circle card takes the axis points starting from the top one.
            Assert.Equal(shape.HotPoints.Min(p => p.Y), shape.GetEllipseHotPoints()[0].Y);
        }

        [Fact]
        public void DrawnTrianglesAreSortedByTheirSidesAndAngles()
        {
            var equilateral = Recognise(Polygon(new Point(100, 300), new Point(300, 300), new Point(200, 127)), out bool r1);
            Assert.True(r1);
            Assert.Equal(ShapeType.Equilateral, equilateral.Type);
            // Corrected to a regular triangle: all three sides equal.
            var p = equilateral.HotPoints;
            Assert.Equal((p[0] - p[1]).Length, (p[1] - p[2]).Length, 6);
            Assert.Equal((p[1] - p[2]).Length, (p[2] - p[0]).Length, 6);

            var right = Recognise(Polygon(new Point(100, 100), new Point(100, 300), new Point(400, 300)), out bool r2);
            Assert.True(r2);
            Assert.Equal(ShapeType.Right, right.Type);
        }

        [Fact]
        public void DrawnNearlyLevelLineIsStraightenedAndNotAShape()
        {
            var points = Enumerable.Range(0, 50).Select(i => new Point(100 + i * 6, 200 + i / 10)).ToArray();

            var line = Recognise(points, out bool recognised);

            Assert.True(recognised);
            Assert.Equal(ShapeType.Linesegment, line.Type);
            Assert.Equal(new Point(100, 200), line.HotPoints[0]);
            Assert.Equal(200, line.HotPoints[1].Y);

            // A scribble that neither runs straight nor closes gives no shape.
            var scribble = new[] { new Point(0, 0), new Point(100, 0), new Point(100, 100), new Point(200, 100), new Point(200, 0), new Point(300, 0) };
            Recognise(scribble, out bool scribbleRecognised);
            Assert.False(scribbleRecognised);
        }

        // One finger (touch id 1) dragged to the right is a move; lifting it ends the gesture.
        [Fact]
        public void OneFingerDragIsAMove()
        {
            Func<int, PointState, TouchPositionInfo> touch = (i, state) =>
                new TouchPositionInfo { TouchId = 1, Timestamp = i * 100, Point = new Point(i * 30, 0), PointState = state };
            var moves = Enumerable.Range(0, 4).Select(i => touch(i, i == 0 ? PointState.Down : PointState.Move)).ToList();
            Assert.Equal(Gesture.Move, GestureRecognition.SetGestureRecognition(moves).Mode);
            Assert.Equal(Gesture.None, GestureRecognition.SetGestureRecognition(new[] { touch(4, PointState.Up) }.ToList()).Mode);
        }
    }
}
