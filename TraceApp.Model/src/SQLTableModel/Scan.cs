/*
 * SQLite tables for one scanned asset and its child records, which also travel as JSON inside a
 * Tracking. Each child row names its asset by ScanId. Most tables build a text primary key from
 * ScanId and the part that makes the row unique, such as its type, rank, source or id. JsonIgnore
 * keeps that key, and flags such as Synced, on the device only. The nested DistinctComparer
 * classes compare only that unique part, so Enumerable.Distinct keeps the first row of each type,
 * rank, source or id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    /// <summary>
    /// One scanned asset. The other asset tables hang on its ScanId; Synced is false while the
    /// server has not got the last change.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class Scan
    {
        /// <summary>
        /// ScanId is not in the JSON, so a Scan read from a Tracking has a null ScanId until the
        /// caller sets it.
        /// </summary>
        [PrimaryKey]
        [JsonIgnore]
        public string ScanId { get; set; }

        public string ArtRef { get; set; }
        public DateTime Date { get; set; }
        public string DeviceId { get; set; }
        public DateTime LastUpdate { get; set; }
        public int? UserId { get; set; }
        public string Fusion { get; set; }
        public string QR { get; set; }
        public string ProductImageUrl { get; set; }

        /// <summary>
        /// Synced is a local flag only; JsonIgnore keeps it out of what is sent and what is read.
        /// </summary>
        [JsonIgnore]
        public bool Synced { get; set; }
    }

    /// <summary>
    /// A typed value of an asset (job, sketch, NDT, ...): one row per scan and type.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class GenericData
    {
        /// <summary>
        /// The key is derived, and the empty setter drops whatever is assigned. A loaded row
        /// therefore keeps a key that matches its ScanId and Type.
        /// </summary>
        [PrimaryKey]
        [JsonIgnore]
        public string Pk
        {
            // Type is cast to int, so the key holds the number: ScanId "A1" with Type Job gives
            // "A1-4".
            get => $"{ScanId}-{(int)Type}";
            set { }
        }

        /// <summary>
        /// ScanId is left out of the JSON, so a row read from JSON has Pk "-4" for a Job until
        /// ScanId is set.
        /// </summary>
        [JsonIgnore]
        public string ScanId { get; set; }

        /// <summary>
        /// GenericType names that share a value give the same Pk. A JobName row and a ChantierID
        /// row of one scan both become "A1-4" and end up as one row.
        /// </summary>
        public GenericType Type { get; set; }
        public string Value { get; set; }
        public DateTime Date { get; set; }
        public int? UserId { get; set; }
        public string DeviceId { get; set; }

        [JsonIgnore]
        public bool Synced { get; set; }

        /// <summary>
        /// The comparer checks Type alone, so it is only meaningful over the rows of one scan. Rows
        /// of two scans with the same type count as equal.
        /// </summary>
        public class DistinctComparer : IEqualityComparer<GenericData>
        {
            public bool Equals(GenericData x, GenericData y) => x.Type == y.Type;

            public int GetHashCode(GenericData obj) => obj.Type.GetHashCode();
        }
    }

    /// <summary>
    /// A product linked to the asset at a rank.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class LinkedProduct
    {
        [PrimaryKey]
        [JsonIgnore]
        public string Pk
        {
            // The rank keeps one row per position: rank 2 of scan "A1" is "A1-2".
            get => $"{ScanId}-{Rank}";
            set { }
        }

        [JsonIgnore]
        public string ScanId { get; set; }

        public int Rank { get; set; }
        public string Ref { get; set; }
        public double? Length { get; set; }
        public DateTime Date { get; set; }
        public int? UserId { get; set; }
        public string DeviceId { get; set; }

        [JsonIgnore]
        public bool Synced { get; set; }

        /// <summary>
        /// The comparer checks Rank alone and ignores Ref, so two products at one rank count as
        /// duplicates.
        /// </summary>
        public class DistinctComparer : IEqualityComparer<LinkedProduct>
        {
            public bool Equals(LinkedProduct x, LinkedProduct y) => x.Rank == y.Rank;

            public int GetHashCode(LinkedProduct obj) => obj.Rank.GetHashCode();
        }
    }

    /// <summary>
    /// A product scanned without a server id: TempId holds the local id until the server gives one.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class VirtualQR
    {
        /// <summary>
        /// ScanId alone is the key, so a scan has at most one virtual QR row.
        /// </summary>
        [PrimaryKey]
        [JsonIgnore]
        public string ScanId { get; set; }

        public string TempId { get; set; }
        public ManufacturerType Type { get; set; }
        public string ArticleRef { get; set; }
        public string Ean { get; set; }
        public string Traceability { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public int? UserId { get; set; }
        public string DeviceId { get; set; }

        [JsonIgnore]
        public bool Synced { get; set; }
    }

    /// <summary>
    /// The trace code of the asset and what was decoded from it.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class Traceability
    {
        /// <summary>
        /// ScanId alone is the key, which allows one trace code per scan.
        /// </summary>
        [PrimaryKey]
        [JsonIgnore]
        public string ScanId { get; set; }

        public string TraceabilityCode { get; set; }
        public string BatchNumber { get; set; }
        public string Manufacturer { get; set; }
        public string Component { get; set; }
        public string SDR { get; set; }
        public string Material { get; set; }
        public string Dimension { get; set; }
        public DateTime Date { get; set; }
        public int? UserId { get; set; }
        public string DeviceId { get; set; }

        [JsonIgnore]
        public bool Synced { get; set; }
    }

    /// <summary>
    /// A weld of the asset, keyed by its reference.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class Connection
    {
        /// <summary>
        /// Ref alone is the key, not ScanId with Ref. One Ref can therefore belong to only one scan
        /// in the table.
        /// </summary>
        [PrimaryKey]
        public string Ref { get; set; }

        [JsonIgnore]
        public string ScanId { get; set; }

        public string SerialNumber { get; set; }
        public int? FusionNumber { get; set; }
        public int? WelderId { get; set; }
        public string CertificateNumber { get; set; }
        public WeldingStatus Status { get; set; }
        public string InputData { get; set; }
        public string FusionRecord { get; set; }
        public DateTime Created { get; set; }
        public DateTime Date { get; set; }
        public int? UserId { get; set; }
        public string DeviceId { get; set; }

        [JsonIgnore]
        public bool Synced { get; set; }

        public class DistinctComparer : IEqualityComparer<Connection>
        {
            public bool Equals(Connection x, Connection y) => x.Ref == y.Ref;

            /// <summary>
            /// A null Ref hashes to 0. Equals uses string ==, so two null Refs are equal.
            /// </summary>
            public int GetHashCode(Connection obj) => obj.Ref?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// A position of the asset, one per scan and source.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class Geolocation
    {
        [PrimaryKey]
        [JsonIgnore]
        public string Pk
        {
            // The source number picks the row. Current and Mobile are both 1 and share "A1-1",
            // while Invalid gives "A1--1".
            get => $"{ScanId}-{(int)Source}";
            set { }
        }

        [JsonIgnore]
        public string ScanId { get; set; }

        public GpsMeasurementType Source { get; set; }
        public double? TrenchDepth { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? High { get; set; }
        public double? Accuracy { get; set; }
        public double? HighAccuracy { get; set; }
        public DateTime Date { get; set; }
        public int? UserId { get; set; }
        public string DeviceId { get; set; }

        [JsonIgnore]
        public bool Synced { get; set; }

        public class DistinctComparer : IEqualityComparer<Geolocation>
        {
            /// <summary>
            /// The comparer checks Source alone, so it finds one position per source within a scan.
            /// </summary>
            public bool Equals(Geolocation x, Geolocation y) => x.Source == y.Source;

            public int GetHashCode(Geolocation obj) => obj.Source.GetHashCode();
        }
    }

    /// <summary>
    /// A photo of the asset at a rank (a quality-check step); Sent tells the file is uploaded.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class Picture
    {
        /// <summary>
        /// Unlike most child tables, ScanId here is not JsonIgnore'd, so it is sent and read with
        /// the picture.
        /// </summary>
        [PrimaryKey]
        [JsonIgnore]
        public string Pk
        {
            get => $"{ScanId}-{Rank}";
            set { }
        }

        public string ScanId { get; set; }
        public int Rank { get; set; }
        public int? AuthorId { get; set; }
        public QualityCheckStatus Status { get; set; }
        public DateTime Date { get; set; }
        public int? UserId { get; set; }
        public string DeviceId { get; set; }

        [JsonIgnore]
        public bool Synced { get; set; }

        /// <summary>
        /// Sent is a second local flag next to Synced; neither appears in the JSON.
        /// </summary>
        [JsonIgnore]
        public bool Sent { get; set; }

        public class DistinctComparer : IEqualityComparer<Picture>
        {
            /// <summary>
            /// The comparer checks Pk, which includes ScanId. Pictures of different scans at the
            /// same rank stay distinct, unlike with the rank-only comparers.
            /// </summary>
            public bool Equals(Picture x, Picture y) => x.Pk == y.Pk;

            public int GetHashCode(Picture obj) => obj.Pk.GetHashCode();
        }
    }

    /// <summary>
    /// The reminder of an asset, one per scan.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class Notification
    {
        [PrimaryKey]
        [JsonIgnore]
        public string Pk
        {
            // The key is ScanId itself, which keeps one notification per scan.
            get => ScanId;
            set { }
        }

        public string ScanId { get; set; }
        public string Comment { get; set; }
        public NotificationFrequency Frequency { get; set; }
        public NotificationStatus Status { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Email { get; set; }
        public DateTime Date { get; set; }
        public int? UserId { get; set; }
        public string DeviceId { get; set; }

        [JsonIgnore]
        public bool Synced { get; set; }

        [JsonIgnore]
        public bool Sent { get; set; }

        /// <summary>
        /// HasPicture is local only, like Sent and Synced.
        /// </summary>
        [JsonIgnore]
        public bool HasPicture { get; set; }
    }

    /// <summary>
    /// A document attached to the asset.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class AssetDocuments
    {
        [PrimaryKey]
        [JsonIgnore]
        public string Pk
        {
            // Id is nullable, so a document without an id gets the key "A1-".
            get => $"{ScanId}-{Id}";
            set { }
        }

        [JsonIgnore]
        public string ScanId { get; set; }

        public int? Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string MimeType { get; set; }
        public string FileName { get; set; }
        public string Url { get; set; }

        [JsonIgnore]
        public bool Synced { get; set; }

        public class DistinctComparer : IEqualityComparer<AssetDocuments>
        {
            /// <summary>
            /// Nullable == treats two missing Ids as equal, and a missing Id hashes to 0. Documents
            /// without ids therefore collapse into one under Distinct.
            /// </summary>
            public bool Equals(AssetDocuments x, AssetDocuments y) => x.Id == y.Id;

            public int GetHashCode(AssetDocuments obj) => obj.Id.GetHashCode();
        }
    }

    /// <summary>
    /// The quality-check verdict of an asset.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class Quality
    {
        /// <summary>
        /// ScanId alone is the key, so each scan has one verdict.
        /// </summary>
        [PrimaryKey]
        [JsonIgnore]
        public string ScanId { get; set; }

        public QualityCheckStatus Status { get; set; }

        [JsonIgnore]
        public bool Synced { get; set; }
    }

    /// <summary>
    /// A construction site; jobs point to it.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class ConstructionSite
    {
        /// <summary>
        /// This is the site's own integer id; the row is not tied to a ScanId.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// DocumentUrlsBlobbed is the text column that holds the serialized list. JsonIgnore keeps
        /// it out of JSON, which carries DocumentUrls instead.
        /// </summary>
        [JsonIgnore]
        public string DocumentUrlsBlobbed { get; set; }

        /// <summary>
        /// SQLiteNetExtensions writes this list into DocumentUrlsBlobbed and reads it back when the
        /// row is handled through its WithChildren methods.
        /// </summary>
        [TextBlob("DocumentUrlsBlobbed")]
        public List<Document> DocumentUrls { get; set; }
    }

    /// <summary>
    /// A scan with one of its generic data rows, as the product list reads them.
    /// </summary>
    public class ProductScan
    {
        public string ScanId { get; set; }
        public string ArtRef { get; set; }
        public DateTime LastUpdate { get; set; }
        /// <summary>
        /// Type and Value are nullable, so a row can carry a scan that has no generic data value.
        /// </summary>
        public GenericType? Type { get; set; }
        public string Value { get; set; }
    }
}
