/*
 * Fixed-capacity native buffer of T plus a separately allocated element counter, filled from jobs.
 * The count lives behind its own pointer, so every copy of the struct shares it, and CountPtr
 * exposes that address for code that advances the count directly. The indexer writes elements
 * without touching the count. ToArray copies only the first Count elements, whereas
 * AsDeferredJobArray exposes all Capacity slots.
 */
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Brivatia
{
    [NativeContainer]
    [NativeContainerIsAtomicWriteOnly]
    public unsafe struct NativeConcurrentArrayBuilder<T> : IDisposable
        where T : struct
    {
        Allocator m_AllocatorLabel;

        [NativeDisableUnsafePtrRestriction]
        byte* m_Data;

        int m_Capacity;

        [NativeDisableUnsafePtrRestriction]
        int* m_Count;

        public NativeConcurrentArrayBuilder(int capacity, Allocator allocatorLabel)
        {
            m_AllocatorLabel = allocatorLabel;
            // Data takes capacity times the size of T in bytes; the count gets its own int-sized
            // block and starts at zero.
            m_Data = (byte*)UnsafeUtility.Malloc(capacity * UnsafeUtility.SizeOf<T>(), UnsafeUtility.AlignOf<T>(), m_AllocatorLabel);
            m_Count = (int*)UnsafeUtility.Malloc(UnsafeUtility.SizeOf<int>(), UnsafeUtility.AlignOf<int>(), m_AllocatorLabel);
            m_Capacity = capacity;
            *m_Count = 0;
        }

        public int* CountPtr => m_Count;
        public int Count => *m_Count;
        public int Capacity => m_Capacity;
        public bool IsCreated => m_Data != null;

        /// <summary>
        /// There is no bounds check against Capacity or Count, and writing here does not change
        /// Count.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return UnsafeUtility.ReadArrayElement<T>(m_Data, index);
            }
            set
            {
                UnsafeUtility.WriteArrayElement(m_Data, index, value);
            }
        }

        /// <summary>
        /// Resulting array will have Capacity length rather than Count length.
        /// Please be cautious about the safety consequences before using this function.
        /// Perhaps ensure filling the array to capacity.
        /// </summary>
        /// <returns>Native array with allocator Allocator.None</returns>
        public NativeArray<T> AsDeferredJobArray()
        {
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(m_Data, m_Capacity, Allocator.None);
        }

        public T[] ToArray()
        {
            var arr = new T[Count];
            for (int i = 0; i < Count; i++)
            {
                arr[i] = UnsafeUtility.ReadArrayElement<T>(m_Data, i);
            }
            return arr;
        }

        public void Dispose()
        {
            // Both blocks are freed and the fields reset, so IsCreated reports false afterwards.
            UnsafeUtility.Free(m_Count, m_AllocatorLabel);
            UnsafeUtility.Free(m_Data, m_AllocatorLabel);
            m_Data = null;
            m_Capacity = 0;
            m_Count = null;
        }
    }
}
