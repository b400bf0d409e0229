// Stand-in for Xam.Plugin.Media (not served here): the camera options and result TraceApp uses.
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Real Plugin.Media also has Small, Medium, Large and Custom, so values differ.
    /// </summary>
    public enum PhotoSize
    {
        Full,
        MaxWidthHeight
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public int? MaxWidthHeight { get; set; }

        public bool SaveToAlbum { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}
