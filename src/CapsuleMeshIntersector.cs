using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    ///     Parallel job system to determine which mesh triangles a capsule is intersecting in local or world space.
    ///     The is a slow operation because the capsule must be tested against every triangle in the mesh.
    ///     Therefore, it is not for real time determinations.
    /// </summary>
    public class CapsuleMeshIntersector : IDisposable
    {

        #region Variables

        /// <summary>
        ///     Just a reference
        /// </summary>
        public Mesh mesh { get; private set; }

        /// <summary>
        ///     Transformed mesh vertices in the native container
        /// </summary>
        private NativeArray<float3> m_vertices;

        /// <summary>
        ///     Triangle indices in the native container
        /// </summary>
        private NativeArray<int> m_indices;

        /// <summary>
        ///     Results of the capsule intersection as the index of each
        ///     intersecting triangle.
        /// </summary>
        private NativeList<int> m_resultTriangles;
        

        /// <summary>
        ///		Returns the indices of the intersecting triangles found by
        ///		the last test.
        /// </summary>
        public NativeList<int> results => m_resultTriangles;

        /// <summary>
        ///     Returns whether or not results were returned from some test
        /// </summary>
        public bool hasResults => results.Length > 0;

        /// <summary>
        ///     Returns a readonly reference to the vertices in their native, parallel
        ///     friendly container.
        /// </summary>
        public NativeArray<float3> meshVertices => m_vertices;

        /// <summary>
        ///     Returns a readonly reference to the mesh indices in their native, parallel
        ///     friendly container.
        /// </summary>
        public NativeArray<int> meshIndices => m_indices;

        /// <summary>
        ///		The number of triangles in the mesh
        /// </summary>
        public int triangleCount => m_indices.Length / 3;
        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor runs upon mesh selection.  All mesh triangle data will be stored in a
        ///     native container in the new job system friendly format.  
        ///     
        ///     No transformations for the mesh are set.  Use the world space
        ///     intersection functions with appropriate world matrices to leave meshes untransformed.
        ///     This generally requires more calculations but leaves render transformations unaffected.
        /// 
        ///     Either set local poisition A and B of the capsule and radius or set world space values.
        ///     Then schedule a job to test for intersections. Calling a function will schedule a job
        ///     then complete it to return results.
        /// </summary>
        /// <param name="mesh">
        ///     Mesh that defines the triangles that will be intersected.
        /// </param>
        public CapsuleMeshIntersector(Mesh mesh)
        {
            // Assign reference and copy the mesh data to job system friendly arrays
            this.mesh = mesh;
            // Vertices and indices must be filled before the results list is made, because
            // triangleCount is read from m_indices.
            mesh.CopyTriangleDataToNativeContainers(ref m_vertices, ref m_indices);
            // One slot per triangle is what lets the job append with AddNoResize: each triangle
            // adds itself at most once, so the list never needs to grow. Persistent memory must be
            // released by Dispose.
            m_resultTriangles = new NativeList<int>(triangleCount, Allocator.Persistent);
        }

        #endregion

        #region Destructors

        ~CapsuleMeshIntersector()
        {
            // Runs only when Dispose was not called, since Dispose suppresses finalization.
            DisposeInternal();
        }

        /// <summary>
        ///     Clean up all elements.  Deallocate disposable natives
        /// </summary>
        public void Dispose()
        {
            DisposeInternal();
            // Containers are already released, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        private void DisposeInternal()
        {
            // IsCreated checks make a repeated call skip containers that were already released.
            if (m_resultTriangles.IsCreated)
            {
                m_resultTriangles.Dispose();
            }
            if (m_vertices.IsCreated)
            {
                m_vertices.Dispose();
            }
            if (m_indices.IsCreated)
            {
                m_indices.Dispose();
            }
        }

        #endregion

        #region Interface

        /// <summary>
        ///     Kickoff a test job to see which triangles the capsule intersects.
        /// </summary>
        /// <param name="capsuleA">
        ///     Vector that points to the capsule's initial point in local space of the mesh
        /// </param>
        /// <param name="capsuleB">
        ///     Vector that points to the capsule's terminal point in local space of the mesh
        /// </param>
        /// <param name="capsuleRadius">
        ///     Local space radius of the capsule.
        /// </param>
        /// <param name="dependency">A job this job will dpeend on before starting</param>
        public JobHandle ScheduleIntersectCapsuleLocalJob(float3 capsuleA, 
                                                          float3 capsuleB, 
                                                          float  capsuleRadius, 
                                                          JobHandle dependency = default)
        {
            // Instantiate job
            IntersectJob job = new IntersectJob
            {
                // Relative to the mesh local space
                indices = m_indices,
                vertices = m_vertices,
                capsuleA = capsuleA,
                capsuleB = capsuleB,
                capsuleRadius = capsuleRadius,

                // Pass our one-append-at-a-time list in
                intersectingTriangles = m_resultTriangles.AsParallelWriter()
            };

            // Schedule a task for each of the triangles in the mesh.
            var jobHandle = job.Schedule(triangleCount, 16, dependency);
            // The list is not cleared here, so a caller scheduling directly must clear results
            // first and complete the handle before reading them. Triangles run in parallel, so
            // result order can vary between runs.
            return (jobHandle);
        }

       
        /// <summary>
        ///     Attempt to intersect a capsule that exists in the mesh local space.
        ///     This operation gets the job done as quickly as possible.  It will not
        ///     yield until results are returned, so performance will suffer if done
        ///     every update.  Use when the feature is not in every update loop.
        /// </summary>
        /// <param name="capsuleA">
        ///     Point A of the capsule in local space
        /// </param>
        /// <param name="capsuleB">
        ///     Point B of the capsule in local space
        /// </param>
        /// <param name="capsuleRadius">
        ///     Distance from capsule central line to the surface in local space
        /// </param>
        /// <returns>
        ///     True if at least one triangle is being intersected by the capsule.
        ///     False if not.
        /// </returns>
        public bool IntersectCapsuleLocal(float3 capsuleA, float3 capsuleB, float capsuleRadius)
        {
            // Clear our previous results and index count
            m_resultTriangles.Clear();

            // A default handle means the job has no dependency.
            var jobHandle = new JobHandle();
            jobHandle = ScheduleIntersectCapsuleLocalJob(capsuleA, capsuleB, capsuleRadius, jobHandle);

            // Signal that the job can start executing and then wait for it to complete
            jobHandle.Complete();
            // Results are read only after Complete above, when every triangle has been tested.
            return m_resultTriangles.Length > 0;
        }
        
        /// <summary>
        ///     Transform a set of world space coordinates to local space and then
        ///     execute the intersection testing job in parallel.
        ///
        ///     This operation gets the job done as quickly as possible.  It will not
        ///     yield until results are returned, so performance will suffer if done
        ///     every update.  Use when the feature is not in every update loop.
        /// </summary>
        /// <param name="capsuleA">
        ///     Point A of the capsule in world space
        /// </param>
        /// <param name="capsuleB">
        ///     Point B of the capsule in world space
        /// </param>
        /// <param name="capsuleRadius">
        ///     Distance from the capsule central line to surface in world space
        /// </param>
        /// <param name="meshWorldMatrix">
        ///     Mesh to world transformation matrix
        /// </param>
        /// <returns>
        ///     True if at least one mesh triangle is being intersected by the capsule.
        ///     False if no intersection occurs
        /// </returns>
        public bool IntersectCapsuleWorld(float3 capsuleA, float3 capsuleB, float capsuleRadius, float4x4 meshWorldMatrix)
        {
            // Get the world to local transform and then scale it to account for the direction
            // with the worst-case distortion
            var worldToLocal = math.inverse(meshWorldMatrix);
            // The radius takes the largest column length of the inverse matrix. Example: uniform
            // scale 2 gives lengths 0.5, halving the radius; scale (1,4,1) gives (1,0.25,1), so
            // the radius stays as given.
            var scale = math.cmax(
                new float3(math.length(worldToLocal.c0), 
                           math.length(worldToLocal.c1), 
                           math.length(worldToLocal.c2)));

            // Test if the local capsule intersects the mesh with a non-unit radius
            return IntersectCapsuleLocal(math.transform(worldToLocal, capsuleA), 
                                         math.transform(worldToLocal, capsuleB), 
                                         capsuleRadius * scale);
        }

        /// <summary>
        ///     Transform a set of world space coordinates to local space and then
        ///     execute the intersection testing job in parallel.
        ///
        ///     This operation gets the job done as quickly as possible.  It will not
        ///     yield until results are returned, so performance will suffer if done
        ///     every update.  Use when the feature is not in every update loop.
        /// </summary>
        /// <param name="capsuleA">
        ///     Point A of the capsule in world space
        /// </param>
        /// <param name="capsuleB">
        ///     Point B of the capsule in world space
        /// </param>
        /// <param name="capsuleRadius">
        ///     Distance from the capsule central line to surface in world space
        /// </param>
        /// <param name="meshWorldTransform">
        ///     Unity Transform object whose local to world matrix places the
        ///     intersection mesh in world space.
        /// </param>
        /// <returns>
        ///     True if at least one mesh test determined an intersection, false otherwise.
        /// </returns>
        public bool IntersectCapsuleWorld(float3 capsuleA, 
                                          float3 capsuleB, 
                                          float capsuleRadius,
                                          Transform meshWorldTransform)
        {
            // localToWorldMatrix is converted to float4x4 for the matrix overload.
            return IntersectCapsuleWorld(capsuleA, capsuleB, capsuleRadius, meshWorldTransform.localToWorldMatrix);
        }

        #endregion

        #region JobTypes

        /// <summary>
        ///     Define per-frame, parallel computation that determines which triangles from
        ///     the mesh's triangle collection intersect with the provided capsule.
        /// </summary>
        [BurstCompile]
        public struct IntersectJob : IJobParallelFor
        {
            [ReadOnly]
            public float3 capsuleA;

            [ReadOnly]
            public float3 capsuleB;

            [ReadOnly]
            public float capsuleRadius;

            [ReadOnly]
            public NativeArray<float3> vertices;

            [ReadOnly]
            public NativeArray<int> indices;

            /// <summary>
            /// ParallelWriter lets every job index append concurrently, but it cannot grow the
            /// list.
            /// </summary>
            [WriteOnly]
            public NativeList<int>.ParallelWriter intersectingTriangles;

            /// <summary>
            ///     Check for triangle intersection
            /// </summary>
            /// <param name="triangleIndex">The index of the triangle undergoing the test</param>
            public void Execute(int triangleIndex)
            {
                // Get the vertices of the candidate triangle from the index array
                var vertA = vertices[indices[triangleIndex * 3]];
                // indices must hold three entries per triangle, each a valid position in vertices;
                // Execute runs for triangleIndex 0 to triangleCount - 1.
                var vertB = vertices[indices[triangleIndex * 3 + 1]];
                var vertC = vertices[indices[triangleIndex * 3 + 2]];

                // Return an intersection index if the triangle undergoes capsule intersection
                if (Intersection.TriangleIntersectsCapsule(vertA, vertB, vertC, capsuleA, capsuleB, capsuleRadius))
                {
                    // Appends within the capacity set in the constructor.
                    intersectingTriangles.AddNoResize(triangleIndex);
                }

                return;
            }
        }


        #endregion
    }
}
