/*
 * Barcode scanner renderer whose element setup catches any exception from the base renderer and
 * writes it to the console instead of letting it propagate.
 */
using Android.Content;
using System;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;
using ZXing.Net.Mobile.Forms.Android;


namespace TraceApp.Droid.ControlRenderer
{
    public class ScannerViewRenderer : ZXingScannerViewRenderer
    {
        /// <summary>
        /// Neither constructor uses an argument or does any work of its own.
        /// </summary>
        public ScannerViewRenderer(Context context) { }

        public ScannerViewRenderer() { }
        protected override void OnElementChanged(ElementChangedEventArgs<ZXingScannerView> e)
        {
            try
            {
                base.OnElementChanged(e);
            }
            catch (Exception es)
            {
                Console.WriteLine(es);
            }
        }
    }
}
