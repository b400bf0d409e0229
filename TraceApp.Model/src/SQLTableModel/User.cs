using Newtonsoft.Json;
using SQLite;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    /// <summary>
    /// Stores a user row keyed by UserId, which is read from the JSON key "id".
    /// </summary>
    [ShouldCreateOnInstall]
    public class User
    {
        [PrimaryKey]
        [JsonProperty(PropertyName = "id")]  
        public int UserId { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Login { get; set; }
    }
}
