/*
 * Stores a quality-check picture record keyed by scan and measurement ids. It also has a comparer
 * that treats Picture objects as equal when their Pk matches.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class ToolPicture
    {
        /// <summary>
        /// The key is rebuilt on every read, for example ScanId "A1" and MeasurementId "5" give
        /// "A1-5". The value passed to the setter is never read back.
        /// </summary>
        [PrimaryKey]
        [JsonIgnore]
        public string Pk
        {
            get => ScanId + "-" + MeasurementId;
            set => _pk = value;
        }

        private string _pk = string.Empty;

        [JsonIgnore]
        public string MeasurementId { get; set; }

        [JsonIgnore]
        public string ScanId { get; set; }

        public int? AuthorId { get; set; }

        public QualityCheckStatus Status { get; set; }

        /// <summary>
        /// Sent is a local delivery flag and is never serialized.
        /// </summary>
        [JsonIgnore]
        public bool Sent { get; set; }

        public DateTime Date { get; set; }

        public int? UserId { get; set; }
        public string DeviceId { get; set; }


        /// <summary>
        /// Equality and hash both use Pk alone, so two objects with the same Pk and different other
        /// fields count as one.
        /// </summary>
        public class DistinctComparer : IEqualityComparer<Picture>
        {
            public bool Equals(Picture x, Picture y)
                => x.Pk == y.Pk;

            public int GetHashCode(Picture obj)
                => obj.Pk.GetHashCode();
        }
    }
}
