using Unity.Burst;
using Unity.Mathematics;

namespace Brivatia
{
    /// <summary>
    /// Flat indices are row-major with x varying fastest. Out-of-range input gives -1 (or a vector
    /// of -1) instead of throwing, and that -1 passes through the chained calls.
    /// </summary>
    public static class Grid
    {
        #region GridPositionIndex

        /// <summary>
        ///     Map the grid position to the 1D index
        /// </summary>
        [BurstCompile]
        public static int GridPositionToIndex(int2 gridPosition, int2 gridSize)
        {
            if (math.any(gridPosition < int2.zero) || math.any(gridPosition >= gridSize)) return -1;
            // Example: size (4,3), position (2,1) gives 2 + 1*4 = 6.
            return gridPosition.x + gridPosition.y * gridSize.x;
        }

        #endregion

        #region PositionGridPosition

        [BurstCompile]
        public static int2 PositionToGridPosition(float2 position, float2 min, float2 max, int2 gridSize)
        {
            if (math.any(position < min) || math.any(position > max)) return new int2(-1);
            // max must exceed min on every axis or this divides by zero.
            var normalized = (position - min) / (max - min);
            // The cast truncates: min 0, max 10, size 5, position 7 gives 0.7*5 = 3.5, cell 3. A
            // position equal to max gives gridSize on that axis, which GridPositionToIndex turns
            // into -1.
            return (int2)(gridSize * normalized);
        }

        #endregion

        #region PositionIndex

        [BurstCompile]
        public static int PositionToIndex(float2 position, float2 min, float2 max, int2 gridSize)
        {
            return GridPositionToIndex(PositionToGridPosition(position, min, max, gridSize), gridSize);
        }


        [BurstCompile]
        public static int2 IndexToGridPosition(int index, int2 gridSize)
        {
            var range = gridSize.x * gridSize.y;
            if (index < 0 || index >= range) return new int2(-1);
            // Inverse of GridPositionToIndex: index 6 in size (4,3) gives (6 % 4, 6 / 4) = (2,1).
            return new int2(index % gridSize.x, index / gridSize.x);
        }

        #endregion

        #region GridPositionIndex

        /// <summary>
        ///     Map the grid position to the 1D index
        /// </summary>
        [BurstCompile]
        public static int GridPositionToIndex(int3 gridPosition, int3 gridExtent)
        {
            if (math.any(gridPosition < int3.zero) || math.any(gridPosition >= gridExtent)) return -1;
            // Example: extent (4,3,2), position (1,2,1) gives 1 + 2*4 + 1*12 = 21.
            return gridPosition.x + gridPosition.y * gridExtent.x + gridPosition.z * gridExtent.y * gridExtent.x;
        }

        /// <summary>
        ///     Map the index to the 3D grid position
        /// </summary>
        /// <param name="index"></param>
        /// <param name="gridExtent"></param>
        /// <returns></returns>
        [BurstCompile]
        public static int3 IndexToGridPosition(int index, int3 gridExtent)
        {
            var total = gridExtent.x * gridExtent.y * gridExtent.z;
            if (index < 0 || index >= total) return new int3(-1);
            var gridPosition = int3.zero;

            var n = gridExtent.x * gridExtent.y;
            gridPosition.z = index / n;
            // Index 21 in extent (4,3,2): z = 21/12 = 1, y = 21/4 % 3 = 2, x = 21 % 4 = 1.
            gridPosition.y = index / gridExtent.x % gridExtent.y;
            gridPosition.x = index % gridExtent.x;
            return gridPosition;
        }

        #endregion

        #region PositionGridPosition

        [BurstCompile]
        public static int3 PositionToGridPosition(float3 position, float3 min, float3 max, int3 gridSize)
        {
            // max is excluded here, so every accepted point truncates to a cell below gridSize.
            if (math.any(position < min) || math.any(position >= max)) return new int3(-1);
            var normalized = (position - min) / (max - min);
            return (int3)(gridSize * normalized);
        }

        #endregion

        #region PositionIndex

        [BurstCompile]
        public static int PositionToIndex(float3 position, float3 min, float3 max, int3 gridSize)
        {
            return GridPositionToIndex(PositionToGridPosition(position, min, max, gridSize), gridSize);
        }

        #endregion

        #region RotateAxesWrapper

        /// <summary>
        ///     Rotate int3 axes
        ///     0 = [0, 1, 2]
        ///     1 = [2, 0, 1]
        ///     2 = [1, 2, 0]
        /// </summary>
        /// <param name="input">Input coordinates you wish to rotate before wrapping</param>
        /// <param name="rotation">Number of axis rotations</param>
        /// <returns>Int3 with rotated axes</returns>
        [BurstCompile]
        public static int3 RotateAxes(int3 input, int rotation)
        {
            // A negative rotation leaves a negative remainder, which matches no case and returns
            // input unchanged. Example: (1,2,3) with rotation 1 gives (3,1,2).
            switch (rotation % 3)
            {
                case 0: break;
                case 1:
                    return input.zxy;
                case 2:
                    return input.yzx;
            }

            return input;
        }

        /// <summary>
        ///     Rotate int3 axes inverse of RotateAxes. Vectors rotated via Apply and Invert are the identity
        ///     of one another.
        ///     0 = [0, 1, 2]
        ///     1 = [1, 2, 0]
        ///     2 = [2, 0, 1]
        /// </summary>
        /// <param name="input">Input coordinates you wish to rotate before wrapping, rotated counter clockwise</param>
        /// <param name="rotation">Number of axis rotations</param>
        /// <returns>Int3 with rotated axes</returns>
        [BurstCompile]
        public static int3 InverseRotateAxes(int3 input, int rotation)
        {
            switch (rotation % 3)
            {
                case 0: break;
                case 1:
                    // yzx undoes zxy: (3,1,2).yzx is (1,2,3).
                    return input.yzx;
                case 2:
                    return input.zxy;
            }

            return input;
        }

        #endregion

        #region TransformWrapper

        /// <summary>
        ///     Rotate and translate an int3.
        ///     Mirrors the float4 Matrix, where the translation in axes are part of the quaternion
        ///     and the translation is xyz.
        /// </summary>
        /// <param name="input">An input int relative to the transform</param>
        /// <param name="transform">
        ///     xyz are translated amounts, w is the axes value to rotate by.
        /// </param>
        /// <returns></returns>
        [BurstCompile]
        public static int3 Transform(int3 input, int4 transform)
        {
            // Rotation is applied before translation: (1,2,3) with transform (10,0,0,1) gives
            // (3,1,2) + (10,0,0) = (13,1,2).
            return RotateAxes(input, transform.w) + transform.xyz;
        }

        /// <summary>
        ///     Applies the rotation and translation in reverse from the original values
        /// </summary>
        /// <param name="input">An input int relative to the transform</param>
        /// <param name="transform">
        ///     xyz are translated amounts, w is the axes value to rotate by.
        /// </param>
        /// <returns>Points as if they were never transformed</returns>
        [BurstCompile]
        public static int3 InverseTransform(int3 input, int4 transform)
        {
            // Steps run in the reverse order of Transform: translation is removed first, then
            // rotation, so (13,1,2) returns to (1,2,3).
            return InverseRotateAxes(input - transform.xyz, transform.w);
        }

        #endregion
    }
}
