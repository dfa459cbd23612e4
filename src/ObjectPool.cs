/*
 * Reuses objects through a stack: Get pops the most recently released one, or calls createFunc
 * when none waits, and Release runs actionOnRelease before pushing. Get(out) also returns a
 * PooledObject whose Dispose releases the value back to this pool.
 */
using System;
using System.Collections.Generic;

namespace Brivatia
{
    /// <summary>
    /// Keeps released objects for reuse and creates a new one only when none waits.
    /// </summary>
    public class ObjectPool<T> : IObjectPool<T> where T : class
    {
        private readonly Stack<T> inactive = new Stack<T>();
        private readonly Func<T> createFunc;
        private readonly Action<T> actionOnRelease;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnRelease)
        {
            this.createFunc = createFunc;
            this.actionOnRelease = actionOnRelease;
        }

        public int CountInactive => inactive.Count;

        public T Get()
        {
            return inactive.Count > 0 ? inactive.Pop() : createFunc();
        }

        public PooledObject<T> Get(out T output)
        {
            output = Get();
            return new PooledObject<T>(output, this);
        }

        public void Release(T element)
        {
            actionOnRelease(element);
            inactive.Push(element);
        }

        public void Clear()
        {
            // Waiting objects are dropped without passing through actionOnRelease, so later Gets
            // create fresh ones.
            inactive.Clear();
        }
    }
}
