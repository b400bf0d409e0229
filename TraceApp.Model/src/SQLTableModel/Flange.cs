/*
 * Maps a flange's article reference and bolt count between the JSON fields "id" and
 * "bolt_quantity" and a SQLite table keyed by that reference.
 */
using Newtonsoft.Json;
using SQLite;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    public class Flange
    {
        [PrimaryKey]
        [JsonProperty(PropertyName = "id")]
        public string ArticleRef { get; set; }

        [JsonProperty(PropertyName = "bolt_quantity")]
        public int BoltNumber { get; set; }
    }
}
