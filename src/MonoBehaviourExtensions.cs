/*
 * Collects components of type T from all descendants of the script's GameObject, excluding the
 * GameObject itself, by calling GetComponentsInChildren on each direct child. Any T that is
 * neither an interface nor a Component type yields an empty array.
 */
using System.Collections.Generic;
using Unity.Burst;
using UnityEngine;

namespace Brivatia
{
    public static class MonoBehaviourExtensions
    {
        public static T[] GetComponentsOnlyInChildren<T>(this MonoBehaviour script) where T : class
        {
            List<T> results = new List<T>();
            if (typeof(T).IsInterface || typeof(T).IsSubclassOf(typeof(Component)) || typeof(T) == typeof(Component))
            {
                foreach (Transform child in script.transform)
                {
                    results.AddRange(child.GetComponentsInChildren<T>());
                }
            }
            return results.ToArray();
        }
    }
}
