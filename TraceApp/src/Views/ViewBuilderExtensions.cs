using System.Globalization;
using TraceApp.Resx;
using TraceApp.UserControl;
using Xamarin.Forms;

namespace TraceApp.Extensions
{
    /// <summary>
    /// Fluent helpers of the pages built in code (GeoPositionView): bind or set a property and go on
    /// with the same view, translate a resource key.
    /// </summary>
    public static class ViewBuilderExtensions
    {
        public static T BindingContext<T>(this T view, BindableProperty property, string path, BindingMode bindingMode = BindingMode.Default,
            object converter = null, string stringFormat = null, object source = null) where T : BindableObject
        {
            view.SetBinding(property, new Binding(path, bindingMode, (IValueConverter)converter, null, stringFormat, source));
            return view;
        }

        public static T Bind<T>(this T view, BindableProperty property, object value) where T : BindableObject
        {
            view.SetValue(property, value);
            return view;
        }

        /// <summary>
        /// Text and image follow the theme's black_white colour.
        /// </summary>
        public static ImageTextButton BindThemeTextAndImageColor(this ImageTextButton button)
        {
            button.SetDynamicResource(ImageTextButton.ImageAndTextColorProperty, "black_white");
            return button;
        }

        /// <summary>
        /// The text of the key in AppResources for the current app language, else the key itself.
        /// </summary>
        public static string Translate(this string key)
        {
            return AppResources.ResourceManager.GetString(key, AppResources.Culture ?? CultureInfo.CurrentUICulture) ?? key;
        }
    }
}
