/*
 * Drives a list screen of ABD records: each time the screen is shown it migrates legacy data from
 * a folder, saves any records handed over in "AddAbdItems", optionally posts a sketch from
 * "AbdOutput", and reloads everything from the service, newest first. The _abds dictionary ties
 * each stored Data record to the ABDItem row built for it, so row taps routed through OnABDClick
 * can recover the record for navigation or deletion. The IsRefreshing, IsNoData and
 * IsAccessGranted flags feed the computed DisplayNoData and RefreshingNoDataOrNoAccess properties.
 * A collection-changed handler, attached in OnNavigatingTo and detached in OnNavigatedFrom, keeps
 * IsNoData and HasData in step with the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Extensions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using BRIRETO.TT.ABD.Common.DTO.Data;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Extensions;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.UserControl;
using TraceApp.Utils;
using Xamarin.Forms;

using Xamarin.Essentials;
using TraceApp.DtoConverters;
using TraceApp.Resx;


namespace TraceApp.ViewModels
{
    public class ABDViewModel : ViewModelWithFooter
    {
        private Command _goToNewAbd;
        /// <summary>
        /// Only a different command instance raises a change notification; the setter is private,
        /// so the constructor is the only place that assigns it.
        /// </summary>
        public Command GoToNewABDCommand
        {
            get => _goToNewAbd;
            private set {
                if (Equals(_goToNewAbd, value)) {
                    return;
                }

                _goToNewAbd = value;
                OnPropertyChanged(nameof(GoToNewABDCommand));
            }
        }

        private ICommand _syncAbdCommand;
        public ICommand SyncABDCommand 
        {
            get => _syncAbdCommand;
            private set {
                if (Equals(_syncAbdCommand, value)) {
                    return;
                }

                _syncAbdCommand = value;
                OnPropertyChanged(nameof(SyncABDCommand));
            }
        }

        public ICommand DeleteAllCommand { get; }
        
        private CustomObservableCollections<ABDItem> _abdItemList;
        public CustomObservableCollections<ABDItem> ABDItemList
        {
            get => _abdItemList;
            private set {
                if (Equals(ABDItemList, value)) {
                    return;
                }

                _abdItemList = value;
                OnPropertyChanged(nameof(ABDItemList));
            }
        }
        
        private bool _isRefreshing;
        /// <summary>
        /// DisplayNoData and RefreshingNoDataOrNoAccess have no backing fields, so every flag they
        /// read must raise their notifications itself; IsNoData and IsAccessGranted do the same.
        /// </summary>
        public bool IsRefreshing {
            get => _isRefreshing;
            set {
                if (_isRefreshing == value) return;
                _isRefreshing   = value;
                OnPropertyChanged(nameof(DisplayNoData));
                OnPropertyChanged(nameof(RefreshingNoDataOrNoAccess));
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        private bool _isNoData;

        public bool IsNoData {
            get => _isNoData;
            set {
                if (_isNoData == value) return;
                _isNoData   = value;
                OnPropertyChanged(nameof(DisplayNoData));
                OnPropertyChanged(nameof(RefreshingNoDataOrNoAccess));
                OnPropertyChanged(nameof(IsNoData));
            }
        }

        /// <summary>
        /// Shows the empty-list message only after loading has finished with access granted: after
        /// an UnauthorizedAccessException, IsAccessGranted is false, so this is false while
        /// RefreshingNoDataOrNoAccess is true.
        /// </summary>
        public bool DisplayNoData => IsNoData && !IsRefreshing && IsAccessGranted;

        private bool _hasData;

        /// <summary>
        /// Set only by the collection-changed handler, always as the inverse of IsNoData.
        /// </summary>
        public bool HasData {
            get => _hasData;
            set {
                if (_hasData == value) {
                    return;
                }

                _hasData = value;
                OnPropertyChanged(nameof(HasData));
            }
        }

        private bool _isAccessGranted;
        public bool IsAccessGranted {
            get => _isAccessGranted;
            set {
                if (_isAccessGranted == value) return;
                _isAccessGranted   = value;
                OnPropertyChanged(nameof(DisplayNoData));
                OnPropertyChanged(nameof(RefreshingNoDataOrNoAccess));
                OnPropertyChanged(nameof(IsAccessGranted));
            }
        }

        private ICommand _retrieveAbdCommand;
        public ICommand RetrieveAbdCommand {
            get => _retrieveAbdCommand;
            set {
                if (Equals(_retrieveAbdCommand, value)) {
                    return;
                }

                _retrieveAbdCommand = value;
                OnPropertyChanged(nameof(RetrieveAbdCommand));
            }
        }

        public bool RefreshingNoDataOrNoAccess => IsRefreshing || IsNoData || !IsAccessGranted;

        /// <summary>
        /// Single-slot semaphore; both delete handlers perform their list changes through it.
        /// </summary>
        private readonly SemaphoreSlim _listLock = new SemaphoreSlim(1, 1); 
        private readonly IABDService _abdService;
        private readonly IABDAppLinkService _abdAppLinkService;
        private readonly IMessageService _messageService;
        /// <summary>
        /// Keyed by record, but the click handlers search it by row value with ==, a linear scan;
        /// when no row matches, FirstOrDefault yields a default pair whose Key is the default for
        /// Data.
        /// </summary>
        private readonly Dictionary<Data, ABDItem> _abds = new Dictionary<Data, ABDItem>();
        /// <summary>
        /// Backs IsRefreshingList, the pull-to-refresh indicator; only RefreshAbdList resets it.
        /// </summary>
        private bool _isRefreshingList;
        private ICommand _refreshCommand;

        public ABDViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
            IWeldingService weldingService, IProductService productService,
            ICommonService commonService, ISettingService settingService, IABDService abdService,
            IABDAppLinkService abdAppLinkService, IMessageService messageService)
            : base(uiService, navigationService, loggerService, weldingService,
                productService, commonService, settingService)
        {
            _abdService = abdService ?? throw new ArgumentNullException(nameof(abdService));
            _abdAppLinkService = abdAppLinkService ?? throw new ArgumentNullException(nameof(abdAppLinkService));
            _messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));

            // The can-execute check reads IsAccessGranted; the OnPropertyChanged override
            // re-evaluates it whenever that flag changes.
            GoToNewABDCommand = new Command(async () => await GoToNewABDCommandHandler(), CanGoToNewABDCommand);
            DeleteAllCommand = new Command(DeleteAllClicked);
            // The can-execute delegate always returns false, so controls bound to this command
            // stay disabled.
            SyncABDCommand = new Command(SyncABDCommandHandler, () => false);
            RetrieveAbdCommand = new Command(ObtainAbd);
            RefreshCommand = new Command(RefreshAbdList);

            ABDItemList = new CustomObservableCollections<ABDItem>();
            // Both start true, so the empty-list message stays hidden until the first load
            // finishes. They must be set after GoToNewABDCommand exists, because setting
            // IsAccessGranted makes the override call ChangeCanExecute on it.
            IsRefreshing = true;
            IsAccessGranted = true;
        }

        public override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(IsAccessGranted)) {
                GoToNewABDCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Being async void, nothing can observe its exceptions, so they are logged here; the
        /// finally block stops the pull-to-refresh indicator even when SyncAll or the reload fails.
        /// </summary>
        private async void RefreshAbdList() {
            try {
                await _abdService.SyncAll();
                await InitMainList();
            }
            catch (Exception ex) { 
                LoggerService.TraceException(ex);
            }
            finally {
                IsRefreshingList = false;
            }

        }

        /// <summary>
        /// The command parameter is ignored and the navigation is not awaited.
        /// </summary>
        private void ObtainAbd(object obj)
        {
            NavigationService.NavigateAsync<ABDSearchViewModel>();
        }

        private void ABDItemListOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
#pragma warning disable 4014
            MainThread.InvokeOnMainThreadAsync(() => { 
                IsNoData = !ABDItemList.Any();
                HasData = !IsNoData;
            });
#pragma warning restore 4014
        }

        /// <summary>
        /// OnNavigatingTo attaches the handler on every visit, so detaching it here keeps repeat
        /// visits from stacking handlers.
        /// </summary>
        public override Task OnNavigatedFrom(NavigationParameters parameters) {
            if (ABDItemList != null) {
                ABDItemList.CollectionChanged -= ABDItemListOnCollectionChanged;
            }

            return base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Order matters: trim history, attach the list handler, migrate legacy data, save
        /// handed-over records, then post a sketch and reload. The reload happens only on a new
        /// navigation or when records were added, so returning by back navigation keeps the current
        /// list. Exceptions are not caught, but IsRefreshing is still cleared.
        /// </summary>
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            try {
                _navigationService.RemoveViewModelHistory(typeof(DownloadWaiterViewModel),
                    typeof(NewABDViewModel), typeof(ABDViewModel));

                IsRefreshing = true;
                // Attached before any loading so the Clear and Add calls in InitAbds update
                // IsNoData and HasData.
                ABDItemList.CollectionChanged += ABDItemListOnCollectionChanged;
                // Runs before SaveSelectedAbds and InitMainList, so migrated records are already
                // in the service when the list is read.
                await AdjustLegacyAbd();

                if (parameters.TryGetValueAs("AddAbdItems", out Dictionary<Data, ABDItem> abdToAdd)) {
                    await SaveSelectedAbds(abdToAdd);
                }

                if (parameters.NavigationMode == NavigationMode.New || parameters.ContainsKey("AddAbdItems")) {
                    if (parameters.ContainsKey("AbdOutput")) {
                        if (parameters?["AbdOutput"] is Data abd) {
                            await SendSketchesToServer(abd);
                        }
                    }

                    await InitMainList();
                }
            }
            finally {
                IsRefreshing = false;
            }
        }

        private async Task InitMainList() {
            await InitAbds();
        }

        /// <summary>
        /// On success a short toast confirms the upload; any failure shows the generic caution
        /// alert instead.
        /// </summary>
        private async Task SendSketchesToServer(Data abd) {
            try {

                await _abdService.PostABDSketchToServer(abd);
                _messageService.ShortAlert(AppResources.abddrawing_sent_to_server);

            }
            catch {
                await UiService.OkAlert(AppResources.caution, AppResources.error);
                
            }
        }

        /// <summary>
        /// Failures are only logged, so a failed migration never stops the screen from loading.
        /// </summary>
        private async Task AdjustLegacyAbd() {
            try {
                string folder = await _abdAppLinkService.GetFolderForABDDrawing();
                await _abdService.MigrateOldAbdToDataBase(folder);
            }
            catch (Exception ex) { 
                LoggerService.TraceException(ex);
            }

        }

        /// <summary>
        /// Ids are repaired before saving so every stored record carries a DataId. The rows are
        /// cached in _abds only after SaveAllABD succeeds; if it throws, the exception is logged
        /// and nothing is cached.
        /// </summary>
        private async Task SaveSelectedAbds(Dictionary<Data, ABDItem> abds) {
            try {
                AdjustCorruptedData(abds);
                var keys = abds.Keys.ToList();
                await _abdService.SaveAllABD(keys);
                foreach (var abd in abds) {
                    _abds[abd.Key] = abd.Value;
                }
            }
            catch (Exception ex) {
                LoggerService.TraceException(ex);
                
            }
        }

        /// <summary>
        /// Changes the Data keys in place: a record whose DataId is null or empty gets a fresh GUID
        /// string, and records that already have one keep it.
        /// </summary>
        private static void AdjustCorruptedData(Dictionary<Data, ABDItem> abds) {
            foreach (var item in abds) {
                if (string.IsNullOrEmpty(item.Key.DataId)) {
                    item.Key.DataId = Guid.NewGuid().ToString();
                }
            }
        }

        private async Task GoToNewABDCommandHandler()
        {
            await NavigationService.NavigateAsync<NewABDViewModel>();
        }

        private bool CanGoToNewABDCommand()
        {
            return IsAccessGranted;
        }

        private void SyncABDCommandHandler()
        {
        }

        /// <summary>
        /// Replaces the whole list: records are sorted by Measurements.LastUpdateTime descending,
        /// and each gets a new row wired to OnABDClick and overwrites its _abds entry. If GetAllABD
        /// throws, Clear is never reached and the old rows stay. A failure partway through adding
        /// leaves a partial list, and IsNoData reflects whatever remains.
        /// </summary>
        private async Task InitAbds()
        {
            try
            {
                var allAbds = (await _abdService.GetAllABD()).OrderByDescending(x => x.Measurements.LastUpdateTime);

                ABDItemList.Clear();
                foreach (var item in allAbds) {
                    var abd = AbdItemConverter.ConvertModelToABDItem(item, OnABDClick);
                    _abds[item] = abd;
                    ABDItemList.Add(abd);
                }

                IsAccessGranted = true;
            }
            catch (UnauthorizedAccessException ex) {
                // Marking no data as false leaves the no-access state as the only message shown.
                IsAccessGranted = false;
                IsNoData = false;
                LoggerService.TraceException(ex);
            }
            catch (Exception ex)
            {
                IsNoData = !ABDItemList.Any();
                LoggerService.TraceException(ex);
                await UiService.OkAlert(AppResources.caution, AppResources.error);
            }
            finally {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Passed to the converter as each row's callback; click types not listed here are ignored.
        /// </summary>
        private async void OnABDClick(ABDItemClickType clickType, ABDItem abdItem, object sender)
        {
            switch (clickType) {
                case ABDItemClickType.SingleTap:
                    OnItemTapped(abdItem, sender);
                    break;
                case ABDItemClickType.Assets:
                    OnAssetTapped(abdItem, sender);
                    break;
                case ABDItemClickType.Sketch:
                    OnSketchTapped(abdItem, sender);
                    break;
                case ABDItemClickType.Documents:
                    DocumentClicked(abdItem, sender);
                    break;
                case ABDItemClickType.Map:
                    MapClicked(abdItem, sender);
                    break;
                case ABDItemClickType.Delete:
                    ConfirmDeleteAbd(abdItem, sender);
                    break;
            }
        }

        private async void ConfirmDeleteAbd(ABDItem abdItem, object sender) {
            DeleteAbd(abdItem);
        }

        private async void MapClicked(ABDItem abdItem, object sender) {
            // Requests location permission only when it is not already granted; a refusal shows an
            // alert and stops before navigating.
            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted) {
                if (await Permissions.RequestAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted) {
                    UiService.OkAlert(AppResources.error, AppResources.gps_permission_denied);
                    return;
                }
            }

            var abd = _abds.FirstOrDefault(x => x.Value == abdItem).Key;
            NavigationService.NavigateAsync<AssetMapViewModel>(new NavigationParameters { { "Data", abd } });
        }

        /// <summary>
        /// Unlike the other handlers, this passes the row itself under "AbdItem", the key that
        /// AssetDocViewModel reads to pick its scan id.
        /// </summary>
        private void DocumentClicked(ABDItem abdItem, object sender) {
            NavigationService.NavigateAsync<AssetDocViewModel>(new NavigationParameters { { "AbdItem", abdItem } });
        }

        private async void OnSketchTapped(ABDItem abdItem, object arg2) {
            var currentAbd = _abds.FirstOrDefault(x => x.Value == abdItem).Key;
            await NavigationService.NavigateAsync<ABDSketchViewModel>(new NavigationParameters{{"Data", currentAbd}});
        }

        private async void OnAssetTapped(ABDItem abdItem, object o)
        {
            var currentAbd = _abds.FirstOrDefault(x => x.Value == abdItem).Key;
            await NavigationService.NavigateAsync<ABDItemListViewModel>(new NavigationParameters{{"Data", currentAbd}});
        }

        /// <summary>
        /// Toggles the row's swipe view and records the new state in SwipeViewIsOpened; senders
        /// that are not a SwipeView are ignored.
        /// </summary>
        private void OnItemTapped(ABDItem abdItem, object o)
        {
            if (o is SwipeView swipeView) {
                if (abdItem.SwipeViewIsOpened) {
                    swipeView.Close();
                }
                else {
                    swipeView.Open(OpenSwipeItem.RightItems);
                }

                abdItem.SwipeViewIsOpened = !abdItem.SwipeViewIsOpened;
            }
        }

        /// <summary>
        /// The service delete runs before the list is cleared, so a failure leaves the rows visible
        /// and shows the exception message.
        /// </summary>
        private async void DeleteAllClicked(object obj)
        {
            if (await UiService.YesNoAlert(AppResources.caution, AppResources.are_you_sure)) {
                try {
                    await _abdService.DeleteAll();
                    await _listLock.Do(() => ABDItemList.Clear());
                }
                catch (Exception ex) {
                    LoggerService.TraceException(ex);
                    _messageService.LongAlert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes the record in the service before removing its row;
        /// if the delete throws, the row stays and the error is only logged.
        /// </summary>
        private async void DeleteAbd(ABDItem abdItem)
        {
            try {
                if (await UiService.YesNoAlert(AppResources.caution, AppResources.are_you_sure)) {
                    var abd = _abds.FirstOrDefault(x => x.Value == abdItem).Key;
                    await _abdService.Delete(abd);
                    await _listLock.Do(() => ABDItemList.Remove(abdItem));
                }
            }
            catch (Exception ex) {
                LoggerService.TraceException(ex);
            }
        }

        /// <summary>
        /// Bound to the pull-to-refresh control, which sets it to true; RefreshAbdList sets it back
        /// to false.
        /// </summary>
        public bool IsRefreshingList
        {
            get => _isRefreshingList;
            set
            {
                if (_isRefreshingList == value) {
                    return;
                }

                _isRefreshingList = value;
                OnPropertyChanged(nameof(IsRefreshingList));
            }
        }

        public ICommand RefreshCommand
        {
            get => _refreshCommand;
            set {
                if (Equals(_refreshCommand, value)) {
                    return;
                }

                _refreshCommand = value;
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }
    }
}
