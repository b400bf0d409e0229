/*
 * A job with an optional id and done flag, a document list and a construction site, whose text
 * form is its Name.
 */
using System.Collections.Generic;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Model
{
    public class JobModel
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string SiteName { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add without a null check unless the list is
        /// replaced.
        /// </summary>
        public List<Document> DocumentUrls { get; set; } = new List<Document>();

        public bool? IsDone { get; set; }

        public ConstructionSite ConstructionSite { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
