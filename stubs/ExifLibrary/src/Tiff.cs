// Stand-in for ExifLibNet (namespace ExifLibrary, not served here): the TIFF structure inside a JPEG APP1 "Exif"
// segment, read (IFD0, Exif, GPS, Interoperability, IFD1 and its JPEG thumbnail) and written back little-endian.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;

namespace ExifLibrary
{
    internal static class TiffTypes
    {
        internal const ushort Short = 3;
        internal const ushort Long = 4;

        /// <summary>Size of one value of a TIFF field type and of the numbers it is made of; 0 for unknown types.</summary>
        internal static (int size, int component) Sizes(ushort type)
        {
            switch (type)
            {
                case 1: case 2: case 6: case 7: return (1, 1);
                case 3: case 8: return (2, 2);
                case 4: case 9: case 11: case 13: return (4, 4);
                case 5: case 10: return (8, 4);
                case 12: return (8, 8);
                default: return (0, 0);
            }
        }
    }

    internal static class Tiff
    {
        internal const int Ifd0 = 0;
        internal const int ExifIfd = 1;
        internal const int GpsIfd = 2;
        internal const int InteropIfd = 3;
        internal const int Ifd1 = 4;

        private const ushort ExifPointer = 0x8769;
        private const ushort GpsPointer = 0x8825;
        private const ushort InteropPointer = 0xA005;
        private const ushort ThumbnailOffset = 0x0201;
        private const ushort ThumbnailLength = 0x0202;
        private const ushort StripOffsets = 0x0111;
        private const ushort StripByteCounts = 0x0117;

        internal static void Read(byte[] tiff, ExifPropertyCollection properties, out byte[] thumbnail)
        {
            thumbnail = null;
            if (tiff.Length < 8)
            {
                throw new FormatException("EXIF data too short.");
            }
            bool bigEndian;
            if (tiff[0] == 'I' && tiff[1] == 'I')
            {
                bigEndian = false;
            }
            else if (tiff[0] == 'M' && tiff[1] == 'M')
            {
                bigEndian = true;
            }
            else
            {
                throw new FormatException("EXIF data has no TIFF byte order mark.");
            }
            var reader = new Reader(tiff, bigEndian);
            if (reader.U16(2) != 42)
            {
                throw new FormatException("EXIF data is not TIFF.");
            }
            var visited = new HashSet<uint>();
            var next = ReadIfd(reader, reader.U32(4), Ifd0, properties, visited, out var pointers);
            foreach (var (tag, offset) in pointers)
            {
                var ifd = tag == ExifPointer ? ExifIfd : GpsIfd;
                ReadIfd(reader, offset, ifd, properties, visited, out var inner);
                foreach (var (innerTag, innerOffset) in inner.Where(p => ifd == ExifIfd && p.tag == InteropPointer))
                {
                    ReadIfd(reader, innerOffset, InteropIfd, properties, visited, out _);
                }
            }
            if (next != 0)
            {
                ReadIfd(reader, next, Ifd1, properties, visited, out var thumbnailFields);
                var start = thumbnailFields.FirstOrDefault(p => p.tag == ThumbnailOffset).offset;
                var length = thumbnailFields.FirstOrDefault(p => p.tag == ThumbnailLength).offset;
                if (start > 0 && length > 0 && (long)start + length <= tiff.Length)
                {
                    thumbnail = tiff.AsSpan((int)start, (int)length).ToArray();
                }
            }
        }

