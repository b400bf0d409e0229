/*
 * A string-keyed dictionary of navigation data that also carries a NavigationMode; GetValue
 * returns default(T) for a missing key and casts otherwise, so a stored value of another type
 * throws.
 */
using System.Collections.Generic;

namespace TraceApp.Utils
{
    public class NavigationParameters : Dictionary<string, object>
    {
        public NavigationMode NavigationMode { get; set; }
        
        public NavigationParameters() : base()
        {
        }

        public NavigationParameters(string key, object data)
        {
            this[key] = data;
        }

        public T GetValue<T>(string key)
        {
            if (ContainsKey(key))
            {
                return (T) this[key];
            }

            return default(T);
        }
    }
}
