using System;

namespace TraceApp.Model.RestModel
{
    /// <summary>
    /// Body of sketches/search; the criteria left null are not sent.
    /// </summary>
    public class AbdRequest
    {
        public string Name { get; set; }

        public string Installer { get; set; }

        public string ConstructionSite { get; set; }

        public string Job { get; set; }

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
