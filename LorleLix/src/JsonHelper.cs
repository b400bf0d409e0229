/*
 * String and object extension methods wrap Json.NET to reformat JSON text compactly or indented,
 * serialize, deserialize and deep-copy by round trip. The string helpers swallow any parse error
 * and return the input text unchanged or default(T), so callers cannot tell a failure from such a
 * result.
 */
using System;
using System.Linq.Expressions;

namespace LorleLix
{
    public static class JsonHelper
    {
        /// <summary>
        /// Parses the text into a generic token tree and re-serializes it without whitespace;
        /// invalid JSON comes back as given.
        /// </summary>
        public static string JsonMinifier(this string json_string)
        {
            try
            {
                dynamic parsedObj = Newtonsoft.Json.JsonConvert.DeserializeObject(json_string);

                return Newtonsoft.Json.JsonConvert.SerializeObject(
                  parsedObj, Newtonsoft.Json.Formatting.None);
            }
            catch (Exception)
            {

            }

            return json_string;
        }

        /// <summary>
        /// Return the given string to Wrap Indentation JSON format.
        /// </summary>
        /// <param name="json_string">The Original String</param>
        /// <returns>JSON Format</returns>
        public static string JsonIndented(this string json_string)
        {
            try
            {
                dynamic parsedObj = Newtonsoft.Json.JsonConvert.DeserializeObject(json_string);

                return Newtonsoft.Json.JsonConvert.SerializeObject(
                  parsedObj, Newtonsoft.Json.Formatting.Indented);
            }
            catch (Exception)
            {

            }

            return json_string;
        }

        public static string ToJson<T>(this T obj, Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.Indented)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, formatting);
        }

        public static T JsonClone<T>(this T obj)
        {
            // Copies by serializing and then parsing, so only members Json.NET writes and reads
            // survive; a failed parse yields default(T) from FromJson.
            string json = obj.ToJson();

            return json.FromJson<T>();
        }

        public static T FromJson<T>(this string json)
        {
            try
            {
                // Null or empty input returns default(T) at once, for example null for reference
                // types or 0 for int.
                if (string.IsNullOrEmpty(json))
                {
                    return default(T);
                }

                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {

            }

            return default(T);
        }
    }
}
