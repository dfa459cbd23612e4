using System;
using System.Threading;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Brivatia
{
    // Add this attribute to tell Unity this whole struct is a native container.
    // Unity has other container safety attributes you can use.
    // Look at https://docs.unity3d.com/Manual/JobSystemNativeContainer.html
    // for more info.
    [NativeContainer]

    // This attribute says that the container can be accessed in parrallel by writing to different chunks.
    [NativeContainerIsAtomicWriteOnly]
    public struct NativeCounter : IDisposable
    {
        // I am using AllocatorType as label for allocation in this example.
        // Can also use other Labels, like Allocator.TempJob.
        Allocator m_AllocatorLabel;

        // we can pass in value parameter by using a pointer with
        // [NativeDisableUnsafePtrRestriction] attribute. 
        [NativeDisableUnsafePtrRestriction]
        unsafe int* m_Value;

        /// <summary>
        /// Allocates a single int on the native heap, starting at zero. It has to be released with
        /// Dispose.
        /// </summary>
        public unsafe NativeCounter(Allocator allocatorLabel)
        {
            m_AllocatorLabel = allocatorLabel;
            m_Value = (int*)UnsafeUtility.Malloc(UnsafeUtility.SizeOf<int>(), UnsafeUtility.AlignOf<int>(), m_AllocatorLabel);
            *m_Value = 0;
        }

        /// <summary>
        /// IsCreated turns false once Dispose has run, because Dispose nulls the pointer.
        /// </summary>
        public unsafe bool IsCreated => m_Value != null;

        public unsafe void Dispose()
        {
            UnsafeUtility.Free(m_Value, m_AllocatorLabel);
            m_Value = null;
        }

        /// <summary>
        /// Adds one atomically, so jobs on many threads can count at once, and returns the new
        /// count.
        /// </summary>
        public unsafe int Increment()
        {
            return Interlocked.Increment(ref *m_Value);
        }

        /// <summary>
        /// Returns the count accumulated so far and sets it back to zero. This is a plain read and
        /// write, not atomic, so call it only when no job is writing.
        /// </summary>
        public unsafe int Reset()
        {
            var counts = *m_Value;
            *m_Value = 0;
            return counts;
        }
    }
}
