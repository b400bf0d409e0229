// Stand-in for ZXing.Net.Mobile.Forms.Android's ZXingScannerViewRenderer: the scanner view's native part is
// a plain view standing for the camera preview; the camera stand-in and decoding live in the Forms
// ZXingScannerView, which scans while its renderer is attached (IsScanning stops when it goes).
using AContext = Android.Content.Context;
using AView = Android.Views.View;

namespace ZXing.Net.Mobile.Forms.Android
{
    public class ZXingScannerViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<ZXingScannerView, AView>
    {
        public ZXingScannerViewRenderer() : this(Xamarin.Forms.Forms.Context)
        {
        }

        public ZXingScannerViewRenderer(AContext context) : base(context)
        {
        }

        protected override AView CreateNativeControl() => new AView(Context);

        protected override void OnDetachedFromWindow()
        {
            if (Element != null)
            {
                Element.IsScanning = false;
            }
            base.OnDetachedFromWindow();
        }
    }
}
