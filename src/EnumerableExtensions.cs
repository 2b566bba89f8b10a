/*
 * Extension methods that yield a sequence's elements in random order, copying the source into a
 * list and shuffling it lazily with Fisher-Yates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class EnumerableExtensions
{
    public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
    {
        return source.Shuffle(new Random());
    }

    public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random rng)
    {
        // Checks run here, outside the iterator, so null arguments throw at call time rather than
        // on first enumeration.
        if (source == null) throw new ArgumentNullException("source");
        if (rng == null) throw new ArgumentNullException("rng");

        return source.ShuffleIterator(rng);
    }

    private static IEnumerable<T> ShuffleIterator<T>(this IEnumerable<T> source, Random rng)
    {
        var buffer = source.ToList();
        for (int i = 0; i < buffer.Count; i++)
        {
            int j = rng.Next(i, buffer.Count);
            yield return buffer[j];

            // Moves the skipped element into the used slot j, so positions i+1 onward still hold
            // only unyielded items.
            buffer[j] = buffer[i];
        }
    }
}
