/*
 * Shows the work-sharing assets returned by a filter search so the user can pick some and fetch
 * their details. On a new navigation, the first page and the filter parameters arrive as
 * navigation parameters. Later pages are requested by reusing the same AssetFilterParameters
 * object with its PageNumber set to _nextPage. SetupPaginationParam updates _nextPage from each
 * response and sets HasLoadMore from it. Every page is converted to selection items, leaving out
 * assets already in ProductFilter.ProductListFilter. Tapping an item toggles it and adjusts
 * TotalAssetSelected, and NextCommand sends the selected ids to FetchDetailedAssets and then opens
 * the welcome page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.RestModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.StatiClass;
using TraceApp.UserControl;
using TraceApp.Utils;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    public class WorksharingAssetSelectionViewModel : ProductItemViewModel
    {
        protected readonly IWorksharingService _workSharingService;
        protected readonly IMessageService _messageService;

        private Command _goBackCommand;
        public Command GoBackCommand
        {
            get { return _goBackCommand; }
            private set
            {
                if (Equals(_goBackCommand, value)) return;
                _goBackCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _nextCommand;
        public Command NextCommand
        {
            get { return _nextCommand; }
            private set
            {
                if (Equals(_nextCommand, value)) return;
                _nextCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _loadMoreCommand;
        public Command LoadMoreCommand
        {
            get { return _loadMoreCommand; }
            private set
            {
                if (Equals(_loadMoreCommand, value)) return;
                _loadMoreCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Pages are only ever appended through AddRange, and the selection state lives on each
        /// item rather than in this collection.
        /// </summary>
        private CustomObservableCollections<WorksharingAssetSelectionItem> _assetList;
        public CustomObservableCollections<WorksharingAssetSelectionItem> AssetList
        {
            get { return _assetList; }
            set
            {
                if (Equals(AssetList, value)) return;
                _assetList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shown to the user as the server's total minus the products already in
        /// ProductFilter.ProductListFilter, when that list is smaller than the total.
        /// </summary>
        private int _totalAssetCount;
        public int TotalAssetCount
        {
            get { return _totalAssetCount; }
            set
            {
                if (_totalAssetCount == value)
                    return;
                _totalAssetCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept in step with item toggles by UpdateSelectedCount rather than recounted from
        /// AssetList; NextCommandHandler does not proceed while it is 0.
        /// </summary>
        private int _totalAssetSelected;
        public int TotalAssetSelected
        {
            get { return _totalAssetSelected; }
            set
            {
                if (_totalAssetSelected == value)
                    return;
                _totalAssetSelected = value;
                OnPropertyChanged();
            }
        }

        private bool _hasLoadMore;
        public bool HasLoadMore
        {
            get { return _hasLoadMore; }
            set
            {
                if (_hasLoadMore == value)
                    return;
                _hasLoadMore = value;
                OnPropertyChanged();
            }
        }

        private string _loadingString;
        public string LoadingString
        {
            get { return _loadingString; }
            set
            {
                if (string.Equals(_loadingString, value, StringComparison.Ordinal))
                    return;
                _loadingString = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// The filter received at navigation; its PageNumber is changed before each later page
        /// request.
        /// </summary>
        private AssetFilterParameters _filterParams;
        /// <summary>
        /// Null when the last response reported no further page; only SetupPaginationParam writes
        /// it after construction.
        /// </summary>
        private int? _nextPage;

        /// <summary>
        /// Null work-sharing or message services throw immediately. Until the first page is
        /// processed, _nextPage is null and HasLoadMore is false.
        /// </summary>
        public WorksharingAssetSelectionViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService, IWorksharingService workSharingService, IMessageService messageService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            if (workSharingService == null)
                throw new ArgumentNullException(nameof(workSharingService));

            if (messageService == null)
                throw new ArgumentNullException(nameof(messageService));

            _workSharingService = workSharingService;
            _messageService = messageService;

            GoBackCommand = new Command(async () => await GoBackCommandHandler());
            NextCommand = new Command(async () => await NextCommandHandler());
            LoadMoreCommand = new Command(async () => await LoadMoreCommandHandler());
            _nextPage = null;
            AssetList = new CustomObservableCollections<WorksharingAssetSelectionItem>();
            TotalAssetSelected = 0;
            HasLoadMore = false;            
        }

        /// <summary>
        /// Called when a Product is clicked on the list
        /// </summary>
        /// <param name="obj"></param>
        protected override void OnProductClicked(IProductItem obj)
        {
            // Items of any other type are ignored, so only selection items change the count.
            var item = obj as WorksharingAssetSelectionItem;

            if (item != null)
            {
                // The item is toggled first and its new state is passed on: becoming selected adds
                // 1 and becoming unselected subtracts 1. Example: with 2 selected, deselecting one
                // leaves 1.
                item.IsSelected = !item.IsSelected;
                UpdateSelectedCount(item.IsSelected);
            }
        }

        public void UpdateSelectedCount(bool increment)
        {
            TotalAssetSelected += increment ? 1 : -1;
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            // The handler is detached while the list is being filled so that changes made during
            // loading do not reach it; it is attached again at the end of this method.
            PropertyChanged -= WorksharingFilterAssetViewModel_PropertyChanged;
            LoadingString = AppResources.worksharing_filter_gatheringData;
            IsLoading = true;
            // The incoming data is read only on a new navigation; any other navigation mode keeps
            // the list already built.
            if (parameters?.NavigationMode == NavigationMode.New)
            {
                var dto = parameters["AssetsData"] as AssetFilterResponseData;
                _filterParams = parameters["FilterInfo"] as AssetFilterParameters;

                // Missing data shows an error and navigates back, but the method still runs to its
                // end, clearing IsLoading and reattaching the handler.
                if (dto == null || _filterParams == null)
                {
                    await UiService.OkAlert(AppResources.error, AppResources.worksharing_filter_errorFetchingData);
                    await NavigationService.GoBackAsync();
                }
                else
                {
                    SetupPaginationParam(dto.Pagination);
                    AssetList.AddRange(FillModelFromDTO(dto));

                    if (ProductFilter.ProductListFilter != null)
                    {
                        // Example: 50 total assets and 8 known products give 42. If the known
                        // products number 50 or more, the raw total is kept.
                        if (ProductFilter.ProductListFilter.Count < dto.Pagination.TotalAssets)
                        {
                            TotalAssetCount = dto.Pagination.TotalAssets - ProductFilter.ProductListFilter.Count();
                        }
                        else
                        {
                            TotalAssetCount = dto.Pagination.TotalAssets;
                        }

                        if(_nextPage == null)
                        {
                            HasLoadMore = false;
                        }
                        else
                        {
                            HasLoadMore = true;
                        }

                        //if we have more products to load and the list is empty we need to load more products here
                        if (_nextPage != null && AssetList.Count == 0)
                        {
                            // A failing request ends the loop, is logged and shows an error alert.
                            // Items fetched before the failure stay in the list, and the finally
                            // block clears IsLoading.
                            try
                            {
                                // Requests keep coming while every asset fetched so far has been
                                // filtered out. The loop ends as soon as a page yields an item or
                                // the server reports no next page, so the user does not face an
                                // empty list while later pages may still hold selectable assets.
                                while (_nextPage != null && AssetList.Count == 0)
                                {
                                    LoadingString = AppResources.worksharing_filter_loadingMore;
                                    IsLoading = true;

                                    // Setting the shared filter's PageNumber makes the request ask
                                    // for the page that the previous response pointed to.
                                    _filterParams.PageNumber = _nextPage.Value;

                                    var responseDTO = await _workSharingService.FetchAssets(_filterParams);
                                    AssetList.AddRange(FillModelFromDTO(responseDTO));

                                    SetupPaginationParam(responseDTO.Pagination);
                                }
                            }
                            catch (Exception e)
                            {
                                LoggerService.TraceException(e);
                                await UiService.OkAlert(AppResources.error, AppResources.worksharing_filter_errorFetchingData);
                            }
                            finally
                            {
                                IsLoading = false;
                            }
                        }
                    }
                    else
                    {
                        TotalAssetCount = dto.Pagination.TotalAssets;
                    }

                    // Example: 15 total assets and no next page give HasLoadMore false; when a
                    // next page exists, the value set from pagination stays.
                    if(TotalAssetCount <= 20 && _nextPage == null)
                    {
                        HasLoadMore = false;
                    }
                }
            }
            IsLoading = false;
            PropertyChanged += WorksharingFilterAssetViewModel_PropertyChanged;
        }

        public override async Task OnNavigatedTo(NavigationParameters parameters)
        {
            await base.OnNavigatedTo(parameters);
            PropertyChanged += WorksharingFilterAssetViewModel_PropertyChanged;
        }

        public override Task OnNavigatedFrom(NavigationParameters parameters)
        {
            return base.OnNavigatedFrom(parameters);
        }

        private async Task GoBackCommandHandler()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Does nothing when no next page is known, and the finally block still clears IsLoading.
        /// On success, the remaining items of the new page are appended and _nextPage moves on. On
        /// failure, the exception is logged and an error alert is shown, and _nextPage is left
        /// unchanged so that a retry asks for the same page.
        /// </summary>
        private async Task LoadMoreCommandHandler()
        {
            try
            {
                if (!_nextPage.HasValue)
                    return;

                LoadingString = AppResources.worksharing_filter_loadingMore;
                IsLoading = true;

                _filterParams.PageNumber = _nextPage.Value;

                var responseDTO = await _workSharingService.FetchAssets(_filterParams);
                AssetList.AddRange(FillModelFromDTO(responseDTO));

                SetupPaginationParam(responseDTO.Pagination);
            }
            catch (Exception e)
            {
                LoggerService.TraceException(e);
                await UiService.OkAlert(AppResources.error, AppResources.worksharing_filter_errorFetchingData);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Requires at least one selection, showing a short alert otherwise. Ids come from the
        /// AssetList items with IsSelected set, so only pages already loaded can contribute. The
        /// welcome page opens only after FetchDetailedAssets completes without throwing.
        /// </summary>
        private async Task NextCommandHandler()
        {
            try {
                if(TotalAssetSelected == 0)
                {
                    _messageService.ShortAlert(AppResources.worksharing_filter_selectAtLeast);
                    return;
                }

                LoadingString = AppResources.worksharing_filter_gatheringData;
                IsLoading = true;


                var parameter = new FetchDetailedAssetParameter {
                    Ids = AssetList.Where(x => x.IsSelected == true).Select(x => x.Id).ToList(),
                    FetchFull = true
                };


                await _workSharingService.FetchDetailedAssets(parameter);

                await NavigationService.NavigateAsync<WelcomeViewModel>();

            }
            catch (Exception e)
            {
                LoggerService.TraceException(e);
                await UiService.OkAlert(AppResources.error, AppResources.worksharing_filter_errorFetchingData);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void WorksharingFilterAssetViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        private ObservableCollection<WorksharingAssetSelectionItem> FillModelFromDTO(AssetFilterResponseData assetList)
        {
            var ret = assetList.Assets.Select(x => new WorksharingAssetSelectionItem {
                Id = x.Id,
                ArtRef = x.ArtRef,
                JobName = x.JobName,
                JobId = x.JobId,
                Notification = x.Notification,
                GPS = x.GPS ? ModuleStatus.Done : ModuleStatus.Todo,
                LastUpdate = x.LastUpdated,
                NDT = x.NDT ? ModuleStatus.Done : ModuleStatus.Todo,
                WeldingStatus = (WeldingStatus?) x.WeldingCode,
                QualityCheck = x.QualityCheck,
                ScanData = x.ScanData,
                JobData =  ( x.JobId != null || !string.IsNullOrEmpty(x.SketchNumber) ) ? ModuleStatus.Done : ModuleStatus.Todo,
                SketchNumber = x.SketchNumber,
                SketchItemNumber = x.SketchItemNumber,
                Torque = x.Has_Torque ? ModuleStatus.Done : ModuleStatus.Todo,
                IsSelected = false
            }).ToList();

            // Drops assets whose Id matches an entry of ProductFilter.ProductListFilter, and
            // removes nothing when that list is null; this filtering is why a fetched page can add
            // no items.
            ret.RemoveAll(a => ProductFilter.ProductListFilter != null && ProductFilter.ProductListFilter.Any(p => p.Id == a.Id));

            return new ObservableCollection<WorksharingAssetSelectionItem>(ret);
        }

        /// <summary>
        /// Called after each page is added; a null NextPage marks the last page and turns
        /// HasLoadMore off.
        /// </summary>
        private void SetupPaginationParam(AssetFilterPagination pagination)
        {
            _nextPage = pagination.NextPage;
            HasLoadMore = _nextPage != null ? true : false;
        }
    }
}
