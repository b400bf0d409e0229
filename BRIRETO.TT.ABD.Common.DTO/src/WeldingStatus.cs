/*
 * Welding state for an asset icon. NO_WELDING is 0 and is the default.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public enum WeldingStatus
    {
        NO_WELDING,

        WELDING_NORMAL,

        WELDING_WARNING,
    }
}
