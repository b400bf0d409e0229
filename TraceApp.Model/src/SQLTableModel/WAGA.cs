/*
 * Stores an article keyed by its reference with two torque and bolt-count pairs, read from the
 * JSON keys torque_1, bolt_number_1, torque_2 and bolt_number_2.
 */
using Newtonsoft.Json;
using SQLite;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    public class WAGA
    {
        [PrimaryKey]
        [JsonProperty(PropertyName = "id")]
        public string ArticleRef { get; set; }

        /// <summary>
        /// Each torque value goes with the bolt count that has the same suffix, 1 or 2.
        /// </summary>
        [JsonProperty(PropertyName = "torque_1")]
        public int Torque1 { get; set; }

        [JsonProperty(PropertyName = "bolt_number_1")]
        public int BoltNumber1 { get; set; }

        [JsonProperty(PropertyName = "torque_2")]
        public int Torque2 { get; set; }

        [JsonProperty(PropertyName = "bolt_number_2")]
        public int BoltNumber2 { get; set; }
    }
}
