// Stand-in for Xamarin.Essentials' Preferences: values kept in <app data>/.essentials/preferences.json.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly KeyValueFile _store = new KeyValueFile("preferences.json", false);

        public static string Get(string key, string defaultValue) => _store.Get(key) ?? defaultValue;

        public static double Get(string key, double defaultValue)
        {
            var text = _store.Get(key);
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value) => _store.Set(key, value);

        public static void Set(string key, double value) => _store.Set(key, value.ToString("R", CultureInfo.InvariantCulture));
    }
}
