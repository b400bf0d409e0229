/*
 * Stores an installer row keyed by id, with snake_case property names that match the JSON keys
 * directly.
 */
using Newtonsoft.Json;
using SQLite;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    public class Installer
    {
        [PrimaryKey]
        public int id { get; set; }

        public int licence_id { get; set; }

        public string name { get; set; }

        public string created_at { get; set; }

        public string updated_at { get; set; }

        /// <summary>
        /// The installer shows up as its name when it is turned into text; a null name gives null.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }
}
