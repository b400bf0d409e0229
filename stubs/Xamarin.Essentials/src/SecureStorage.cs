// Stand-in for Xamarin.Essentials' SecureStorage: values kept in <app data>/.essentials/securestorage.json,
// a file only its owner may read.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        /// <summary>
        /// Values sit here as plain JSON; Xamarin.Essentials encrypts them through the platform
        /// keystore or keychain.
        /// </summary>
        private static readonly KeyValueFile _store = new KeyValueFile("securestorage.json", true);

        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
            return Task.FromResult(_store.Get(key));
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            _store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => _store.Remove(key);
    }
}
