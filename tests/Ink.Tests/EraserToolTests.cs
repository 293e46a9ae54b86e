using System.Reflection;
using System.Windows;
using Com.Zenvelin.Internal;
using Zenvelin.Internal.Ink.Utils;
using Xunit;

namespace Ink.Tests
{
    // EraserTool.SubPointForArea cuts a StylusPointCollection (PresentationCore, which Mono cannot
    // load); these tests call the step it cuts each segment with, TryGetCrossPointAllType, which
    // gives the part of one segment of the stroke that an eraser sweep covers.
    public class EraserToolTests
    {
        private static bool Cut(Point l1, Point l2, EraserInfo eraser, out Point? dst1, out Point? dst2)
        {
            var method = typeof(EraserTool).GetMethod("TryGetCrossPointAllType", BindingFlags.NonPublic | BindingFlags.Instance);
            var args = new object[] { l1, l2, eraser, null, null };
            bool ret = (bool)method.Invoke(new EraserTool(), args);
            dst1 = (Point?)args[3];
            dst2 = (Point?)args[4];
            return ret;
        }

        private static void AssertPoint(Point expected, Point? actual)
        {
            Assert.Equal(expected.X, actual.Value.X, 6);
            Assert.Equal(expected.Y, actual.Value.Y, 6);
        }

        [Fact]
        public void RoundSweepCutsTheCoveredPartOutOfASegment()
        {
            // The whiteboard passes default(EraserType): the round eraser, radius 10, swept across y = 0.
            var sweep = new EraserInfo(new Point(50, -20), new Point(50, 20), 10, 10, default(EraserType), 10);
            Assert.True(Cut(new Point(0, 0), new Point(100, 0), sweep, out var a, out var b));
            AssertPoint(new Point(40, 0), a);
            AssertPoint(new Point(60, 0), b);

            // Drawn the other way, the cut point nearer the segment's start still comes first.
            Assert.True(Cut(new Point(100, 0), new Point(0, 0), sweep, out a, out b));
            AssertPoint(new Point(60, 0), a);
            AssertPoint(new Point(40, 0), b);

            // A tap: the segment that ends inside the circle is cut from where it enters up to its end.
            var tap = new EraserInfo(new Point(100, 0), new Point(100, 0), 10, 10, EraserType.Normal);
            Assert.True(Cut(new Point(0, 0), new Point(100, 0), tap, out a, out b));
            AssertPoint(new Point(90, 0), a);
            AssertPoint(new Point(100, 0), b);

            // A segment that passes by is left whole.
            Assert.False(Cut(new Point(0, 50), new Point(100, 50), sweep, out _, out _));
        }

        [Fact]
        public void RectangleSweepCutsWithSquaresAtBothEnds()
        {
            var sweep = new EraserInfo(new Point(50, -20), new Point(80, -20), 10, 10, EraserType.Rectangle);
            // The square around the start covers x 40..60, y -30..-10.
            Assert.True(Cut(new Point(45, -50), new Point(45, 0), sweep, out var a, out var b));
            AssertPoint(new Point(45, -30), a);
            AssertPoint(new Point(45, -10), b);
            // The round eraser of the same size misses that corner.
            var round = new EraserInfo(new Point(50, -20), new Point(50, -20), 10, 10, EraserType.Normal);
            Assert.False(Cut(new Point(41, -50), new Point(41, -29), round, out _, out _));
            Assert.True(Cut(new Point(41, -50), new Point(41, -29), new EraserInfo(new Point(50, -20), new Point(50, -20), 10, 10, EraserType.Rectangle), out _, out _));
        }
    }
}
