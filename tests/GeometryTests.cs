/*
 * Checks bounds transforms, plane construction and GeometryCompute.FitPlaneAndAlign against
 * hand-worked expectations. AssertClose compares vectors to within a distance of 1e-4, and
 * AssertIdentity accepts either sign of the quaternion. AssertAlignedOn checks that a fitted
 * transform's up axis is the plane normal, that its rotation is a unit quaternion with
 * right-handed axes, and that its height is as expected. FitPlaneAndAlign updates a transform
 * passed by ref; with two points, or three in a line, it returns false and leaves the transform as
 * it was.
 */
using Brivatia;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace Brivatia.Tests
{
    public class GeometryTests
    {
        internal static void AssertClose(float3 expected, float3 actual)
        {
            Assert.True(math.distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");
        }

        internal static void AssertClose(float2 expected, float2 actual)
        {
            Assert.True(math.distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");
        }

        /// <summary>
        /// A quarter turn about y sends x to -z and z to x, which the worked expectations below
        /// rely on.
        /// </summary>
        private static readonly quaternion QuarterTurnAboutY = quaternion.AxisAngle(new float3(0, 1, 0), math.PI / 2);

        [Fact]
        public void LocalToWorldBoundsEnclosesTheRotatedAndTransformedBoxExactly()
        {
            // The centre (1, 0, 0) turns to (0, 0, -1), and the extents (1, 2, 3) swap x and z to
            // become (3, 2, 1).
            Bounding.LocalToWorldBounds(QuarterTurnAboutY, new float3(1, 0, 0), new float3(1, 2, 3), out float3 centre, out float3 extent);
            AssertClose(new float3(0, 0, -1), centre);
            AssertClose(new float3(3, 2, 1), extent);

            float4x4 matrix = float4x4.TRS(new float3(10, 0, 0), QuarterTurnAboutY, new float3(2));
            // The matrix scales by 2, turns, then moves by 10 on x: the centre goes to (2, 0, 0),
            // then (0, 0, -2), then (10, 0, -2), and the half-size (1, 2, 3) becomes (2, 4, 6) and
            // then (6, 4, 2).
            Bounds world = Bounding.LocalToWorldBounds(matrix, new Bounds(new Vector3(1, 0, 0), new Vector3(2, 4, 6)));
            AssertClose(new float3(10, 0, -2), world.center);
            AssertClose(new float3(6, 4, 2), world.extents);

            Bounds rotated = Bounding.LocalToWorldBounds(quaternion.AxisAngle(new float3(0, 0, 1), math.PI / 4), new Bounds(Vector3.zero, new Vector3(2, 2, 2)));
            // After a 45 degree turn about z, a unit box reaches cos 45 + sin 45 = √2 on x and y,
            // the tight fit around the turned corners, while z stays 1.
            AssertClose(new float3(math.SQRT2, math.SQRT2, 1), rotated.extents);
        }

        private static void AssertIdentity(quaternion rotation)
        {
            AssertClose(float3.zero, rotation.value.xyz);
            // q and -q give the same rotation, so only the size of w is checked.
            Assert.Equal(1f, math.abs(rotation.value.w), 4);
        }

        private static void AssertAlignedOn(float3 normal, float height, RigidTransform transform)
        {
            float3 x = math.rotate(transform.rot, new float3(1, 0, 0));
            float3 y = math.rotate(transform.rot, new float3(0, 1, 0));
            float3 z = math.rotate(transform.rot, new float3(0, 0, 1));
            AssertClose(normal, y);
            // A proper rotation keeps unit, right-angled axes with x cross y giving z.
            Assert.Equal(1f, math.length(transform.rot.value), 4);
            AssertClose(z, math.cross(x, y));
            Assert.Equal(height, transform.pos.y, 4);
        }

        [Fact]
        public void BurstPlaneFacesUpAndProjectsAndFitPlaneAlignsATransformOnIt()
        {
            // Built from three points at height 2 in this order, the plane's normal points up, and
            // projecting a point onto it moves its y to 2.
            var plane = new BurstPlane(new float3(0, 2, 0), new float3(0, 2, 1), new float3(1, 2, 0));
            AssertClose(new float3(0, 1, 0), plane.normal);
            AssertClose(new float3(3, 2, 4), plane.ClosestPointOnPlane(new float3(3, 7, 4)));

            using var three = new NativeArray<float3>(new[] { new float3(0, 2, 0), new float3(1, 2, 0), new float3(0, 2, 1) }, Allocator.Temp);
            var transform = new RigidTransform(quaternion.identity, new float3(5, 0, 6));
            Assert.True(GeometryCompute.FitPlaneAndAlign(three, ref transform));
            // The transform keeps its x and z and moves onto the plane at y 2; with an upward
            // normal the rotation comes out as identity.
            AssertClose(new float3(5, 2, 6), transform.pos);
            AssertIdentity(transform.rot);

            using var four = new NativeArray<float3>(new[] { new float3(0, 2, 0), new float3(1, 2, 0), new float3(0, 2, 1), new float3(1, 2, 1) }, Allocator.Temp);
            transform = new RigidTransform(QuarterTurnAboutY, new float3(5, 0, 6));
            // With four points, the starting quarter turn is replaced rather than kept, and the
            // result is identity again.
            Assert.True(GeometryCompute.FitPlaneAndAlign(four, ref transform));
            AssertClose(new float3(5, 2, 6), transform.pos);
            AssertIdentity(transform.rot);
        }

        [Theory]
        [InlineData(0f, 1f, 1f)]
        [InlineData(0f, 0.1f, 1f)]
        public void FitPlaneAndAlignGivesAProperRotationWhoseUpIsTheNormal(float nx, float ny, float nz)
        {
            float3 normal = math.normalize(new float3(nx, ny, nz));
            // u and v are unit vectors in the plane at right angles to each other, so all five
            // points lie on the plane through origin with the given normal.
            float3 u = math.normalize(math.cross(normal, new float3(0.6f, 0, 0.8f)));
            float3 v = math.cross(normal, u);
            float3 origin = new float3(0, 1, 0);
            using var points = new NativeArray<float3>(new[] { origin, origin + u, origin + v, origin + u + v, origin - u }, Allocator.Temp);

            var transform = new RigidTransform(quaternion.identity, float3.zero);
            Assert.True(GeometryCompute.FitPlaneAndAlign(points, ref transform));
            // The transform starts at zero and ends at its projection onto the plane, the normal
            // times its dot product with origin, so its y is n.y squared: 0.5 for (0, 1, 1)
            // normalised.
            AssertAlignedOn(normal, origin.y * normal.y * normal.y, transform);

            using var three = new NativeArray<float3>(new[] { points[0], points[1], points[2] }, Allocator.Temp);
            transform = new RigidTransform(quaternion.identity, float3.zero);
            Assert.True(GeometryCompute.FitPlaneAndAlign(three, ref transform));
            AssertAlignedOn(normal, origin.y * normal.y * normal.y, transform);
        }

        [Fact]
        public void FitPlaneAndAlignNeedsThreePointsAndLeavesTheTransformOtherwise()
        {
            using var two = new NativeArray<float3>(new[] { new float3(0, 2, 0), new float3(1, 2, 0) }, Allocator.Temp);
            var transform = new RigidTransform(QuarterTurnAboutY, new float3(5, 0, 6));
            // Two points are too few: the call returns false and the position and rotation stay as
            // given.
            Assert.False(GeometryCompute.FitPlaneAndAlign(two, ref transform));
            AssertClose(new float3(5, 0, 6), transform.pos);
            Assert.Equal(QuarterTurnAboutY.value.y, transform.rot.value.y);

            using var line = new NativeArray<float3>(new[] { new float3(0, 0, 0), new float3(1, 0, 0), new float3(2, 0, 0), new float3(3, 0, 0) }, Allocator.Temp);
            // Four points on one line still return true, but the position stays at (5, 0, 6).
            Assert.True(GeometryCompute.FitPlaneAndAlign(line, ref transform));
            AssertClose(new float3(5, 0, 6), transform.pos);

            using var threeInALine = new NativeArray<float3>(new[] { line[0], line[1], line[2] }, Allocator.Temp);
            // Three points on one line return false and again leave the transform as it was.
            Assert.False(GeometryCompute.FitPlaneAndAlign(threeInALine, ref transform));
            AssertClose(new float3(5, 0, 6), transform.pos);
            Assert.Equal(QuarterTurnAboutY.value.y, transform.rot.value.y);
        }
    }
}
