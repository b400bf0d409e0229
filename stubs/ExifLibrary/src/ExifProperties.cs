// Stand-in for ExifLibNet (namespace ExifLibrary, not served here): EXIF tags and properties as TraceApp uses them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ExifLibrary
{
    /// <summary>
    /// A tag is (IFD &lt;&lt; 16) | TIFF tag id, IFD being 0 = IFD0, 1 = Exif, 2 = GPS, 3 = Interoperability,
    /// 4 = IFD1 (thumbnail). Tags read from a file without a name here keep their numeric value.
    /// </summary>
    public enum ExifTag
    {
        Orientation = 0x0112,
        ThumbnailOrientation = (4 << 16) | 0x0112
    }

    /// <summary>
    /// EXIF orientation values (TIFF tag 0x0112). The names are the ones TraceApp's PictureService turns
    /// back by (it mirrors 2, 4, 5 and 7, and turns 6 and 5 by 90, 3 and 4 by 180, 7 and 8 by 270).
    /// </summary>
    public enum Orientation : ushort
    {
        Normal = 1,
        MirroredVertically = 2,
        Rotated180 = 3,
        MirroredHorizontally = 4,
        RotatedLeftAndMirroredVertically = 5,
        RotatedRight = 6,
        RotatedLeft = 7,
        RotatedRightAndMirroredVertically = 8
    }

    public abstract class ExifProperty
    {
        protected ExifProperty(ExifTag tag)
        {
            Tag = tag;
        }

        public ExifTag Tag { get; }

        internal int Ifd => (int)Tag >> 16;

        internal ushort TagId => (ushort)((int)Tag & 0xFFFF);

        /// <summary>The TIFF field type, the value count and the value bytes in little-endian order.</summary>
        internal abstract (ushort type, uint count, byte[] data) ToField();
    }

    public class ExifEnumProperty<T> : ExifProperty where T : struct, Enum
    {
        public ExifEnumProperty(ExifTag tag, T value) : base(tag)
        {
            Value = value;
        }

        public T Value { get; set; }

        internal override (ushort type, uint count, byte[] data) ToField()
            => (TiffTypes.Short, 1, new[] { (byte)Convert.ToUInt16(Value), (byte)(Convert.ToUInt16(Value) >> 8) });

        public override string ToString() => Value.ToString();
    }

    /// <summary>A property kept as its raw TIFF field (type, count, little-endian bytes).</summary>
    internal sealed class ExifRawProperty : ExifProperty
    {
        private readonly ushort _type;
        private readonly uint _count;
        private readonly byte[] _data;

        internal ExifRawProperty(ExifTag tag, ushort type, uint count, byte[] data) : base(tag)
        {
            _type = type;
            _count = count;
            _data = data;
        }

        internal override (ushort type, uint count, byte[] data) ToField() => (_type, _count, _data);
    }

    public class ExifPropertyCollection : IEnumerable<ExifProperty>
    {
        private readonly List<ExifProperty> _items = new List<ExifProperty>();

        public int Count => _items.Count;

        public bool Contains(ExifTag tag) => _items.Exists(p => p.Tag == tag);

        public T Get<T>(ExifTag tag) where T : ExifProperty
        {
            var property = _items.Find(p => p.Tag == tag);
            if (property == null)
            {
                throw new KeyNotFoundException("No EXIF property " + tag);
            }
            return (T)property;
        }

        public bool Remove(ExifTag tag) => _items.RemoveAll(p => p.Tag == tag) > 0;

        /// <summary>Adds the property, replacing one with the same tag.</summary>
        public void Add(ExifProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }
            var index = _items.FindIndex(p => p.Tag == property.Tag);
            if (index >= 0)
            {
                _items[index] = property;
            }
            else
            {
                _items.Add(property);
            }
        }

        public void Add<T>(ExifTag tag, T value) where T : struct, Enum => Add(new ExifEnumProperty<T>(tag, value));

        public IEnumerator<ExifProperty> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
