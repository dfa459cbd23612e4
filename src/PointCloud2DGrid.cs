/*
 * Generates an evenly spread random point set in a 2D rectangle, with no two points closer than a
 * given distance. The job grows points outward from randomly chosen active points and tries a
 * fixed number of candidates around each. An active point is dropped when all its candidates fail.
 * A grid whose cells hold at most one point index limits the distance checks to nearby cells.
 * PointCloud2DGrid owns the persistent point list. SetUp or Reset must create that list before
 * GenerateBlueNoiseDistribution runs the job to completion and fills it.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Random = Unity.Mathematics.Random;

namespace Brivatia
{
    [BurstCompile]
    public struct GenerateBlueNosieDistribution2DJob : IJob
    {
        [ReadOnly] public uint randomSeed;
        [ReadOnly] public int sampleCountBeforeRejection;
        [ReadOnly] public float minDistBetweenSamples;
        [ReadOnly] public GridDefinition2D grid;
        /// <summary>
        /// Filled in place. It must be empty on entry, because the first point is recorded in the
        /// cell table as index 0.
        /// </summary>
        public NativeList<float2> points;
        
        public void Execute()
        {
            // spawns holds indices into points that can still produce neighbours. cellsToPoints
            // maps each grid cell to the index of the point in it, or -1 when the cell is empty.
            NativeList<int> spawns = new (grid.cellCount, Allocator.Temp);
            NativeArray<int> cellsToPoints = new (grid.cellCount, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
            for (int i = 0; i < grid.cellCount; ++i)
            {
                cellsToPoints[i] = -1;
            }
            
            // Unity.Mathematics.Random does not accept a zero seed, so 0 is raised to 1. A given
            // seed and grid always produce the same points.
            Random rand = new (math.max(randomSeed, 1));
            
            float2 firstPoint = rand.NextFloat2(grid.min, grid.max);
            points.Add(firstPoint);
            spawns.Add(0);
            int gridPos = Grid.PositionToIndex(firstPoint, grid.min, grid.max, grid.size);
            cellsToPoints[gridPos] = 0;

            while (spawns.Length > 0)
            {
                // NextInt's upper bound is exclusive, so every active spawn can be picked.
                int spawnIndex = rand.NextInt(0, spawns.Length);
                float2 spawnPoint = points[spawns[spawnIndex]];

                bool foundNewPoint = false;
                for (int j = 0; j < sampleCountBeforeRejection; ++j)
                {
                    bool shouldReject = false;
                    float angle = rand.NextFloat(0, math.PI * 2);
                    // Each candidate lies at a random angle and at a distance between the minimum
                    // spacing and twice that from the spawn point.
                    float2 newPointDelta = GeometryUtil.PolarToCartesian(new float2(rand.NextFloat(minDistBetweenSamples, minDistBetweenSamples * 2), angle));
                    
                    float2 newPoint = spawnPoint + newPointDelta;
                    int2 newPointGridPos = Grid.PositionToGridPosition(newPoint, grid.min, grid.max, grid.size);
                    int newPointGridIndex = Grid.GridPositionToIndex(newPointGridPos, grid.size);
                    // A candidate outside the grid gets index -1 and is rejected, as is one that
                    // lands in a cell already holding a point.
                    if (newPointGridIndex > -1 && cellsToPoints[newPointGridIndex] == -1)
                    {
                        // Checks the 5 by 5 block of cells centred on the candidate's cell,
                        // skipping cells outside the grid. With a cell side of minDist/sqrt(2),
                        // two cells span about 1.41 times minDist, so any point closer than
                        // minDist lies within this block.
                        int2 startCheckPos = newPointGridPos - new int2(2);
                        for (int k = 0; k < 25; ++k)
                        {
                            int2 indexerPos = Grid.IndexToGridPosition(k, new int2(5));
                            int cellIndex = Grid.GridPositionToIndex(startCheckPos + indexerPos, grid.size);
                            if (cellIndex <= -1)
                            {
                                continue;
                            }

                            int pointIndex = cellsToPoints[cellIndex];
                            if (pointIndex > -1 && math.distance(points[pointIndex], newPoint) < minDistBetweenSamples)
                            {
                                shouldReject = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        shouldReject = true;
                    }

                    if (!shouldReject)
                    {
                        points.Add(newPoint);
                        int newSpawn = points.Length - 1;
                        spawns.Add(newSpawn);
                        cellsToPoints[Grid.PositionToIndex(newPoint, grid.min, grid.max, grid.size)] = newSpawn;
                        foundNewPoint = true;
                        break;
                    }
                }

                if (!foundNewPoint)
                {
                    // A spawn whose candidates all failed is retired. Each cell takes at most one
                    // point, so the loop ends once no spawns remain.
                    spawns.RemoveAt(spawnIndex);
                }
            }
        }
    }

    public class PointCloud2DGrid : System.IDisposable
    {
        public GridDefinition2D grid { get; private set; }
        private NativeList<float2> points;

        public float minDistanceBetweenSamples { get; private set; }
        public uint randomSeed { get; private set; }

        private GenerateBlueNosieDistribution2DJob blueNoiseDistributionJob;

        /// <summary>
        /// A view over the list rather than a copy, so it changes with the list.
        /// </summary>
        public NativeArray<float2> pointArray => points.AsArray();
        public NativeList<float2> pointList => points;
        public bool isSetUp => points.IsCreated;
        public bool isDataAvailable => points.IsCreated && points.Length > 0;

        /// <summary>
        /// Uses seed 1 when none is given.
        /// </summary>
        public PointCloud2DGrid(float2 minExtent, float2 maxExtent, float minDistanceBetweenSamples) : this(minExtent, maxExtent, minDistanceBetweenSamples, 1)
        {
        }
        public PointCloud2DGrid(float2 minExtent, float2 maxExtent, float minDistanceBetweenSamples, uint randomSeed)
        {
            this.minDistanceBetweenSamples = minDistanceBetweenSamples;
            this.randomSeed = randomSeed;
            
            // The resolution passed is minDist/sqrt(2), so a cell's diagonal equals the minimum
            // spacing. The point list is not allocated here; SetUp or Reset does that.
            this.grid = GridDefinition2D.CreateFromMinMaxAndResolution(minExtent, maxExtent, minDistanceBetweenSamples / math.SQRT2);
        }

        ~PointCloud2DGrid()
        {
            Dispose();
        }
        
        /// <summary>
        /// Rebuilds the grid for new bounds and spacing but keeps randomSeed. It allocates the list
        /// when it is missing and otherwise empties it.
        /// </summary>
        public void Reset(float2 minExtent, float2 maxExtent, float minDistanceBetweenSamples)
        {
            this.minDistanceBetweenSamples = minDistanceBetweenSamples;
            
            this.grid = GridDefinition2D.CreateFromMinMaxAndResolution(minExtent, maxExtent, minDistanceBetweenSamples / math.SQRT2);
            
            if(points.IsCreated)
            {
                // Keeps the existing allocation and grows it to the new cell count, then empties
                // it, so no points are reported until the next generation.
                points.Resize(this.grid.cellCount, NativeArrayOptions.ClearMemory);
                points.Clear();
            }
            else
            {
                SetUp();
            }
        }
        
        public void SetUp()
        {
            if (!points.IsCreated)
            {
                points = new NativeList<float2>(grid.cellCount, Allocator.Persistent);
            }
        }

        public void Dispose()
        {
            if (points.IsCreated)
            {
                points.Dispose();
            }
        }

        /// <summary>
        /// Does nothing until SetUp or Reset has created the list. The job is given this.points
        /// directly, so it fills the owned list. The call blocks until the job is done and replaces
        /// any earlier points.
        /// </summary>
        public void GenerateBlueNoiseDistribution()
        {
            if (!points.IsCreated)
            {
                return;
            }
            
            points.Clear();

            blueNoiseDistributionJob.randomSeed = randomSeed;
            blueNoiseDistributionJob.sampleCountBeforeRejection = 30;
            blueNoiseDistributionJob.minDistBetweenSamples = minDistanceBetweenSamples;
            blueNoiseDistributionJob.points = this.points;
            blueNoiseDistributionJob.grid = this.grid;

            JobHandle handle = new JobHandle();
            handle = blueNoiseDistributionJob.Schedule(handle);
            handle.Complete();
        }
    }
}
