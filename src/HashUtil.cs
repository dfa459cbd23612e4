namespace Brivatia
{
    /// <summary>
    /// The mixing steps behind HashBuilder.
    /// </summary>
    public static class HashUtil
    {
        /// <summary>
        /// Mixes a 32-bit value into the running hash. Each step can be undone for a fixed hash, so
        /// every bit of the value changes the result; the hash so far is mixed in as well, so the
        /// order of the adds counts.
        /// </summary>
        public static uint Crush32(uint value, uint hash, uint prime)
        {
            uint mixed = hash ^ (value + prime);
            mixed ^= mixed >> 16;
            mixed *= 0x85EBCA6Bu;
            mixed ^= mixed >> 13;
            mixed *= 0xC2B2AE35u;
            mixed ^= mixed >> 16;
            return mixed;
        }

        /// <summary>
        /// Folds a 64-bit value into 32 bits. The odd prime keeps every bit of the high half, and
        /// the low half is mixed in unchanged, so both halves count.
        /// </summary>
        public static uint Reduce64To32(ulong value, uint prime)
        {
            return (uint)value ^ ((uint)(value >> 32) * prime);
        }
    }
}
