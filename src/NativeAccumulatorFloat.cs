/*
 * Holds one float in natively allocated memory so the struct can be passed into jobs, and every
 * copy of the struct points at the same value. The constructor allocates the float and seeds it
 * with the initial value, which is also kept separately for reading back. value dereferences the
 * pointer, and Dispose frees the memory and nulls the pointer so isCreated turns false.
 */
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Brivatia
{
    [NativeContainer]
    [NativeContainerIsAtomicWriteOnly]
    public unsafe partial struct NativeAccumulatorFloat : IDisposable
    {
        Allocator m_AllocatorLabel;

        [NativeDisableUnsafePtrRestriction]
        float* m_Value;

        float m_InitialValue;
        public float value => *m_Value;
        public float initialValue => m_InitialValue;
        public bool isCreated => m_Value != null;

        public NativeAccumulatorFloat(float initialValue, Allocator allocatorLabel)
        {
            m_AllocatorLabel = allocatorLabel;
            m_InitialValue = initialValue;
            m_Value = (float*)UnsafeUtility.Malloc(UnsafeUtility.SizeOf<float>(), UnsafeUtility.AlignOf<float>(), m_AllocatorLabel);
            *m_Value = m_InitialValue;
        }

        public NativeAccumulatorFloat(Allocator allocatorLabel) : this(0f, allocatorLabel) { }

        public void Dispose()
        {
            UnsafeUtility.Free(m_Value, m_AllocatorLabel);
            m_Value = null;
        }

        /// <summary>
        /// Negates the amount and goes through Add.
        /// </summary>
        public void Subtract(float value) => Add(-value);
    }
}
