/*
 * Torque state for an asset icon. NO_TORQUE is 0 and is the default.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public enum TorqueStatus
    {
        NO_TORQUE,

        TORQUE_NORMAL,

        TORQUE_IS_SYNC,
    }
}