        /// <summary>
        /// Reads one IFD into the collection; pointer and thumbnail-location fields come back in 'structural'.
        /// Returns the offset of the next IFD (0 for none).
        /// </summary>
        private static uint ReadIfd(Reader reader, uint offset, int ifd, ExifPropertyCollection properties, HashSet<uint> visited,
            out List<(ushort tag, uint offset)> structural)
        {
            structural = new List<(ushort tag, uint offset)>();
            if (offset < 8 || offset + 2 > reader.Length || !visited.Add(offset))
            {
                return 0;
            }
            int count = reader.U16((int)offset);
            var entry = (int)offset + 2;
            for (var i = 0; i < count && entry + 12 <= reader.Length; i++, entry += 12)
            {
                var tag = reader.U16(entry);
                var type = reader.U16(entry + 2);
                var valueCount = reader.U32(entry + 4);
                var (size, component) = TiffTypes.Sizes(type);
                if (size == 0)
                {
                    continue;
                }
                var isPointer = (ifd == Ifd0 && (tag == ExifPointer || tag == GpsPointer)) || (ifd == ExifIfd && tag == InteropPointer);
                var isLocation = ifd == Ifd1 && (tag == ThumbnailOffset || tag == ThumbnailLength);
                if (isPointer || isLocation)
                {
                    structural.Add((tag, type == TiffTypes.Short ? reader.U16(entry + 8) : reader.U32(entry + 8)));
                    continue;
                }
                if (ifd == Ifd1 && (tag == StripOffsets || tag == StripByteCounts))
                {
                    // Offsets into the old layout: an uncompressed thumbnail is not carried over.
                    continue;
                }
                var byteCount = (long)size * valueCount;
                long dataOffset = byteCount <= 4 ? entry + 8 : reader.U32(entry + 8);
                if (dataOffset + byteCount > reader.Length)
                {
                    continue;
                }
                var data = reader.Bytes((int)dataOffset, (int)byteCount, component);
                var exifTag = (ExifTag)((ifd << 16) | tag);
                // Only Orientation becomes a typed property in this stub, and every other tag
                // stays as raw bytes, unlike ExifLibNet, which turns many known tags into typed
                // properties.
                if (tag == 0x0112 && (ifd == Ifd0 || ifd == Ifd1) && type == TiffTypes.Short && valueCount == 1)
                {
                    properties.Add(new ExifEnumProperty<Orientation>(exifTag, (Orientation)BinaryPrimitives.ReadUInt16LittleEndian(data)));
                }
                else
                {
                    properties.Add(new ExifRawProperty(exifTag, type, valueCount, data));
                }
            }
            return entry + 4 <= reader.Length ? reader.U32(entry) : 0;
        }

        /// <summary>Builds a little-endian TIFF block from the properties (and thumbnail); null when there is nothing to write.</summary>
        internal static byte[] Write(IEnumerable<ExifProperty> properties, byte[] thumbnail)
        {
            var byIfd = Enumerable.Range(0, 5).Select(i => new List<ExifProperty>()).ToArray();
            foreach (var property in properties)
            {
                if (property.Ifd >= 0 && property.Ifd < byIfd.Length)
                {
                    byIfd[property.Ifd].Add(property);
                }
            }
            if (byIfd.All(l => l.Count == 0) && thumbnail == null)
            {
                return null;
            }
            var writer = new Writer();
            writer.Bytes(new byte[] { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0 });

            var hasExif = byIfd[ExifIfd].Count > 0 || byIfd[InteropIfd].Count > 0;
            var hasGps = byIfd[GpsIfd].Count > 0;
            var hasIfd1 = byIfd[Ifd1].Count > 0 || thumbnail != null;

            var ifd0Pointers = new List<ushort>();
            if (hasExif)
            {
                ifd0Pointers.Add(ExifPointer);
            }
            if (hasGps)
            {
                ifd0Pointers.Add(GpsPointer);
            }
            var ifd0 = WriteIfd(writer, byIfd[Ifd0], ifd0Pointers);
            if (hasExif)
            {
                var exif = WriteIfd(writer, byIfd[ExifIfd], byIfd[InteropIfd].Count > 0 ? new List<ushort> { InteropPointer } : new List<ushort>());
                writer.Patch(ifd0.fields[ExifPointer], exif.start);
                if (byIfd[InteropIfd].Count > 0)
                {
                    var interop = WriteIfd(writer, byIfd[InteropIfd], new List<ushort>());
                    writer.Patch(exif.fields[InteropPointer], interop.start);
                }
            }
            if (hasGps)
            {
                var gps = WriteIfd(writer, byIfd[GpsIfd], new List<ushort>());
                writer.Patch(ifd0.fields[GpsPointer], gps.start);
            }
            if (hasIfd1)
            {
                var locations = thumbnail != null ? new List<ushort> { ThumbnailOffset, ThumbnailLength } : new List<ushort>();
                var ifd1 = WriteIfd(writer, byIfd[Ifd1], locations);
                writer.Patch(ifd0.next, ifd1.start);
                if (thumbnail != null)
                {
                    writer.Patch(ifd1.fields[ThumbnailLength], (uint)thumbnail.Length);
                    writer.Patch(ifd1.fields[ThumbnailOffset], (uint)writer.Length);
                    writer.Bytes(thumbnail);
                }
            }
            return writer.ToArray();
        }

