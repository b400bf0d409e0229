/*
 * Extends SvgCachedImage with three bindable properties that drive loading. Setting ImageSource
 * turns a name into an embedded-resource Source. ImageColor installs a tint transformation, and
 * ImageSize sets both size requests. The work happens in the static propertyChanged callbacks, so
 * it runs whether values arrive through the CLR setters or through bindings. Resource names are
 * searched in the assembly of the control's runtime type, but loading always uses the assembly
 * that defines App.
 */
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace TraceApp.UserControl
{
    public class SvgImage : SvgCachedImage
    {
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(SvgImage), null,
                propertyChanged: SourceChanged);

        public static readonly BindableProperty ImageColorProperty =
            BindableProperty.Create(nameof(ImageColor), typeof(Color), typeof(SvgImage), Color.Default,
                propertyChanged: ColorChanged);
        
        /// <summary>
        /// The default of 24 does not by itself set the size requests, because the callback runs
        /// only when the value changes.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty =
            BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(SvgImage), (double)24,
                propertyChanged: SvgSizeChanged);

        
        public SvgImage()
        {
        }

        public double ImageSize
        {
            get => (double)GetValue(ImageSizeProperty);
            set
            {
	            if (ImageSize == value) return;
                SetValue(ImageSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            set
            {
	            if (string.Equals(ImageSource, value, StringComparison.Ordinal)) return;
                SetValue(ImageSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public Color ImageColor
        {
            get => (Color)GetValue(ImageColorProperty);
            set
            {
	            if (ImageColor == value) return;
                SetValue(ImageColorProperty, value);
                OnPropertyChanged();
            }
        }

        static void ColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SvgImage)bindable;
            control.OnColorChanged();
        }

        static void SvgSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SvgImage)bindable;
            // Sizing is always square: an ImageSize of 32 requests a 32 by 32 area.
            control.HeightRequest = (double)newValue;
            control.WidthRequest = (double)newValue;
        }

        protected virtual void OnColorChanged()
        {
            // Only a non-default color assigns Transformations. Setting the color back to
            // Color.Default leaves the previous tint list in place.
            if (ImageColor != Color.Default)
            {
                var tintColor = ImageColor.ToHex();
                // A new list is assigned each time, replacing any transformations set earlier
                // rather than adding to them.
                Transformations = new System.Collections.Generic.List<FFImageLoading.Work.ITransformation>
                    {
                        new TintTransformation(tintColor)
                        {
                              EnableSolidColor = true
                        }
                    };
            }
        }

        static void SourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SvgImage)bindable;
            control.OnSourceChanged();
        }

        void OnSourceChanged()
        {
            try
            {
                // A null or empty name clears the image instead of trying to build a resource
                // path.
                if (string.IsNullOrEmpty(ImageSource))
                {
                    Source = null;
                    return;
                }

                var extension = ".svg";
                var resources = GetManifestResourceNames(this);

                // A full manifest name that matches exactly, ignoring case, is loaded directly.
                // Otherwise, each resource whose name contains the value (case-sensitive) supplies
                // its extension, and the last such match wins. When nothing matches, the extension
                // stays ".svg".
                foreach (var resource in resources)
                {
                    if (resource.Equals(ImageSource, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Source = new FFImageLoading.Forms.EmbeddedResourceImageSource(resource, typeof(App).Assembly);
                        return;
                    }
                    else if (resource.Contains(ImageSource))
                    {
                        extension = Path.GetExtension(resource);
                    }
                }

                // Fallback path, for example: ImageSource "icon" with a resource named
                // "TraceApp.Assets.VectorImages.icon.png" yields extension ".png" and the path
                // "TraceApp.Assets.VectorImages.icon.png". With no resource containing "icon", the
                // path is "TraceApp.Assets.VectorImages.icon.svg".
                var prefix = "TraceApp.Assets.VectorImages.";
                var file = $"{ImageSource}{extension}";

                var filePath = $"{prefix}{file}";

                var src = new FFImageLoading.Forms.EmbeddedResourceImageSource(filePath, typeof(App).Assembly);
                Source = src;

            }
            catch (Exception e)
            {
                // Exceptions are logged to the console and swallowed, so a failure before
                // assignment leaves Source at its earlier value.
                System.Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Uses the assembly of the instance's runtime type, which for a subclass can differ from
        /// the App assembly used for loading.
        /// </summary>
        static string[] GetManifestResourceNames(SvgImage img)
        {
            return img.GetType().GetTypeInfo().Assembly.GetManifestResourceNames();
        }
    }
}
