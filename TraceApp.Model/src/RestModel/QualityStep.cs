using System.Collections.Generic;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Model
{
    /// <summary>
    /// Body of trackings-qc: the scan ids whose quality results are asked for.
    /// </summary>
    public class QualityCheckRequest
    {
        public IEnumerable<string> Ids { get; set; }
    }

    /// <summary>
    /// One quality-check photo of a scan (Ids holds the scan id), sent to qc-step; the reply carries
    /// the server's status, date and author of the picture.
    /// </summary>
    public class QualityStep
    {
        public string Ids { get; set; }

        public Picture Picture { get; set; }
    }
}
