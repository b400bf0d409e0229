// Stand-in for ZXing.Net.Mobile.Forms (not served here): ZXingScannerView. Its camera is the
// device stand-in: the image files of <app data>/device/camera/ in name order, each frame shown
// once. While IsScanning and IsAnalyzing, frames are decoded with ZXing.Net (pixels loaded with
// SkiaSharp) on a background timer, or at once by ScanNow(); a hit sets Result, raises OnScanResult
// and runs ScanResultCommand.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        static readonly string[] _imageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".webp" };

        // Frames already shown, by path, time and length: a file rewritten later is a new frame.
        static readonly HashSet<string> _shownFrames = new HashSet<string>();

        static readonly object _cameraLock = new object();

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
                propertyChanged: (b, o, n) => ((ZXingScannerView)b).UpdateCamera());

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty ScanResultCommandProperty =
            BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);

        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView), null);

        public static readonly BindableProperty ResultProperty =
            BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), null);

        /// <summary>
        /// Turning the torch on or off only appends on or off to device/torch.log under the app
        /// data folder in this stub, where ZXing.Net.Mobile switches the camera's flash.
        /// </summary>
        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false,
                propertyChanged: (b, o, n) => LogDevice("torch.log", (bool)n ? "on" : "off"));

        Timer _frameTimer;

        public event ScanResultDelegate OnScanResult;

        /// <summary>Time between two frames of the background camera; zero or less: no background frames.</summary>
        public static TimeSpan FrameInterval { get; set; } = TimeSpan.FromMilliseconds(250);

        /// <summary>The app data folder's device/ (Personal: $XDG_DOCUMENTS_DIR or $HOME/Documents on Linux).</summary>
        public static string DeviceFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), "device");

        public static string CameraFolder => Path.Combine(DeviceFolder, "camera");

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        public MobileBarcodeScanningOptions Options
        {
            get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public Result Result
        {
            get => (Result)GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        public void ToggleTorch()
        {
            IsTorchOn = !IsTorchOn;
        }

        /// <summary>
        /// Shows the camera's new frames now, in name order, while IsScanning and IsAnalyzing hold
        /// (checked before each frame, so a handler that stops analysis stops the run). Returns the
        /// results found in this call.
        /// </summary>
        public IList<Result> ScanNow()
        {
            var found = new List<Result>();
            lock (_cameraLock)
            {
                while (IsScanning && IsAnalyzing)
                {
                    var frame = NextFrame();
                    if (frame == null)
                    {
                        break;
                    }
                    var result = Decode(frame, Options);
                    if (result != null)
                    {
                        found.Add(result);
                        Result = result;
                        OnScanResult?.Invoke(result);
                        var command = ScanResultCommand;
                        if (command != null && command.CanExecute(result))
                        {
                            command.Execute(result);
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>Decodes one image file with the given options; null when it holds no code.</summary>
        public static Result Decode(string imagePath, MobileBarcodeScanningOptions options)
        {
            using (var bitmap = SKBitmap.Decode(imagePath))
            {
                if (bitmap == null)
                {
                    return null;
                }
                var reader = new BarcodeReaderGeneric
                {
                    Options = new DecodingOptions
                    {
                        TryHarder = options?.TryHarder ?? false,
                        TryInverted = options?.TryInverted ?? false,
                        PossibleFormats = options?.PossibleFormats?.Count > 0 ? options.PossibleFormats : null,
                    },
                    AutoRotate = true,
                };
                return reader.Decode(ToLuminance(bitmap));
            }
        }

        /// <summary>Grey levels of the pixels, transparent parts taken as white paper.</summary>
        static LuminanceSource ToLuminance(SKBitmap bitmap)
        {
            var info = new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            using (var rgba = new SKBitmap(info))
            {
                bitmap.CopyTo(rgba, SKColorType.Rgba8888);
                var pixels = rgba.Bytes;
                var grey = new byte[bitmap.Width * bitmap.Height];
                for (int i = 0, p = 0; i < grey.Length; i++, p += 4)
                {
                    var luminance = (pixels[p] * 299 + pixels[p + 1] * 587 + pixels[p + 2] * 114) / 1000;
                    var alpha = pixels[p + 3];
                    grey[i] = (byte)((luminance * alpha + 255 * (255 - alpha)) / 255);
                }
                return new RGBLuminanceSource(grey, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.Gray8);
            }
        }

        static string NextFrame()
        {
            if (!Directory.Exists(CameraFolder))
            {
                return null;
            }
            var files = Directory.GetFiles(CameraFolder)
                .Where(f => _imageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal);
            foreach (var file in files)
            {
                var info = new FileInfo(file);
                if (_shownFrames.Add($"{info.FullName}|{info.LastWriteTimeUtc.Ticks}|{info.Length}"))
                {
                    return file;
                }
            }
            return null;
        }

        void UpdateCamera()
        {
            _frameTimer?.Dispose();
            _frameTimer = null;
            if (IsScanning && FrameInterval > TimeSpan.Zero)
            {
                _frameTimer = new Timer(_ => OnFrameTimer(), null, FrameInterval, FrameInterval);
            }
        }

        void OnFrameTimer()
        {
            if (!IsScanning)
            {
                return;
            }
            try
            {
                ScanNow();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        static void LogDevice(string name, string line)
        {
            Directory.CreateDirectory(DeviceFolder);
            File.AppendAllText(Path.Combine(DeviceFolder, name), line + Environment.NewLine);
        }
    }
}
