/*
 * Reads and refreshes the signed-in user's data. Lookups read User and Certificate rows from the
 * local SQLite store. The two GetAndSave methods check connectivity, then run a private Process
 * method inside the base class's RetryOnUnauthorizedException wrapper. Each Process method gets a
 * credential from the account store and calls a REST endpoint through the shared request builder,
 * with that token as the authorization header. It then replaces the matching local rows with the
 * response. The store and logger come from RepositoryBase; the request builder and account store
 * come from this constructor.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.DAL;
using static TraceApp.DAL.ApiCaller;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public class UserService : TraceApp.Business.Abstract.RepositoryBase, IUserService
    {
        protected readonly TraceApp.DAL.IRestHttpRequest _restHttpRequest;
        protected readonly TraceApp.Business.IAccountStoreService _accountStoreService;

        public UserService(TraceApp.DAL.IRestHttpRequest restHttpRequest, TraceApp.DAL.INetworkService networkService, TraceApp.Business.IAccountStoreService accountStoreService, TraceApp.DAL.ISQLiteService sqliteService, TraceApp.DAL.ILoggerService loggerservice, TraceApp.Business.ILoginService loginService) : base(loginService, loggerservice, networkService, sqliteService)
        {
            // Both extra dependencies are required, so a null argument fails construction at once
            // rather than at the first remote call.
            this._restHttpRequest = restHttpRequest ?? throw new System.ArgumentNullException("restHttpRequest");
            this._accountStoreService = accountStoreService ?? throw new System.ArgumentNullException("accountStoreService");
        }

        public async System.Threading.Tasks.Task<TraceApp.Model.SQLTableModel.User> CheckUserAsync(string login, bool connected)
        {
            // The login is matched case-insensitively by upper-casing both sides, so "abc" finds a
            // row stored as "ABC".
            System.Collections.Generic.IEnumerable<TraceApp.Model.SQLTableModel.User> usr = await this.SQLiteService.GetAsync<TraceApp.Model.SQLTableModel.User>(x => x.Login.ToUpper() == login.ToUpper()).ConfigureAwait(false);
            if (usr.Any())
            {
                // If several rows match, whichever the store returns first is used.
                return usr.First();
            }
            else
            {
                // No matching row is treated as an unknown or disabled user: it is logged, then
                // UserDisabledExeption is thrown carrying the connected flag the caller passed in.
                this.LoggerService.TraceError("User '{0}' is not registred or disable", login);
                throw new UserDisabledExeption(connected);
            }

        }

        public async System.Threading.Tasks.Task<TraceApp.Model.SQLTableModel.User> GetUserAsync(int userId)
        {
            return await SQLiteService.FindAsync<TraceApp.Model.SQLTableModel.User>(x => x.UserId == userId);
        }

        public async System.Threading.Tasks.Task<TraceApp.Model.SQLTableModel.User> GetCurrentUserAsync()
        {
            // Takes the first User row the store yields, with its children loaded; no filter on
            // login is applied.
            return await SQLiteService.GetFirstWithChildrenAsync<TraceApp.Model.SQLTableModel.User>();
        }

        public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<TraceApp.Model.SQLTableModel.User>> GetUserListAsync()
        {
            return await SQLiteService.GetAllAsync<TraceApp.Model.SQLTableModel.User>();
        }

        public async Task<User> GetAndSaveUserAsync()
        {
            this.CheckConnectivity("No Network when get users");
            return await this.RetryOnUnauthorizedException(async () => await this.ProcessUserAsync());
        }

        public async Task GetAndSaveCertificatesAsync()
        {
            this.CheckConnectivity("No Network when get users");
            await this.RetryOnUnauthorizedException(async () => await this.ProcessCertificatesAsync());
        }

        public async Task<System.Collections.Generic.IEnumerable<Certificate>> GetCurrentCertificatesAsync(int id)
        {
            return await this.SQLiteService.GetAsync<Certificate>(x => x.UserId == id);
        }

        private async Task<User> ProcessUserAsync()
        {
            var token = await this._accountStoreService.GetCredential().ConfigureAwait(false);

            var user = await this._restHttpRequest.
                       // Set base address
                       SetServiceBaseUri(new Uri(Constant.OAuth.host))
                       // Set operation address
                       .SetOperationUri("/api/v1/me")
                       //Set header must have
                       .AddAuthorizationHeader(token.TokenValue).GetAsync();

            // The /api/v1/me response comes back as a string and is deserialized here into a User.
            var otUser = JsonConvert.DeserializeObject<User>(user);

            // ReplaceAsync takes a list, so the single user is wrapped in one; the object returned
            // is the one just stored.
            await this.SQLiteService.ReplaceAsync<User>(new System.Collections.Generic.List<User>
                {
                    otUser
                }).ConfigureAwait(false);
            return otUser;
        }

        private async Task ProcessCertificatesAsync()
        {
            var token = await this._accountStoreService.GetCredential().ConfigureAwait(false);
            // The selected login data supplies the region's tracking host, plus the licence and
            // installer ids that CertificatesCaller turns into the operation path.
            var loginData = await this.LoginService.GetSelectedLoginDataAsync();

            var certificates = await this._restHttpRequest
                //Set base Address
                .SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                // Set operation address
                .SetOperationUri(CertificatesCaller.GetCertificates(loginData.LicenceId.ToString(), loginData.InstallerId.ToString()))
                //add header must have
                .AddHeader("Accept", "application/json")
                .AddAuthorizationHeader(token.TokenValue).GetAsync<System.Collections.Generic.IEnumerable<Certificate>>().ConfigureAwait(false);
            // The whole certificate list from the response goes to ReplaceAsync in one call;
            // GetCurrentCertificatesAsync later reads these rows back by UserId.
            await this.SQLiteService.ReplaceAsync<Certificate>(certificates).ConfigureAwait(false);
        }
    }
}
