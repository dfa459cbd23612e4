/*
 * Burst job that writes each transform's world position into positions at that transform's index,
 * one transform per Execute call.
 */
using Unity.Burst;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Jobs;

namespace Brivatia
{
    [BurstCompile]
    public struct TransformsToPositionsJob : IJobParallelForTransform
    {
        [WriteOnly] public NativeArray<Unity.Mathematics.float3> positions;

        public void Execute(int index, TransformAccess transform)
        {
            positions[index] = transform.position; // note: this is an implicit conversion.
        }
    }
}
