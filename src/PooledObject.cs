using System;

namespace Brivatia
{
    /// <summary>
    /// Gives the object back to the pool it came from when disposed, so a using block returns it.
    /// </summary>
    public readonly struct PooledObject<T> : IDisposable where T : class
    {
        private readonly T value;
        private readonly IObjectPool<T> pool;

        public PooledObject(T value, IObjectPool<T> pool)
        {
            this.value = value;
            this.pool = pool;
        }

        public void Dispose()
        {
            pool.Release(value);
        }
    }
}
