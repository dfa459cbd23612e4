namespace Brivatia
{
    public unsafe partial struct NativeAccumulatorFloatArray
    {
        /// <summary>
        /// Atomic, so jobs on many threads can add at once. As with the indexer, the index is not
        /// checked.
        /// </summary>
        public void Add(int index, float value)
        {
            NativeAccumulatorFloat.AddAtomic(m_Data + index, value);
        }
    }
}
