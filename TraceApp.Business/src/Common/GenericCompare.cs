using System;
using System.Collections.Generic;

namespace TraceApp.Business.Common
{
    /// <summary>
    /// Equality by one key taken from each item, e.g. Distinct by a single column.
    /// </summary>
    public class GenericCompare<T> : IEqualityComparer<T>
    {
        private readonly Func<T, object> _key;

        public GenericCompare(Func<T, object> key)
        {
            _key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public bool Equals(T x, T y)
        {
            return Equals(_key(x), _key(y));
        }

        public int GetHashCode(T obj)
        {
            return _key(obj)?.GetHashCode() ?? 0;
        }
    }
}
