using System.Threading;

namespace Brivatia
{
    public unsafe partial struct NativeAccumulatorInt
    {
        /// <summary>
        /// Atomic, so jobs on many threads can add at once.
        /// </summary>
        public void Add(int value)
        {
            Interlocked.Add(ref *m_Value, value);
        }
    }
}
