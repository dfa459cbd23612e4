using UnityEngine;
using System.Collections.Generic;

namespace Brivatia
{
    /// <summary>
    /// One shared pool of collections of a kind. A released collection is cleared and handed out
    /// again by the next Get.
    /// </summary>
    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        private static readonly ObjectPool<TCollection> s_Pool = new ObjectPool<TCollection>(() => new TCollection(), collection => collection.Clear());

        public static TCollection Get() => s_Pool.Get();

        public static PooledObject<TCollection> Get(out TCollection value) => s_Pool.Get(out value);

        public static void Release(TCollection toRelease) => s_Pool.Release(toRelease);
    }

    public class ListPool<T> : CollectionPool<List<T>, T>
    {
    }

    public class HashSetPool<T> : CollectionPool<HashSet<T>, T>
    {
    }

    /// <summary>
    /// Elements are key-value pairs.
    /// </summary>
    public class DictionaryPool<TKey, TValue> : CollectionPool<Dictionary<TKey, TValue>, KeyValuePair<TKey, TValue>>
    {
    }
}
