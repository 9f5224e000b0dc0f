/*
 * Lazy sequence helpers: Do runs an action on each element just before yielding it, and Append
 * yields all of source and then all of the second sequence.
 */
using System;
using System.Collections.Generic;

namespace VisualEther
{
    public static class EnumerableUtilities
    {
        public static IEnumerable<T> Do<T>(
            this IEnumerable<T> source,
            Action<T> act)
        {
            foreach (T element in source)
            {
                // Deferred, so the action runs only during enumeration, and runs again on every
                // enumeration.
                act(element);
                yield return element;
            }
        }

        public static IEnumerable<T> Append<T>(
            this IEnumerable<T> source,
            IEnumerable<T> item)
        {
            foreach (T element in source)
            {
                yield return element;
            }

            foreach (T add_item in item)
            {
                yield return add_item;
            }
        }
    }
}
