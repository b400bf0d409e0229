// Stand-in for ZXing.Net.Mobile.Forms (not served here): ZXingBarcodeImageView, an Image whose
// Source is the barcode of BarcodeValue written by ZXing.Net and encoded as PNG with SkiaSharp.
using System.IO;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// Here the image is written in managed code on each property change, through ZXing.Net and
    /// SkiaSharp; the public ZXing.Net.Mobile.Forms view leaves drawing the barcode to a platform
    /// renderer.
    /// </summary>
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeFormatProperty =
            BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE,
                propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());

        public static readonly BindableProperty BarcodeValueProperty =
            BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), null,
                propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());

        public static readonly BindableProperty BarcodeOptionsProperty =
            BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), null,
                propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        /// <summary>The PNG last written; null while there is no value.</summary>
        public byte[] BarcodePng { get; private set; }

        void Regenerate()
        {
            if (string.IsNullOrEmpty(BarcodeValue))
            {
                BarcodePng = null;
                Source = null;
                return;
            }
            var writer = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat,
                Options = BarcodeOptions ?? new EncodingOptions(),
            };
            var pixels = writer.Write(BarcodeValue);
            var info = new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            using (var bitmap = new SKBitmap(info))
            {
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                {
                    var png = data.ToArray();
                    // BarcodePng exists only in this stub; the public view has no property that
                    // holds the written image.
                    BarcodePng = png;
                    Source = ImageSource.FromStream(() => new MemoryStream(png));
                }
            }
        }
    }
}
