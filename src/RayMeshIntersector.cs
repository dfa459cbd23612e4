/*
 * Casts one ray against a mesh's triangles with a Burst parallel job and collects the hits. The
 * constructor copies the mesh's vertices and indices into native arrays once. Each IntersectRay
 * call points the job at those arrays, runs one Execute per triangle and waits, so results holds
 * that ray's hits on return. The world overloads move the ray into mesh space first, and Dispose
 * frees the native containers.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Jobs.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;

namespace Brivatia
{
    /// <summary> Class to facilitate the use IntersectJob. </summary>
    public class RayMeshIntersector : System.IDisposable
    {
        public Mesh mesh                            { get; private set; }
        /// <summary>
        /// Hits are in mesh-local space, and their order can vary because workers append in
        /// parallel.
        /// </summary>
        public NativeList<RaycastHit> results       => m_results;
        public bool isCompleted                     => m_jobHandle.IsCompleted;
        public bool isActive                        { get; private set; } = false;
        public bool hasAnyHits                      => results.Length > 0;

        IntersectJob                m_intersectJob;
        JobHandle                   m_jobHandle     = new JobHandle();
        NativeArray<float3>         m_vertices      = new NativeArray<float3>();
        NativeArray<int>            m_indices       = new NativeArray<int>();
        /// <summary>
        /// Starts with capacity 1 and grows only in IntersectRayLocal, from the count the counter
        /// reports.
        /// </summary>
        NativeList<RaycastHit>      m_results       = new NativeList<RaycastHit>(1, Allocator.Persistent);
        NativeCounter               m_resultCounter = new NativeCounter(Allocator.Persistent);

        /// <summary> Copies the mesh's triangles into the arrays that the job reads. </summary>
        public RayMeshIntersector(Mesh mesh)
        {
            this.mesh = mesh;
            mesh.CopyTriangleDataToNativeContainers(ref m_vertices, ref m_indices);
        }

        ~RayMeshIntersector() { Dispose(); }

        public void Dispose()
        {
            // Waits for any scheduled job so no worker still reads the containers being freed.
            m_jobHandle.Complete();

            if (m_resultCounter.IsCreated) m_resultCounter.Dispose();
            if (m_results.IsCreated)       m_results.Dispose();
            if (m_indices.IsCreated)       m_indices.Dispose();
            if (m_vertices.IsCreated)      m_vertices.Dispose();
            // Released already, so the finalizer must not run this again on its own thread.
            System.GC.SuppressFinalize(this);
        }

        public void IntersectRayLocal(float3 rayOriginLocal, float3 rayVectorLocal)
        {
            // If the count that Reset returns exceeds the capacity, the list grows to it before
            // the job runs, because the job only stores hits up to hitCapacity.
            int resultCount = m_resultCounter.Reset();

            // Reserve space if needed.
            results.Clear();
            if (resultCount > results.Capacity)
                results.SetCapacity(resultCount);

            m_intersectJob.rayOrigin   = rayOriginLocal;
            m_intersectJob.rayVector   = rayVectorLocal;
            m_intersectJob.vertices    = m_vertices;
            m_intersectJob.indices     = m_indices;
            // The job stops storing hits at this capacity, because AddNoResize through the
            // parallel writer cannot grow the list.
            m_intersectJob.hitCapacity = results.Capacity;
            m_intersectJob.hits        = results.AsParallelWriter();
            m_intersectJob.hitCount    = m_resultCounter;

            var triangleCount = m_indices.Length / 3;
            // Roughly one batch per worker; e.g. 1200 triangles on 4 workers gives batches of 300.
            // The inner max avoids dividing by zero, the outer keeps a batch at least one triangle
            // when there are fewer triangles than workers.
            m_jobHandle = m_intersectJob.Schedule(triangleCount, math.max(triangleCount / math.max(JobsUtility.JobWorkerCount, 1), 1));

            // Completing at once makes the call synchronous, so results is final when it returns.
            m_jobHandle.Complete();
        }

        public void IntersectRayWorld(float3 rayOriginWorld, float3 rayVectorWorld, float4x4 meshWorldMatrix)
        {
            // The inverse maps world into mesh space; the origin is transformed as a point, while
            // the vector gets only the rotation and scale, without translation.
            var worldToLocal = math.inverse(meshWorldMatrix);
            var rayOriginLocal = math.transform(worldToLocal, rayOriginWorld);
            var rayVectorLocal = math.rotate(worldToLocal, rayVectorWorld);
            IntersectRayLocal(rayOriginLocal, rayVectorLocal);
        }

        public void IntersectRayWorld(float3 rayOriginWorld, float3 rayVectorWorld, Transform meshWorldTransform)
        {
            IntersectRayWorld(rayOriginWorld, rayVectorWorld, meshWorldTransform.localToWorldMatrix);
        }

        [BurstCompile]
        public struct IntersectJob : IJobParallelFor
        {
            [ReadOnly] public float3                            rayOrigin;
            [ReadOnly] public float3                            rayVector;
            [ReadOnly] public NativeArray<float3>               vertices;
            [ReadOnly] public NativeArray<int>                  indices;
            [ReadOnly] public int                               hitCapacity;
            [WriteOnly] public NativeList<RaycastHit>.ParallelWriter hits;
            [WriteOnly] public NativeCounter                    hitCount;

            public void Execute(int index)
            {
                // Each triangle reads three consecutive indices; e.g. index 2 reads indices 6, 7
                // and 8.
                var v0 = vertices[indices[index*3+0]];
                var v1 = vertices[indices[index*3+1]];
                var v2 = vertices[indices[index*3+2]];

                // rayLengthRel is used as a multiple of rayVector: the point is origin plus vector
                // times it, and the distance multiplies it by the vector's length.
                if (Intersection.RayIntersectsTriangle(v0, v1, v2, rayOrigin, rayVector, out float rayLengthRel))
                {
                    // Hits past hitCapacity are still counted but not stored.
                    if (hitCount.Increment() <= hitCapacity)
                    {
                        // The two unit edges are generally not perpendicular, so their cross
                        // product is shorter than one and is normalized again below.
                        var localNormal = math.cross(math.normalize(v1 - v0), math.normalize(v2 - v0));
                        hits.AddNoResize(new RaycastHit()
                        {
                            distance = rayLengthRel * math.length(rayVector),
                            point    = rayOrigin + rayVector * rayLengthRel,
                            normal   = math.normalize(localNormal),
                        });
                    }
                }
            }
        }
    }
}
