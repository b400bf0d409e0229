// Stand-in for ExifLibNet (namespace ExifLibrary, not served here): a JPEG file with its EXIF properties; saving
// writes the properties back as the APP1 "Exif" segment (adding one when the file had none).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ExifLibrary
{
    /// <summary>
    /// ExifLibNet's enum also names other formats, such as TIFF and PNG, while this stub has only
    /// these two.
    /// </summary>
    public enum ImageFileFormat
    {
        Unknown,
        JPEG
    }

    public class ImageFile
    {
        private const byte App0 = 0xE0;
        private const byte App1 = 0xE1;
        private const byte StartOfScan = 0xDA;
        private const byte EndOfImage = 0xD9;
        private static readonly byte[] ExifHeader = Encoding.ASCII.GetBytes("Exif\0\0");

        private readonly List<(byte marker, byte[] payload)> _segments = new List<(byte marker, byte[] payload)>();
        private byte[] _tail = Array.Empty<byte>();
        private byte[] _thumbnail;

        private ImageFile()
        {
        }

        public ImageFileFormat Format => ImageFileFormat.JPEG;

        public ExifPropertyCollection Properties { get; } = new ExifPropertyCollection();

        public static ImageFile FromFile(string filename)
        {
            var data = File.ReadAllBytes(filename);
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            {
                // Only JPEG files open in this stub, whereas ExifLibNet also reads other image
                // types, such as TIFF and PNG, and its Format tells which one was read.
                throw new NotSupportedException("Not a JPEG file: " + filename);
            }
            var image = new ImageFile();
            var at = 2;
            while (at < data.Length)
            {
                if (data[at] != 0xFF)
                {
                    throw new FormatException("Bad JPEG segment marker in " + filename);
                }
                while (at < data.Length && data[at] == 0xFF)
                {
                    at++;
                }
                if (at >= data.Length)
                {
                    break;
                }
                var marker = data[at];
                if (marker == StartOfScan || marker == EndOfImage)
                {
                    // The scan and everything after it is kept as it is.
                    image._tail = data.AsSpan(at - 1).ToArray();
                    break;
                }
                if (at + 2 >= data.Length)
                {
                    throw new FormatException("Truncated JPEG segment in " + filename);
                }
                var length = data[at + 1] << 8 | data[at + 2];
                if (length < 2 || at + 1 + length > data.Length)
                {
                    throw new FormatException("Bad JPEG segment length in " + filename);
                }
                var payload = data.AsSpan(at + 3, length - 2).ToArray();
                if (marker == App1 && IsExif(payload) && !image._segments.Any(s => s.marker == App1 && IsExif(s.payload)))
                {
                    Tiff.Read(payload.AsSpan(ExifHeader.Length).ToArray(), image.Properties, out image._thumbnail);
                }
                image._segments.Add((marker, payload));
                at += 1 + length;
            }
            return image;
        }

        public Task SaveAsync(string filename) => File.WriteAllBytesAsync(filename, ToBytes());

        private byte[] ToBytes()
        {
            using (var output = new MemoryStream())
            {
                output.WriteByte(0xFF);
                output.WriteByte(0xD8);
                // JFIF's APP0 stays first; the EXIF segment follows it, then the other segments unchanged.
                var segments = _segments.Where(s => !(s.marker == App1 && IsExif(s.payload))).ToList();
                var leading = segments.TakeWhile(s => s.marker == App0).ToList();
                foreach (var segment in leading)
                {
                    WriteSegment(output, segment.marker, segment.payload);
                }
                var tiff = Tiff.Write(Properties, _thumbnail);
                if (tiff != null)
                {
                    WriteSegment(output, App1, ExifHeader.Concat(tiff).ToArray());
                }
                foreach (var segment in segments.Skip(leading.Count))
                {
                    WriteSegment(output, segment.marker, segment.payload);
                }
                output.Write(_tail, 0, _tail.Length);
                return output.ToArray();
            }
        }

        private static void WriteSegment(Stream output, byte marker, byte[] payload)
        {
            var length = payload.Length + 2;
            if (length > 0xFFFF)
            {
                throw new InvalidOperationException("JPEG segment too large: " + length + " bytes.");
            }
            output.WriteByte(0xFF);
            output.WriteByte(marker);
            output.WriteByte((byte)(length >> 8));
            output.WriteByte((byte)length);
            output.Write(payload, 0, payload.Length);
        }

        private static bool IsExif(byte[] payload) => payload.Length >= ExifHeader.Length && payload.AsSpan(0, ExifHeader.Length).SequenceEqual(ExifHeader);
    }
}
