// Stand-in for Unity.Collections, Unity.Jobs and Unity.Burst, so that Brivatia builds and runs
// outside Unity. It is not Unity: it holds only the types and members that src/, the example and
// the tests call. The containers keep their data in real unmanaged memory, and a copy of a container
// shares that memory, as the job structs rely on. Schedule runs the job on the calling thread
// before it returns, so JobHandle.Complete has nothing left to wait for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Unity.Collections.LowLevel.Unsafe;
using SystemUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Burst
{
    /// <summary>
    /// Does nothing here: marked jobs run as ordinary .NET code, where Unity would compile them
    /// with Burst.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class BurstCompileAttribute : Attribute
    {
    }
}

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1,
    }

    /// <summary>
    /// Nothing reads these attributes here, so a job may write a ReadOnly container freely; Unity's
    /// safety system, with its checks on, throws on such a write.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class WriteOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class NativeDisableParallelForRestrictionAttribute : Attribute
    {
    }

    public unsafe struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal void* m_Buffer;
        internal int m_Length;
        internal Allocator m_Allocator;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            m_Length = length;
            m_Allocator = allocator;
            m_Buffer = UnsafeUtility.Malloc((long)length * UnsafeUtility.SizeOf<T>(), UnsafeUtility.AlignOf<T>(), allocator);
            if (options == NativeArrayOptions.ClearMemory)
            {
                NativeMemory.Clear(m_Buffer, (nuint)((long)length * UnsafeUtility.SizeOf<T>()));
            }
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator, NativeArrayOptions.UninitializedMemory)
        {
            for (int i = 0; i < array.Length; i++)
            {
                this[i] = array[i];
            }
        }

        public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.Length, allocator, NativeArrayOptions.UninitializedMemory)
        {
            long size = (long)array.Length * UnsafeUtility.SizeOf<T>();
            Buffer.MemoryCopy(array.m_Buffer, m_Buffer, size, size);
        }

        public int Length => m_Length;
        public bool IsCreated => m_Buffer != null;

        public T this[int index]
        {
            get
            {
                CheckIndex(index);
                return UnsafeUtility.ReadArrayElement<T>(m_Buffer, index);
            }
            set
            {
                CheckIndex(index);
                UnsafeUtility.WriteArrayElement(m_Buffer, index, value);
            }
        }

        private void CheckIndex(int index)
        {
            if (m_Buffer == null)
            {
                throw new ObjectDisposedException(nameof(NativeArray<T>));
            }
            if ((uint)index >= (uint)m_Length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
            }
        }

        public T[] ToArray()
        {
            var array = new T[m_Length];
            for (int i = 0; i < m_Length; i++)
            {
                array[i] = this[i];
            }
            return array;
        }

        public void Dispose()
        {
            // A view made over other memory (Allocator.None) does not own it.
            if (m_Allocator > Allocator.None)
            {
                UnsafeUtility.Free(m_Buffer, m_Allocator);
            }
            // Only this copy forgets the buffer. Other copies keep the freed pointer and pass
            // CheckIndex, whereas Unity's safety handle, with its checks on, makes use of any copy
            // of a disposed array throw.
            m_Buffer = null;
            m_Length = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_Length; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeSlice<T> where T : struct
    {
        private NativeArray<T> m_Array;
        private int m_Start;
        private int m_Length;

        public NativeSlice(NativeArray<T> array, int start, int length)
        {
            if (start < 0 || length < 0 || start + length > array.Length)
            {
                throw new ArgumentException($"Slice {start}..{start + length} is out of range of '{array.Length}' Length.");
            }
            m_Array = array;
            m_Start = start;
            m_Length = length;
        }

        public int Length => m_Length;

        public T this[int index]
        {
            get => m_Array[CheckIndex(index)];
            set => m_Array[CheckIndex(index)] = value;
        }

        private int CheckIndex(int index)
        {
            if ((uint)index >= (uint)m_Length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
            }
            return m_Start + index;
        }
    }

    public unsafe struct NativeList<T> : IDisposable, IEnumerable<T> where T : unmanaged
    {
        internal struct Header
        {
            public T* ptr;
            public int length;
            public int capacity;
        }

        // Copies of the list share this header, so a change through one copy is seen by all.
        private Header* m_List;
        private Allocator m_Allocator;

        public NativeList(int initialCapacity, Allocator allocator)
        {
            m_Allocator = allocator;
            m_List = (Header*)UnsafeUtility.Malloc(sizeof(Header), UnsafeUtility.AlignOf<Header>(), allocator);
            m_List->length = 0;
            m_List->capacity = Math.Max(initialCapacity, 1);
            m_List->ptr = (T*)UnsafeUtility.Malloc((long)m_List->capacity * sizeof(T), UnsafeUtility.AlignOf<T>(), allocator);
        }

        public bool IsCreated => m_List != null;
        public int Length => m_List->length;
        public int Capacity => m_List->capacity;

        public T this[int index]
        {
            get => m_List->ptr[CheckIndex(index)];
            set => m_List->ptr[CheckIndex(index)] = value;
        }

        private int CheckIndex(int index)
        {
            if ((uint)index >= (uint)m_List->length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_List->length}' Length.");
            }
            return index;
        }

        public void Add(in T value)
        {
            if (m_List->length == m_List->capacity)
            {
                SetCapacity(m_List->capacity * 2);
            }
            m_List->ptr[m_List->length++] = value;
        }

        public void Clear()
        {
            m_List->length = 0;
        }

        public void SetCapacity(int capacity)
        {
            if (capacity < m_List->length)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity), "Capacity must not be below Length.");
            }
            capacity = Math.Max(capacity, 1);
            T* data = (T*)UnsafeUtility.Malloc((long)capacity * sizeof(T), UnsafeUtility.AlignOf<T>(), m_Allocator);
            Buffer.MemoryCopy(m_List->ptr, data, (long)capacity * sizeof(T), (long)m_List->length * sizeof(T));
            UnsafeUtility.Free(m_List->ptr, m_Allocator);
            m_List->ptr = data;
            m_List->capacity = capacity;
        }

        public void Resize(int length, NativeArrayOptions options)
        {
            if (length > m_List->capacity)
            {
                SetCapacity(length);
            }
            if (options == NativeArrayOptions.ClearMemory && length > m_List->length)
            {
                NativeMemory.Clear(m_List->ptr + m_List->length, (nuint)((length - m_List->length) * sizeof(T)));
            }
            m_List->length = length;
        }

        /// <summary>Removes the item at index; the items after it move down, keeping their order.</summary>
        public void RemoveAt(int index)
        {
            CheckIndex(index);
            int moved = m_List->length - index - 1;
            Buffer.MemoryCopy(m_List->ptr + index + 1, m_List->ptr + index, (long)moved * sizeof(T), (long)moved * sizeof(T));
            m_List->length--;
        }

        public void Sort<U>(U comparer) where U : IComparer<T>
        {
            new Span<T>(m_List->ptr, m_List->length).Sort(comparer);
        }

        /// <summary>A view over the list's items; it must not be disposed.</summary>
        public NativeArray<T> AsArray()
        {
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(m_List->ptr, m_List->length, Allocator.None);
        }

        public ParallelWriter AsParallelWriter() => new ParallelWriter { m_List = m_List };

        public void Dispose()
        {
            UnsafeUtility.Free(m_List->ptr, m_Allocator);
            UnsafeUtility.Free(m_List, m_Allocator);
            m_List = null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Length; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Appends from many threads at once, within the capacity that the list has.</summary>
        public struct ParallelWriter
        {
            internal Header* m_List;

            public void AddNoResize(T value)
            {
                int index = Interlocked.Increment(ref m_List->length) - 1;
                if (index >= m_List->capacity)
                {
                    Interlocked.Decrement(ref m_List->length);
                    throw new InvalidOperationException($"AddNoResize past the capacity of {m_List->capacity}.");
                }
                m_List->ptr[index] = value;
            }
        }
    }

    /// <summary>The map's entries are shared by every copy of it, as the native map's memory is.</summary>
    public struct NativeParallelHashMap<TKey, TValue> : IDisposable
        where TKey : unmanaged, IEquatable<TKey>
        where TValue : unmanaged
    {
        private Dictionary<TKey, TValue> m_Map;

        public NativeParallelHashMap(int capacity, Allocator allocator)
        {
            // The allocator is ignored and the entries sit in a managed Dictionary that the
            // garbage collector reclaims, where Unity allocates unmanaged memory that only Dispose
            // frees.
            m_Map = new Dictionary<TKey, TValue>(capacity);
        }

        public bool IsCreated => m_Map != null;

        public TValue this[TKey key]
        {
            get => m_Map[key];
            set => m_Map[key] = value;
        }

        public bool TryGetValue(TKey key, out TValue item) => m_Map.TryGetValue(key, out item);

        public bool ContainsKey(TKey key) => m_Map.ContainsKey(key);

        public bool Remove(TKey key) => m_Map.Remove(key);

        public void Dispose()
        {
            // Only this copy drops the dictionary: other copies keep their entries and still
            // report IsCreated, whereas Unity's Dispose frees the memory that all copies share.
            m_Map = null;
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Struct)]
    public class NativeContainerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Struct)]
    public class NativeContainerIsAtomicWriteOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class NativeDisableUnsafePtrRestrictionAttribute : Attribute
    {
    }

    public static unsafe class UnsafeUtility
    {
        private struct AlignOfHelper<T> where T : struct
        {
            public byte dummy;
            public T data;
        }

        public static int SizeOf<T>() where T : struct => SystemUnsafe.SizeOf<T>();

        public static int AlignOf<T>() where T : struct
        {
            var helper = default(AlignOfHelper<T>);
            return (int)SystemUnsafe.ByteOffset(ref helper.dummy, ref SystemUnsafe.As<T, byte>(ref helper.data));
        }

        public static void* Malloc(long size, int alignment, Allocator allocator)
        {
            // The allocator is ignored and size and alignment are raised to at least 1, so every
            // kind, Temp included, lives until Free; Unity frees Temp memory at the end of the
            // frame on its own.
            return NativeMemory.AlignedAlloc((nuint)Math.Max(size, 1), (nuint)Math.Max(alignment, 1));
        }

        public static void Free(void* memory, Allocator allocator)
        {
            NativeMemory.AlignedFree(memory);
        }

        public static T ReadArrayElement<T>(void* source, int index) where T : struct
        {
            return SystemUnsafe.Read<T>((byte*)source + (long)index * SystemUnsafe.SizeOf<T>());
        }

        public static void WriteArrayElement<T>(void* destination, int index, T value) where T : struct
        {
            SystemUnsafe.Write((byte*)destination + (long)index * SystemUnsafe.SizeOf<T>(), value);
        }
    }

    public static unsafe class NativeArrayUnsafeUtility
    {
        /// <summary>A NativeArray over memory that something else owns; with Allocator.None, Dispose leaves it.</summary>
        public static NativeArray<T> ConvertExistingDataToNativeArray<T>(void* dataPointer, int length, Allocator allocator) where T : struct
        {
            return new NativeArray<T> { m_Buffer = dataPointer, m_Length = length, m_Allocator = allocator };
        }
    }
}

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    /// <summary>Jobs run when they are scheduled, so every handle is complete.</summary>
    public struct JobHandle
    {
        public bool IsCompleted => true;

        public void Complete()
        {
        }
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return dependsOn;
        }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            // innerloopBatchCount is ignored and the indices run one at a time from 0 upward,
            // where Unity splits them into batches over worker threads in no fixed order.
            for (int i = 0; i < arrayLength; i++)
            {
                jobData.Execute(i);
            }
            return dependsOn;
        }
    }
}

namespace Unity.Jobs.LowLevel.Unsafe
{
    public static class JobsUtility
    {
        /// <summary>One worker for each core but the main thread's.</summary>
        public static int JobWorkerCount => Math.Max(Environment.ProcessorCount - 1, 1);
    }
}
