/*
 * Maps a certificate between its JSON form and a SQLite table keyed by Id. Properties without a
 * JsonProperty attribute bind to JSON keys of the same name.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    public class Certificate
    {
        /// <summary>
        /// The key comes straight from the stored or deserialized value, because it has no
        /// AutoIncrement.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }


        [JsonProperty(PropertyName = "installers")]
        public int InstallerId { get; set; }

        /// <summary>
        /// The JSON key is spelled "User_id" as written here, unlike the lowercase keys used
        /// elsewhere in this class.
        /// </summary>
        [JsonProperty(PropertyName = "User_id")]
        public int UserId { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public string Number { get; set; }

        [JsonProperty(PropertyName = "expired_at")]
        public DateTime ExpiredAt { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty(PropertyName = "updated_at")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// These two flags are plain stored values; nothing in this class derives them from
        /// ExpiredAt.
        /// </summary>
        public bool Expired { get; set; }

        public bool ExpiringSoon { get; set; }

        [JsonProperty(PropertyName = "file_link")]
        public string FileLink { get; set; }
    }
}
