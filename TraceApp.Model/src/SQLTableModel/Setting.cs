/*
 * Stores named settings as Name and Value text pairs. No column is marked as key, so this class
 * does not stop two rows from sharing a Name.
 */
using Newtonsoft.Json;
// ReSharper disable InconsistentNaming
using SQLite;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
