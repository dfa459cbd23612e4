/*
 * Selects the points that lie inside a 2D polygon and returns them sorted by x, then y. The filter
 * job tests each point in parallel with GeometryUtil.IsPointInsidePolygon and appends hits through
 * a parallel writer, so their order varies between runs. The sort job is scheduled after it and
 * gives a fixed order. PointsInsidePolygonFilter2D copies its inputs into persistent arrays it
 * owns and releases them in Dispose.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Brivatia
{
    [BurstCompile]
    public struct FilterPointsByPolygon2DJob : IJobParallelFor
    {
        [ReadOnly] public NativeArray<float2> pointsToFilter;
        [ReadOnly] public NativeArray<float2> polygon;
        
        [WriteOnly] public NativeList<float2>.ParallelWriter filteredPoints;
        
        public void Execute(int index)
        {
            float2 point = pointsToFilter[index];
            
            // Each call rescans the polygon for its minimum x.
            if(GeometryUtil.IsPointInsidePolygon(point, polygon))
            {
                // AddNoResize needs spare capacity. The list is created with room for every input
                // point, so it cannot run out.
                filteredPoints.AddNoResize(point);
            }
        }
    }

    [BurstCompile]
    public struct SortPointsByXYPositionJob : IJob, System.Collections.Generic.IComparer<float2>
    {
        public NativeList<float2> pointList;

        /// <summary>
        /// Orders by x, then by y. For example, (1,2) comes before (1,3), and both come before
        /// (2,0).
        /// </summary>
        public int Compare(float2 a, float2 b)
        {
            if (math.all(a == b))
            {
                return 0;
            }
            else if (a.x < b.x)
            {
                return -1;
            }
            else if (a.x > b.x)
            {
                return 1;
            }
            else if (a.x == b.x && a.y < b.y)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        public void Execute()
        {
            pointList.Sort(this);
        }
    }

    public class PointsInsidePolygonFilter2D : System.IDisposable
    {
        private NativeArray<float2> pointsToFilter;
        private NativeArray<float2> polygonDefinition;
        private NativeList<float2> filteredPoints;

        private FilterPointsByPolygon2DJob filterPointsJob;
        private SortPointsByXYPositionJob sortPointsByXYPositionJob;
        
        public NativeList<float2> filteredPointsList => filteredPoints;
        public NativeArray<float2> filteredPointsArray => filteredPoints.AsArray();
        
        public PointsInsidePolygonFilter2D(float2[] pointsToFilter, float2[] polygon)
        {
            ResetData(pointsToFilter, polygon);
        }
        public PointsInsidePolygonFilter2D(NativeArray<float2> pointsToFilter, NativeArray<float2> polygon)
        {
            ResetData(pointsToFilter, polygon);
        }
        
        public void ResetData(float2[] pointsToFilter, float2[] polygon)
        {
            // Releases any earlier buffers before allocating, so ResetData can be called
            // repeatedly without leaking.
            Dispose();
            
            // The inputs are copied, so the caller keeps ownership of its arrays and may change
            // them afterward.
            this.pointsToFilter = new NativeArray<float2>(pointsToFilter, Allocator.Persistent);
            this.polygonDefinition = new NativeArray<float2>(polygon, Allocator.Persistent);
            
            this.filteredPoints = new NativeList<float2>(pointsToFilter.Length, Allocator.Persistent);
        }
        
        public void ResetData(NativeArray<float2> pointsToFilter, NativeArray<float2> polygon)
        {
            Dispose();
            
            this.pointsToFilter = new NativeArray<float2>(pointsToFilter, Allocator.Persistent);
            this.polygonDefinition = new NativeArray<float2>(polygon, Allocator.Persistent);
            
            this.filteredPoints = new NativeList<float2>(pointsToFilter.Length, Allocator.Persistent);
        }
        
        public void Dispose()
        {
            if(pointsToFilter.IsCreated)
            {
                pointsToFilter.Dispose();
            }
            
            if(polygonDefinition.IsCreated)
            {
                polygonDefinition.Dispose();
            }
            
            if(filteredPoints.IsCreated)
            {
                filteredPoints.Dispose();
            }
        }
        
        /// <summary>
        /// Returns the sort job's handle. The results in filteredPointsList are valid only after
        /// that handle completes. The batch size of 16 points sets how the filter work is split
        /// across worker threads.
        /// </summary>
        public JobHandle ScheduleFilterJobAsync(JobHandle dependency = default)
        {
            // Emptied first, so a repeated filter does not keep the last results or run past the
            // list's capacity.
            filteredPoints.Clear();
            filterPointsJob.pointsToFilter = pointsToFilter;
            filterPointsJob.polygon = polygonDefinition;
            filterPointsJob.filteredPoints = filteredPoints.AsParallelWriter();
            sortPointsByXYPositionJob.pointList = filteredPoints;
            
            JobHandle handle = filterPointsJob.Schedule(pointsToFilter.Length, 16, dependency);
            return sortPointsByXYPositionJob.Schedule(handle);
        }
        
        /// <summary>
        /// Runs both jobs and waits, for callers that need the sorted result at once.
        /// </summary>
        public void ExecuteFilterJobSync()
        {
            JobHandle handle = new JobHandle();
            handle = ScheduleFilterJobAsync(handle);
            handle.Complete();
        }
    }
}
