/*
 * Tints the native progress bar's drawable with CustomProgressBar.BarColor, reacting only to
 * change notifications for that property.
 */
using Android.Content;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using UserControl = TraceApp.UserControl;

namespace TraceApp.Droid.ControlRenderer
{
    public class CustomProgressBarRenderer : ProgressBarRenderer
    {
        public CustomProgressBarRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // This guard skips notifications that arrive while the native control or the element
            // is missing, such as during setup or teardown.
            if (this.Control == null || this.Element == null) return;

            // Only changes to BarColor are handled. With SrcIn, the color filter tints the progress
            // drawable's pixels while keeping their alpha.
            if (e.PropertyName == TraceApp.UserControl.CustomProgressBar.BarColorProperty.PropertyName)
            {
                // The pattern match leaves plain ProgressBar elements, which have no BarColor,
                // untouched.
                if (this.Element is UserControl.CustomProgressBar progressBar)
                {
                    this.Control.ProgressDrawable.SetColorFilter(progressBar.BarColor.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcIn);
                }
            }
        }
    }
}
