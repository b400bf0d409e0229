using System;

namespace LanriVex.Extensions
{
    /// <summary>
    /// Extension entry point that wraps a Uri in a UriDecoder.
    /// </summary>
    public static class UriExtension
    {
        /// <summary>
        /// A new decoder is created on every call; nothing is cached.
        /// </summary>
        public static UriDecoder DecodeInfo(this Uri input) => new UriDecoder(input);
    }
}
