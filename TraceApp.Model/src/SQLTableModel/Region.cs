/*
 * Stores a region row keyed by id, with its code and its tracking and admin URLs. Property names
 * match the snake_case JSON keys.
 */
using Newtonsoft.Json;
using SQLite;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    public class Region
    {
        [PrimaryKey]
        public int id { get; set; }

        public string created_at { get; set; }

        public string updated_at { get; set; }

        public string name { get; set; }

        public string code { get; set; }

        public string tracking_url { get; set; }

        public string admin_url { get; set; }

        /// <summary>
        /// The region shows up as its name when it is turned into text.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }
}
