/*
 * Maps a gasket's article reference, default torque and type between JSON and a SQLite table keyed
 * by the reference.
 */
using Newtonsoft.Json;
using SQLite;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    public class Gasket
    {
        [PrimaryKey]
        [JsonProperty(PropertyName = "id")]
        public string ArticleRef { get; set; }

        [JsonProperty(PropertyName = "default_torque")]
        public int Torque { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
    }
}
