/*
 * Wraps an image in a reusable view whose string source can be bound two-way, and reports whether
 * loading that source failed. The load error handler sets ErrorLoadingImage, and changing the
 * source clears it through the bindable property's change callback, so each new source starts
 * unflagged.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZoomableImage : ContentView
    {
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(
                nameof(ImageSource),
                typeof(string),
                typeof(ZoomableImage),
                "http://www.deelay.me/2500/https://www.outbrain.com/techblog/wp-content/uploads/2017/05/road-sign-361513_960_720.jpg",
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ZoomableImage)bindable).ErrorLoadingImage = false);

        private bool errorLoadingImage;

        public bool ErrorLoadingImage
        {
            get => errorLoadingImage;
            set
            {
                // The equality guard means PropertyChanged fires only when the flag really flips,
                // and repeated load errors do not re-notify.
                if (errorLoadingImage == value) return;
                errorLoadingImage = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler<ImageEvent> OnImageAction;

        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            set
            {
                // The ordinal comparison skips the write and the notification when the same string
                // is assigned again.
                if (string.Equals(ImageSource, value, StringComparison.Ordinal)) return;
                SetValue(ImageSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public ZoomableImage()
        {
            InitializeComponent();
        }

        private void CachedImage_OnError(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            // Not reset here; the flag is cleared when ImageSource changes.
            ErrorLoadingImage = true;
        }
    }
}
