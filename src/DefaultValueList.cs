/*
 * Wraps a serialized List<T> behind IList<T> and keeps a serialized count of how many elements the
 * list held after its last change through this API or its last serialization. Every mutating
 * method delegates to the list and then resyncs count. Before serialization, any elements beyond
 * count, which reached the serialized list by some other route, are reset to default(T).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Brivatia
{
    [Serializable]
    public class DefaultValueList<T> : IList<T>, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<T> list = new List<T>();

        public T this[int index]
        {
            get
            {
                return list[index];
            }

            set
            {
                list[index] = value;
            }
        }

        public int Count
        {
            get
            {
                return list.Count;
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return ((IList<T>)list).IsReadOnly;
            }
        }

        [SerializeField]
        [HideInInspector]
        private int count;

        public void Add(T item)
        {
            list.Add(item);
            count = list.Count;
        }

        public void Clear()
        {
            list.Clear();
            count = list.Count;
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            list.Insert(index, item);
            count = list.Count;
        }

        public bool Remove(T item)
        {
            var result = list.Remove(item);
            count = list.Count;
            return result;
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
            count = list.Count;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }


        /// <summary>
        /// Nothing to rebuild here, because count is serialized alongside the list and both come
        /// back together.
        /// </summary>
        public void OnAfterDeserialize()
        {

        }

        public void OnBeforeSerialize()
        {
            // Example: count is 3 and the list now holds 5, so indices 3 and 4 become default(T)
            // and count becomes 5. If the list shrank, nothing is cleared and count simply drops.
            if (list.Count > count)
            {
                for (int i = count; i < list.Count; i++)
                {
                    list[i] = default;
                }
            }
            count = list.Count;
        }
    }
}
