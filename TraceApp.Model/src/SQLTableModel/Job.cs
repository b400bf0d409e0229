/*
 * Stores a job keyed by Id, with its documents packed into one text column and an optional link to
 * a construction site.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;
using TraceApp.Model.Attributes;
using SQLiteNetExtensions.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class Job
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }
        public bool IsDone { get; set; }
        public int InstallerId { get; set; }

        /// <summary>
        /// DocumentUrls is serialized into this column by TextBlob; JsonIgnore keeps the packed
        /// text out of the JSON.
        /// </summary>
        [JsonIgnore]
        public string DocumentUrlsBlobbed { get; set; }

        [TextBlob("DocumentUrlsBlobbed")]
        public List<Document> DocumentUrls { get; set; }

        /// <summary>
        /// The id is nullable, so a job can exist without a site.
        /// </summary>
        [ForeignKey(typeof(ConstructionSite))]
        public int? ConstructionSiteId { get; set; }

        /// <summary>
        /// With the extension library's WithChildren calls, CascadeOperation.All reads, inserts and
        /// deletes the site together with the job.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.All)]
        public ConstructionSite ConstructionSite { get; set; }
    }
}
