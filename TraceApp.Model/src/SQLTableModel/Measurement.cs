/*
 * Records one torque measurement session: who made it, the tool that was used, and the ordered
 * readings. It belongs to a Torque row through TorqueId. Local key and link fields are hidden from
 * JSON, so the serialized form carries only the measurement data.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class Measurement
    {
        /// <summary>
        /// SQLite assigns this id on insert; JsonIgnore keeps the local id out of JSON.
        /// </summary>
        [PrimaryKey,AutoIncrement]
        [JsonIgnore] 
        public int Id { get; set; }


        [JsonProperty(PropertyName = "installer_id")] 
        public int InstallerId { get; set; }

        [JsonProperty(PropertyName = "user_id")]
        public int UserId { get; set; }

        [JsonProperty(PropertyName = "licence_id")]
        public int LicenceId { get; set; }

        /// <summary>
        /// This is the foreign key that Torque's OneToMany uses to load and save its measurements.
        /// It stays local and is never serialized.
        /// </summary>
        [ForeignKey(typeof(Torque))]
        [JsonIgnore]
        public int TorqueId { get; set; }

        /// <summary>
        /// This back-reference is hidden from JSON, so a Torque serialized together with its
        /// measurements does not loop back to itself.
        /// </summary>
        [ManyToOne]
        [JsonIgnore]
        public Torque Torque { get; set; }

        [JsonProperty(PropertyName = "tool_type")]
        public string ToolType { get; set; }

        [JsonProperty(PropertyName = "tool_brand")]
        public string ToolBrand { get; set; }

        [JsonProperty(PropertyName = "tool_model")]
        public string ToolModel { get; set; }

        [JsonProperty(PropertyName = "tool_serial_number")]
        public string ToolSerialNumber { get; set; }

        [JsonProperty(PropertyName = "tool_picture_url")]
        public string ToolPictureFilename { get; set; }

        /// <summary>
        /// The creation time is sent under the JSON key "date".
        /// </summary>
        [JsonProperty(PropertyName = "date")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// This column holds the readings packed by TextBlob and is hidden from JSON.
        /// </summary>
        [JsonIgnore]
        public string MeasurementOrderedBlobbed { get; set; }

        /// <summary>
        /// The readings keep their list order. In JSON they appear as the array
        /// "torque_measurements" rather than as the packed text.
        /// </summary>
        [TextBlob("MeasurementOrderedBlobbed")]
        [JsonProperty(PropertyName = "torque_measurements")]
        public List<double> MeasurementOrderedArray { get; set; }
    }
}
