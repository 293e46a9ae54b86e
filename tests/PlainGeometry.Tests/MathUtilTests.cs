using System.Windows;
using RG.WPF.PlainGeometry.Utils;
using Xunit;

namespace PlainGeometry.Tests
{
    // The shapes are WPF controls, which do not run under Mono; the angle, direction and
    // crossing rules they rest on take plain Points and Vectors.
    public class MathUtilTests
    {
        // Vertex angles shown on triangles and polygons (law of cosines, unsigned degrees).
        [Fact]
        public void CalculateAngleGivesTheUnsignedAngleAtTheMiddlePoint()
        {
            Assert.Equal(90, MathUtil.CalculateAngle(new Point(10, 0), new Point(0, 0), new Point(0, 10)), 6);
            Assert.Equal(45, MathUtil.CalculateAngle(new Point(10, 0), new Point(0, 0), new Point(10, 10)), 6);
        }

        // Signed angle between p0-p1 and p0-p2: clockwise on screen (y down) is positive, the
        // range is (-180, 180], and coincident points give 0. (Mono's Vector.AngleBetween is
        // unsigned, so the counterclockwise, negative case can only be checked on Windows.)
        [Fact]
        public void GetAngleIsSignedClockwiseWithStraightAngleAt180()
        {
            var o = new Point(0, 0);
            Assert.Equal(90, MathUtil.GetAngle(o, new Point(1, 0), new Point(0, 1)), 6);
            Assert.Equal(180, MathUtil.GetAngle(o, new Point(1, 0), new Point(-1, 0)));
            Assert.Equal(0, MathUtil.GetAngle(o, o, new Point(3, 4)));
        }

        // The pie arc and angle marks pick their sweep from this; collinear same-way is not
        // clockwise.
        [Fact]
        public void IsClockwiseOnlyForAPositiveTurn()
        {
            Assert.True(MathUtil.IsClockwise(new Vector(1, 0), new Vector(0, 1)));
            Assert.True(MathUtil.IsClockwise(new Point(0, 0), new Point(1, 0), new Point(0, 1)));
            Assert.False(MathUtil.IsClockwise(new Vector(1, 0), new Vector(2, 0)));
        }

        // Polygon angle sums are corrected only when no two edges cross.
        [Fact]
        public void IsIntersectionFindsCrossingSegmentsOnly()
        {
            Assert.True(MathUtil.IsIntersection(new Point(0, 0), new Point(10, 10), new Point(0, 10), new Point(10, 0)));
            // Segments meeting at an end point count as crossing.
            Assert.True(MathUtil.IsIntersection(new Point(0, 0), new Point(10, 0), new Point(10, 0), new Point(10, 10)));
            // The lines cross, but beyond the end of the second segment.
            Assert.False(MathUtil.IsIntersection(new Point(0, 0), new Point(10, 10), new Point(20, 0), new Point(12, 8)));
            // Parallel and overlapping collinear segments are not reported.
            Assert.False(MathUtil.IsIntersection(new Point(0, 0), new Point(10, 0), new Point(0, 5), new Point(10, 5)));
            Assert.False(MathUtil.IsIntersection(new Point(0, 0), new Point(10, 0), new Point(5, 0), new Point(15, 0)));
            // A zero-length segment never crosses.
            Assert.False(MathUtil.IsIntersection(new Point(5, 5), new Point(5, 5), new Point(0, 0), new Point(10, 10)));
        }

        [Fact]
        public void GetBoundOfPointsIsTheSmallestEnclosingRect()
        {
            Assert.Equal(new Rect(1, 2, 3, 3), new[] { new Point(1, 5), new Point(4, 2) }.GetBound());
            Assert.Equal(new Rect(0, 0, 0, 0), new Point[0].GetBound());
        }
    }
}
