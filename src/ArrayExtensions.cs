using System;
using System.Runtime.CompilerServices;

namespace Brivatia
{
    /// <summary>
    /// Helpers for arrays.
    /// </summary>
    public static class ArrayExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int IndexOf<T>(this T[] array, T needle)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                // The static Equals takes a null element or needle without throwing. Value types are
                // compared through Equals(object).
                if (Equals(array[i], needle))
                {
                    return i;
                }
            }

            // -1 when no element matches.
            return -1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Clear<T>(this T[] array)
        {
            // Resets every element to default(T). The length stays the same.
            Array.Clear(array, 0, array.Length);
        }
    }
}
