/*
 * Json.NET converter that claims double and double? properties. On reading, it maps a JSON null on
 * a nullable target to 0 and otherwise passes the token value through Convert.ToDecimal, so the
 * boxed result is either an int 0 or a decimal. On writing, it passes the value through unchanged.
 */
using System;
using Newtonsoft.Json;

namespace TraceApp.Converter
{
    public partial class NullableDoubleConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        { 
            var tryUnderlyingType = Nullable.GetUnderlyingType(objectType);            
            var underlyingType = tryUnderlyingType ?? objectType;
            
            // Only nullable targets reach this shortcut. For a plain double, a null token goes on
            // to Convert.ToDecimal, which returns 0 for null.
            if (tryUnderlyingType != null && reader.TokenType == JsonToken.Null)
            {
                return 0;
            }
            
            if (underlyingType == typeof(double?) || underlyingType == typeof(float?))
            {
                if (reader.Value == null) 
                {  
                    return 0;
                }
            }
            return Convert.ToDecimal(reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }

        public override bool CanConvert(Type objectType)
        {
            var tryUnderlyingType = Nullable.GetUnderlyingType(objectType);
            var underlyingType = tryUnderlyingType ?? objectType;
            // Both double and double? qualify because Nullable.GetUnderlyingType unwraps the
            // nullable type, while float and decimal do not.
            return underlyingType == typeof(double);
        }
    }
}
