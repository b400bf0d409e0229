// Stand-in for Xam.Plugin.Media (not served here): the photo camera is a device stand-in. Taking a photo copies
// <app data>/device/photo.jpg to <app data>/<Directory>/<Name> (a free name if taken); with PhotoSize.MaxWidthHeight
// it is scaled down to fit and, like any quality below 100, re-encoded with SkiaSharp, keeping its EXIF properties.
// No photo file = the user cancelled (null).
using System;
using System.IO;
using System.Threading.Tasks;
using ExifLibrary;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceCamera();
    }

    internal sealed class DeviceCamera : IMedia
    {
        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            var source = Path.Combine(appData, "device", "photo.jpg");
            if (!File.Exists(source))
            {
                return null;
            }
            var folder = Path.Combine(appData, options.Directory ?? string.Empty);
            Directory.CreateDirectory(folder);
            var name = string.IsNullOrWhiteSpace(options.Name) ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg" : options.Name;
            var target = Path.Combine(folder, FreeName(folder, name));

            var quality = Math.Clamp(options.CompressionQuality, 0, 100);
            using (var bitmap = SKBitmap.Decode(source) ?? throw new InvalidDataException("device/photo.jpg is not an image."))
            {
                var scale = 1.0;
                var longest = Math.Max(bitmap.Width, bitmap.Height);
                if (options.PhotoSize == PhotoSize.MaxWidthHeight && options.MaxWidthHeight > 0 && longest > options.MaxWidthHeight.Value)
                {
                    scale = (double)options.MaxWidthHeight.Value / longest;
                }
                if (scale == 1.0 && quality == 100)
                {
                    File.Copy(source, target);
                    return new MediaFile(target);
                }
                var info = new SKImageInfo(Math.Max(1, (int)Math.Round(bitmap.Width * scale)), Math.Max(1, (int)Math.Round(bitmap.Height * scale)));
                using (var resized = scale == 1.0 ? bitmap.Copy() : bitmap.Resize(info, SKFilterQuality.High))
                using (var output = File.Create(target))
                {
                    resized.Encode(output, SKEncodedImageFormat.Jpeg, quality);
                }
            }
            // The encoder writes no EXIF: the original's properties (orientation among them) are put back.
            var original = ImageFile.FromFile(source);
            var photo = ImageFile.FromFile(target);
            foreach (var property in original.Properties)
            {
                photo.Properties.Add(property);
            }
            await photo.SaveAsync(target).ConfigureAwait(false);
            return new MediaFile(target);
        }

        private static string FreeName(string folder, string name)
        {
            var stem = Path.GetFileNameWithoutExtension(name);
            var extension = Path.GetExtension(name);
            var candidate = name;
            for (var n = 1; File.Exists(Path.Combine(folder, candidate)); n++)
            {
                candidate = $"{stem}_{n}{extension}";
            }
            return candidate;
        }
    }
}
