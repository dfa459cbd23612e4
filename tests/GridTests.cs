/*
 * Checks the spatial test jobs, the polygon point filter, the Grid index helpers and blue-noise
 * point generation on small hand-worked cases. Each job is scheduled over all positions and
 * completed before its output arrays are read. The filter is run through both its sync and async
 * paths, and both give the same sorted result. On a new PointCloud2DGrid, generating before SetUp
 * leaves no data. Grid functions report any position or index off the grid as -1.
 */
using System.Linq;
using Brivatia;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Xunit;

namespace Brivatia.Tests
{
    public class GridTests
    {
        [Fact]
        public void SpatialTestJobsGiveSignedDistancesAndClosestSurfacePoints()
        {
            using var positions = new NativeArray<float3>(new[] { new float3(1.8f, 0.5f, 1), new float3(3, 0.5f, 1) }, Allocator.TempJob);
            using var distances = new NativeArray<float>(2, Allocator.TempJob);
            using var closest = new NativeArray<float3>(2, Allocator.TempJob);

            // The cuboid is centred at (1, 0.5, 1) with side 2, so it spans x 0 to 2; the job is
            // given both the matrix and its inverse.
            float4x4 cuboid = float4x4.TRS(new float3(1, 0.5f, 1), quaternion.identity, new float3(2));
            new CuboidSpatialTestPointsJob
            {
                positions = positions,
                cuboidTransform = cuboid,
                invCuboidTransform = math.inverse(cuboid),
                distancesToSurface = distances,
                closestPoints = closest,
            }.Schedule(positions.Length, 1).Complete();
            // Distances are signed. The point at x 1.8 is inside, 0.2 from the face at x 2, so it
            // gives -0.2; the point at x 3 is 1 outside. Both have their closest surface point at
            // x 2.
            Assert.Equal(new[] { -0.2f, 1f }, distances.Select(d => (float)System.Math.Round(d, 4)));
            Assert.Equal(2f, closest[0].x, 4);
            Assert.Equal(2f, closest[1].x, 4);

            // A 10 x 2 x 2 bar: the nearest face of (4, 0.5, 0) is y = 1, not x = 5.
            float4x4 bar = float4x4.TRS(float3.zero, quaternion.identity, new float3(10, 2, 2));
            // For an inside point the call returns true and gives the closest point on the nearest
            // face.
            Assert.True(Intersection.IsPointInsideCuboid(new float3(4, 0.5f, 0), bar, math.inverse(bar), out float3 barClosest));
            GeometryTests.AssertClose(new float3(4, 1, 0), barClosest);

            using var square = new NativeArray<float2>(new[] { new float2(0, 0), new float2(2, 0), new float2(2, 2), new float2(0, 2) }, Allocator.TempJob);
            // The square spans 0 to 2 with a height of 1 and identity transforms, and the same two
            // points give the same signed distances as with the cuboid.
            new PolygonSpatialTestPointsJob
            {
                positions = positions,
                polygonPoints = square,
                height = 1,
                polygonTransform = float4x4.identity,
                invPolygonTransform = float4x4.identity,
                distancesToSurface = distances,
                closestPoints = closest,
            }.Schedule(positions.Length, 1).Complete();
            Assert.Equal(new[] { -0.2f, 1f }, distances.Select(d => (float)System.Math.Round(d, 4)));
            Assert.Equal(2f, closest[1].x, 4);
        }

