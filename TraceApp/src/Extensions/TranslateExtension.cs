using System;
using System.Globalization;
using TraceApp.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Extensions
{
    /// <summary>
    /// {app:Translate key}: the text of the key in AppResources for the current app language; the
    /// key itself when the resources hold no text for it.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return string.Empty;
            }

            var culture = AppResources.Culture ?? CultureInfo.CurrentUICulture;
            return AppResources.ResourceManager.GetString(Text, culture) ?? Text;
        }
    }
}
