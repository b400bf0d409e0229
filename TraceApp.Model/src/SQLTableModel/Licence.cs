/*
 * Stores a licence row keyed by id, together with its region, licence type, user limit and feature
 * flags. Property names match the snake_case JSON keys.
 */
using Newtonsoft.Json;
using SQLite;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    public class Licence
    {
        [PrimaryKey]
        public int id { get; set; }

        public string created_at { get; set; }

        public string updated_at { get; set; }

        public string name { get; set; }

        public int region_id { get; set; }

        public int licence_type_id { get; set; }

        public int max_users { get; set; }

        /// <summary>
        /// Each enable_ flag switches one feature on for this licence, and an unset flag reads
        /// false.
        /// </summary>
        public bool enable_auto_welding_with_non_gf_product { get; set; }

        public bool enable_gnss_rtk_geo_position { get; set; }

        public bool enable_quality_check { get; set; }

        public bool enable_other_products { get; set; }

        public bool enable_torque { get; set; }

        public bool enable_abd { get; set; }


        /// <summary>
        /// The licence shows up as its name when it is turned into text.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }
}
