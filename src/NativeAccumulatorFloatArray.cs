/*
 * Native float array for job use, with every slot seeded with one initial value. The indexer,
 * ToArray and AsArray all work on the same block until Dispose frees it and nulls the pointer. The
 * debugger view shows the contents through ToArray.
 */
using System;
using System.Diagnostics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Brivatia
{
    [NativeContainer]
    [NativeContainerIsAtomicWriteOnly]
    [DebuggerDisplay("Length = {Length}")]
    [DebuggerTypeProxy(typeof(NativeAccumulatorFloatArrayDebugView))]
    public unsafe partial struct NativeAccumulatorFloatArray : IDisposable
    {
        [NativeDisableUnsafePtrRestriction]
        float* m_Data;
        int m_Length;
        Allocator m_AllocatorLabel;
        float m_InitialValue;

        public bool IsCreated => m_Data != null;
        public int Length => m_Length;

        public NativeAccumulatorFloatArray(int length, float initialValue, Allocator allocator)
        {
            m_Length = length;
            m_AllocatorLabel = allocator;
            m_InitialValue = initialValue;

            // The byte size is computed as a long so a large length cannot overflow int. For
            // example, 600,000,000 floats need 2,400,000,000 bytes, which is above int.MaxValue.
            long size = UnsafeUtility.SizeOf<float>() * (long)length;

            m_Data = (float*)UnsafeUtility.Malloc(size, UnsafeUtility.AlignOf<float>(), m_AllocatorLabel);

            for (int i = 0; i < m_Length; ++i)
            {
                m_Data[i] = initialValue;
            }
        }

        public NativeAccumulatorFloatArray(int length, Allocator allocator)
            : this(length, 0f, allocator) { }

        public void Dispose()
        {
            UnsafeUtility.Free(m_Data, m_AllocatorLabel);
            m_Data = null;
        }

        /// <summary>
        /// The index is not checked against Length; callers must keep it between 0 and Length - 1.
        /// </summary>
        public float this[int index]
        {
            get
            {
                return UnsafeUtility.ReadArrayElement<float>(m_Data, index);
            }
            set
            {
                UnsafeUtility.WriteArrayElement(m_Data, index, value);
            }
        }

        public float[] ToArray()
        {
            var floats = new float[this.Length];
            for (int i = 0; i < this.Length; ++i)
            {
                floats[i] = m_Data[i];
            }
            return floats;
        }

        public NativeArray<float> AsArray()
        {
            // The returned NativeArray aliases this memory with Allocator.None. Disposing it frees
            // nothing, and it is usable only until this struct is disposed.
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<float>(m_Data, Length, Allocator.None);
        }

        /// <summary>
        /// Negates the amount and goes through Add.
        /// </summary>
        public void Subtract(int index, float value) => Add(index, -value);
    }

    internal sealed class NativeAccumulatorFloatArrayDebugView
    {
        private NativeAccumulatorFloatArray m_Array;

        public NativeAccumulatorFloatArrayDebugView(NativeAccumulatorFloatArray array)
        {
            m_Array = array;
        }

        public float[] Items => m_Array.ToArray();
    }
}
