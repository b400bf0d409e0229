/*
 * String constants for building remote image addresses, with a host, a path and a default file
 * extension.
 */
namespace DTO.Common.RemoteHostConstant
{
    public static class BlobStorage
    {
        public const string host = "https://media-storage.example";

        /// <summary>
        /// The {0} placeholder takes one argument through string.Format, so string.Format(ImageUrl,
        /// "a") gives "/images/3D/a".
        /// </summary>
        public const string ImageUrl = "/images/3D/{0}";

        public const string ImageDefaultExtension = ".jpg";
    }
}