        /// <summary>
        /// Writes an IFD (entries sorted by tag) and its out-of-line values. 'placeholders' are LONG fields whose
        /// value is patched later; their positions come back in 'fields', the next-IFD field's position in 'next'.
        /// </summary>
        private static (uint start, Dictionary<ushort, int> fields, int next) WriteIfd(Writer writer, List<ExifProperty> properties, List<ushort> placeholders)
        {
            var entries = properties.Select(p => (tag: p.TagId, field: p.ToField()))
                .Concat(placeholders.Select(t => (tag: t, field: (TiffTypes.Long, 1u, new byte[4]))))
                .OrderBy(e => e.tag)
                .ToList();
            writer.Align();
            var start = (uint)writer.Length;
            writer.U16((ushort)entries.Count);
            var fields = new Dictionary<ushort, int>();
            var outOfLine = new List<(int position, byte[] data)>();
            foreach (var (tag, (type, count, data)) in entries)
            {
                writer.U16(tag);
                writer.U16(type);
                writer.U32(count);
                fields[tag] = writer.Length;
                if (data.Length <= 4)
                {
                    writer.Bytes(data);
                    writer.Bytes(new byte[4 - data.Length]);
                }
                else
                {
                    outOfLine.Add((writer.Length, data));
                    writer.U32(0);
                }
            }
            var next = writer.Length;
            writer.U32(0);
            foreach (var (position, data) in outOfLine)
            {
                writer.Align();
                writer.Patch(position, (uint)writer.Length);
                writer.Bytes(data);
            }
            return (start, fields, next);
        }

        private sealed class Reader
        {
            private readonly byte[] _data;
            private readonly bool _bigEndian;

            internal Reader(byte[] data, bool bigEndian)
            {
                _data = data;
                _bigEndian = bigEndian;
            }

            internal int Length => _data.Length;

            internal ushort U16(int at) => _bigEndian ? (ushort)(_data[at] << 8 | _data[at + 1]) : (ushort)(_data[at + 1] << 8 | _data[at]);

            internal uint U32(int at) => _bigEndian
                ? (uint)(_data[at] << 24 | _data[at + 1] << 16 | _data[at + 2] << 8 | _data[at + 3])
                : (uint)(_data[at + 3] << 24 | _data[at + 2] << 16 | _data[at + 1] << 8 | _data[at]);

            /// <summary>Copies value bytes, turning each number of 'component' bytes little-endian.</summary>
            internal byte[] Bytes(int at, int count, int component)
            {
                var result = _data.AsSpan(at, count).ToArray();
                if (_bigEndian && component > 1)
                {
                    for (var i = 0; i + component <= result.Length; i += component)
                    {
                        Array.Reverse(result, i, component);
                    }
                }
                return result;
            }
        }

        private sealed class Writer
        {
            private readonly List<byte> _data = new List<byte>();

            internal int Length => _data.Count;

            internal void Bytes(byte[] bytes) => _data.AddRange(bytes);

            internal void U16(ushort value) => _data.AddRange(new[] { (byte)value, (byte)(value >> 8) });

            internal void U32(uint value) => _data.AddRange(new[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) });

            internal void Align()
            {
                if (_data.Count % 2 != 0)
                {
                    _data.Add(0);
                }
            }

            internal void Patch(int position, uint value)
            {
                for (var i = 0; i < 4; i++)
                {
                    _data[position + i] = (byte)(value >> (8 * i));
                }
            }

            internal byte[] ToArray() => _data.ToArray();
        }
    }
}
