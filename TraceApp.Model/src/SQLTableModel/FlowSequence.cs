/*
 * Describes one step of a flow, with its key, its sequence type and its display rank, stored as a
 * LiteDB document rather than a SQLite row.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System.ComponentModel;
using LiteDB;

namespace TraceApp.Model.SQLTableModel
{
    public class FlowSequence : INotifyPropertyChanged
    {
        /// <summary>
        /// BsonId(true) lets LiteDB generate the Id on insert when it is left at its default.
        /// </summary>
        [BsonId(true)]
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "key")]
        public FlowKey FlowKey { get; set; }

        [JsonProperty(PropertyName = "sequence")]
        public FlowSequenceType FlowSequenceType { get; set; }

        [JsonProperty(PropertyName = "rank")]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// This flag is local state only: it has no JSON name and starts false.
        /// </summary>
        public bool IsCurrentStep { get; set; } = false;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
