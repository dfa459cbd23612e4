using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Brivatia
{
    /// <summary>
    ///     For creating hashes from types that automatically convert the type to bytes to perform crushes.
    ///     For use anywhere a hash is needed. Keep in mind that hashes come with a ~5% risk of collision
    ///     for every order of magnitude of hashes that need to be unique, but 32bit hashes are amazingly
    ///     fast to compute, so that risk may be worth it in less important cases.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct HashBuilder
    {
        /// <summary>
        /// _hash occupies bytes 0 to 3; the value fields overlap at offset 8, so writing them never
        /// touches the running hash.
        /// </summary>
        [FieldOffset(0)] private uint _hash;

        /// <summary>
        /// These fields share storage: writing floatValue or doubleValue and reading uintValue or
        /// ulongValue yields the raw bit pattern, so 0.0 and -0.0, or NaNs with different bits,
        /// hash differently.
        /// </summary>
        [FieldOffset(8)] private uint   uintValue;
        [FieldOffset(8)] private ulong  ulongValue;
        [FieldOffset(8)] private float  floatValue;
        [FieldOffset(8)] private double doubleValue;

        private const uint PrimeTilde32 = 3864292196u;

        /// <summary>
        ///     Add a float to the hash
        /// </summary>
        /// <param name="fV">Float input</param>
        /// <returns>Self reference</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HashBuilder Add(float fV)
        {
            floatValue = fV;
            _hash      = HashUtil.Crush32(uintValue, _hash, PrimeTilde32);
            // Returns a copy of the struct; a chained call changes that copy, so keep the last
            // returned value.
            return this;
        }

        /// <summary>
        ///     Add a double to the hash
        /// </summary>
        /// <param name="dV">Double input</param>
        /// <returns>Self reference</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HashBuilder Add(double dV)
        {
            doubleValue = dV;
            _hash       = HashUtil.Crush32(HashUtil.Reduce64To32(ulongValue, 461845907u), _hash, PrimeTilde32);
            return this;
        }

        /// <summary>
        ///     Add an int to the hash
        /// </summary>
        /// <param name="iV">Integer input</param>
        /// <returns>Self reference</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HashBuilder Add(int iV)
        {
            // The cast keeps the bits, so -1 hashes as 0xFFFFFFFF.
            _hash = HashUtil.Crush32((uint)iV, _hash, PrimeTilde32);
            return this;
        }

        /// <summary>
        ///     Add an unsigned 64 bit integer to the hash
        /// </summary>
        /// <param name="i64V">Unsigned 64  bit integer input</param>
        /// <returns>Self reference</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HashBuilder Add(ulong i64V)
        {
            _hash = HashUtil.Crush32(HashUtil.Reduce64To32(i64V, 461845907u), _hash, PrimeTilde32);
            return this;
        }

        /// <summary>
        ///     Add a boolean to the hash
        /// </summary>
        /// <param name="bV">bool hash</param>
        /// <returns>Self reference</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HashBuilder Add(bool bV)
        {
            _hash = HashUtil.Crush32(bV ? 0u : 1u, _hash, PrimeTilde32);
            return this;
        }

        /// <summary>
        ///     Add a Vector3 to the hash
        /// </summary>
        /// <param name="v3">Vector3 to hash</param>
        /// <returns>Self</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HashBuilder Add(UnityEngine.Vector3 v3)
        {
            Add(v3.x);
            Add(v3.y);
            Add(v3.z);
            return this;
        }

        /// <summary>
        ///     Add a Vector3 collection to the hash
        /// </summary>
        /// <param name="collection">Vector3 ilst to hash</param>
        /// <returns>Self</returns>
        public HashBuilder Add(IList<UnityEngine.Vector3> collection)
        {
            // Elements are hashed in list order, so the same vectors in another order give another
            // hash; an empty list leaves the hash unchanged.
            for (var i = 0; i < collection.Count; ++i)
            {
                Add(collection[i]);
            }

            return this;
        }
        
        /// <summary>
        ///     Returns the current hash as an unsigned 32 bit hash
        /// </summary>
        public uint CurrentHash => _hash;
    }
}
