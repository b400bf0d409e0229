// Stand-in for FFImageLoading.Forms (not served here): CachedImage, a view that loads its Source
// (embedded resource, file, stream or URL) through ImageService's caches and decodes it with
// SkiaSharp, raising Error when that fails; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using SkiaSharp;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }
    }

    /// <summary>An image kept as a manifest resource of an assembly.</summary>
    public class EmbeddedResourceImageSource : ImageSource
    {
        public EmbeddedResourceImageSource(string resourceName, Assembly assembly)
        {
            ResourceName = resourceName;
            Assembly = assembly;
        }

        public string ResourceName { get; }

        public Assembly Assembly { get; }

        public override bool IsEmpty => string.IsNullOrEmpty(ResourceName);
    }

    public class CachedImage : View
    {
        static readonly HttpClient _http = new HttpClient();

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null,
                propertyChanged: (b, o, n) => ((CachedImage)b).Reload());

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        static readonly BindablePropertyKey IsLoadingPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsLoading), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty IsLoadingProperty = IsLoadingPropertyKey.BindableProperty;

        int _loadNumber;

        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public bool IsLoading => (bool)GetValue(IsLoadingProperty);

        /// <summary>
        /// The downsample settings, Aspect and Transformations are stored but never read in this
        /// stub, so images are decoded at full size with no tint or other transformation, unlike
        /// FFImageLoading, which resizes and transforms the image.
        /// </summary>
        public bool DownsampleToViewSize { get; set; }

        public bool DownsampleUseDipUnits { get; set; }

        public double DownsampleWidth { get; set; }

        public CacheType CacheType { get; set; } = CacheType.All;

        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();

        /// <summary>Size of the decoded image; zero while none is loaded.</summary>
        public Size LoadedSize { get; private set; }

        /// <summary>
        /// Local sources (resource, file, stream) load at once on the calling thread; a URL loads in
        /// the background and finishes on the main thread. A later Source wins over an earlier load.
        /// </summary>
        void Reload()
        {
            var number = Interlocked.Increment(ref _loadNumber);
            var source = Source;
            LoadedSize = Size.Zero;
            if (source == null || source.IsEmpty)
            {
                SetValue(IsLoadingPropertyKey, false);
                return;
            }

            SetValue(IsLoadingPropertyKey, true);
            if (source is UriImageSource uriSource)
            {
                Task.Run(() => LoadBytes(uriSource)).ContinueWith(t =>
                    Device.BeginInvokeOnMainThread(() => Finish(number, t.IsFaulted ? null : t.Result, t.Exception?.GetBaseException())));
                return;
            }

            byte[] data = null;
            Exception error = null;
            try
            {
                data = LoadBytes(source);
            }
            catch (Exception e)
            {
                error = e;
            }
            Finish(number, data, error);
        }

        void Finish(int number, byte[] data, Exception error)
        {
            if (number != _loadNumber)
            {
                return;
            }
            if (error == null)
            {
                try
                {
                    LoadedSize = Decode(data);
                }
                catch (Exception e)
                {
                    error = e;
                }
            }
            SetValue(IsLoadingPropertyKey, false);
            if (error != null)
            {
                Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(error));
            }
        }

        /// <summary>Decodes the bytes and returns the image size; throws when they are no image.</summary>
        protected virtual Size Decode(byte[] data)
        {
            using (var bitmap = SKBitmap.Decode(data))
            {
                if (bitmap == null)
                {
                    throw new InvalidDataException("The image data could not be decoded.");
                }
                return new Size(bitmap.Width, bitmap.Height);
            }
        }

        byte[] LoadBytes(ImageSource source)
        {
            var key = KeyOf(source);
            // Any CacheType other than None uses both the memory and the disk cache here, unlike
            // FFImageLoading, where Memory and Disk each limit loading to that one cache.
            var useCache = CacheType != FFImageLoading.Cache.CacheType.None;
            if (useCache && ImageService.Instance.TryGetMemory(key, out var cached))
            {
                return cached;
            }

            var data = ReadSource(source, useCache);
            if (useCache)
            {
                ImageService.Instance.PutMemory(key, data);
            }
            return data;
        }

        static string KeyOf(ImageSource source)
        {
            switch (source)
            {
                case EmbeddedResourceImageSource embedded:
                    return $"resource://{embedded.Assembly?.GetName().Name}/{embedded.ResourceName}";
                case FileImageSource file:
                    return Path.GetFullPath(file.File);
                case UriImageSource uri:
                    return uri.Uri.ToString();
                default:
                    return $"stream://{source.GetHashCode()}";
            }
        }

        static byte[] ReadSource(ImageSource source, bool useDiskCache)
        {
            switch (source)
            {
                case EmbeddedResourceImageSource embedded:
                    using (var stream = embedded.Assembly.GetManifestResourceStream(embedded.ResourceName))
                    {
                        if (stream == null)
                        {
                            throw new FileNotFoundException($"Resource {embedded.ResourceName} not found in {embedded.Assembly.GetName().Name}.");
                        }
                        return ReadAll(stream);
                    }
                case FileImageSource file:
                    return File.ReadAllBytes(file.File);
                case UriImageSource uri:
                    return Download(uri.Uri, useDiskCache);
                case IStreamImageSource streamSource:
                    using (var stream = streamSource.GetStreamAsync(CancellationToken.None).GetAwaiter().GetResult())
                    {
                        if (stream == null)
                        {
                            throw new InvalidDataException("The image stream is empty.");
                        }
                        return ReadAll(stream);
                    }
                default:
                    throw new NotSupportedException($"Image source {source.GetType().Name} is not supported.");
            }
        }

        static byte[] Download(Uri uri, bool useDiskCache)
        {
            if (uri.IsFile)
            {
                return File.ReadAllBytes(uri.LocalPath);
            }
            var cachePath = ImageService.DiskCachePath(uri.ToString());
            if (useDiskCache && File.Exists(cachePath))
            {
                return File.ReadAllBytes(cachePath);
            }
            var data = _http.GetByteArrayAsync(uri).GetAwaiter().GetResult();
            if (useDiskCache)
            {
                Directory.CreateDirectory(ImageService.DiskCacheFolder);
                File.WriteAllBytes(cachePath, data);
            }
            return data;
        }

        static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}

namespace FFImageLoading.Svg.Forms
{
    /// <summary>A CachedImage that also takes SVG documents (checked as XML with an svg root).</summary>
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
        protected override Size Decode(byte[] data)
        {
            var text = System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
            if (!text.StartsWith("<", StringComparison.Ordinal))
            {
                return base.Decode(data);
            }
            var root = System.Xml.Linq.XDocument.Parse(text).Root;
            if (root == null || root.Name.LocalName != "svg")
            {
                throw new InvalidDataException("The document is not an SVG image.");
            }
            double.TryParse((string)root.Attribute("width") ?? "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var width);
            double.TryParse((string)root.Attribute("height") ?? "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var height);
            return new Size(width, height);
        }
    }
}
