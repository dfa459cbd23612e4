/*
 * Checks the static helpers in GeometryUtil and Intersection against answers worked out by hand,
 * covering hits, misses, parallel lines and degenerate input. The shapes are small and shared
 * across tests: a 2 by 2 square from Square, the right triangle (0,0,0), (1,0,0), (0,0,1) in the y
 * = 0 plane, a scaled and moved cuboid, and an upward-facing floor plane at y = 0. Vector results
 * are compared with AssertClose from GeometryTests, brought in by using static. Each Temp
 * NativeArray is disposed by a using declaration when its test ends.
 */
using Brivatia;
using Unity.Collections;
using Unity.Mathematics;
using Xunit;
using static Brivatia.Tests.GeometryTests;

namespace Brivatia.Tests
{
    public class IntersectionTests
    {
        /// <summary>
        /// Returns the corners (0,0), (size,0), (size,size), (0,size), which run counter-clockwise
        /// with x right and y up. The caller owns the Temp array and must dispose it.
        /// </summary>
        private static NativeArray<float2> Square(float size)
        {
            return new NativeArray<float2>(new[] { new float2(0, 0), new float2(size, 0), new float2(size, size), new float2(0, size) }, Allocator.Temp);
        }

        [Fact]
        public void GeometryUtilGivesTheGeometricAnswers()
        {
            // The diagonals of the 2 by 2 square, (0,0)-(2,2) and (0,2)-(2,0), cross at their
            // shared midpoint (1,1).
            Assert.True(GeometryUtil.IntersectLines(new float2(0, 0), new float2(2, 2), new float2(0, 2), new float2(2, 0), out float2 crossing));
            AssertClose(new float2(1, 1), crossing);
            // Projecting (1,5,0) onto the segment from the origin to (2,0,0) drops the y part,
            // which gives (1,0,0) inside the segment.
            AssertClose(new float3(1, 0, 0), GeometryUtil.ClosestPointOnLine(float3.zero, new float3(2, 0, 0), new float3(1, 5, 0)));
            // The query (3,1) projects to x = 3, past the end (2,0). The expected (2,0) shows that
            // the result is clamped to the segment.
            AssertClose(new float2(2, 0), GeometryUtil.ClosestPointOnLine(float2.zero, new float2(2, 0), new float2(3, 1)));
            // The legs are 3 and 4, so the area is 3 * 4 / 2 = 6, checked to 4 decimal places.
            Assert.Equal(6f, GeometryUtil.TriangleArea(float3.zero, new float3(3, 0, 0), new float3(0, 4, 0)), 4);

            float3 a = float3.zero, b = new float3(1, 0, 0), c = new float3(0, 0, 1);
            // A point straight above the interior drops to (0.2,0,0.2). The next line swaps b and
            // c to show that winding does not change the answer.
            AssertClose(new float3(0.2f, 0, 0.2f), GeometryUtil.ClosestPointOnTriangle(a, b, c, new float3(0.2f, 5, 0.2f)));
            AssertClose(new float3(0.2f, 0, 0.2f), GeometryUtil.ClosestPointOnTriangle(a, c, b, new float3(0.2f, 5, 0.2f)));
            // (1,3,1) projects to (1,0,1), which is beyond the hypotenuse x + z = 1, so the
            // nearest point is that edge's midpoint (0.5,0,0.5).
            AssertClose(new float3(0.5f, 0, 0.5f), GeometryUtil.ClosestPointOnTriangle(a, b, c, new float3(1, 3, 1)));

            // Polar values are (radius, angle): (0,2) has radius 2 at angle π/2, and the next
            // lines convert it back.
            float2 polar = GeometryUtil.CartesianToPolar(new float2(0, 2));
            AssertClose(new float2(2, math.PI / 2), polar);
            AssertClose(new float2(0, 2), GeometryUtil.PolarToCartesian(polar));

            using NativeArray<float2> square = Square(2);
            // (1,1.5) is inside the square. (3,1.5) lies to its right, and its nearest outline
            // point is on edge x = 2 at the same y.
            Assert.True(GeometryUtil.IsPointInsidePolygon(new float2(1, 1.5f), square));
            Assert.False(GeometryUtil.IsPointInsidePolygon(new float2(3, 1.5f), square));
            AssertClose(new float2(2, 1.5f), GeometryUtil.ClosestPointOnPolygon(new float2(3, 1.5f), square));
        }

