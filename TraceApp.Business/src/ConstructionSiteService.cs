/*
 * Syncs an installer's jobs and construction sites from the remote tracking API into SQLite and
 * reads them back as models. GetAndSaveConstructionSiteAsync checks the network, then runs the
 * fetch inside the base class's RetryOnUnauthorizedException. The fetch downloads jobs and sites,
 * stores the sites, links each job to its site in memory, then stores the jobs. The read methods
 * load rows with their children. GetAllJobsAsync keeps only jobs whose installer matches the login
 * that is currently selected.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business.Abstract;
using TraceApp.DAL;
using static TraceApp.DAL.ApiCaller;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public class ConstructionSiteService : RepositoryBase, IConstructionSiteService
    {
        #region Attributes

        protected readonly IRestHttpRequest _restHttpRequest;
        protected readonly IAccountStoreService _accountStoreService;

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref = "ConstructionSiteService" /> class.
        /// </summary>
        /// <param name="loginService">The login service.</param>
        /// <param name="loggerService">The logger service.</param>
        /// <param name="networkService">The network service.</param>
        /// <param name="restHttpRequest">HttpRequest.</param>
        /// <param name="sqliteService">the SQLitservice Instance</param>
        public ConstructionSiteService(
            ILoginService loginService,
            ILoggerService loggerService,
            INetworkService networkService,
            ISQLiteService sqliteService,
            IAccountStoreService accountStoreService,
            IRestHttpRequest restHttpRequest) : base(loginService, loggerService, networkService, sqliteService)
        {
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
            _restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
        }

        public async Task DeleteAllConstructionSiteAsync()
        {
            // The two table deletions start together and are awaited as a pair. If either fails,
            // the awaiting caller gets the exception.
            Task<int> taskDeleteAllConstructionSITE = SQLiteService.DeleteAllAsync<ConstructionSite>();
            Task<int> taskDeleteAllJobs = SQLiteService.DeleteAllAsync<Job>();
            await Task.WhenAll(taskDeleteAllConstructionSITE, taskDeleteAllJobs);
        }

        /// <summary>
        /// Return the job model from a job SQLiteTable
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        protected JobModel ToJobModel(Job job)
        {
            // Id and Name are read straight from job, so the job must not be null even though the
            // later lines use null-conditional access.
            var jobModel = new JobModel()
            {
                Id = job.Id,
                Name = job.Name
            };

            jobModel.SiteName = job?.ConstructionSite?.Name;
            jobModel.ConstructionSite = job?.ConstructionSite;
            jobModel.DocumentUrls = job?.DocumentUrls;
            jobModel.IsDone = job?.IsDone;
            return jobModel;
        }

        public async Task<System.Collections.Generic.IEnumerable<JobModel>> GetAllJobsAsync()
        {
            //Get All job in DB
            var tempJobs = await SQLiteService.GetAllWithChildrenAsync<Job>().ConfigureAwait(false);
            //get SelectedLoginData to check if jobs in db corresponds to the installer Id
            var tempLogin = await LoginService.GetSelectedLoginDataAsync().ConfigureAwait(false);

            System.Collections.Generic.List<JobModel> jobs = new System.Collections.Generic.List<JobModel>();
            foreach (var job in tempJobs)
            {
                // The database can hold jobs for other installers. Only those whose InstallerId
                // equals the selected login's are returned, so switching login changes the result
                // without touching the table.
                if (job.InstallerId == tempLogin.InstallerId)
                    jobs.Add(ToJobModel(job));
            }
            return jobs;
        }

        public async Task<JobModel> GetJobAsync(int jobId)
        {
            var job = await SQLiteService.GetWithChildrenAsync<Job>(v => v.Id == jobId).ConfigureAwait(false);
            // When no job has that Id, null is returned rather than an exception.
            if (job is null) return null;
            return ToJobModel(job);
        }

        public async Task<JobModel> GetJobByNameAsync(string jobName)
        {
            // Name equality is exact and case-sensitive as written in the predicate. If no job has
            // the name, null is returned.
            var job = await SQLiteService.GetWithChildrenAsync<Job>(v => v.Name == jobName).ConfigureAwait(false);
            if (job is null) return null;
            return ToJobModel(job);
        }

        public async Task<System.Collections.Generic.IEnumerable<ConstructionSite>> GetAllConstructionSites()
        {
            return await SQLiteService.GetAllWithChildrenAsync<ConstructionSite>().ConfigureAwait(false);
        }

        public async Task<ConstructionSite> GetConstructionSiteByIdAsync(int siteId)
        {
            return await SQLiteService.GetWithChildrenAsync<ConstructionSite>(s => s.Id == siteId).ConfigureAwait(false);
        }

        #endregion Constructors

        #region Methods

        public async Task GetAndSaveConstructionSiteAsync(int offset, int? limit, DateTime? since)
        {
            // The network check runs before anything else, so the REST calls are never tried
            // offline.
            CheckConnectivity("No Network when get constructionSite");
            await RetryOnUnauthorizedException(ProcessConstructionSiteAsync);
        }

        private async Task ProcessConstructionSiteAsync()
        {
            //Get info about login
            var credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            // The selected login supplies the region's tracking URL plus the licence and installer
            // ids that build both request paths.
            var loginData = await LoginService.GetSelectedLoginDataAsync();

            // Retieve chosen installer informations
            System.Collections.Generic.IEnumerable<Job> jobs = await _restHttpRequest.SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                                                                                     .SetOperationUri(JobsCaller.GetJobs(loginData.LicenceId.ToString(), loginData.InstallerId.ToString()))
                                                                                     .AddHeader("Accept", "application/json")
                                                                                     .AddAuthorizationHeader(credential.TokenValue)
                                                                                     .GetAsync<System.Collections.Generic.IEnumerable<Job>>().ConfigureAwait(false);

            // The same request builder is used again. Each chain sets the base URI, operation URI
            // and headers again before calling GetAsync.
            System.Collections.Generic.IEnumerable<ConstructionSite> sites = await _restHttpRequest.SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                                                                                      .SetOperationUri(ConstructionSiteCaller.GetConstructionSites(loginData.LicenceId.ToString(), loginData.InstallerId.ToString()))
                                                                                      .AddHeader("Accept", "application/json")
                                                                                      .AddAuthorizationHeader(credential.TokenValue)
                                                                                      .GetAsync<System.Collections.Generic.IEnumerable<ConstructionSite>>().ConfigureAwait(false);

            //Save constructionSite
            await SQLiteService.InsertOrReplaceAllWithChildrenAsync(sites).ConfigureAwait(false);
            // Sites are saved before this loop. If it throws, the sites stay stored but no jobs
            // are written.
            foreach (Job job in jobs)
            {
                // Single throws InvalidOperationException when no site, or more than one site, has
                // the job's ConstructionSiteId. That aborts the whole sync.
                job.ConstructionSite = sites.Single(s => s.Id == job.ConstructionSiteId);
            }

            // Jobs are saved last so that each one already carries the site object set in the loop
            // above.
            await SQLiteService.InsertOrReplaceAllWithChildrenAsync(jobs).ConfigureAwait(false);
        }
    }

    #endregion Methods
}
