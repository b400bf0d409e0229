/*
 * Sends an authenticated GET to the tracking server for a route taken from ApiCaller.Calls by
 * restServiceType. Connectivity is checked first; the credential and the selected login are then
 * read inside the delegate given to RetryOnUnauthorizedException, so each attempt reads them
 * afresh rather than reusing values from an earlier one.
 */
using System;
using System.Threading.Tasks;
using TraceApp.Business.Abstract;
using TraceApp.DAL;
using TraceApp.Model;

namespace TraceApp.Business.Utilities
{
    /// <summary>
    /// GET of a tracking API route of ApiCaller, for the selected login's region, licence and
    /// installer, sent with the stored credential.
    /// </summary>
    public class RestHttpHelper : ServiceBase, IRestHttpHelper
    {
        private readonly IRestHttpRequest _restHttpRequest;

        private readonly IAccountStoreService _accountStoreService;

        public RestHttpHelper(ILoginService loginService, ILoggerService loggerService, INetworkService networkService, IRestHttpRequest restHttpRequest, IAccountStoreService accountStoreService)
            : base(loginService, loggerService, networkService)
        {
            _restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
        }

        public async Task<T> GetWithCredential<T>(RestServiceType restServiceType)
        {
            CheckConnectivity("No Network when get " + restServiceType);
            return await RetryOnUnauthorizedException(async () =>
            {
                var credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
                var loginData = await LoginService.GetSelectedLoginDataAsync().ConfigureAwait(false);
                // A new request is made on each attempt, based at the tracking_url of the selected
                // login's region.
                return await _restHttpRequest.CreateNewInstance()
                    .SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                    .SetOperationUri(string.Format(ApiCaller.Calls[restServiceType], loginData.LicenceId, loginData.InstallerId))
                    .AddHeader("Accept", "application/json")
                    .AddAuthorizationHeader(credential.TokenValue)
                    .GetAsync<T>().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
