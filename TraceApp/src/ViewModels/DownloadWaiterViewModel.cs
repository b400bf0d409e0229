/*
 * Runs the startup step between login and the welcome page. It checks the installed app version
 * against the store, then either routes the user by stored credentials or downloads data with a
 * progress bar. DownloadDataAsync fetches the user and certificates, loads the bundled product
 * export into the database once, and runs a bulk download the first time and incremental downloads
 * afterwards. It then fetches the flow sequence, and persisted flags decide which branches run.
 * Errors are logged, reset the progress bar and appear as alerts, and some of them also delete the
 * stored credential.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;
using GFProduct = TraceApp.Model.SQLTableModel.GFProduct;

namespace TraceApp.ViewModels
{
    public partial class DownloadWaiterViewModel : ViewModelWithHeader
    {
        protected readonly ILoginService _loginService;
        protected readonly IUserService _userService;
        protected readonly IAccountStoreService _accountStoreService;
        protected readonly IDelay _delay;
        protected readonly IConstructionSiteService _constructionSiteService;
        protected readonly IQualityCheckService _qualityCheckService;
        protected readonly IUploadService _uploadService;
        protected readonly IInitializationService _initializationService;
        protected readonly IFindParametersService _findParametersService;
        protected readonly IConnectionMonitorService _monitorService;
        protected readonly ITorqueService _torqueService;
        protected readonly ILatestVersionService _lastestVersionService;

        /// <summary>
        /// The number of segments the full progress bar is split into. Each
        /// GetDataWithProgressAsync call adds up to 1/_DownloadSegmentCount.
        /// </summary>
        private int _DownloadSegmentCount;
        private IABDService _abdService;

        private IFlowSequenceService _flowSequenceService;

        ProgressModel _progressBar;
        public ProgressModel ProgressBar
        {
            get => _progressBar;
            set
            {
                if (Equals(_progressBar, value)) return;
                _progressBar = value;
                OnPropertyChanged(nameof(ProgressBar));
            }
        }

        public DownloadWaiterViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, Services.Interfaces.ICommonService commonService, ILoginService loginService, IUserService userService, ISettingService settingService, IAccountStoreService accountStoreService, IConstructionSiteService constructionSiteService, IQualityCheckService qualityCheckService, IUploadService uploadService, IFindParametersService findParametersService, IInitializationService initializationService, IConnectionMonitorService monitorService, IDelay delay, ITorqueService torqueService, IFlowSequenceService flowSequenceService, ILatestVersionService lastestVersionService, IABDService abdService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            _flowSequenceService = flowSequenceService;
            _abdService = abdService ?? throw new ArgumentNullException(nameof(abdService));
            _loginService = loginService ?? throw new System.ArgumentNullException(nameof(loginService));
            _userService = userService ?? throw new System.ArgumentNullException(nameof(userService));
            _accountStoreService = accountStoreService ?? throw new System.ArgumentNullException(nameof(accountStoreService));
            _constructionSiteService = constructionSiteService ?? throw new System.ArgumentNullException(nameof(constructionSiteService));
            _qualityCheckService = qualityCheckService ?? throw new System.ArgumentNullException(nameof(qualityCheckService));
            _uploadService = uploadService ?? throw new System.ArgumentNullException(nameof(uploadService));
            _delay = delay ?? throw new System.ArgumentNullException(nameof(delay));
            _initializationService = initializationService ?? throw new System.ArgumentNullException(nameof(initializationService));
            _findParametersService = findParametersService ?? throw new System.ArgumentNullException(nameof(findParametersService));
            _monitorService = monitorService ?? throw new ArgumentNullException(nameof(monitorService));
            _torqueService = torqueService ?? throw new ArgumentNullException(nameof(torqueService));
            _lastestVersionService = lastestVersionService ?? throw new ArgumentNullException(nameof(lastestVersionService));

            // The view model starts in the loading state with a reset bar, so OnBackButtonPressed
            // returns true until loading ends.
            IsLoading = true;
            IsLogged = true;
            ProgressBar = new ProgressModel();
            ProgressBar.ReInit();
        }

        /// <summary>
        /// Returns true while loading or while the progress bar is visible, and false otherwise.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            return IsLoading || ProgressBar.IsVisible;
        }

        public override async Task OnNavigatedTo(NavigationParameters parameters)
        {
            await base.OnNavigatedTo(parameters);
            string storeVersion = await _lastestVersionService.GetLatestVersionNumber();
            LoggerService.TraceInfo("[Version] Checking version agains store: {0} versus {1}", _lastestVersionService.InstalledVersionNumber, storeVersion);

            // On an outdated version the user may open the store. Either way loading stops, and no
            // download or navigation follows.
            if (!await _lastestVersionService.IsUsingLatestVersion())
            {
                LoggerService.TraceInfo("[Version] invalid.");
                if (await UiService.YesNoAlert(AppResources.new_version_title, AppResources.new_version_msg))
                {
                    await _lastestVersionService.OpenAppInStore();
                }
                IsLoading = false;
                return;
            }

            LoggerService.TraceInfo("[Version] validated.");
            var gotToAbdAfter = parameters.GetValue<bool>("ABD_ADDED");

            // When the server version check fails, no data is downloaded. A stored login that is
            // valid locally and still present in the account store leads to the welcome page with
            // the saved user; otherwise the user goes to the entry point.
            if (!await _monitorService.ValidateServerVersion())
            {
                var loginData = await _loginService.GetSelectedLoginDataAsync();
                var isCredentialAvailable = loginData != null && loginData.IsValid;

                if (isCredentialAvailable)
                {
                    isCredentialAvailable = await _accountStoreService.CheckCredentialAvailableAsync();
                }

                if (isCredentialAvailable)
                {
                    await UiService.SavePropertyAsync(nameof(UserProperty), await _userService.GetCurrentUserAsync());
                    await NavigationService.NavigateAsync<WelcomeViewModel>(new NavigationParameters { { "ABD_ADDED", gotToAbdAfter} });
                }
                else
                {
                    await NavigationService.NavigateAsync<EntryPointViewModel>();
                }
            }
            else
            {
                // DownloadDataAsync handles its own exceptions, so this navigation runs after both
                // a successful and a failed download. ABD_ADDED is forwarded on both branches.
                await DownloadDataAsync();
                try
                {
                    await NavigationService.NavigateAsync<WelcomeViewModel>(new NavigationParameters { { "LoggedIn", true }, { "ABD_ADDED", gotToAbdAfter }, });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Steps run in order, each awaiting the one before: user, certificates, one-time preload,
        /// bulk or incremental download, then flow sequence. An exception in any step skips the
        /// rest and goes to the first matching catch. Server errors and unauthorized logins show
        /// their own message and keep the stored credential. NetWorkException, NoNetWorkException
        /// and any other exception also delete it.
        /// </summary>
        public async Task DownloadDataAsync()
        {
            try
            {
                // The user is awaited like the rest, so its errors reach the handlers below (an
                // async lambda posted to the main thread let them end the app, and shared the user
                // service's request with the certificates).
                var user = (await _userService.GetAndSaveUserAsync().ConfigureAwait(false));
                await UiService.SavePropertyAsync(nameof(UserProperty), user).ConfigureAwait(false);
                await _userService.GetAndSaveCertificatesAsync().ConfigureAwait(false);
                // This flag stores PreloadDatabase's result. If the preload throws, the flag stays
                // unset and the preload runs again on the next start.
                if (!UiService.GetProperty("DatabasePreloadCompleted", false))
                {
                    var success = await PreloadDatabase().ConfigureAwait(false);
                    await UiService.SavePropertyAsync("DatabasePreloadCompleted", success).ConfigureAwait(false);
                }
                // The bulk flag is saved only after DownloadBulkDataAsync completes. An
                // interrupted bulk download is therefore repeated next time instead of switching
                // to incremental mode.
                if (!UiService.GetProperty("BulkDownloadCompleted", false))
                {
                    await DownloadBulkDataAsync().ConfigureAwait(false);
                    await UiService.SavePropertyAsync("BulkDownloadCompleted", true).ConfigureAwait(false);
                }
                else
                {
                    await DownloadIncrementalDataAsync().ConfigureAwait(false);
                }
                await _flowSequenceService.FetchFlowSequence();
            }
            catch (InternalServerException notAuthorizedException)
            {
                ManageException(notAuthorizedException);
                await UiService.OkAlert(AppResources.caution, $"{AppResources.errorServerUnreachable} (Code : {((TraceApp.Model.NetWorkException)notAuthorizedException).StatusCode })");
            }
            catch (UnauthorizedException notAuthorizedException)
            {
                ManageException(notAuthorizedException);
                await UiService.OkAlert(AppResources.caution, AppResources.wrong_login);
            }
            catch (NetWorkException notAuthorizedException)
            {
                ManageException(notAuthorizedException);
                await UiService.OkAlert(AppResources.caution, $"{AppResources.errorServerUnreachable} (Code : {notAuthorizedException.StatusCode })");
                await _accountStoreService.DeleteCredentialAsync();
            }
            catch (NoNetWorkException notAuthorizedException)
            {
                ManageException(notAuthorizedException);
                await UiService.OkAlert(AppResources.caution, AppResources.errorServerUnavailable);
                await _accountStoreService.DeleteCredentialAsync();
            }
            catch (Exception e)
            {
                ManageException(e);
                await UiService.OkAlert(AppResources.caution, AppResources.errorServerUnreachable);
                await _accountStoreService.DeleteCredentialAsync();
            }
        }

        /// <summary>
        /// Runs the tasks one after another and adds 0.5/n to the progress on the main thread after
        /// each, so the whole batch fills half the bar. For example, four tasks add 0.125 each, and
        /// an empty list does nothing.
        /// </summary>
        async Task ExecuteIncrementalSync(params Func<Task>[] tasks)
        {
            var increment = 0.5 / tasks.Length;
            foreach (var task in tasks)
            {
                await task();
                await UiService.InvokeOnMainThreadAsync(() => ProgressBar.Progress += increment);

            }
        }

        /// <summary>
        /// Reads an embedded resource by its full manifest name and deserializes its JSON into T. A
        /// wrong name yields a null stream, which makes the StreamReader constructor throw
        /// ArgumentNullException. The reader's using block also disposes the resource stream.
        /// </summary>
        private async Task<T> ParseExportFile<T>(string ressource_path)
        {
            var stream = typeof(DownloadWaiterViewModel).GetTypeInfo().Assembly.GetManifestResourceStream(ressource_path);

            using (var reader = new System.IO.StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync().ConfigureAwait(false));
            }
        }
        /// <summary>
        /// Inserts the product references before the products. It logs the duration rounded to
        /// whole seconds and sends it as a "ServerSync" analytics event. It returns true whenever
        /// it finishes, and failures reach DownloadDataAsync as exceptions.
        /// </summary>
        async Task<bool> PreloadDatabase()
        {
            Stopwatch timer = Stopwatch.StartNew();

            var gfProductRefs = await ParseExportFile<IEnumerable<GfProductRef>>($"TraceApp.Assets.Export.gf_product_ref.json").ConfigureAwait(false);
            await ProductService.InsertProductRefAsync(gfProductRefs).ConfigureAwait(false);

            var gfProducts = await ParseExportFile<IEnumerable<GFProduct>>($"TraceApp.Assets.Export.gf_product.json").ConfigureAwait(false);
            await ProductService.InsertProductAsync(gfProducts).ConfigureAwait(false);

            var seconds = Convert.ToInt32(timer.Elapsed.TotalSeconds).ToString();
            LoggerService.TraceInfo("Database preloading took {0} seconds", seconds);
            Analytics.TrackEvent("ServerSync", new Dictionary<string, string> { { "PreloadDuration", seconds } });
            return true;
        }

        /// <summary>
        /// Downloads one resource page by page and moves the bar through one segment. It runs the
        /// optional clear, counts the entities changed since the given date, then makes ceil(count
        /// / entitiesPerPage) page calls with offset and page size. For example, 600 entities at
        /// 250 per page give 3 pages at offsets 0, 250 and 500, each adding
        /// 1/_DownloadSegmentCount/3.
        /// </summary>
        async Task GetDataWithProgressAsync(string resourceName, Func<DateTime?, Task<int>> getCountAsync, Func<int, int?, DateTime?, Task> getDataAsync, Func<Task<int>> getTotalInsertAsync, Func<Task> clearTask = null, DateTime? since = null, int entitiesPerPage = 250)
        {
            Stopwatch timer = Stopwatch.StartNew();

            if (clearTask != null)
            {
                await clearTask().ConfigureAwait(false);
            }

            var entitiesToDownload = await getCountAsync(since).ConfigureAwait(false);
            var numberOfPage = (int)Math.Ceiling((double)entitiesToDownload / (double)entitiesPerPage);

            // With nothing to download, the data call is still made once at offset 0, and the
            // whole segment is added at once.
            if (entitiesToDownload == 0)
            {
                await getDataAsync(0, entitiesPerPage, since).ConfigureAwait(false);
                ProgressBar.Progress += 1.0 / _DownloadSegmentCount;
            }
            else
            {
                var percentageIncrementPerPage = 1.0 / _DownloadSegmentCount / numberOfPage;

                for (int i = 0; i < numberOfPage; i++)
                {
                    await getDataAsync(i * entitiesPerPage, entitiesPerPage, since).ConfigureAwait(false);
                    ProgressBar.Progress += percentageIncrementPerPage;
                }
            }

            // Caps the bar at 1.0 in case the segment increments add up past the end.
            ProgressBar.Progress = Math.Min(ProgressBar.Progress, 1.0);

            // The database total is only logged next to the server count; a difference between
            // them does not stop the sync.
            var totalInsert = await getTotalInsertAsync().ConfigureAwait(false);

            LoggerService.TraceInfo("{0} : db:{1} ws:{2} progress:{3}", resourceName, totalInsert, entitiesToDownload, ProgressBar.Progress);
            LoggerService.TraceInfo("Took {0} seconds to download", timer.Elapsed.TotalSeconds.ToString());
        }

        /// <summary>
        /// Every catch in DownloadDataAsync calls this. It logs the exception, resets the bar and
        /// ends loading, so IsLoading no longer makes OnBackButtonPressed return true.
        /// </summary>
        void ManageException(Exception ex)
        {
            LoggerService.TraceException(ex);
            ProgressBar.ReInit();
            IsLoading = false;
        }
    }
}
