/*
 * Converts an axis-aligned box, given as centre and half-extents, into the axis-aligned box that
 * encloses it after a rotation or a 4x4 transform. The two out-parameter overloads transform all
 * eight corner offsets of the box and keep the per-axis maximum. The two Bounds overloads unpack a
 * UnityEngine.Bounds, call the matching overload and rebuild a Bounds from the result.
 */
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;

namespace Brivatia
{
    public static class Bounding
    {
        [BurstCompile]
        public static void LocalToWorldBounds(quaternion localToWorldRotation, float3 localCentre, float3 localExtent, out float3 worldCentre, out float3 worldExtent)
        {
            // Each line rotates one of the eight sign patterns of the extent and keeps the
            // component-wise maximum, starting from zero so the result is never negative. For a
            // 90° turn about z and extent (2, 1, 0), the corners rotate to (-1, 2, 0), (1, 2, 0),
            // (-1, -2, 0) and (1, -2, 0), giving extent (1, 2, 0).
            var worldExtentTemp = math.max(float3.zero, math.rotate(localToWorldRotation, localExtent));
            worldExtentTemp = math.max(worldExtentTemp, math.rotate(localToWorldRotation, new float3(localExtent.x, localExtent.y, -localExtent.z)));
            worldExtentTemp = math.max(worldExtentTemp, math.rotate(localToWorldRotation, new float3(localExtent.x, -localExtent.y, localExtent.z)));
            worldExtentTemp = math.max(worldExtentTemp, math.rotate(localToWorldRotation, new float3(-localExtent.x, localExtent.y, localExtent.z)));
            worldExtentTemp = math.max(worldExtentTemp, math.rotate(localToWorldRotation, new float3(localExtent.x, -localExtent.y, -localExtent.z)));
            worldExtentTemp = math.max(worldExtentTemp, math.rotate(localToWorldRotation, new float3(-localExtent.x, -localExtent.y, localExtent.z)));
            worldExtentTemp = math.max(worldExtentTemp, math.rotate(localToWorldRotation, new float3(-localExtent.x, localExtent.y, -localExtent.z)));
            worldExtentTemp = math.max(worldExtentTemp, math.rotate(localToWorldRotation, new float3(-localExtent.x, -localExtent.y, -localExtent.z)));

            // Only the rotation is applied to the centre; this overload has no translation, so the
            // centre turns about the origin.
            worldCentre = math.rotate(localToWorldRotation, localCentre);
            worldExtent = worldExtentTemp;
        }

        [BurstCompile]
        public static Bounds LocalToWorldBounds(quaternion localToWorldRotation, Bounds localBounds)
        {
            LocalToWorldBounds(localToWorldRotation, localBounds.center, localBounds.extents, out float3 worldCenter, out float3 worldExtents);
            // Bounds takes a full size, so the half-extents are doubled.
            return new Bounds(worldCenter, worldExtents * 2);
        }

        [BurstCompile]
        public static void LocalToWorldBounds(float4x4 localToWorldMatrix, float3 localCentre, float3 localExtent, out float3 worldCentre, out float3 worldExtent)
        {
            // A w of 0 drops the matrix's translation column, so only rotation, scale and shear
            // affect the corner offsets; a scale of 3 on x triples the x extent.
            var worldExtentTemp = math.max(float3.zero, math.mul(localToWorldMatrix, new float4(localExtent, 0f)).xyz);
            worldExtentTemp = math.max(worldExtentTemp, math.mul(localToWorldMatrix, new float4(localExtent.x, localExtent.y, -localExtent.z, 0f)).xyz);
            worldExtentTemp = math.max(worldExtentTemp, math.mul(localToWorldMatrix, new float4(localExtent.x, -localExtent.y, localExtent.z, 0f)).xyz);
            worldExtentTemp = math.max(worldExtentTemp, math.mul(localToWorldMatrix, new float4(-localExtent.x, localExtent.y, localExtent.z, 0f)).xyz);
            worldExtentTemp = math.max(worldExtentTemp, math.mul(localToWorldMatrix, new float4(localExtent.x, -localExtent.y, -localExtent.z, 0f)).xyz);
            worldExtentTemp = math.max(worldExtentTemp, math.mul(localToWorldMatrix, new float4(-localExtent.x, -localExtent.y, localExtent.z, 0f)).xyz);
            worldExtentTemp = math.max(worldExtentTemp, math.mul(localToWorldMatrix, new float4(-localExtent.x, localExtent.y, -localExtent.z, 0f)).xyz);
            worldExtentTemp = math.max(worldExtentTemp, math.mul(localToWorldMatrix, new float4(-localExtent.x, -localExtent.y, -localExtent.z, 0f)).xyz);

            // A w of 1 keeps the translation, so the centre is moved as well as turned and scaled.
            worldCentre = math.mul(localToWorldMatrix, new float4(localCentre, 1f)).xyz;
            worldExtent = worldExtentTemp;
        }

        [BurstCompile]
        public static Bounds LocalToWorldBounds(float4x4 localToWorldMatrix, Bounds localBounds)
        {
            LocalToWorldBounds(localToWorldMatrix, localBounds.center, localBounds.extents, out float3 worldCenter, out float3 worldExtents);
            return new Bounds(worldCenter, worldExtents * 2);
        }
    }
}
