/*
 * Holds one flat tracking record that brings several kinds of data together side by side. Each
 * group of fields is marked by its prefix: scan, generic data, linked product, virtual QR,
 * traceability, connection, geolocation, picture, asset document and notification. The class has
 * no SQLite or JSON attributes and no primary key, so every property maps by its own name. Most
 * group fields are nullable, so a record can fill one group and leave the others null. A few group
 * fields are not nullable. In a record without that group, those fields hold their type's default
 * value instead of null.
 */
using System;

namespace TraceApp.Model.SQLTableModel
{
    public class GetTracking
    {
        /// <summary>
        /// The Id is a string and is not declared as a key, so nothing here forces it to be unique.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// ScanLastUpdate, ScanDate and ScanSync are non-nullable, so a record without scan data
        /// still holds DateTime.MinValue and false in them.
        /// </summary>
        public DateTime ScanLastUpdate { get; set; }

        public string ScanArtRef { get; set; }

        public DateTime ScanDate { get; set; }

        /// <summary>
        /// Each user id in this class is int?, so "no user" is null rather than 0.
        /// </summary>
        public int? ScanUserId { get; set; }

        public string ScanDeviceId { get; set; }

        public bool ScanSync { get; set; }

        /// <summary>
        /// A null type together with a null GenericDataValue means the record carries no generic
        /// data.
        /// </summary>
        public GenericType? GenericDataType { get; set; }

        public string GenericDataValue { get; set; }

        public DateTime? GenericDataDate { get; set; }

        public int? GenericDataUserId { get; set; }

        public string GenericDataDeviceId { get; set; }

        /// <summary>
        /// Rank and length are nullable, so a missing linked product leaves them null rather than
        /// 0.
        /// </summary>
        public int? LinkedProductRank { get; set; }

        public string LinkedProductRef { get; set; }

        public double? LinkedProductLenght { get; set; }

        public DateTime? LinkedProductDate { get; set; }

        public int? LinkedProductUserId { get; set; }

        public string LinkedProductDeviceId { get; set; }

        /// <summary>
        /// Virtual QR fields describe a product that was entered without a scanned code;
        /// VirtualQRType uses the manufacturer enum.
        /// </summary>
        public string VirtualQRTempId { get; set; }

        public ManufacturerType? VirtualQRType { get; set; }

        public string VirtualQRArticleRef { get; set; }

        public string VirtualQREan { get; set; }

        public string VirtualQRTraceability { get; set; }

        public string VirtualQRDescription { get; set; }

        public DateTime? VirtualQRDate { get; set; }

        public int? VirtualQRUserId { get; set; }

        public string VirtualQRDeviceId { get; set; }

        /// <summary>
        /// The traceability fields hold the decoded parts of the code as separate strings: batch,
        /// manufacturer, component, SDR, material and dimension.
        /// </summary>
        public string TraceabilityCode { get; set; }

        public string TraceBatchNo { get; set; }

        public string TraceManufacturer { get; set; }

        public string TraceComponent { get; set; }

        public string TraceSDR { get; set; }

        public string TraceMaterial { get; set; }

        public string TraceDimension { get; set; }

        public DateTime? TraceDate { get; set; }

        public int? TraceUserId { get; set; }

        public string TraceDeviceId { get; set; }

        /// <summary>
        /// ConnectionStatus, ConnectionFusionNumber and ConnectionWelderId are nullable, so a
        /// record without a connection leaves them null.
        /// </summary>
        public string ConnectionRef { get; set; }

        public string ConnectionSerialNumber { get; set; }

        public int? ConnectionFusionNumber { get; set; }

        public int? ConnectionWelderId { get; set; }

        public string ConnectionCertificateNumber { get; set; }

        public WeldingStatus? ConnectionStatus { get; set; }

        public string ConnectionInputData { get; set; }

        public string ConnectionFusionRecord { get; set; }

        public DateTime? ConnectionCreated { get; set; }

        public DateTime? ConnectionDate { get; set; }

        public int? ConnectionUserId { get; set; }

        public string ConnectionDeviceId { get; set; }

        /// <summary>
        /// Latitude, longitude, heights and trench depth are nullable, so an unset position is null
        /// rather than a point at 0,0.
        /// </summary>
        public string GeolocationScanId { get; set; }

        public int? GeolocationUserId { get; set; }

        public string GeolocationDeviceId { get; set; }

        /// <summary>
        /// GeolocationDate is not nullable: without geolocation data it reads DateTime.MinValue.
        /// </summary>
        public DateTime GeolocationDate { get; set; }

        public GpsMeasurementType? GeolocationSource { get; set; }

        public double? GeolocationTrenchDepth { get; set; }

        public double? GeolocationLatitude { get; set; }

        public double? GeolocationLongitude { get; set; }

        public double? GeolocationHigh { get; set; }

        /// <summary>
        /// GeolocationAccuracy is not nullable, unlike GeolocationHighAccuracy, so it reads 0 when
        /// there is no geolocation data.
        /// </summary>
        public double GeolocationAccuracy { get; set; }

        public double? GeolocationHighAccuracy { get; set; }

        // Picture

        public int? PictureUserId { get; set; }

        /// <summary>
        /// The picture fields PictureDate, PictureStepId and PictureStatus are not nullable.
        /// Without picture data they hold DateTime.MinValue, 0 and the enum's zero value.
        /// </summary>
        public string PictureDeviceId { get; set; }

        public DateTime PictureDate { get; set; }

        public string PictureScanId { get; set; }

        public int PictureStepId { get; set; }

        public int? PictureAuthorId { get; set; }

        public QualityCheckStatus PictureStatus { get; set; }

        // AssetDocument

        public string AssetDocumentScanId { get; set; }

        /// <summary>
        /// AssetDocumentId is nullable while the other document fields are strings, so a record
        /// without a document has null in all of them.
        /// </summary>
        public int? AssetDocumentId { get; set; }

        public string AssetDocumentTitle { get; set; }

        public string AssetDocumentDescription { get; set; }

        public string AssetDocumentMimeType { get; set; }

        public string AssetDocumentFileName { get; set; }

        public string AssetDocumentUrl { get; set; }

        // Notification

        public int? NotificationUserId { get; set; }
        /// <summary>
        /// Notification fields hold a scheduled notification with its frequency, status, comment,
        /// date window and email address.
        /// </summary>
        public string NotificationDeviceId { get; set; }
        public DateTime? NotificationDate { get; set; }
        public string NotificationScanId { get; set; }
        /// <summary>
        /// NotificationFrequency and NotificationStatus are not nullable, so without a notification
        /// they hold each enum's zero value.
        /// </summary>
        public NotificationFrequency NotificationFrequency { get; set; }
        public NotificationStatus NotificationStatus { get; set; }
        public string NotificationComment { get; set; }
        public DateTime? NotificationStartDate { get; set; }
        public DateTime? NotificationEndDate { get; set; }
        public string NotificationEmail { get; set; }
    }
}
