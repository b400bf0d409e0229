/*
 * Declares the base point type with its local and world positions, timestamps, notes and snapshot
 * path. A PointType enum names its three kinds.
 */
using System;
using BRIRETO.TT.ABD.Common.DTO.Common;

namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    /// <summary>
    /// Has one member for each point class: ReferencePoint, AssetPoint and the base
    /// PointOfInterest.
    /// </summary>
    public enum PointType
    {
        ReferencePoint,
        AssetPoint,
        PointOfInterest
    }

    public class PointOfInterest
    {
        public string Id { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime LastUpdateTime { get; set; }

        /// <summary>
        /// Starts as a new Vector3, but WorldPosition has no initializer and stays null until it is
        /// set.
        /// </summary>
        public Vector3 LocalPosition { get; set; } = new Vector3();

        public LatitudeLongitudeAltitude WorldPosition { get; set; }

        public string InstallerNotes { get; set; }

        public string CaptureSnapShotPath { get; set; }
    }
}
