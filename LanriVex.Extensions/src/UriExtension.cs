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

        /// <summary>
        /// The link with key=value added to its query ("?" first, "&amp;" after); the value goes in
        /// as given, so an escaped value stays escaped.
        /// </summary>
        public static string AddArguments(this string uri, string key, string value)
        {
            return uri + (uri.Contains("?") ? "&" : "?") + key + "=" + value;
        }
    }
}
