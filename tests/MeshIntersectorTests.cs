/*
 * Tests RayMeshIntersector and CapsuleMeshIntersector on tiny Unity meshes. Each query is made in
 * mesh-local space, then in world space through a float4x4 or a GameObject transform, both moved
 * 10 along x. Hits are read back from results. Ray hit points come back in local coordinates: a
 * world ray at x = 10.75 reports x = 0.75. Each intersector is disposed by a using declaration.
 */
using System.Linq;
using Brivatia;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace Brivatia.Tests
{
    public class MeshIntersectorTests
    {
        /// <summary>A unit quad on y = 0, wound as Unity winds a face that looks up.</summary>
        private static Mesh Quad()
        {
            // Triangle 0 covers the half with x ≥ z and triangle 1 the half with z ≥ x. So (0.75,
            // _, 0.25) lands in triangle 0 and (0.25, _, 0.75) in triangle 1.
            return new Mesh
            {
                vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1) },
                triangles = new[] { 0, 1, 2, 0, 2, 3 },
            };
        }

        /// <summary>
        /// Has the same 10-unit x offset as the GameObject holders below, so the world and
        /// transform queries share coordinates.
        /// </summary>
        private static readonly float4x4 MovedRight = float4x4.TRS(new float3(10, 0, 0), quaternion.identity, new float3(1));

        [Fact]
        public void RayMeshIntersectorReportsTheHitOfTheCrossedTriangleAndNoneOnAMiss()
        {
            using var intersector = new RayMeshIntersector(Quad());
            // A ray from height 2 straight down hits at distance 2. The normal is compared by
            // absolute y, so either facing passes.
            intersector.IntersectRayLocal(new float3(0.75f, 2, 0.25f), new float3(0, -1, 0));
            Assert.True(intersector.hasAnyHits);
            RaycastHit hit = intersector.results[0];
            Assert.Equal(2f, hit.distance, 5);
            Assert.Equal(new Vector3(0.75f, 0, 0.25f), hit.point);
            Assert.Equal(1f, math.abs(hit.normal.y), 5);

            intersector.IntersectRayLocal(new float3(2, 2, 2), new float3(0, -1, 0));
            Assert.False(intersector.hasAnyHits);

            // World x = 10.75 maps back to local 0.75 under MovedRight.
            intersector.IntersectRayWorld(new float3(10.75f, 2, 0.25f), new float3(0, -1, 0), MovedRight);
            Assert.Equal(new Vector3(0.75f, 0, 0.25f), intersector.results[0].point);

            var holder = new GameObject("mesh holder");
            holder.transform.position = new Vector3(10, 0, 0);
            intersector.IntersectRayWorld(new float3(10.25f, 2, 0.75f), new float3(0, -1, 0), holder.transform);
            Assert.Equal(new Vector3(0.25f, 0, 0.75f), intersector.results[0].point);
            // With the holder at x = 10, world x = 0.25 is local -9.75, which is off the quad.
            intersector.IntersectRayWorld(new float3(0.25f, 2, 0.75f), new float3(0, -1, 0), holder.transform);
            Assert.False(intersector.hasAnyHits);
        }

        [Fact]
        public void RayMeshIntersectorMakesRoomForTheHitsThatTheCallBeforeFound()
        {
            Mesh twoFloors = Quad();
            // Triangle 0 lies at y = 0 and triangle 1 at y = 1, both over the x ≥ z half, so one
            // vertical ray crosses both.
            twoFloors.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(1, 1, 1) };
            twoFloors.triangles = new[] { 0, 1, 2, 3, 4, 5 };
            using var intersector = new RayMeshIntersector(twoFloors);

            // The first call reports only one of the two crossings. The next identical call
            // reports both, at distances 1 and 2, which sum to 3.
            intersector.IntersectRayLocal(new float3(0.75f, 2, 0.25f), new float3(0, -1, 0));
            Assert.Equal(1, intersector.results.Length);
            intersector.IntersectRayLocal(new float3(0.75f, 2, 0.25f), new float3(0, -1, 0));
            Assert.Equal(2, intersector.results.Length);
            Assert.Equal(3f, intersector.results[0].distance + intersector.results[1].distance, 5);
        }

        [Fact]
        public void CapsuleMeshIntersectorListsTheTouchedTrianglesAndNoneFarAway()
        {
            using var intersector = new CapsuleMeshIntersector(Quad());
            Assert.Equal(2, intersector.triangleCount);

            // (0.75,0.25) is about 0.35 from the diagonal x = z, more than the 0.1 radius, so only
            // triangle 0 is listed. Results hold triangle indices.
            Assert.True(intersector.IntersectCapsuleLocal(new float3(0.75f, 1, 0.25f), new float3(0.75f, -1, 0.25f), 0.1f));
            Assert.Equal(new[] { 0 }, intersector.results.ToArray());

            // A miss leaves hasResults false, so the earlier hit is not carried over.
            Assert.False(intersector.IntersectCapsuleLocal(new float3(5, 1, 5), new float3(5, -1, 5), 0.1f));
            Assert.False(intersector.hasResults);

            // World (10.25,0.75) is local (0.25,0.75), inside triangle 1.
            Assert.True(intersector.IntersectCapsuleWorld(new float3(10.25f, 1, 0.75f), new float3(10.25f, -1, 0.75f), 0.1f, MovedRight));
            Assert.Equal(new[] { 1 }, intersector.results.ToArray());

            var holder = new GameObject("mesh holder");
            holder.transform.position = new Vector3(10, 0, 0);
            Assert.True(intersector.IntersectCapsuleWorld(new float3(10.75f, 1, 0.25f), new float3(10.75f, -1, 0.25f), 0.1f, holder.transform));
            Assert.Equal(new[] { 0 }, intersector.results.ToArray());
            Assert.False(intersector.IntersectCapsuleWorld(new float3(0.75f, 1, 0.25f), new float3(0.75f, -1, 0.25f), 0.1f, holder.transform));

            // Results are emptied before the job runs. The capsule at (0.5,0.5) sits on the shared
            // diagonal, so both triangles count.
            intersector.results.Clear();
            intersector.ScheduleIntersectCapsuleLocalJob(new float3(0.5f, 1, 0.5f), new float3(0.5f, -1, 0.5f), 0.1f).Complete();
            Assert.Equal(2, intersector.results.Length);
        }
    }
}
