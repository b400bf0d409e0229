using Xamarin.Forms;

namespace TraceApp.Converter
{
    /// <summary>
    /// A color of the app's theme by its key, or the fallback when the theme doesn't hold it.
    /// </summary>
    internal static class ThemeColor
    {
        public static Color Get(string key, Color fallback)
        {
            return Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Color color
                ? color
                : fallback;
        }
    }
}
