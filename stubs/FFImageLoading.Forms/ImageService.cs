// Stand-in for FFImageLoading (not served here): ImageService.Instance with its memory cache (bytes
// of loaded images by source key) and disk cache (downloaded images under <app data>/.cache/ffimageloading).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace FFImageLoading
{
    public class ImageService
    {
        static readonly Lazy<ImageService> _instance = new Lazy<ImageService>(() => new ImageService());

        /// <summary>
        /// This memory cache keeps raw file bytes with no size limit or eviction, unlike
        /// FFImageLoading, whose memory cache holds decoded images within a bounded size.
        /// </summary>
        readonly ConcurrentDictionary<string, byte[]> _memoryCache = new ConcurrentDictionary<string, byte[]>();

        public static ImageService Instance => _instance.Value;

        public void InvalidateMemoryCache()
        {
            _memoryCache.Clear();
        }

        public Task InvalidateDiskCacheAsync()
        {
            return Task.Run(() =>
            {
                if (Directory.Exists(DiskCacheFolder))
                {
                    Directory.Delete(DiskCacheFolder, true);
                }
            });
        }

        internal static string DiskCacheFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), ".cache", "ffimageloading");

        internal bool TryGetMemory(string key, out byte[] data) => _memoryCache.TryGetValue(key, out data);

        internal void PutMemory(string key, byte[] data) => _memoryCache[key] = data;

        internal static string DiskCachePath(string key)
        {
            var hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(key)));
            return Path.Combine(DiskCacheFolder, hash);
        }
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None,
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        string Key { get; }
    }
}

namespace FFImageLoading.Transformations
{
    /// <summary>Tints the image with a #RRGGBB / #AARRGGBB colour; solid colour paints it all.</summary>
    public class TintTransformation : FFImageLoading.Work.ITransformation
    {
        public TintTransformation(string hexColor)
        {
            HexColor = hexColor;
        }

        public string HexColor { get; set; }

        public bool EnableSolidColor { get; set; }

        public string Key => $"TintTransformation,hexColor={HexColor},enableSolidColor={EnableSolidColor}";
    }
}