        [Fact]
        public void GeometryUtilRejectsParallelAndMissingLinesAndDegenerateInput()
        {
            // The segments on y = 0 and y = 1 are parallel, so there is no crossing.
            Assert.False(GeometryUtil.IntersectLines(new float2(0, 0), new float2(2, 0), new float2(0, 1), new float2(2, 1), out _));
            // The infinite lines y = x and y = 3 - x would meet at (1.5,1.5), beyond both segment
            // ends, so these are treated as segments.
            Assert.False(GeometryUtil.IntersectLines(new float2(0, 0), new float2(1, 1), new float2(3, 0), new float2(2, 1), out _));
            // Both segment ends are (1,1,1), so the zero-length segment returns that point
            // whatever the query.
            AssertClose(new float3(1, 1, 1), GeometryUtil.ClosestPointOnLine(new float3(1, 1, 1), new float3(1, 1, 1), new float3(4, 0, 0)));
            // (-3,1) projects before the start, so the result is clamped to the origin.
            AssertClose(float2.zero, GeometryUtil.ClosestPointOnLine(float2.zero, new float2(2, 0), new float2(-3, 1)));

            // At y = 3 the notch below vertex (2,1) spans x from about 0.67 to 3.33, so (2,3)
            // falls outside. At y = 2.5 the right arm covers x from 3 to 4, so (3.5,2.5) falls
            // inside.
            using var concave = new NativeArray<float2>(new[] { new float2(0, 0), new float2(4, 0), new float2(4, 4), new float2(2, 1), new float2(0, 4) }, Allocator.Temp);
            Assert.False(GeometryUtil.IsPointInsidePolygon(new float2(2, 3), concave));
            Assert.True(GeometryUtil.IsPointInsidePolygon(new float2(3.5f, 2.5f), concave));
            // The test line runs through the vertex (0, 1), where the outline crosses it once.
            using var diamond = new NativeArray<float2>(new[] { new float2(1, 0), new float2(2, 1), new float2(1, 2), new float2(0, 1) }, Allocator.Temp);
            Assert.True(GeometryUtil.IsPointInsidePolygon(new float2(1, 1), diamond));

            // An empty outline has no edges, so the query point (5,5) comes back unchanged.
            using var empty = new NativeArray<float2>(0, Allocator.Temp);
            AssertClose(new float2(5, 5), GeometryUtil.ClosestPointOnPolygon(new float2(5, 5), empty));
        }

