/*
 * Holds one int in natively allocated memory so the struct can be passed into jobs, and every copy
 * of the struct points at the same value. The constructor allocates the int and seeds it with the
 * initial value, which is also kept separately for reading back. value dereferences the pointer,
 * and Dispose frees the memory and nulls the pointer so isCreated turns false.
 */
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Brivatia
{
    [NativeContainer]
    [NativeContainerIsAtomicWriteOnly]
    public unsafe partial struct NativeAccumulatorInt : IDisposable
    {
        Allocator m_AllocatorLabel;

        [NativeDisableUnsafePtrRestriction]
        int* m_Value;

        int m_InitialValue;
        public int value => *m_Value;
        public int initialValue => m_InitialValue;
        public bool isCreated => m_Value != null;

        public NativeAccumulatorInt(int initialValue, Allocator allocatorLabel)
        {
            m_AllocatorLabel = allocatorLabel;
            m_InitialValue = initialValue;
            m_Value = (int*)UnsafeUtility.Malloc(UnsafeUtility.SizeOf<int>(), UnsafeUtility.AlignOf<int>(), m_AllocatorLabel);
            *m_Value = initialValue;
        }

        public NativeAccumulatorInt(Allocator allocatorLabel) : this(0, allocatorLabel) { }

        public void Dispose()
        {
            UnsafeUtility.Free(m_Value, m_AllocatorLabel);
            m_Value = null;
        }

        /// <summary>
        /// Negates the amount and goes through Add.
        /// </summary>
        public void Subtract(int value) => Add(-value);
    }
}
