using UnityEngine;
using System.Collections.Generic;

namespace Brivatia
{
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
