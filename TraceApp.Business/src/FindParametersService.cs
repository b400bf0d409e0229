/*
 * Downloads the GPS search parameters for the selected licence and installer, and caches them in
 * Xamarin.Essentials Preferences under fixed keys. GetFindParameters checks the network, then runs
 * the download through RetryOnUnauthorizedException. GetSQLFindParameters later reads the cached
 * D1 to D3 values back from Preferences without any network or database access. The Preferences
 * keys are the only state the two paths share, so the read returns defaults until a download has
 * succeeded.
 */
using System;
using System.Threading.Tasks;
using TraceApp.Business.Abstract;
using TraceApp.DAL;
using static TraceApp.DAL.ApiCaller;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using Xamarin.Essentials;

namespace TraceApp.Business
{
    public class FindParametersService : RepositoryBase, IFindParametersService
    {
        #region Attributes

        protected readonly IRestHttpRequest _restHttpRequest;
        protected readonly IAccountStoreService _accountStoreService;

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref = "FindParametersService" /> class.
        /// </summary>
        /// <param name="loginService">The login service.</param>
        /// <param name="loggerService">The logger service.</param>
        /// <param name="networkService">The network service.</param>
        /// <param name="restHttpRequest">HttpRequest.</param>
        /// <param name="sqliteService">the SQLitservice Instance</param>
        public FindParametersService(
            ILoginService loginService,
            ILoggerService loggerService,
            INetworkService networkService,
            ISQLiteService sqliteService,
            IRestHttpRequest restHttpRequest,
            IAccountStoreService accountStoreService) : base(loginService, loggerService, networkService, sqliteService)
        {
            _restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
        }

        #endregion Constructors

        #region Methods

        public async Task GetFindParameters()
        {
            CheckConnectivity("No Network when get settings");
            // The lambda only awaits the processing step, so the base class's retry wrapper
            // receives a Task-returning delegate.
            await RetryOnUnauthorizedException(async () =>
            {
                await ProcessGetFindParameters();
                return;
            });
        }

        private async Task ProcessGetFindParameters()
        {
            //Get info about login
            var credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            // The selected login gives the tracking URL and the licence and installer ids used in
            // the request path.
            var loginData = await LoginService.GetSelectedLoginDataAsync();

            //Get infos about findParameters
            FindParameters findParameters = await _restHttpRequest.SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                                                                  .SetOperationUri(FindParametersCaller.GetFindParameters(loginData.LicenceId.ToString(), loginData.InstallerId.ToString()))
                                                                  .AddHeader("Accept", "application/json")
                                                                  .AddAuthorizationHeader(credential.TokenValue)
                                                                  .GetAsync<FindParameters>().ConfigureAwait(false);

            //Save FindParameters to Preference Preference
            Preferences.Set("GpsFindTxtGray", findParameters.GuideTextGrey);
            // Both guide texts are stored, but GetSQLFindParameters reads back only the D values.
            Preferences.Set("GpsFindTxtActive", findParameters.GuideTextActive);
            // D1 to D3 are written as doubles, and GetSQLFindParameters reads the same keys back
            // as doubles.
            Preferences.Set("GpsFindD1", findParameters.D1);
            Preferences.Set("GpsFindD2", findParameters.D2);
            Preferences.Set("GpsFindD3", findParameters.D3);
        }

        /// <summary>
        /// Get FindParameters from preference and return a FindParameters instance
        /// </summary>
        /// <returns></returns>
        public FindParameters GetSQLFindParameters()
        {
            //Get preference value
            double D1 = Preferences.Get("GpsFindD1", 0.0);
            double D2 = Preferences.Get("GpsFindD2", 0.0);
            double D3 = Preferences.Get("GpsFindD3", 0.0);

            var findParameters = new FindParameters()
            {
                D1 = Convert.ToDouble(D1),
                D2 = Convert.ToDouble(D2),
                D3 = Convert.ToDouble(D3)
            };

            return findParameters;
        }
    }

    #endregion Methods
}
