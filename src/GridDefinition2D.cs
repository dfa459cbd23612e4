using Unity.Mathematics;

namespace Brivatia
{
    /// <summary>
    ///     2D grid definition
    /// </summary>
    public struct GridDefinition2D
    {
        /// <summary>
        ///     Center of the grid
        /// </summary>
        public float2 origin;

        /// <summary>
        ///     Minimal corner of the grid
        /// </summary>
        public float2 min;

        /// <summary>
        ///     Maximal corner of the grid
        /// </summary>
        public float2 max;

        /// <summary>
        ///     Size of a single cell
        /// </summary>
        public float2 resolution;

        /// <summary>
        ///     Number of cells per axis
        /// </summary>
        public int2 size;

        /// <summary>
        ///     Create a grid definition instance from min and max positions and a grid cell resolution
        ///     The number of iterations will be automatically calculated and clammed to a minimal value of 1
        /// </summary>
        /// <param name="min">Minimal coordinate</param>
        /// <param name="max">Maximal coordinate</param>
        /// <param name="resolution">Grid cell resolution</param>
        /// <returns></returns>
        public static GridDefinition2D CreateFromMinMaxAndResolution(float2 min, float2 max, float2 resolution)
        {
            // Cells per axis round up, so the grid can reach past max: min 0, max 10, resolution 3
            // gives 4 cells covering 12 units. The max field keeps the given value and is not
            // moved to the last cell edge.
            var iterations = (int2)math.ceil((max - min) / resolution);
            // size is clamped to at least 1 per axis, so max <= min still yields one cell.
            return new GridDefinition2D
            {
                resolution = resolution,
                min        = min,
                max        = max,
                origin     = math.lerp(min, max, 0.5f),
                size       = math.max(iterations, new int2(1))
            };
        }

        /// <summary>
        ///     Alias for resolution
        /// </summary>
        public float2 cellSize => resolution;

        /// <summary>
        ///     Number of cells
        /// </summary>
        public int cellCount => size.x * size.y;
    }
}
