/*
 * Turns a string given in XAML into an image source loaded from resources embedded in this
 * assembly.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Extensions
{
    /// <summary>
    /// {app:ImageResource TraceApp.Assets.x.png}: an image embedded in this assembly.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Source must be the full manifest resource name; if it is unset, the result is no
            // image instead of an error.
            return Source == null ? null : ImageSource.FromResource(Source, typeof(ImageResourceExtension).Assembly);
        }
    }
}
