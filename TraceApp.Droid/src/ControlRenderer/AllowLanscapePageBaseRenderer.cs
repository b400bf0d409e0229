/*
 * Page renderer that lets its page rotate freely while it is attached to the window and locks the
 * activity back to portrait when the page is detached.
 */
using Android.Content;
using Android.Content.PM;
using Xamarin.Forms.Platform.Android;

namespace TraceApp.Droid.ControlRenderer
{
    public class AllowLanscapePageBaseRenderer : PageRenderer
    {
        public AllowLanscapePageBaseRenderer(Context context) : base(context)
        {

        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            MainActivity.Current.RequestedOrientation = ScreenOrientation.Unspecified;
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Portrait is restored on detach, so rotation is unlocked only while this page is
            // attached.
            MainActivity.Current.RequestedOrientation = ScreenOrientation.Portrait;
        }
    }
}
