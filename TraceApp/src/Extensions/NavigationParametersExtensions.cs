using System.Collections.Generic;

namespace TraceApp.Extensions
{
    /// <summary>
    /// Reading typed values out of navigation parameters.
    /// </summary>
    public static class NavigationParametersExtensions
    {
        /// <summary>
        /// True when the key is there and its value is a TResult; result then holds it.
        /// </summary>
        public static bool TryGetValueAs<TKey, TValue, TResult>(this IDictionary<TKey, TValue> dictionary, TKey key, out TResult result)
        {
            if (dictionary != null && dictionary.TryGetValue(key, out var value) && value is TResult typed)
            {
                result = typed;
                return true;
            }

            result = default(TResult);
            return false;
        }
    }
}
