/*
 * Small helpers for merging and upserting dictionaries and for testing whether a sequence is
 * empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace LanriVex.Extensions
{
    public static class CollectionExtension
    {
        /// <summary>
        /// Returns a new dictionary holding both; on a shared key the right value wins.
        /// </summary>
        public static Dictionary<TKey, TValue> MergeRight<TKey, TValue>(this Dictionary<TKey, TValue> left, Dictionary<TKey, TValue> right)
        {
            // Copying left first leaves both inputs untouched; e.g. {a:1, b:2} merged with {b:3}
            // gives {a:1, b:3}.
            var merged = new Dictionary<TKey, TValue>(left);
            foreach (var pair in right)
            {
                merged[pair.Key] = pair.Value;
            }
            return merged;
        }

        public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // The indexer adds a missing key and overwrites an existing one, so, unlike Add, this
            // never throws on a duplicate key.
            dictionary[key] = value;
        }

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }
    }
}
