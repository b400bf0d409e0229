/*
 * Calls the worksharing routes of the tracking server: it reads the filter choices, searches
 * assets with posted criteria and downloads detailed trackings, which are handed one by one to the
 * scan service. Each of the three calls goes through SendAsync, which checks connectivity and
 * then, inside RetryOnUnauthorizedException, reads the credential and the selected login, fills
 * the route with the licence and installer ids and lets the caller's delegate pick the verb, the
 * body and the response type. Clearing local data afterwards is left to the initialization
 * service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Business.Abstract;
using TraceApp.DAL;
using TraceApp.Model.RestModel;
using static TraceApp.DAL.ApiCaller;

namespace TraceApp.Business
{
    /// <summary>
    /// Assets shared between installers: the server's filter choices, the search over its assets and
    /// the download of the chosen ones into the local database.
    /// </summary>
    public class WorksharingService : ServiceBase, IWorksharingService
    {
        private readonly IRestHttpRequest _restHttpRequest;
        private readonly IAccountStoreService _accountStoreService;
        private readonly IScanService _scanService;
        private readonly IInitializationService _initializationService;

        public WorksharingService(ILoginService loginService, ILoggerService loggerService, INetworkService networkService, IRestHttpRequest restHttpRequest,
            IAccountStoreService accountStoreService, IScanService scanService, IInitializationService initializationService)
            : base(loginService, loggerService, networkService)
        {
            _restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
            _scanService = scanService ?? throw new ArgumentNullException(nameof(scanService));
            _initializationService = initializationService ?? throw new ArgumentNullException(nameof(initializationService));
        }

        /// <summary>
        /// Empties the tables marked for asset-list clean-up, which hold the listed assets.
        /// </summary>
        public Task DeleteDataAfterSync()
        {
            return _initializationService.DeleteLicenseData();
        }

        public Task<ServerFilterInfo> GetFilteringDataFromServer()
        {
            return SendAsync(WorksharingCaller.GetAssetFilterInformation, request => request.GetAsync<ServerFilterInfo>());
        }

        public Task<AssetFilterResponseData> FetchAssets(AssetFilterParameters filterCriteria)
        {
            // The filter criteria are sent as the POST body, and the response is read as
            // AssetFilterResponseData.
            return SendAsync(WorksharingCaller.PostWorksharingSearchAssets, request => request.SetBody(filterCriteria).PostAsync<AssetFilterResponseData>());
        }

        /// <summary>
        /// The server answers with the full tracking of each asset; each one replaces the local data
        /// of its scan.
        /// </summary>
        public async Task FetchDetailedAssets(FetchDetailedAssetParameter assetsToFetch)
        {
            var trackings = await SendAsync(WorksharingCaller.PostWorksharingFetchAssets, request => request.SetBody(assetsToFetch).PostAsync<List<Tracking>>()).ConfigureAwait(false);
            // A null response counts as an empty list, so nothing is replaced.
            foreach (var tracking in trackings ?? new List<Tracking>())
            {
                // Replacements are awaited one at a time; if one throws, the remaining trackings
                // are skipped while the earlier ones stay replaced.
                await _scanService.ReplaceScanData(tracking).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// route is a WorksharingCaller member that takes the licence id and the installer id as
        /// strings and returns the operation path; send receives the prepared request and decides
        /// the verb, the body and the result type.
        /// </summary>
        private async Task<T> SendAsync<T>(Func<string, string, string> route, Func<IRestHttpRequest, Task<T>> send)
        {
            CheckConnectivity("No Network when worksharing");
            return await RetryOnUnauthorizedException(async () =>
            {
                var credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
                var loginData = await LoginService.GetSelectedLoginDataAsync().ConfigureAwait(false);
                // The request is rebuilt inside the retried delegate, so each attempt carries the
                // credential that was just read.
                var request = _restHttpRequest.CreateNewInstance()
                    .SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                    .SetOperationUri(route(loginData.LicenceId.ToString(), loginData.InstallerId.ToString()))
                    .AddHeader("Accept", "application/json")
                    .AddAuthorizationHeader(credential.TokenValue);
                // send is awaited inside the delegate, so errors from the HTTP call itself reach
                // RetryOnUnauthorizedException.
                return await send(request).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
