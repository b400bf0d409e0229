/*
 * Moves torque data between the REST tracking service and the local SQLite store. Reference tables
 * (flanges, adaptors, gaskets, WAGA) are downloaded and inserted, and lookups by article reference
 * are then served from those local tables. Torque records are saved locally as unsynced.
 * SyncTorque posts each unsynced record of the current licence, marks it synced, and then pulls
 * the server history for every local asset, merging in measurements and downloading tool pictures.
 * Network calls run CheckConnectivity first, then RetryOnUnauthorizedException, and each request
 * uses the login region's tracking_url and the stored credential token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using TraceApp.Business.Abstract;
using TraceApp.DAL;
using static TraceApp.DAL.ApiCaller;
using TraceApp.Model;
using TraceApp.Model.DTO;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public class TorqueService : RepositoryBase, ITorqueService
    {
        protected readonly IRestHttpRequest _restHttpRequest;
        protected readonly IAccountStoreService _accountStoreService;
        protected readonly IUploadService _uploadService;

        public TorqueService(
            IRestHttpRequest restHttpRequest, 
            INetworkService networkService, 
            IAccountStoreService accountStoreService,
            ISQLiteService sqliteService, 
            ILoggerService loggerservice,
            ILoginService loginService,
            IUploadService uploadService) : base(loginService, loggerservice, networkService, sqliteService)
        {
            _restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
            _uploadService = uploadService ?? throw new ArgumentNullException(nameof(uploadService));
        }

        public async Task GetAndSaveTorqueReferenceAsync(int offset, int? limit, DateTime? since)
        {
            // The connectivity check sits outside the retried lambda, so it runs once per call,
            // not once per attempt.
            CheckConnectivity("No Network when getting Torque reference data.");
            await RetryOnUnauthorizedException(async () =>
            {
                await ProcessTorqueReferenceAsync(offset, limit, since);
            });
        }

        private async Task ProcessTorqueReferenceAsync(int offset, int? limit, DateTime? since)
        {
            // The credential is read inside the retried body, so each attempt fetches it again
            // instead of reusing the token from a failed attempt.
            Credential credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            SelectedLoginData loginData = await LoginService.GetSelectedLoginDataAsync().ConfigureAwait(false);

            // The licence and installer ids select the data set; offset, limit and since are
            // passed on to the operation URI for paging and incremental fetches.
            TorqueReferenceDTO torqueReferences = await _restHttpRequest
                .SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                .SetOperationUri(TorqueCaller.GetTorqueReference(loginData.LicenceId.ToString(), loginData.InstallerId.ToString(), offset, limit, since))
                .AddHeader("Accept", "application/json")
                .AddAuthorizationHeader(credential.TokenValue)
                .GetAsync<TorqueReferenceDTO>().ConfigureAwait(false);

            // All four inserts run with the same transaction handle x, so the tables are written
            // together in a single transaction.
            await SQLiteService.RunInTransactionAsync(async x =>
            {
                await SQLiteService.InsertAsync<Flange>(torqueReferences.flanges, x).ConfigureAwait(false);
                await SQLiteService.InsertAsync<Adaptor>(torqueReferences.adaptors, x).ConfigureAwait(false);
                await SQLiteService.InsertAsync<Gasket>(torqueReferences.gaskets, x).ConfigureAwait(false);
                await SQLiteService.InsertAsync<WAGA>(torqueReferences.wagas, x).ConfigureAwait(false);
            });
        }

        public async Task DeleteAllTorqueReferenceAsync()
        {
            // The four tables are cleared concurrently, in no set order.
            await Task.WhenAll(SQLiteService.DeleteAllAsync<Gasket>(),
                SQLiteService.DeleteAllAsync<Flange>(),
                SQLiteService.DeleteAllAsync<Adaptor>(),
                SQLiteService.DeleteAllAsync<WAGA>());
        }

        public async Task<int?> GetReferenceTorqueAsync(string articleRef)
        {
            // When no gasket matches, the null-conditional gives null rather than throwing.
            Gasket gasket = await SQLiteService.FindAsync<Gasket>(r => r.ArticleRef == articleRef);
            return gasket?.Torque;
        }

        public async Task<int?> GetBoltNumberAsync(string articleRef)
        {
            // Flange is looked up first and Adaptor is the fallback. An article in both tables
            // gets the flange's bolt number. The adaptor is read only when the flange lookup gives
            // null.
            int? boltNumber = (await SQLiteService.FindAsync<Flange>(r => r.ArticleRef == articleRef))?.BoltNumber;

            if (boltNumber == null)
                return (await SQLiteService.FindAsync<Adaptor>(r => r.ArticleRef == articleRef))?.BoltNumber;

            return boltNumber;
        }

        public async Task<string> GetGasketTypeAsync(string articleRef)
        {
            Gasket gasket = await SQLiteService.FindAsync<Gasket>(r => r.ArticleRef == articleRef);
            return gasket?.Type;
        }

        public async Task<List<string>> GetAllGasketTypeAsync()
        {
            var gaskets = await SQLiteService.GetAllAsync<Gasket>();
            // Distinct keeps the first occurrence of each type, so gasket types A, B, A give [A,
            // B].
            return gaskets.Select(g => g.Type).Distinct().ToList();
        }

        public async Task<WAGA> GetWAGAProductInfoAsync(string articleRef)
        {
            WAGA waga = await SQLiteService.FindAsync<WAGA>(r => r.ArticleRef == articleRef);
            if (waga is null)
                return null;
            // A zero second value is taken as absent and replaced by the first. For example,
            // Torque1 = 40 and Torque2 = 0 return 40 for both. Only the returned object changes;
            // nothing is written back.
            if (waga.Torque2 == 0)
                waga.Torque2 = waga.Torque1;
            if (waga.BoltNumber2 == 0)
                waga.BoltNumber2 = waga.BoltNumber1;

            return waga;
        }

        public async Task<TorqueAssemblyInfo.NMAssetType?> FindArticleType(string articleRef)
        {
            // The order of checks decides the type when an article appears in several tables:
            // WAGA, then Flange, Adaptor and Gasket. Null means the article is in none of them.
            if (await SQLiteService.ExistAsync<WAGA>(r => r.ArticleRef == articleRef))
                return TorqueAssemblyInfo.NMAssetType.WeldingAdapter;
            if (await SQLiteService.ExistAsync<Flange>(r => r.ArticleRef == articleRef))
                return TorqueAssemblyInfo.NMAssetType.Flange;
            if (await SQLiteService.ExistAsync<Adaptor>(r => r.ArticleRef == articleRef))
                return TorqueAssemblyInfo.NMAssetType.Adaptor;
            if (await SQLiteService.ExistAsync<Gasket>(r => r.ArticleRef == articleRef))
                return TorqueAssemblyInfo.NMAssetType.Gasket;
            return null;
        }

        public async Task<bool> SaveTorqueAsync(Torque torque)
        {
            // Clearing Synced makes ProcessSyncTorque post this record on the next sync.
            torque.Synced = false;
            return await SQLiteService.InsertWithChildrenAsync(torque);
        }

        private async Task UpdateTorqueAsync(Torque torque)
        {
            // The update happens only when a row with the same AssetId exists; otherwise the
            // method does nothing.
            bool exist = await SQLiteService.ExistAsync<Torque>(x => x.AssetId == torque.AssetId);

            if(exist)
            {
                _ = await SQLiteService.UpdateAsync(torque);
            }
        }

        public async Task<Torque> GetTorqueAsync(string scanId)
        {
            return await SQLiteService.GetWithChildrenAsync<Torque>(x => x.AssetId == scanId);
        }

        public async Task<Measurement> GetLastMeasurementAsync(string scanId)
        {
            Torque torque = await SQLiteService.GetWithChildrenAsync<Torque>(x => x.AssetId == scanId);
            // The last element of the loaded list is returned, so "last" follows the order the
            // store gives back. The result is null when there is no torque or no measurement.
            if (torque?.Measurements != null && torque?.Measurements.Count > 0)
            {
                return torque.Measurements[torque.Measurements.Count - 1];
            }
            return null;
        }

        public async Task<bool> AssetIsTorquedAsync(string scanId)
        {
            Torque torque = await SQLiteService.GetWithChildrenAsync<Torque>(x => x.AssetId == scanId);
            // True only when the torque exists and has at least one measurement.
            if (!Equals(torque, null) && !Equals(torque?.Measurements, null) && torque.Measurements.Count > 0)
            {
                return true;
            }
            return false;
        }

        public async Task SyncTorque()
        {
            CheckConnectivity("No Network when syncing torque.");
            await RetryOnUnauthorizedException(ProcessSyncTorque);
        }

        private async Task ProcessSyncTorque()
        {
            Credential credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            // Every stored torque is loaded, whatever its licence or sync state; the filtering
            // happens in the loop below.
            IEnumerable<Torque> torques = await SQLiteService.GetAllWithChildrenAsync<Torque>();
            SelectedLoginData loginData = await SQLiteService.GetFirstWithChildrenAsync<SelectedLoginData>().ConfigureAwait(false);

            foreach (var torque in torques)
            {
                LoggerService.TraceInfo($"{torque}");
                // Posting is limited to unsynced records that belong to the currently selected
                // licence.
                if (!torque.Synced && loginData.LicenceId == torque.LicenceId)
                {
                    await _restHttpRequest
                        .SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                        .SetOperationUri(TorqueCaller.SetTorqueData(loginData.LicenceId.ToString(), loginData.InstallerId.ToString(), torque.AssetId))
                        .AddHeader("Accept", "application/json")
                        .AddAuthorizationHeader(credential.TokenValue)
                        // Read again recursively: the list above holds the measurements without their values.
                        .SetBody(await GetTorqueAsync(torque.AssetId))
                        .PostAsync().ConfigureAwait(false);

                    // Synced is set only after PostAsync returns. If the post throws, the loop
                    // stops and this record and the ones after it stay unsynced.
                    torque.Synced = true;
                    await UpdateTorqueAsync(torque);
                }
                // History is fetched for every loaded torque, posted or not. Each fetch makes its
                // own connectivity check and runs inside its own retry wrapper.
                await GetAndSaveTorqueHistory(torque.AssetId);
            }
        }

        public async Task SwitchToRealScanId(string oldScanId, string newScanId)
        {
            // The asset id is rewritten and the torque is saved with its children. Nothing happens
            // when no torque exists under oldScanId.
            var currentTorque = await GetTorqueAsync(oldScanId);
            if (currentTorque != null)
            {
                currentTorque.AssetId = newScanId;
                await SQLiteService.UpdateWithChildrenAsync(currentTorque);
            }
        }

        public async Task GetAndSaveTorqueHistory(string scanId)
        {
            CheckConnectivity("No Network when syncing torque.");
            await RetryOnUnauthorizedException(async () =>
            {
                await ProcessGetAndSaveTorqueHistory(scanId);
            });
        }

        private async Task ProcessGetAndSaveTorqueHistory(string scanId)
        {
            Credential credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            SelectedLoginData loginData = await SQLiteService.GetFirstWithChildrenAsync<SelectedLoginData>().ConfigureAwait(false);

            // The same operation URI used for posting is called with GET here to read the asset's
            // torque history.
            IEnumerable<Torque> torqueHistory = await _restHttpRequest
                .SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                .SetOperationUri(TorqueCaller.SetTorqueData(loginData.LicenceId.ToString(), loginData.InstallerId.ToString(), scanId))
                .AddHeader("Accept", "application/json")
                .AddAuthorizationHeader(credential.TokenValue)
                .GetAsync<IEnumerable<Torque>>().ConfigureAwait(false);

            // The blob container is obtained once and reused for every picture download below.
            CloudBlobContainer container = await _uploadService.GetContainerUrlToken().ConfigureAwait(false);

            foreach (Torque torque in torqueHistory)
            {
                // For a torque already stored locally, only new measurements are added. An unknown
                // torque is inserted whole, with Synced set, because it came from the server.
                if (await SQLiteService.ExistAsync<Torque>(x => x.AssetId == torque.AssetId))
                {
                    foreach (Measurement measurement in torque.Measurements)
                    {
                        // Each measurement is linked to the Id of the torque in the server
                        // response. The values are copied into locals so that the predicate
                        // captures plain values, not members of the loop variable.
                        measurement.TorqueId = torque.Id;
                        int torqueId = torque.Id;
                        DateTime createdAt = measurement.CreatedAt;
                        int userId = measurement.UserId;
                        // A measurement already stored (same date and user) is not inserted again.
                        if (await SQLiteService.ExistAsync<Measurement>(m => m.TorqueId == torqueId && m.CreatedAt == createdAt && m.UserId == userId))
                        {
                            continue;
                        }
                        await SQLiteService.InsertWithChildrenAsync(measurement);
                    }
                }
                else
                {
                    torque.Synced = true;
                    await SQLiteService.InsertWithChildrenAsync<Torque>(torque);
                }
                // Pictures are downloaded for every measurement in the history, including
                // measurements skipped above as already stored.
                foreach (Measurement measurement in torque.Measurements)
                {
                    await _uploadService.DownloadToolPicture(measurement.ToolPictureFilename, container);
                }
            }
        }

        public async Task<IEnumerable<Torque>> GetAllTorqueStatus(int offset, int limit)
        {
            // Builds "SELECT AssetId, Synced FROM Torque WHERE AssetId IN (subquery)", where the
            // subquery comes from ProductListSubQueryFilter for the given page. Only these two
            // columns are selected into the returned Torque objects.
            StringBuilder query = new StringBuilder();
            query
                .Append(SQL.Select)
                .Append(SQL.GetSQLColumnName<Torque>(x => x.AssetId) + ",")
                .Append(SQL.GetSQLColumnName<Torque>(x => x.Synced))
                .Append(SQL.From).Append("Torque")
                .Append(SQL.Where).Append(SQL.GetSQLColumnName<Torque>(x => x.AssetId))
                .Append(SQL.In)
                .AppendFormat(" ({0} )", ProductListSubQueryFilter(offset, limit));

            return await SQLiteService.QueryAsync<Torque>(query.ToString()).ConfigureAwait(false);
        }
    }
}
