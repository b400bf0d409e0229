using System;
using BRIRETO.TT.ABD.Common.DTO.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TraceApp.Business.Converters
{
    /// <summary>
    /// Reads a drawing's points of interest as their own kind. A point posted with type names
    /// carries its kind in "$type" (the full class name); without one, a point with an AssetId is an
    /// AssetPoint and any other a plain PointOfInterest.
    /// </summary>
    public class PointOfInterestCreationConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PointOfInterest);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            JObject json = JObject.Load(reader);
            string typeName = json.Value<string>("$type")?.Split(',')[0].Trim();
            json.Remove("$type");

            PointOfInterest point;
            if (typeName == typeof(ReferencePoint).FullName)
            {
                point = new ReferencePoint();
            }
            else if (typeName == typeof(AssetPoint).FullName || (typeName == null && json.Property("AssetId", StringComparison.OrdinalIgnoreCase) != null))
            {
                point = new AssetPoint();
            }
            else
            {
                point = new PointOfInterest();
            }

            using (JsonReader pointReader = json.CreateReader())
            {
                serializer.Populate(pointReader, point);
            }
            return point;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
