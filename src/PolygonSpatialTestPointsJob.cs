/*
 * For each position, in parallel, stores the closest point that Intersection.IsPointInsidePolygon
 * reports and a signed distance to it. The distance is negative when the position counts as inside
 * and positive otherwise.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Brivatia
{
	[BurstCompile]
	public struct PolygonSpatialTestPointsJob : IJobParallelFor
	{
		[ReadOnly] public NativeArray<float3> positions;
		[ReadOnly] public NativeArray<float2> polygonPoints;
		[ReadOnly] public float height;
		[ReadOnly] public float4x4 polygonTransform;
		[ReadOnly] public float4x4 invPolygonTransform;

		[WriteOnly] public NativeArray<float> distancesToSurface;
		[WriteOnly] public NativeArray<float3> closestPoints;

		public void Execute(int index)
		{
			float3 pointPos = positions[index];
			bool isInside = Intersection.IsPointInsidePolygon(pointPos, polygonPoints, height, polygonTransform, invPolygonTransform, out float3 closestPoint);

			closestPoints[index] = closestPoint;
			distancesToSurface[index] = math.distance(closestPoint, pointPos) * math.select(1, -1, isInside);
		}
	}
}
