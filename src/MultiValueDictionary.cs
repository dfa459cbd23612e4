/*
 * Dictionary that maps each key to a list of values. It creates the list on the first Add for a
 * key and deletes the key once RemoveValue empties its list.
 */
using System.Collections.Generic;

namespace Brivatia
{
    public class MultiValueDictionary<TKey, TValue> : Dictionary<TKey, List<TValue>>
    {
        public void Add(TKey key, List<TValue> valueList)
        {
            if (ContainsKey(key))
            {
                this[key].AddRange(valueList);
            }
            else
            {
                // A copy is stored, so later changes to the caller's list do not reach the
                // dictionary; an empty list still creates the key.
                this[key] = new List<TValue>(valueList);
            }
        }

        public void Add(TKey key, TValue value)
        {
            if (ContainsKey(key))
            {
                this[key].Add(value);
            }
            else
            {
                var list = new List<TValue>(2);
                list.Add(value);
                this[key] = list;
            }
        }

        public bool Remove(TKey key)
        {
            // Returns false for an absent key without calling the base removal.
            return ContainsKey(key) && base.Remove(key);
        }

        public bool RemoveValue(TKey key, TValue value)
        {
            if (TryGetValue(key, out List<TValue> valueList))
            {
                // Only the first equal value is removed; a key with no match keeps its list.
                bool removed = valueList.Remove(value);
                if (valueList.Count == 0)
                {
                    base.Remove(key);
                }
                return removed;
            }
            else
            {
                return false;
            }
        }
    }
}
