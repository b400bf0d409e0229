/*
 * Writes DateTime values through Json.NET's ISO converter as round-trip text tagged UTC, and
 * passes other values through unchanged.
 */
using Newtonsoft.Json.Converters;
using System;

namespace LorleLix
{
    public class DateTimeUtcConverter : IsoDateTimeConverter
    {
        public DateTimeUtcConverter()
        {
            this.DateTimeFormat = "o";
        }
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value,
            Newtonsoft.Json.JsonSerializer serializer)
        {
            if (value is DateTime)
            {
                var date = (DateTime)value;
                // Keeps the ticks and only relabels the kind, without shifting the time, so a
                // local 10:00 is written as 10:00 with a Z suffix.
                value = new DateTime(((DateTime)value).Ticks, DateTimeKind.Utc);
                base.WriteJson(writer, value, serializer);
            }
            else
            {
                base.WriteJson(writer, value, serializer);
            }
        }
    }
}