        [Fact]
        public void PolygonFilterKeepsOnlyThePointsInsideSortedByXThenY()
        {
            var points = new[] { new float2(3, 1), new float2(1, 3), new float2(9, 9), new float2(1, 1), new float2(-1, 2), new float2(3, 0.5f) };
            var polygon = new[] { new float2(0, 0), new float2(4, 0), new float2(4, 4), new float2(0, 4) };
            // (9, 9) and (-1, 2) fall outside the square, and the rest come out sorted by x, then
            // by y.
            var expected = new[] { new float2(1, 1), new float2(1, 3), new float2(3, 0.5f), new float2(3, 1) };

            using (var filter = new PointsInsidePolygonFilter2D(points, polygon))
            {
                filter.ExecuteFilterJobSync();
                Assert.Equal(expected, filter.filteredPointsArray.ToArray());
            }

            using var nativePoints = new NativeArray<float2>(points, Allocator.Temp);
            using var nativePolygon = new NativeArray<float2>(polygon, Allocator.Temp);
            // When the filter is built from NativeArrays, the result is read from
            // filteredPointsList instead of filteredPointsArray.
            using (var filter = new PointsInsidePolygonFilter2D(nativePoints, nativePolygon))
            {
                filter.ScheduleFilterJobAsync().Complete();
                Assert.Equal(expected, filter.filteredPointsList.ToArray());
                // A sync run after the async one gives the same four points, so each run replaces
                // the list rather than appending to it.
                filter.ExecuteFilterJobSync();
                Assert.Equal(expected, filter.filteredPointsList.ToArray());

                // ResetData swaps in new points and a new polygon; (5, 5) lies on the square's
                // edge and is not kept, so the list ends empty.
                filter.ResetData(new[] { new float2(5, 5) }, polygon);
                filter.ExecuteFilterJobSync();
                Assert.Equal(0, filter.filteredPointsList.Length);
            }
        }

        [Fact]
        public void GridConvertsPositionsAndIndicesBothWays()
        {
            var size = new int2(4, 3);
            // Indices run row by row with x fastest: (2, 1) in a 4-wide grid is 2 + 1 x 4 = 6.
            Assert.Equal(6, Grid.GridPositionToIndex(new int2(2, 1), size));
            Assert.Equal(new int2(2, 1), Grid.IndexToGridPosition(6, size));
            // A 10-unit area split into 5 cells gives cells 2 wide, so x 7 falls in cell 3.
            Assert.Equal(new int2(3, 0), Grid.PositionToGridPosition(new float2(7, 0), float2.zero, new float2(10), new int2(5)));
            // (7, 7) falls in cell (3, 3), index 3 + 3 x 5 = 18.
            Assert.Equal(18, Grid.PositionToIndex(new float2(7, 7), float2.zero, new float2(10), new int2(5)));

            var extent = new int3(4, 3, 2);
            // In 3D z varies slowest: (1, 2, 1) is 1 + 2 x 4 + 1 x 4 x 3 = 21.
            Assert.Equal(21, Grid.GridPositionToIndex(new int3(1, 2, 1), extent));
            Assert.Equal(new int3(1, 2, 1), Grid.IndexToGridPosition(21, extent));
            // Here the cells are 1 unit wide, so (1.5, 2.5, 1.5) falls in (1, 2, 1).
            Assert.Equal(new int3(1, 2, 1), Grid.PositionToGridPosition(new float3(1.5f, 2.5f, 1.5f), float3.zero, new float3(4, 3, 2), extent));
            Assert.Equal(21, Grid.PositionToIndex(new float3(1.5f, 2.5f, 1.5f), float3.zero, new float3(4, 3, 2), extent));

            var input = new int3(1, 2, 3);
            // Rotation 1 shifts the components one place to the right, so (1, 2, 3) becomes (3, 1,
            // 2).
            Assert.Equal(new int3(3, 1, 2), Grid.RotateAxes(input, 1));
            for (int rotation = 0; rotation < 3; rotation++)
            {
                Assert.Equal(input, Grid.InverseRotateAxes(Grid.RotateAxes(input, rotation), rotation));
                var transform = new int4(10, -2, 5, rotation);
                // The int4 holds an offset in xyz and an axis rotation in w; each inverse undoes
                // its forward call for rotations 0 to 2.
                Assert.Equal(input, Grid.InverseTransform(Grid.Transform(input, transform), transform));
            }
            // The rotation is applied before the offset: (1, 2, 3) turns to (3, 1, 2), and then x
            // gains 10.
            Assert.Equal(new int3(13, 1, 2), Grid.Transform(input, new int4(10, 0, 0, 1)));

            GridDefinition2D definition = GridDefinition2D.CreateFromMinMaxAndResolution(float2.zero, new float2(10, 10), new float2(3));
            // 10 / 3 is 3.33 cells, rounded up to 4 per axis and 16 in all; the origin is the
            // centre of the area.
            Assert.Equal(new int2(4, 4), definition.size);
            Assert.Equal(16, definition.cellCount);
            Assert.Equal(new float2(5, 5), definition.origin);
        }

