/*
 * Status flags for one asset's icons, as six yes/no values plus welding and torque enums whose
 * defaults are NO_WELDING and NO_TORQUE.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public class AssetIconsStatus
    {
        public bool HasJobData { get; set; }

        public bool HasPictures { get; set; }

        public WeldingStatus Welding { get; set; }

        public bool HasGPS { get; set; }

        public bool HasNotification { get; set; }

        public bool HasNDT { get; set; }

        public TorqueStatus Torque { get; set; }
    }
}
