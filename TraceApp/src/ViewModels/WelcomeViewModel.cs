/*
 * Backs the welcome screen, which lists scanned products one page at a time and lets the user open
 * a product, sync, clear the list, filter, or go to the ABD screen. Each time the screen is
 * navigated to, the list is rebuilt from page zero. Each page's product rows are then merged with
 * per-scan welding, geolocation, torque, picture, quality, notification, badge and unsynced data
 * into status badges. Paging depends on the user read in OnNavigatingTo and on a page counter. A
 * language-change message sets a flag, and on the next navigation that flag makes the view model
 * recreate the root page instead of reloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using TinyMessenger;
using TraceApp.Business;
using TraceApp.Converter;
using TraceApp.DAL;
using TraceApp.Extensions;
using TraceApp.Messages;
using TraceApp.Model;
using TraceApp.Model.Models;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.StatiClass;
using TraceApp.UserControl;
using TraceApp.Utils;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    public class WelcomeViewModel : ProductItemViewModel
    {
        /// <summary>
        /// The constructor rejects null for these services with ArgumentNullException. The
        /// messenger and flow-sequence service are stored without that check.
        /// </summary>
        private readonly IScanService _scanService;
        private readonly IUserService _userService;
        private readonly IGenericDataService _genericDataService;
        private readonly IGeoLocationService _geoLocationService;
        private readonly IQualityCheckService _qualityCheckService;
        private readonly IPicturesService _picturesService;
        private readonly INotificationService _notificationService;
        private readonly ITorqueService _torqueService;
        private readonly IWorksharingService _workSharingService;
        /// <summary>
        /// Set from the messenger subscription, then read and cleared in OnNavigatingTo. A language
        /// change is therefore applied only on the next navigation to this page.
        /// </summary>
        private bool _languageChangeDetected;
        /// <summary>
        /// Zero-based index of the next page to fetch. It is reset on every navigation and on
        /// clear, and advances only when a page returned products.
        /// </summary>
        private int _pageProductList;
        /// <summary>
        /// Read from the "UserProperty" UI property in OnNavigatingTo. GetNextCommand relies on it,
        /// so paging works only after a navigation has set it.
        /// </summary>
        private User _userProperty;
        private bool _isRefreshing;
        private bool _isNoData;
        private bool _acceptGoToABD;
        private ProgressModel _progressBar;
        private IFlowSequenceService _flowSequenceService;
        private ITinyMessengerHub _messenger;
        private ProgressModel _progressBarNFC;
        private bool _acceptGoToNFC;
        private CustomObservableCollections<ProductItem> _productList;
        private bool _syncInProgress;
        private ICommand _refreshCommand;

        public bool LanguageChangeDetected
        {
            get => _languageChangeDetected;
            set
            {
                // Each setter returns early on an equal value, so bindings are notified only on
                // real changes.
                if (_languageChangeDetected ==  value) {return;}
                _languageChangeDetected = value;
                OnPropertyChanged();
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing ==  value) {return;}
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        public bool IsNoData
        {
            get => _isNoData;
            set
            {
                if (_isNoData ==  value) {return;}
                _isNoData = value;
                OnPropertyChanged();
            }
        }

        public ProgressModel ProgressBar
        {
            get => _progressBar;
            set
            {
                if (Equals(_progressBar, value)) return;
                _progressBar = value;
                OnPropertyChanged();
            }
        }

        public Command GetNextCommand { get; }
        public Command ClearListCommand { get; }
        public Command FilterAssetsCommand { get; }
        public Command GoToABDCommand { get; }

        /// <summary>
        /// Mirrors the ABD permission read on each navigation. GoToABDCommandHandler checks it
        /// before navigating.
        /// </summary>
        public bool AcceptGoToABD
        {
            get => _acceptGoToABD;
            set
            {
                if (_acceptGoToABD ==  value) {return;}
                _acceptGoToABD = value;
                OnPropertyChanged();
            }
        }

        public CustomObservableCollections<ProductItem> ProductList
        {
            get => _productList;
            // The private setter means the collection instance is replaced only inside this class.
            // Loading and clearing mutate it in place.
            private set
            {
                if (Equals(ProductList, value)) return;
                _productList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True while the sync confirmation and the navigation to the sync page are running. It is
        /// reset in a finally block, so a failure still clears it.
        /// </summary>
        public bool SyncInProgress
        {
            get => _syncInProgress;
            set
            {
                if (_syncInProgress ==  value) {return;}
                _syncInProgress = value;
                OnPropertyChanged();
            }
        }

        public ICommand RefreshCommand
        {
            get => _refreshCommand;
            set
            {
                if (Equals(_refreshCommand, value)) return;
                _refreshCommand = value;
                OnPropertyChanged();
            }
        }

        public WelcomeViewModel(IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            ISettingService settingService,
            IScanService scanService,
            IUserService userService,
            IQualityCheckService qualityCheckService,
            IGenericDataService genericDataService,
            IPicturesService picturesService,
            INotificationService notificationService,
            IGeoLocationService geoLocationService,
            ITorqueService torqueService,
            ITinyMessengerHub messenger,
            IFlowSequenceService flowSequenceService,
            IWorksharingService workSharingService) : base(uiService, navigationService, loggerService, weldingService,
            productService, commonService, settingService)
        {
            _messenger = messenger;
            _flowSequenceService = flowSequenceService;
            _scanService = scanService ?? throw new ArgumentNullException(nameof(scanService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _genericDataService = genericDataService ?? throw new ArgumentNullException(nameof(genericDataService));
            _geoLocationService = geoLocationService ?? throw new ArgumentNullException(nameof(geoLocationService));
            _qualityCheckService = qualityCheckService ?? throw new ArgumentNullException(nameof(qualityCheckService));
            _picturesService = picturesService ?? throw new ArgumentNullException(nameof(picturesService));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _torqueService = torqueService ?? throw new ArgumentNullException(nameof(torqueService));
            _scanService = scanService ?? throw new ArgumentNullException(nameof(scanService));
            _workSharingService = workSharingService ?? throw new ArgumentNullException(nameof(workSharingService));
            // The list must exist before any command can run, because paging and clearing use it
            // directly.
            ProductList = new CustomObservableCollections<ProductItem>();
            GetNextCommand = new Command(async () =>
            {
                await GetNextCommandhandler();
            });
            ClearListCommand = new Command(async () => { await ClearListCommandHandler(); });
            
            FilterAssetsCommand = new Command(async () => { await FilterAssetsCommandCommandHandler(); });
            
            GoToABDCommand = new Command(GoToABDCommandHandler);
            RefreshCommand = new Command(Sync);
            
            ProgressBar = new ProgressModel();
            // Only language-change messages are handled here. The handler just raises the flag and
            // does no other work.
            _messenger.Subscribe<LanguageChangedMessage>(DeliveryAction);
        }

        private void DeliveryAction(LanguageChangedMessage msg)
        {
            LanguageChangeDetected = true;
        }

        /// <summary>
        /// Asks for confirmation first and navigates only on yes. The current ProductList instance
        /// goes to the sync page under the "PRODUCTS" key.
        /// </summary>
        private async void Sync(object obj)
        {
            try
            {
                SyncInProgress = true;
                if (await UiService.YesNoAlert(AppResources.tv_sync, AppResources.are_you_sure))
                {
                    await NavigationService.NavigateAsync<SyncViewModel>(
                        new NavigationParameters("PRODUCTS", ProductList));
                }
            }
            finally
            {
                SyncInProgress = false;
            }
        }

        protected override void OnProductClicked(IProductItem obj)
        {
            // The cast makes the call bind to the ProductItem overload below rather than to this
            // override.
            OnProductClicked(obj as ProductItem);
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            // The history entry for the scan-all view model is removed before anything else,
            // whichever branch follows.
            await base.OnNavigatingTo(parameters);
            NavigationService.RemoveViewModelHistory<NewScanAllViewModel>();
            // After a language change the root page is recreated and the method returns. No
            // permissions, list or parameters are loaded on that pass.
            if (LanguageChangeDetected)
            {
                LanguageChangeDetected = false;
                NavigationService.RecreateRootPage();
                return;
            }

            // The progress model is reset and retitled before any data step of this navigation.
            ProgressBar.ReInit();
            ProgressBar.ProgressTitle = AppResources.sync_step_data;
            var permission = await _settingService.GetPermissionsAsync();
            AcceptGoToABD = permission.ABD;
            try
            {
                // Clearing history and the list, then resetting the page counter, makes every
                // visit start from page zero with no items left from the last visit.
                NavigationService.ClearHistory(Array.Empty<Type>());
                ProductList.Clear();
                _pageProductList = 0;
                _userProperty = UiService.GetProperty<User>("UserProperty");
                // The order matters: the first page loads before the welding check and parameter
                // handling. Any exception in these steps is logged and the rest of the steps are
                // skipped.
                await GetPagignateProductListAsync(_userProperty.UserId);
                await CheckWeldingInProgress();
                await ProcessParameters(parameters);
            }
            catch (Exception e)
            {
                LoggerService.TraceException(e);
            }
        }

        private async Task ProcessParameters(NavigationParameters parameters)
        {
            try
            {
                // The certificate check runs only when "LoggedIn" is present and true. It does not
                // run on ordinary returns to this page.
                if(parameters.TryGetValueAs("LoggedIn", out bool loggedIn))
                {
                    if (loggedIn)
                    {
                        await CheckUserCertificate();
                    }
                }

                // "ABD_ADDED" navigates straight to the ABD page. "OPEN_ABD" goes through the
                // command instead, so the permission check and the sync step still apply. If both
                // flags are set, both branches run in turn.
                if (parameters.GetValue<bool>("ABD_ADDED"))
                {
                    await NavigationService.NavigateAsync<ABDViewModel>();
                }

                if (parameters.GetValue<bool>("OPEN_ABD"))
                {
                    GoToABDCommand.Execute(this);
                }
            }
            catch (Exception e)
            {
                // Failures here are written to the console only and never reach the logger.
                Console.WriteLine(e);
            }
        }

        public override async Task OnNavigatedFrom(NavigationParameters parameters)
        {
            await base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Overrides a base-class hook and returns false for this view model.
        /// </summary>
        protected override bool CanWelcomeNavigated()
        {
            return false;
        }

        private Task GetNextCommandhandler()
        {
            // Loads the next page with the user read during navigation. Items are appended, and
            // the counter advances only if the page had products.
            return GetPagignateProductListAsync(_userProperty.UserId);
        }

        /// <summary>
        /// Only InvalidOperationException gets the invalid-QR alert, such as the reject case in
        /// LoadScanProduct. Whatever happens, the finally block clears IsLoading.
        /// </summary>
        public async void OnProductClicked(ProductItem product)
        {
            try
            {
                await LoadScanProduct(product);
            }
            catch (InvalidOperationException e)
            {
                LoggerService.TraceError("Cannot load scan object:");
                LoggerService.TraceException(e);
                await UiService.OkAlert(AppResources.error, AppResources.qr_invalid);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task CheckUserCertificate()
        {
            // A null list means no check. Otherwise every certificate can add one line, and they
            // are all shown together in one alert.
            var certList = await _userService.GetCurrentCertificatesAsync(_userProperty.UserId);
            if(certList == null) return;
            string str = string.Empty;
            foreach (var certificate in certList)
            {
                // An expired certificate gets only the expired line. The continue skips the
                // expiring-soon check, so no certificate is listed twice.
                if (certificate.Expired)
                {
                    str += $"{CertificateConverter.CertificateTypeToString(certificate.Type, certificate.Name)} {AppResources.certificate_expired} \r\n";
                    continue;
                }
                if (certificate.ExpiringSoon)
                {
                    // The expiry date is written as yyyy/MM/dd. For example, a certificate
                    // expiring on the 5th of March 2025 prints 2025/03/05.
                    str += $"{CertificateConverter.CertificateTypeToString(certificate.Type, certificate.Name)} {AppResources.certificate_expiringsoon} {certificate.ExpiredAt:yyyy/MM/dd}\r\n";
                }

            }

            // If no certificate matched, no alert is shown.
            if (!string.IsNullOrEmpty(str))
            {
                await UiService.OkAlert(AppResources.caution, str);
            }
        }


        private async Task CheckWeldingInProgress()
        {
            await WeldingService.CheckWeldingInprogessAsync();
        }

        /// <summary>
        /// Resets the list, paging and filter, then disables work. It also deletes the saved scan
        /// and job properties and the work-sharing data, so the next load starts from nothing.
        /// </summary>
        private async Task CleanAssetList()
        {
            ProductList.Clear();
            _pageProductList = 0;
            IsNoData = true;
            // Raises an explicit notification, because clearing in place does not go through the
            // ProductList setter.
            OnPropertyChanged(nameof(ProductList));
            ProductFilter.ProductListFilter.Clear();
            DisableWorkCommand = true;
            await UiService.DeletePropertyAsync("ScanProperty");
            await UiService.DeletePropertyAsync("SelectedJob");
            await _workSharingService.DeleteDataAfterSync();
        }

        /// <summary>
        /// Every query gets the same offset and count, page × 15 and 15. For example, page 2 passes
        /// 30 and 15. The queries are awaited one after another, and the results are then joined
        /// per scan id.
        /// </summary>
        private async Task GetPagignateProductListAsync(int userId)
        {

            IsRefreshing = true;

            // Flow sequences are read once per page, and their keys are combined into every item.
            var flowSequence = await _flowSequenceService.GetAll();
            var allProducts = (await _scanService.GetProductListAsync(
                    _pageProductList * 15, 15)).ToList();
            var scanBadgeTask = await _scanService.GetAllScanJobDataBadgeAsync(
                _pageProductList * 15, 15);
            var syncTask = await _scanService.GetAllNotsyncDataAsync(
                _pageProductList * 15, 15);
            var weldingTask = (await WeldingService.GetAllWeldingAsync(_pageProductList * 15, 15)).ToList();
            var geolocationTask = await _geoLocationService
                .GetAllGeolocationAsync(_pageProductList * 15, 15);
            
            await _qualityCheckService
                .GetAllQualities(_pageProductList * 15, 15); //this call appear useless
            
            await _settingService.GetPermissionsAsync();
            var pictureCount = await _picturesService
                .GetAllPictures(_pageProductList * 15, 15);
            var notifications = await _notificationService
                .GetAllNotifications(_pageProductList * 15, 15);
            var torques = (await _torqueService
                .GetAllTorqueStatus(_pageProductList * 15, 15)).ToList();

            // An empty page leaves the counter unchanged, so asking for the next page retries the
            // same offset.
            if (allProducts.Any())
            {
                DisableWorkCommand = false;
                // Rows are grouped by ScanId, and each group becomes one ProductItem. A group with
                // more than one row of the same GenericType makes SingleOrDefault throw
                // InvalidOperationException.
                var getReady = allProducts.ToLookup(x => x.ScanId).Select(async x =>
                {
                    // Takes the latest welding record by date for this scan. BEGIN, RESUME, PAUSE
                    // and NEXT_PASS mean InProgress, no record means None, and any other status
                    // means Done.
                    var welding = weldingTask.OrderBy(y => y.Date).LastOrDefault(y => y.ScanId == x.Key)?.Status switch
                    {
                        WeldingStatus.BEGIN => ModuleStatus.InProgress,
                        WeldingStatus.RESUME => ModuleStatus.InProgress,
                        WeldingStatus.PAUSE => ModuleStatus.InProgress,
                        WeldingStatus.NEXT_PASS => ModuleStatus.InProgress,
                        null => ModuleStatus.None,
                        _ => ModuleStatus.Done
                    };
                    // ArtRef and LastUpdate come from the group's first row. Every other field is
                    // looked up by GenericType or in the per-page results.
                    var productItem = new ProductItem
                    {
                        Id = x.Key,
                        ArtRef = x.First().ArtRef,
                        LastUpdate = x.First().LastUpdate,
                        SketchNumber = x.SingleOrDefault(y => y.Type == GenericType.SketchNumber)?.Value,
                        SketchItemNumber = x.SingleOrDefault(y => y.Type == GenericType.SketchItemNumber)?.Value,
                        JobId = Convert(x.SingleOrDefault(y => y.Type == GenericType.JobId)?.Value),
                        JobName = x.SingleOrDefault(y => y.Type == GenericType.JobName)?.Value,
                        NDT = string.IsNullOrEmpty(x.SingleOrDefault(y => y.Type == GenericType.NDT)?.Value)
                            ? ModuleStatus.None
                            : ModuleStatus.Done,
                        Torque = torques.Any(y=> y.AssetId == x.Key) ? ModuleStatus.Done : ModuleStatus.None,
                        GPS = string.IsNullOrEmpty(x.SingleOrDefault(y => y.Type == GenericType.Geolocation)?.Value) && !geolocationTask.Any(y=> y.ScanId == x.First().ScanId)
                            ? ModuleStatus.None
                            : ModuleStatus.Done,
                        Comment = notifications.Any(y=> y.ScanId == x.First().ScanId) ? ModuleStatus.Done: ModuleStatus.None,
                        JobData = scanBadgeTask.Any(y => y == x.First().ScanId) ? ModuleStatus.Done : ModuleStatus.None,
                        IsSync = syncTask.All(y => y != x.First().ScanId) && (torques.FirstOrDefault(y=> y.AssetId == x.Key) == null || torques.FirstOrDefault(y=> y.AssetId == x.Key).Synced),
                        WeldingStatus = weldingTask.Where(y => y.ScanId == x.Key).OrderByDescending(y=> y.Date).FirstOrDefault()?.Status,
                        Welding = welding,
                        Camera = await GetQualityCheckStatus(x.Key, pictureCount),
                        AllSequenceKeys = FlowKey.None
                    };
                    // OR-ing every flow key builds the combined flags. For example, sequences with
                    // keys A and B give A|B on each item.
                    foreach (var sequenceKey in flowSequence)
                    {
                        productItem.AllSequenceKeys |= sequenceKey.FlowKey;
                    }
                    return productItem;
                });
                // The Select is lazy, so each item is built and awaited here in turn. Items are
                // added in lookup order.
                foreach (var getProduct in getReady)
                {
                    ProductList.Add(await getProduct);
                }
                _pageProductList++;
            }

            //prepare for filter
            if (ProductList != null)
            {
                // The filter is pointed at the same collection instance as the list, not at a
                // copy.
                ProductFilter.ProductListFilter = ProductList;
            }
            else
            {
                ProductFilter.ProductListFilter = new CustomObservableCollections<ProductItem>();
            }

            // Set after every load, so an empty first page shows the no-data state.
            IsNoData = !ProductList.Any();
            IsRefreshing = false;
        }

        /// <summary>
        /// With no quality record, or with zero pictures for the scan, the result depends only on
        /// pictures. For example, two pictures and no quality gives PictureTaken, and a quality of
        /// OK with zero pictures gives None. Otherwise OK, NOK and NA map to their spec states, and
        /// any other status maps to PictureTaken.
        /// </summary>
        private async Task<ModuleStatus> GetQualityCheckStatus(string scanId, IEnumerable<Picture> pictureCount)
        {
            var quality = await _qualityCheckService.GetQuality(scanId);
            var picture = pictureCount?.Where(y => y.ScanId == scanId).ToList();
            if (quality == null || picture?.Count <= 0)
                return picture?.Count > 0 ? ModuleStatus.PictureTaken : ModuleStatus.None;
            var statut = quality.Status switch
            {
                QualityCheckStatus.OK => ModuleStatus.UpToSpec,
                QualityCheckStatus.NOK => ModuleStatus.NotUpToSpec,
                QualityCheckStatus.NA => ModuleStatus.NotApplicable,
                _ => ModuleStatus.PictureTaken
            };
            return statut;
        }

        private async Task LoadScanProduct(ProductItem product)
        {
            // The WP generic data of the product is parsed into old and new scan properties plus a
            // result code. Only Accept and WrongQuantity lead on to the work page.
            IsLoading = true;
            var data = await _genericDataService.GetGenericDataAsync(product.Id, GenericType.WP);

            var result = CommonService.ExtractScanInfo(data);
            switch (result.ScanResult)
            {
                case ScanResult.Accept:
                case ScanResult.WrongQuantity:

                    var offline = UiService.GetProperty<bool>("OFFLine");
                    // When there was a previous scan, its job name is saved as "LastJobName"
                    // before the new scan replaces it.
                    if (!string.IsNullOrEmpty(result.OldScanProperty?.Id))
                    {
                        var jobName =
                            await _genericDataService.GetGenericDataAsync(result.OldScanProperty.Id, GenericType.JobName);
                        await UiService.SavePropertyAsync("LastJobName", jobName);
                    }
                    // The server is asked for a newer version of the scan only when the app is
                    // online and the scan has no unsynced local data.
                    if (!await _scanService.HasUnsyncedDataAsync(result.NewScanProperty.Id) && !offline)
                    {
                        try
                        {
                            var canOverWriteI = await _scanService.CanFindUpdatedScan(result.NewScanProperty.Id);
                            if (!canOverWriteI)
                            {
                                LoggerService.TraceInfo("No new Data for scan Id {0}", result.NewScanProperty.Id);
                            }
                        }
                        catch (UnauthorizedException e)
                        {
                            LoggerService.TraceException(e);
                            if (!offline)
                            {
                                if (await UiService.YesNoAlert(AppResources.caution, AppResources.Wrong_auth))
                                {
                                    await UiService.SavePropertyAsync("OFFLine", true, false);
                                }
                                else
                                {
                                    await NavigationService.NavigateAsync<DownloadWaiterViewModel>();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any other failure is logged and does not stop the navigation to the
                            // work page.
                            LoggerService.TraceException(e);
                        }
                    }

                    // The new scan property must be saved before navigating, so the work page has
                    // a scan to use.
                    await UiService.SavePropertyAsync("ScanProperty", result.NewScanProperty, false);

                    await NavigationService.NavigateAsync<WorkViewModel>();
                    break;
                case ScanResult.RejectDifferentArtRef:
                    // This exception reaches the InvalidOperationException handler in
                    // OnProductClicked, which shows the invalid-QR alert.
                    throw new InvalidOperationException("Reject behavior is not implemented");
            }

            // For any other result code, nothing is saved and no navigation happens. The loading
            // flag is just cleared.
            IsLoading = false;
        }

        /// <summary>
        /// Without the ABD permission only an alert is shown. With it, the app goes through the
        /// sync page, passing the list and the ABD view model type to open afterwards.
        /// </summary>
        private async void GoToABDCommandHandler()
        {
            if (!AcceptGoToABD)
            {
                await UiService.OkAlert(AppResources.caution, AppResources.disabled_feature);
                return;
            }

            var parameters = new NavigationParameters
            {
                ["PRODUCTS"] = ProductList,
                ["NAVIGATE_TO_MODEL_AFTER"] = typeof(ABDViewModel)
            };
            await NavigationService.NavigateAsync<SyncViewModel>(parameters);
        }

        /// <summary>
        /// Navigates to the work-sharing filter page without parameters.
        /// </summary>
        private Task FilterAssetsCommandCommandHandler()
        {
            return NavigationService.NavigateAsync<WorksharingFilterAssetViewModel>();
        }

        private async Task ClearListCommandHandler()
        {
            // The list is wiped only after the user confirms.
            if (await UiService.YesNoAlert(AppResources.caution, AppResources.are_you_sure_change_company))
                await CleanAssetList();
        }

        /// <summary>
        /// Overrides a base-class hook and returns false for this view model.
        /// </summary>
        protected override bool CanSyncNavigated()
        {
            return false;
        }

        /// <summary>
        /// Runs the same parameter handling as a navigation. Null parameters are ignored.
        /// </summary>
        public async Task DefaultNavigationDone(NavigationParameters parameters)
        {
            if (parameters == null) return;
            await ProcessParameters(parameters);
        }


        /// <summary>
        /// A null value gives null, and "42" gives 42. Int32.Parse throws FormatException for
        /// non-numeric text and OverflowException for values outside the int range.
        /// </summary>
        private int? Convert(string value)
        {
            if (value == null) return null;
            return Int32.Parse(value);
        }
    }
}
