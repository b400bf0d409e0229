/*
 * Holds six permission flags, each false until set, next to six name strings.
 */
namespace TraceApp.Model
{
    public class PermissionDataModel
    {
        /// <summary>
        /// Each name constant sits beside the flag with the matching name, e.g. TorqueName and
        /// Torque, but nothing here links a string to its flag.
        /// </summary>
        public const string MscanNoGfName = "enable_auto_welding_with_non_gf_product";
        public const string QualityCheckName = "enable_quality_check";
        public const string GeoPositionName = "enable_gnss_rtk_geo_position";
        public const string OtherProductsName = "enable_other_products";
        public const string TorqueName = "enable_torque";
        public const string ABDName = "enable_abd";

        public bool MscanNoGf { get; set; }
        public bool QualityCheck { get; set; }
        public bool GeoPosition { get; set; }
        public bool OtherProducts { get; set; }
        public bool Torque { get; set; }
        public bool ABD { get; set; }
    }
}
