using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Brivatia
{
    /// <summary>
    /// Helpers for List and IList.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Removes the item at /index/ by swapping it with the last item in the list
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void EraseSwap<T>(this List<T> list, int index)
        {
            // Order is not preserved. The last item takes the removed slot, which avoids shifting
            // the list. When index is the last index, the item is assigned to itself and then
            // removed. An empty list throws.
            int newLength = list.Count - 1;
            list[index] = list[newLength];
            list.RemoveAt(newLength);
        }

        /// <summary>
        /// Swaps the items at /firstIndex/ and /secondIndex/
        /// </summary>
        public static void Swap<T>(this IList<T> list, int firstIndex, int secondIndex)
        {
            // Both indices must lie in 0..Count-1, checked before any write so a bad call leaves
            // the list unchanged.
            bool validFirst = (firstIndex >= 0) && (firstIndex < list.Count);
            bool validSecond = (secondIndex >= 0) && (secondIndex < list.Count);
            if (!validFirst || !validSecond)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Swapping an item with itself is a no-op.
            if (firstIndex == secondIndex)
            {
                return;
            }

            T temp = list[firstIndex];
            list[firstIndex] = list[secondIndex];
            list[secondIndex] = temp;
        }
    }
}
