/*
 * Manages OAuth tokens and the user's chosen login context. RefreshTokenAsync exchanges the stored
 * refresh token at the OAuth host and saves the new token pair through the account store.
 * GetLoginData sends the stored access token to fetch login-related data. SelectedLoginData is
 * kept in SQLite with its children and replaced as a whole on each save; reads return it only when
 * complete. The URI provider is set by Unity through an injection method after construction, so
 * GetUri depends on that call having run.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.Models;
using TraceApp.Model.SQLTableModel;
using Newtonsoft.Json;
using Microsoft.Practices.Unity;

namespace TraceApp.Business
{
    public class LoginService : ILoginService
    {
        protected readonly ISQLiteService _sqliteService;

        protected readonly IRestHttpRequest _restHttpRequest;

        protected readonly IAccountStoreService _accountStoreService;

        protected readonly ILoggerService _loggerService;

        /// <summary>
        /// Not set by the constructor; it stays null until SetUrlProvider is called.
        /// </summary>
        protected IUriProvider _provider;

        protected ISQLiteService SQLiteService
        {
            get
            {
                return _sqliteService;
            }
        }

        public LoginService(IRestHttpRequest restHttpRequest, ISQLiteService sqliteService, IAccountStoreService accountStoreService, ILoggerService loggerService)
        {
            _restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
            _loggerService = loggerService ?? throw new ArgumentNullException(nameof(loggerService));
            _sqliteService = sqliteService ?? throw new ArgumentNullException(nameof(sqliteService));
        }

        public async Task<bool> RefreshTokenAsync()
        {
            string refreshToken = (await _accountStoreService.GetCredential().ConfigureAwait(false)).RefreshTokenValue;

            HttpResponseMessage responseMessage;

            // The client exists only for this single post; the response is read after the using
            // block ends.
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(Constant.OAuth.host);
                // Form-encoded body for the OAuth 2.0 refresh_token grant, carrying the client
                // credentials and an empty scope.
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string> ("grant_type", "refresh_token"),
                    new KeyValuePair<string, string> ("refresh_token", refreshToken),
                    new KeyValuePair<string, string> ("client_id", "YOUR_CLIENT_ID"),
                    new KeyValuePair<string, string>("client_secret", "YOUR_CLIENT_SECRET"),
                    new KeyValuePair<string, string> ("scope", "")
                });

                responseMessage = await httpClient.PostAsync("/oauth/token", content);
            }

            // On a non-success status the stored credential is left untouched, so the previous
            // tokens stay in place.
            if (!responseMessage.IsSuccessStatusCode)
            {
                return false;
            }

            // The body is read as a flat string map, and both the access token and the new refresh
            // token must be present. If either is missing or empty, false is returned and nothing
            // is saved.
            Dictionary<string, string> collection = JsonConvert.DeserializeObject<Dictionary<string, string>>(await responseMessage.Content.ReadAsStringAsync());
            collection.TryGetValue("access_token", out string token);
            collection.TryGetValue("refresh_token", out string newToken);

            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(newToken))
            {
                return false;
            }
            else
            {
                // Stores the new pair under fixed key names; TokenValue is the value later sent as
                // the authorization header, as GetLoginData does.
                await _accountStoreService.SaveCredentialAsync(new Credential
                {
                    TokenKey = "Authorized",
                    TokenValue = token,
                    RefreshTokenKey = "refresh_token",
                    RefreshTokenValue = newToken
                });
                return true;
            }
        }
        public async Task<LoginData> GetLoginData()
        {
            // Reading the credential happens outside the try block, so a failure here propagates
            // instead of returning null.
            Credential credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            try
            {
                string loginDataResponse = await _restHttpRequest.SetServiceBaseUri(new Uri(Constant.OAuth.host))
                .SetOperationUri("/api/v1/login-related-data?group=0")
                .AddAuthorizationHeader(credential.TokenValue)
                .GetAsync();
                return JsonConvert.DeserializeObject<LoginData>(loginDataResponse);
            }
            catch (Exception e)
            {
                // Any failure in the request or in deserialization is written to the console and
                // becomes a null result, so callers must check for null.
                Console.WriteLine($"Get Login data failed, might want to check SSL: {e}");
                return null;
            }
        }

        /// <summary>
        /// Deleting every row before inserting leaves exactly one SelectedLoginData row after each
        /// save.
        /// </summary>
        public async Task SaveSelectedLoginDataAsync(SelectedLoginData selectedLoginData)
        {
            await SQLiteService.DeleteAllAsync<SelectedLoginData>();
            await SQLiteService.InsertWithChildrenAsync(selectedLoginData);
        }

        /// <summary>
        /// Clears IsValid and rewrites the row through the save path. An incomplete selection reads
        /// as null here, so it is left untouched.
        /// </summary>
        public async Task InvalidateSelectedLoginDataAsync()
        {
            SelectedLoginData selectedLoginData = await GetSelectedLoginDataAsync();

            if (selectedLoginData == null)
            {
                return;
            }

            selectedLoginData.IsValid = false;
            await SaveSelectedLoginDataAsync(selectedLoginData);
        }

        /// <summary>
        /// Returns null when the table does not exist, for example after the tables were dropped,
        /// so the read below never hits a missing table.
        /// </summary>
        public async Task<SelectedLoginData> GetSelectedLoginDataAsync()
        {
            bool exist = await SQLiteService.TableExists(typeof(SelectedLoginData)).ConfigureAwait(false);

            if (!exist)
            {
                return null;
            }

            SelectedLoginData selectedLoginData = await SQLiteService.GetFirstWithChildrenAsync<SelectedLoginData>().ConfigureAwait(false);

            // A row missing its Installer, Licence or Region child also counts as absent, so
            // callers only ever get a complete selection or null.
            if (selectedLoginData == null
                || selectedLoginData.Installer == null
                || selectedLoginData.Licence == null
                || selectedLoginData.Region == null)
            {
                return null;
            }
            else
            {
                return selectedLoginData;
            }
        }

        /// <summary>
        /// Unity calls this after construction to supply the provider that GetUri uses.
        /// </summary>
        [InjectionMethod]
        public void SetUrlProvider(IUriProvider provider) => _provider = provider;

        protected Uri GetUri() => _provider.GetUri();
    }
}
