/*
 * Converts a string to gzip-compressed UTF-8 bytes and back, and converts bytes to and from base64
 * and UTF-8 text. Chaining CompressGZip and ToBase64, then FromBase64Bytes, DecompressGZip and
 * ToUTF8, gives back the original string.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace LanriVex.Extensions
{
    /// <summary>
    /// Text, base64 and gzip conversions used to carry data inside links.
    /// </summary>
    public static class BytesExtension
    {
        public static byte[] CompressGZip(this string text)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                // The inner using has already disposed the GZipStream, which flushes its last
                // block and trailer into output. That also closes output, but MemoryStream.ToArray
                // still works on a closed stream.
                return output.ToArray();
            }
        }

        public static byte[] DecompressGZip(this byte[] data)
        {
            using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        public static string ToBase64(this byte[] data) => Convert.ToBase64String(data);

        public static byte[] FromBase64Bytes(this string base64) => Convert.FromBase64String(base64);

        public static string ToUTF8(this byte[] data) => Encoding.UTF8.GetString(data);
    }
}
