using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model;
using TraceApp.Model.Models;
using TraceApp.Model.RestModel;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    /// <summary>
    /// Scan service interface
    /// </summary>
    public interface IScanService
    {
        /// <summary>
        /// Insert a new Scan
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <param name="scanId"></param>
        /// <param name="artRef"></param>
        /// <param name="fusion"></param>
        /// <param name="qr"></param>
        /// <param name="productImageUrl"></param>
        /// <returns></returns>
        Task<bool> AddNewScanAsync(int? userId, string deviceId, string scanId, string artRef, string fusion, string qr, string productImageUrl);

        /// <summary>
        /// Update an existing Scan
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="deviceId"></param>
        /// <param name="scanId"></param>
        /// <param name="artRef"></param>
        /// <param name="fusion"></param>
        /// <param name="qr"></param>
        /// <param name="productImageUrl"></param>
        /// <returns></returns>
        Task<bool> UpdateScanAsync(int? userId, string deviceId, string scanId, string artRef, string fusion, string qr, string productImageUrl);

        /// <summary>
        /// Update an existing Scan
        /// </summary>
        /// <param name="scan"></param>
        /// <returns></returns>
        Task<bool> UpdateScanAsync(Scan scan);

        /// <summary>
        /// Get a Scan by its id
        /// </summary>
        /// <param name="scanId"></param>
        /// <returns></returns>
        Task<Scan> GetScanByIdAsync(string scanId);

        /// <summary>
        /// Check whether an updated Scan can be found
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> CanFindUpdatedScan(string id);

        /// <summary>
        /// Get latest geolocation count
        /// </summary>
        /// <returns></returns>
        Task<int> GetGeolocationCountAsync(string id);

        /// <summary>
        /// Get all updated quality datas
        /// </summary>
        /// <param name="qualityChechRequest"></param>
        /// <returns></returns>
        Task<bool> GetUpdatedQualitiesDataAsync(QualityCheckRequest qualityChechRequest);

        /// <summary>
        /// Count Scan to send
        /// </summary>
        /// <returns></returns>
        Task<int> GetTrackingCountAsync();

        /// <summary>
        /// Send all Scan
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        Task<int> SendTrackingDataAsync(int offset, int limit);

        /// <summary>
        /// Send Scan by id
        /// </summary>
        /// <param name="scanID"></param>
        /// <returns></returns>
        Task<int> SendTrackingDataByScanIdAsync(string scanID);

        /// <summary>
        /// Get list Scan Id to send
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<Scan>> GetTrackingScanIDAsync();

        /// <summary>
        /// Get Product List
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        Task<IEnumerable<ProductScan>> GetProductListAsync(int offset, int limit);

        /// <summary>
        /// Get list Scan with Job for Badge
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        Task<IEnumerable<string>> GetAllScanJobDataBadgeAsync(int offset, int limit);

        /// <summary>
        /// Get whether all completed Scan data
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        Task<IEnumerable<string>> GetAllNotsyncDataAsync(int offset, int limit);

        /// <summary>
        /// Get whether a Scan has unsynced data
        /// </summary>
        /// <param name="scanId"></param>
        /// <returns></returns>
        Task<bool> HasUnsyncedDataAsync(string scanId);

        /// <summary>
        /// Replaces scan data with data from server
        /// </summary>
        /// <param name="tracking"></param>
        /// <returns></returns>
        Task<bool> ReplaceScanData(Tracking tracking);
        /// <summary>
        /// Get count of assets downloaded
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<int> GetAssetDocumentCountAsync(string id);

        /// <summary>
        /// Returns the scan's tracking data from the server, narrowed by lastUpdate when one is
        /// given; a null lastUpdate places no date limit. The result has the same Tracking type
        /// that ReplaceScanData takes, so it can be passed straight on to overwrite the local scan.
        /// </summary>
        Task<Tracking> GetUpdatedScanDataAsync(string id, DateTime? lastUpdate);

        /// <summary>
        /// Update URL of scan
        /// </summary>
        /// <param name="scanId"></param>
        /// <param name="imageUrl"></param>
        /// <returns></returns>
        Task<bool> UpdateScanImageUrl(string scanId, string imageUrl);
    }
}