        [Fact]
        public void IntersectionTestsAnswerRightOnHitsAndMisses()
        {
            // Each component takes whichever candidate is nearer the first argument: x gives 1 →
            // 0, y gives 4 → 5 and z gives 1 → 0. In the float overload 1.5 is 0.5 from both 2 and
            // 1, and the tie yields 2, the first candidate.
            AssertClose(new float3(0, 5, 0), Intersection.SelectClosest(new float3(1, 4, 1), new float3(0, 0, 0), new float3(5, 5, 5)));
            Assert.Equal(2f, Intersection.SelectClosest(1.5f, 2f, 1f));

            // Scale 2 about centre (1,0,0) puts the faces at x = 0 and x = 2 and at ±1 on y and z.
            // (1.8,0,0) is 0.2 inside the face x = 2, and the outside point (3,3,0) clamps to
            // (2,1,0).
            float4x4 cuboid = float4x4.TRS(new float3(1, 0, 0), quaternion.identity, new float3(2));
            Assert.True(Intersection.IsPointInsideCuboid(new float3(1.8f, 0, 0), cuboid, math.inverse(cuboid), out float3 surface));
            AssertClose(new float3(2, 0, 0), surface);
            Assert.False(Intersection.IsPointInsideCuboid(new float3(3, 3, 0), cuboid, math.inverse(cuboid), out surface));
            AssertClose(new float3(2, 1, 0), surface);

            var floor = new BurstPlane(new float3(0, 1, 0), float3.zero);
            // A ray from height 3 straight down meets the floor at distance 3. The upward ray
            // misses and reports -1, and the sideways ray is parallel, so it misses too.
            Assert.True(Intersection.RayIntersectsPlane(new float3(0, 3, 0), new float3(0, -1, 0), floor, out float distance));
            Assert.Equal(3f, distance);
            Assert.False(Intersection.RayIntersectsPlane(new float3(0, 3, 0), new float3(0, 1, 0), floor, out distance));
            Assert.Equal(-1f, distance);
            Assert.False(Intersection.RayIntersectsPlane(new float3(0, 3, 0), new float3(1, 0, 0), floor, out _));

            using NativeArray<float2> square = Square(2);
            // The expected points show that the square's two coordinates map to local x and z and
            // that the extent along y is 1. (1,0.5,1.8) is nearest the side z = 2, and (1,3,1)
            // lies above the cap, so it clamps to y = 1.
            float4x4 prism = float4x4.TRS(new float3(10, 0, 0), quaternion.identity, new float3(1));
            Assert.True(Intersection.IsPointInsidePolygon(new float3(11, 0.5f, 1.8f), square, 1, prism, math.inverse(prism), out float3 side));
            AssertClose(new float3(11, 0.5f, 2), side);
            Assert.False(Intersection.IsPointInsidePolygon(new float3(11, 3, 1), square, 1, prism, math.inverse(prism), out float3 cap));
            AssertClose(new float3(11, 1, 1), cap);

            // This segment crosses y = 0. The next one stays at 2 or above, so its lowest reach of
            // 2 - 0.5 = 1.5 misses; the one far below also misses. The last is level at 0.2 with
            // radius 0.5, so it reaches down to -0.3 and touches.
            Assert.True(Intersection.PlaneIntersectsCapsule(floor, new float3(0, 1, 0), new float3(0, -1, 0), 0.1f));
            Assert.False(Intersection.PlaneIntersectsCapsule(floor, new float3(0, 3, 0), new float3(0, 2, 0), 0.5f));
            Assert.False(Intersection.PlaneIntersectsCapsule(floor, new float3(0, -10, 0), new float3(0, -12, 0), 0.5f));
            Assert.True(Intersection.PlaneIntersectsCapsule(floor, new float3(0, 0.2f, 0), new float3(1, 0.2f, 0), 0.5f));

            // The results fit a cylinder of height 2 centred on the origin along y, spanning y
            // from -1 to 1, with radius 1. So y = ±1.1 and x = 1.1 fall outside.
            Assert.True(Intersection.IsPointInsideCylinder(new float3(0.5f, 0.9f, 0), float3.zero, new float3(0, 1, 0), 2, 1));
            Assert.False(Intersection.IsPointInsideCylinder(new float3(0, 1.1f, 0), float3.zero, new float3(0, 1, 0), 2, 1));
            Assert.False(Intersection.IsPointInsideCylinder(new float3(0, -1.1f, 0), float3.zero, new float3(0, 1, 0), 2, 1));
            Assert.False(Intersection.IsPointInsideCylinder(new float3(1.1f, 0, 0), float3.zero, new float3(0, 1, 0), 2, 1));

            float3 a = float3.zero, b = new float3(1, 0, 0), c = new float3(0, 0, 1);
            // The hit parameter t is measured in lengths of the direction: a distance of 2 along
            // (0,-2,0) gives t = 1. At (0.8,0.8), x + z = 1.6 is past the hypotenuse, so the ray
            // misses and t is float.MaxValue.
            Assert.True(Intersection.RayIntersectsTriangle(a, b, c, new float3(0.2f, 2, 0.2f), new float3(0, -2, 0), out float t));
            Assert.Equal(1f, t);
            Assert.False(Intersection.RayIntersectsTriangle(a, b, c, new float3(0.8f, 2, 0.8f), new float3(0, -1, 0), out t));
            Assert.Equal(float.MaxValue, t);
            Assert.False(Intersection.RayIntersectsTriangle(a, b, c, new float3(0.2f, 2, 0.2f), new float3(0, 1, 0), out _));
            Assert.False(Intersection.RayIntersectsTriangle(a, b, c, new float3(0.2f, 2, 0.2f), new float3(1, 0, 0), out _));
        }

        [Fact]
        public void TriangleIntersectsCapsuleFindsATouchWithEitherWinding()
        {
            float3 a = float3.zero, b = new float3(1, 0, 0), c = new float3(0, 0, 1);
            // Crossing the plane inside the triangle, away from every edge by more than the radius.
            Assert.True(Intersection.TriangleIntersectsCapsule(a, b, c, new float3(0.25f, 1, 0.25f), new float3(0.25f, -1, 0.25f), 0.1f));
            // Swapping b and c reverses the winding, and the result must stay the same.
            Assert.True(Intersection.TriangleIntersectsCapsule(a, c, b, new float3(0.25f, 1, 0.25f), new float3(0.25f, -1, 0.25f), 0.1f));
            // The nearest triangle point to (0.8,0.8) is (0.5,0,0.5), about 0.42 away, which is
            // more than the 0.1 radius.
            Assert.False(Intersection.TriangleIntersectsCapsule(a, b, c, new float3(0.8f, 1, 0.8f), new float3(0.8f, -1, 0.8f), 0.1f));
            // Parallel to the plane: only the start point is measured.
            Assert.True(Intersection.TriangleIntersectsCapsule(a, b, c, new float3(0.2f, 0.05f, 0.2f), new float3(3, 0.05f, 0.2f), 0.1f));
            // The start point is 0.5 above the plane, more than the 0.1 radius, so the test
            // misses.
            Assert.False(Intersection.TriangleIntersectsCapsule(a, b, c, new float3(0.2f, 0.5f, 0.2f), new float3(3, 0.5f, 0.2f), 0.1f));
        }
    }
}
