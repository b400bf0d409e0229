/*
 * Groups everything recorded for one measurement: the site, job, sketch and installer records,
 * timestamps, notes, points and segments. The child objects and lists are created on construction,
 * so none of them is null on a new instance.
 */
using System;
using System.Collections.Generic;

namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public class Measurements
    {
        public ConstructionSite ConstructionSite { get; set; } = new ConstructionSite();

        public Job Job { get; set; } = new Job();

        public ArchitecturalSketch Sketch { get; set; } = new ArchitecturalSketch();

        public Installer Installer { get; set; } = new Installer();

        /// <summary>
        /// These are non-nullable, so unset values read as DateTime.MinValue.
        /// </summary>
        public DateTime CreationTime { get; set; }

        public DateTime LastUpdateTime { get; set; }

        public string InstallerNotes { get; set; }

        /// <summary>
        /// Because the list is typed as the base class, it can hold AssetPoint and ReferencePoint
        /// objects too.
        /// </summary>
        public List<PointOfInterest> POIs { get; set; } = new List<PointOfInterest>();

        public List<Segment> Segments { get; set; } = new List<Segment>();
    }
}
