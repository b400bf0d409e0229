using System;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Model.RestModel
{
    /// <summary>
    /// Body of sketches/search: the criteria picked on the search screen (installer, site and job as
    /// the picker items); the ones left null are not sent.
    /// </summary>
    public class AbdRequest
    {
        public string Name { get; set; }

        public Installer Installer { get; set; }

        public ConstructionSite ConstructionSite { get; set; }

        public JobModel Job { get; set; }

        public string SketchNumber { get; set; }
    }

    /// <summary>
    /// One entry of sketches/sync: a local drawing and when it last changed.
    /// </summary>
    public class AbdSyncRequest
    {
        public AbdSyncRequest(string id, DateTime? lastModificationTime)
        {
            Id = id;
            LastModificationTime = lastModificationTime;
        }

        public string Id { get; set; }

        public DateTime? LastModificationTime { get; set; }
    }
}
