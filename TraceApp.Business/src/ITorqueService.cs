/*
 * Declares the torque operations of the business layer. It saves and reads torque records by scan
 * id, and pulls torque reference data in pages. It looks up the gasket type, bolt count and
 * product info for an article reference, and it syncs torque data. Every member returns a Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model.SQLTableModel;
using TraceApp.Model;
using static TraceApp.Model.TorqueAssemblyInfo;
using TraceApp.Model.RestModel;
using TraceApp.Model.Models;

namespace TraceApp.Business
{
    public interface ITorqueService
    {
        /// <param name="torque"></param>
        /// <returns></returns>
        Task<bool> SaveTorqueAsync(Torque torque);

        Task<Torque> GetTorqueAsync(string scanId);

        /// <summary>
        /// Takes a page offset, an optional limit and an optional since date, so callers may pass
        /// null for either of the last two.
        /// </summary>
        Task GetAndSaveTorqueReferenceAsync(int offset, int? limit, DateTime? since);

        Task DeleteAllTorqueReferenceAsync();

        /// <summary>
        /// Get torque reference from gasket type
        /// </summary>
        /// <param name="gasketType"></param>
        /// <returns></returns>
        Task<int?> GetReferenceTorqueAsync(string gasketType);

        /// <param name="articleRef"></param>
        /// <returns></returns>
        Task<int?> GetBoltNumberAsync(string articleRef);

        Task<string> GetGasketTypeAsync(string articleRef);

        Task<List<string>> GetAllGasketTypeAsync();

        Task<WAGA> GetWAGAProductInfoAsync(string articleRef);

        /// <summary>
        /// Find product type for torque purpose
        /// </summary>
        /// <param name="articleRef"></param>
        /// <returns></returns>
        Task<NMAssetType?> FindArticleType(string articleRef);

        Task<IEnumerable<Torque>> GetAllTorqueStatus(int offset, int limit);
        Task<Measurement> GetLastMeasurementAsync(string scanId);
        Task<bool> AssetIsTorquedAsync(string scanId);
        Task SyncTorque();
        /// <summary>
        /// The old scan id comes first and the new one second; both are plain strings, so the
        /// compiler will not catch a swap.
        /// </summary>
        Task SwitchToRealScanId(string oldScanId, string newScanId);
        Task GetAndSaveTorqueHistory(string scanId);
    }
}