        [Fact]
        public void GridGivesMinusOneOffTheGrid()
        {
            var size = new int2(4, 3);
            // Valid coordinates run from 0 to size - 1, so x 4 in a 4-wide grid and y -1 are both
            // off the grid.
            Assert.Equal(-1, Grid.GridPositionToIndex(new int2(4, 0), size));
            Assert.Equal(-1, Grid.GridPositionToIndex(new int2(0, -1), size));
            // 12 = 4 x 3 is one past the last cell.
            Assert.Equal(new int2(-1), Grid.IndexToGridPosition(12, size));
            Assert.Equal(new int2(-1), Grid.PositionToGridPosition(new float2(11, 5), float2.zero, new float2(10), new int2(5)));
            // The upper edge itself, x 10 of a 10-unit area, is off the grid, so each range is
            // half-open.
            Assert.Equal(-1, Grid.PositionToIndex(new float2(10, 5), float2.zero, new float2(10), new int2(5)));

            var extent = new int3(4, 3, 2);
            Assert.Equal(-1, Grid.GridPositionToIndex(new int3(0, 0, 2), extent));
            Assert.Equal(new int3(-1), Grid.IndexToGridPosition(-1, extent));
            // The same holds in 3D: x 4 equals the 4-unit size and gives -1.
            Assert.Equal(-1, Grid.PositionToIndex(new float3(4, 0, 0), float3.zero, new float3(4, 3, 2), extent));

            GridDefinition2D inverted = GridDefinition2D.CreateFromMinMaxAndResolution(new float2(5), float2.zero, new float2(1));
            // A min above the max still gives a definition with one cell.
            Assert.Equal(1, inverted.cellCount);
        }

        [Fact]
        public void BlueNoisePointsFillTheAreaApartAndRepeatForTheSameSeed()
        {
            float2[] Generate(uint seed)
            {
                using var cloud = new PointCloud2DGrid(float2.zero, new float2(10, 8), 1f, seed);
                // A new cloud starts not set up, and generating before SetUp yields no data.
                Assert.False(cloud.isSetUp);
                cloud.GenerateBlueNoiseDistribution();
                Assert.False(cloud.isDataAvailable);
                cloud.SetUp();
                cloud.GenerateBlueNoiseDistribution();
                return cloud.pointArray.ToArray();
            }

            float2[] points = Generate(3);
            // Every point lies within the 10 by 8 area, edges included.
            Assert.All(points, p => Assert.True(p.x >= 0 && p.x <= 10 && p.y >= 0 && p.y <= 8, $"{p} outside"));
            for (int i = 0; i < points.Length; i++)
            {
                for (int j = i + 1; j < points.Length; j++)
                {
                    // No two points are closer than 1, the minimum distance passed to the
                    // constructor.
                    Assert.True(math.distance(points[i], points[j]) >= 1f, $"{points[i]} and {points[j]} too close");
                }
            }
            // No spot of the area is further than twice the minimum distance from a point.
            for (float x = 0; x <= 10; x += 0.5f)
            {
                for (float y = 0; y <= 8; y += 0.5f)
                {
                    var spot = new float2(x, y);
                    Assert.Contains(points, p => math.distance(p, spot) < 2f);
                }
            }
            // The seed fixes the result: seed 3 gives the same points again, and seed 4 gives
            // different ones.
            Assert.Equal(points, Generate(3));
            Assert.NotEqual(points, Generate(4));

            using var resized = new PointCloud2DGrid(float2.zero, new float2(10, 8), 1f, 3);
            // Reset changes the area to 4 by 4 and the minimum distance to 2, and the points
            // generated next stay inside the new area.
            resized.Reset(float2.zero, new float2(4, 4), 2f);
            resized.GenerateBlueNoiseDistribution();
            Assert.All(resized.pointArray.ToArray(), p => Assert.True(p.x <= 4 && p.y <= 4, $"{p} outside"));
            resized.Reset(float2.zero, new float2(6, 6), 2f);
            // A further Reset discards the generated points until the next generation.
            Assert.False(resized.isDataAvailable);
            resized.Dispose();
            // Dispose leaves the cloud not set up.
            Assert.False(resized.isSetUp);
        }
    }
}
