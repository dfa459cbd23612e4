/*
 * Packs two 0..1 values into one byte as 4-bit parts, x low and y high, each rounded to 0..15.
 */
using UnityEngine;

namespace Brivatia
{
    public static class Packing
    {
        public static byte PackFloat2ToByte(Unity.Mathematics.float2 values)
        {
            var rounded = (Unity.Mathematics.uint2) (Unity.Mathematics.math.saturate(values + .5f/15f) * new Unity.Mathematics.float2(15));
            return (byte) (rounded.x | (rounded.y << 4));
        }
    }
}
