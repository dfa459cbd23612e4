using System;
using System.Threading;

namespace Brivatia
{
    public unsafe partial struct NativeAccumulatorFloat
    {
        /// <summary>
        /// Atomic, so jobs on many threads can add at once.
        /// </summary>
        public void Add(float value)
        {
            AddAtomic(m_Value, value);
        }

        /// <summary>
        /// There is no atomic float add, so the sum is written only if no other thread changed the
        /// value since it was read, and tried again otherwise. The bits are compared, so a NaN
        /// still ends the loop.
        /// </summary>
        internal static void AddAtomic(float* target, float value)
        {
            int read;
            int seen = *(int*)target;
            do
            {
                read = seen;
                int sum = BitConverter.SingleToInt32Bits(BitConverter.Int32BitsToSingle(read) + value);
                seen = Interlocked.CompareExchange(ref *(int*)target, sum, read);
            }
            while (seen != read);
        }
    }
}
