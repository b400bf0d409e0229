using System.Collections.Generic;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Model.RestModel
{
    /// <summary>
    /// One asset as the tracking server sends and receives it: the scan and its child records. Id is
    /// the scan id; a null member means "nothing for this part".
    /// </summary>
    public class Tracking
    {
        public string Id { get; set; }

        public string InstallerId { get; set; }

        public Scan Scan { get; set; }

        public IEnumerable<GenericData> Data { get; set; }

        public IEnumerable<LinkedProduct> Links { get; set; }

        public VirtualQR VirtualQr { get; set; }

        public Traceability Traceability { get; set; }

        public IEnumerable<Connection> Connections { get; set; }

        public IEnumerable<Geolocation> Geolocations { get; set; }

        public Notification Notification { get; set; }

        public IEnumerable<Picture> Pictures { get; set; }

        public IEnumerable<AssetDocuments> Documents { get; set; }

        public Quality Quality { get; set; }
    }
}
