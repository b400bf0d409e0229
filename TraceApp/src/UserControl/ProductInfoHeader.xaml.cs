/*
 * Exposes a header view with a title and an image, both settable from code or by two-way binding.
 * Each bindable property has a change callback that copies the new value into a named element from
 * the XAML: the title goes to a label's text, and the image string goes to an image's source. The
 * CLR setters wrap SetValue for code callers.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductInfoHeader : ContentView
    {

        /// <summary>
        /// The callback fires on any stored-value change, whether it comes from the Title setter or
        /// from a binding.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(ProductInfoHeader), null, BindingMode.TwoWay, propertyChanged: OnTitlePropertyChanged);

        public string Title
        {

            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                // An ordinal match returns early, so assigning the same string raises no
                // notification.
                if (string.Equals(Title, value, StringComparison.Ordinal))  
                    return;
                SetValue(TitleProperty, value);
             
                OnPropertyChanged(nameof(Title));
            }
        }

        public static readonly BindableProperty SourceImageProperty = BindableProperty.Create("SourceImage", typeof(string), typeof(ProductInfoHeader), null, BindingMode.TwoWay, propertyChanged: OnSourceImagePropertyChanged);

        public string SourceImage
        {

            get
            {
                return (string)GetValue(SourceImageProperty);
            }
            set
            {
                if (string.Equals(SourceImage, value, StringComparison.Ordinal))
                    return;
                SetValue(SourceImageProperty, value);

                OnPropertyChanged(nameof(SourceImage));
            }
        }

       
        public ProductInfoHeader()
        {
            // This must run before any callback, because the callbacks write to the named elements
            // it creates.
            InitializeComponent();
        }

        private static void OnTitlePropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {

            ((ProductInfoHeader)bindable).productInfoTitle.Text = (string)newValue;

        }

        /// <summary>
        /// The string is loaded as an embedded resource name through ImageSource.FromResource, not
        /// as a file path or URL.
        /// </summary>
        private static void OnSourceImagePropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {

            ((ProductInfoHeader)bindable).productInfoImage.Source = ImageSource.FromResource((string)newValue);

        }
    }
}
