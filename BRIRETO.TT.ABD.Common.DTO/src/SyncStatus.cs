/*
 * Records the last sync time, a state and a sync flag.
 */
using System;

namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public class SyncStatus
    {
        public DateTime LastSync { get; set; }

        public SyncStatusState State { get; set; }

        public bool IsSync { get; set; }
    }

    public enum SyncStatusState
    {
        /// <summary>
        /// TO_CHECK has value 0, so it is the default. The GREEN_0 to GREEN_5 states take values 4
        /// to 9.
        /// </summary>
        TO_CHECK,
        APPROVED,
        NOT_APPROVED,
        UPDATED,
        GREEN_0,
        GREEN_1,
        GREEN_2,
        GREEN_3,
        GREEN_4,
        GREEN_5,
    }
}
