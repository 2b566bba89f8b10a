using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Generic helpers for components and sequences.
/// </summary>
public static class UtilityExtensions
{
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T:Component
    {
        T result = gameObject.GetComponent<T>();

        if (result != null)
            return result;

        return gameObject.AddComponent<T>();
    }

    public static T Random<T>(this IEnumerable<T> iEnumerable)
    {
       // Enumerates the sequence twice, once to count and once to index. An empty sequence yields
       // default(T), because Range(0, 0) returns 0 and ElementAtOrDefault(0) is out of range.
       return iEnumerable.ElementAtOrDefault(UnityEngine.Random.Range(0, iEnumerable.Count()));
    }
    
    /// <summary>
    /// Because this is an iterator, the argument checks run only when enumeration begins. Example:
    /// 7 items with pageSize 3 give pages at i = 0, 3 and 6, that is [0..2], [3..5] and [6].
    /// </summary>
    public static IEnumerable<IEnumerable<T>> Paginate<T>(this T[] collection, int pageSize)
    {
        if (collection == null)
            throw new ArgumentNullException("collection");
        if (pageSize <= 0)
            throw new ArgumentOutOfRangeException("pageSize");

        for (int i = 0; i < collection.Length; i++)
            if (i % pageSize == 0)
            {
                yield return collection.Skip(i).Take(pageSize).ToArray();
            }
    }
}
