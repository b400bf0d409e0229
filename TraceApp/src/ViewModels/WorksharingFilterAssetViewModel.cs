/*
 * Drives a filter screen for worksharing assets. On a new navigation it loads installers,
 * construction sites and jobs from the worksharing service and fills the picker collections, each
 * with a blank entry whose Id is null. It also keeps copies of the full lists so they can be
 * restored. Choosing a site narrows the jobs, choosing a job narrows the sites, and choosing the
 * blank entry in both brings the full lists back. The Next command checks the dates, turns the
 * entered values into AssetFilterParameters and fetches matching assets, then drops any already in
 * ProductFilter.ProductListFilter. Unless the count is zero or too large, it passes the result and
 * the criteria on to WorksharingAssetSelectionViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.RestModel;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.StatiClass;
using TraceApp.Utils;

namespace TraceApp.ViewModels
{
    public class WorksharingFilterAssetViewModel : ViewModelWithFooter
    {

        #region Variables
        /// <summary>
        /// Upper bound on the server's reported total. A TotalAssets of 200 or more stops
        /// navigation with an alert, so 199 is the largest count that goes on.
        /// </summary>
        private const int MAX_ASSET_RETURNED = 200;
        /// <summary>
        /// Sent as PerPageItems together with PageNumber 1, so each request asks only for the first
        /// page of 20 assets.
        /// </summary>
        private const int ASSET_RETURNED_PER_PAGE = 20;

        protected IWorksharingService _workSharingService;
        protected IMessageService _messageService;

        /// <summary>
        /// Every property setter in this class returns early when the new value equals the old one,
        /// so PropertyChanged is raised only for real changes. Commands and collections compare by
        /// object.Equals, strings compare ordinally, and nullable values use ==.
        /// </summary>
        Command goBackCommand;
        public Command GoBackCommand
        {
            get { return goBackCommand; }
            private set
            {
                if (object.Equals(goBackCommand, value))
                    return;

                goBackCommand = value;
                OnPropertyChanged("GoBackCommand");
            }
        }

        Command nextCommand;
        public Command NextCommand
        {
            get { return nextCommand; }
            private set
            {
                if (object.Equals(nextCommand, value))
                    return;

                nextCommand = value;
                OnPropertyChanged("NextCommand");
            }
        }

        Command clearCommand;
        public Command ClearCommand
        {
            get { return clearCommand; }
            private set
            {
                if (object.Equals(clearCommand, value))
                    return;

                clearCommand = value;
                OnPropertyChanged("ClearCommand");
            }
        }

        ObservableRangeCollection<BasicIdNameItem> firstInstallers = new ObservableRangeCollection<BasicIdNameItem>();
        public ObservableRangeCollection<BasicIdNameItem> FirstInstallers
        {
            get { return firstInstallers; }
            set
            {
                if (object.Equals(FirstInstallers, value))
                    return;

                firstInstallers = value;
                OnPropertyChanged("FirstInstallers");
            }
        }

        BasicIdNameItem selectedFirstInstaller;
        public BasicIdNameItem SelectedFirstInstaller
        {
            get { return selectedFirstInstaller; }
            set
            {
                if (object.Equals(selectedFirstInstaller, value))
                    return;

                selectedFirstInstaller = value;
                OnPropertyChanged("SelectedFirstInstaller");
            }
        }

        JobDataFilteringItem selectedJob;
        public JobDataFilteringItem SelectedJob
        {
            get { return selectedJob; }
            set
            {
                if (object.Equals(selectedJob, value))
                    return;

                selectedJob = value;
                OnPropertyChanged("SelectedJob");
            }
        }


        ObservableRangeCollection<JobDataFilteringItem> jobs = new ObservableRangeCollection<JobDataFilteringItem>();
        public ObservableRangeCollection<JobDataFilteringItem> Jobs
        {
            get { return jobs; }
            set
            {
                if (object.Equals(Jobs, value))
                    return;

                jobs = value;
                OnPropertyChanged("Jobs");
            }
        }

        /// <summary>
        /// Holds a separate copy of the full job list made in FillModelsFromDTO, so Jobs.Clear
        /// and AddRange in FilterJobByConstructionSite leave it intact; restoring copies it back.
        /// </summary>
        ObservableRangeCollection<JobDataFilteringItem> jobsTemp = new ObservableRangeCollection<JobDataFilteringItem>();
        public ObservableRangeCollection<JobDataFilteringItem> JobsTemp
        {
            get { return jobsTemp; }
            set
            {
                if (object.Equals(JobsTemp, value))
                    return;

                jobsTemp = value;
                OnPropertyChanged("JobsTemp");
            }
        }

        BasicIdNameItem selectedConstructionSite;
        public BasicIdNameItem SelectedConstructionSite
        {
            get { return selectedConstructionSite; }
            set
            {
                if (object.Equals(selectedConstructionSite, value))
                    return;

                selectedConstructionSite = value;
                OnPropertyChanged("SelectedConstructionSite");
            }
        }

        /// <summary>
        /// Yields the text "Name" for use as a display member path. Using nameof keeps it in step
        /// if BasicIdNameItem.Name is renamed.
        /// </summary>
        public String BasicIdNameItemDisplayMember => nameof(BasicIdNameItem.Name);

        ObservableRangeCollection<BasicIdNameItem> constructionSites = new ObservableRangeCollection<BasicIdNameItem>();
        public ObservableRangeCollection<BasicIdNameItem> ConstructionSites
        {
            get { return constructionSites; }
            set
            {
                if (object.Equals(ConstructionSites, value))
                    return;

                constructionSites = value;
                OnPropertyChanged("ConstructionSites");
            }
        }

        /// <summary>
        /// Holds a separate copy of the full site list made in FillModelsFromDTO, so clearing
        /// ConstructionSites leaves this collection intact.
        /// </summary>
        ObservableRangeCollection<BasicIdNameItem> constructionSitesTemp = new ObservableRangeCollection<BasicIdNameItem>();
        public ObservableRangeCollection<BasicIdNameItem> ConstructionSitesTemp
        {
            get { return constructionSitesTemp; }
            set
            {
                if (object.Equals(ConstructionSitesTemp, value))
                    return;

                constructionSitesTemp = value;
                OnPropertyChanged("ConstructionSitesTemp");
            }
        }

        DateTime? dateFrom;
        public DateTime? DateFrom
        {
            get { return dateFrom; }
            set
            {
                if (DateFrom == value)
                    return;

                dateFrom = value;
                OnPropertyChanged("DateFrom");
            }
        }

        DateTime? dateTo;
        public DateTime? DateTo
        {
            get { return dateTo; }
            set
            {
                if (DateTo == value)
                    return;

                dateTo = value;
                OnPropertyChanged("DateTo");
            }
        }

        string batchNumber;
        public string BatchNumber
        {
            get { return batchNumber; }
            set
            {
                if (String.Equals(batchNumber, value, StringComparison.Ordinal))
                    return;

                batchNumber = value;
                OnPropertyChanged("BatchNumber");
            }
        }

        int? lastAssetNo;
        public int? LastAssetNo
        {
            get { return lastAssetNo; }
            set
            {
                if (LastAssetNo == value)
                    return;

                lastAssetNo = value;
                OnPropertyChanged("LastAssetNo");
            }
        }

        string wMSN;
        public string WMSN
        {
            get { return wMSN; }
            set
            {
                if (String.Equals(wMSN, value, StringComparison.Ordinal))
                    return;

                wMSN = value;
                OnPropertyChanged("WMSN");
            }
        }

        string sketchNo;
        public string SketchNo
        {
            get { return sketchNo; }
            set
            {
                if (String.Equals(sketchNo, value, StringComparison.Ordinal))
                    return;

                sketchNo = value;
                OnPropertyChanged("SketchNo");
            }
        }

        string sketchItemNo;
        public string SketchItemNo
        {
            get { return sketchItemNo; }
            set
            {
                if (String.Equals(sketchItemNo, value, StringComparison.Ordinal))
                    return;

                sketchItemNo = value;
                OnPropertyChanged("SketchItemNo");
            }
        }

        bool isSketchNoEnabled;
        public bool IsSketchNoEnabled
        {
            get { return isSketchNoEnabled; }
            set
            {
                if (isSketchNoEnabled == value)
                    return;

                isSketchNoEnabled = value;
                OnPropertyChanged("IsSketchNoEnabled");
            }
        }

        /// <summary>
        /// Server lists without the blank entry, built in FillModelsFromDTO. Both filter methods
        /// select from these, so they stay null until filtering data has loaded.
        /// </summary>
        IEnumerable<JobDataFilteringItem> _fullJobs;
        IEnumerable<BasicIdNameItem> _fullConstructionSites;

        /// <summary>
        /// True only while NextCommandHandler runs past validation. The finally block resets it on
        /// every exit, including the early returns for zero or too many assets and the error path.
        /// </summary>
        bool isFetching = false;
        public bool IsFetching
        {
            get { return isFetching; }
            set
            {
                if (isFetching == value)
                    return;

                isFetching = value;
                OnPropertyChanged("IsFetching");
            }
        }

        #endregion

        #region Constructor
        public WorksharingFilterAssetViewModel(IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            ISettingService settingService,
            IWorksharingService workSharingService,
            IMessageService messageService
            )
             : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            // Both extra services are required. A null argument throws at construction rather than
            // failing later inside a command.
            _workSharingService = workSharingService ?? throw new ArgumentNullException(nameof(workSharingService));
            _messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));

            // The async handlers are awaited inside the lambdas. NextCommandHandler catches its
            // own exceptions, so a failed fetch shows an alert instead of escaping the command.
            GoBackCommand = new Command(async () => await GoBackCommandHandler());
            NextCommand = new Command(async () => await NextCommandHandler());
            ClearCommand = new Command(ClearCommandHandler);

            InitProperties();
            // Keeps the view model marked as loading until OnNavigatingTo finishes and sets
            // IsLoading back to false.
            IsLoading = true;
        }
        #endregion

        #region Command Management
        private async Task GoBackCommandHandler()
        {
            await NavigationService.GoBackAsync();
        }

        private async Task NextCommandHandler()
        {
            try
            {

                // Runs before IsFetching is set, so an invalid date range returns without touching
                // the busy flag or calling the server.
                if (!IsInputValid())
                    return;

                IsFetching = true;

                var filterCriteria = FillSearchCriteriaForServerCall();

                var data = await _workSharingService.FetchAssets(filterCriteria);

                var assets = data.Assets.ToList();

                // Drops every fetched asset whose Id already appears in
                // ProductFilter.ProductListFilter. This changes only the Assets list;
                // Pagination.TotalAssets still holds the server's figure.
                assets.RemoveAll(a => ProductFilter.ProductListFilter.Any(p => p.Id == a.Id));

                data.Assets = assets;

                // Caps the total at the user's LastAssetNo. For example, LastAssetNo 50 with a
                // server total of 120 makes TotalAssets 50, while LastAssetNo 150 leaves it at
                // 120.
                if (LastAssetNo != null && LastAssetNo < data.Pagination.TotalAssets)
                    data.Pagination.TotalAssets = Convert.ToInt32(LastAssetNo);

                // The zero and too-many checks use the capped total. A LastAssetNo of 0 therefore
                // always ends here with the zero-returned alert.
                if (data.Pagination.TotalAssets == 0)
                {
                    _messageService.ShortAlert(AppResources.worksharing_filter_zeroReturned);
                    return;
                }

                // With the cap applied first, a server total of 500 and a LastAssetNo of 30 gives
                // 30 and proceeds, while 500 with no LastAssetNo is rejected.
                if (data.Pagination.TotalAssets >= MAX_ASSET_RETURNED)
                {
                    _messageService.ShortAlert(AppResources.worksharing_filter_tooManyReturned);
                    return;
                }


                // The next page reads the fetched data and the criteria under these two keys.
                // Passing filterCriteria lets it request further pages with the same filter.
                var navigationParameter = new NavigationParameters()
                {
                    { "AssetsData", data },
                    { "FilterInfo", filterCriteria },
                };

                await NavigationService.NavigateAsync<WorksharingAssetSelectionViewModel>(navigationParameter);

            }
            catch (Exception e)
            {
                // Any failure in building the criteria, fetching, filtering or navigating is
                // logged and shown as one generic error alert. The user stays on this screen.
                LoggerService.TraceException(e);
                await UiService.OkAlert(AppResources.error, AppResources.worksharing_filter_errorFetchingData);
            }
            finally
            {
                IsFetching = false;
            }
        }

        /// <summary>
        /// Resets the selections and text fields but leaves DateFrom and DateTo unchanged. Setting
        /// SketchNo to null also makes the PropertyChanged handler, when attached, set
        /// IsSketchNoEnabled to false.
        /// </summary>
        private void ClearCommandHandler()
        {
            SelectedJob = null;
            SelectedConstructionSite = null;
            SelectedFirstInstaller = null;
            IsSketchNoEnabled = false;

            SketchItemNo = null;
            SketchNo = null;
            WMSN = null;
            LastAssetNo = null;
            BatchNumber = null;

            // Points the pickers at fresh copies of the collections saved in FillModelsFromDTO,
            // so later filtering does not change the saved full lists.
            Jobs = new ObservableRangeCollection<JobDataFilteringItem>(JobsTemp);
            ConstructionSites = new ObservableRangeCollection<BasicIdNameItem>(ConstructionSitesTemp);
        }
        #endregion

        #region Validation

        private bool IsInputValid()
        {
            // Only a range with both ends set and the start after the end is rejected. A single
            // date or no date passes.
            if (DateFrom != null && DateTo != null && DateFrom > DateTo)
            {
                _messageService.ShortAlert(AppResources.worksharing_filter_InvalidDate);
                return false;
            }

            return true;
        }
        #endregion

        #region Init


        /// <summary>
        /// Called from the constructor so the date and last-asset fields start empty. Each setter
        /// only raises PropertyChanged if the value differs.
        /// </summary>
        private void InitProperties()
        {

            DateTo = null;
            DateFrom = null;
            LastAssetNo = null;
        }
        #endregion


        #region Navigation
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            // Detaches the SketchNo handler while loading. The unconditional += at the end then
            // attaches it exactly once after this method.
            PropertyChanged -= WorksharingFilterAssetViewModel_PropertyChanged;
            IsLoading = true;

            // Only a fresh navigation loads filter data. Returning to this page keeps the
            // collections and values the user already set.
            if (parameters?.NavigationMode == NavigationMode.New)
            {
                try
                {
                    // The result of this call is not kept.
                    UiService.GetProperty<User>("UserProperty");

                    var filteringData = await _workSharingService.GetFilteringDataFromServer();

                    FillModelsFromDTO(filteringData);
                }
                catch (Exception e)
                {
                    LoggerService.TraceException(e);
                    await UiService.OkAlert(AppResources.error, AppResources.worksharing_filter_errorFetchingData);
                    // A load failure leaves the screen after the alert, so the pickers are never
                    // shown half filled. IsLoading is still set to false below.
                    await NavigationService.GoBackAsync();
                }
            }


            IsLoading = false;
            PropertyChanged += WorksharingFilterAssetViewModel_PropertyChanged;

        }

        public override async Task OnNavigatedTo(NavigationParameters parameters)
        {
            await base.OnNavigatedTo(parameters);
            // Attaches the handler again after navigation completes, in addition to the
            // subscription added at the end of OnNavigatingTo.
            PropertyChanged += WorksharingFilterAssetViewModel_PropertyChanged;
        }
        #endregion

        #region PropertyChanged Event

        /// <summary>
        /// Keeps IsSketchNoEnabled in step with SketchNo. Any non-blank text enables it, and null,
        /// empty or whitespace-only text disables it.
        /// </summary>
        private void WorksharingFilterAssetViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SketchNo))
            {
                IsSketchNoEnabled = !String.IsNullOrWhiteSpace(SketchNo);
                return;
            }

        }

        /// <summary>
        /// Rebuilds Jobs from _fullJobs for the selected site, with the blank entry first. When
        /// both the site and the job are the blank entry, it restores both lists from the saved
        /// copies. Any exception is swallowed by the empty catch, leaving the collections as far as
        /// the steps got.
        /// </summary>
        public void FilterJobByConstructionSite()
        {
            try
            {
                
                Jobs.Clear();
                // A blank site (Id null) gives every job. A real site gives only jobs whose SiteId
                // equals its Id; for instance, a site with jobs J1 and J2 yields blank, J1, J2.
                Jobs.AddRange(SelectedConstructionSite.Id == null ? _fullJobs : _fullJobs.Where(x => x.SiteId == SelectedConstructionSite?.Id), NotifyCollectionChangedAction.Add);
                Jobs.Insert(0, new JobDataFilteringItem()
                {
                    Id = null,
                    Name = " ",
                    SiteId = null
                });

                // Restores the lists only when both pickers hold the blank entry. It replaces the
                // collections with new copies of JobsTemp and ConstructionSitesTemp, so later
                // Clear calls leave the saved lists intact.
                if (SelectedJob != null && SelectedConstructionSite != null)
                {
                    if (SelectedConstructionSite.Id == null)
                    {
                        if (SelectedJob.Id == null)
                        {
                            Jobs = new ObservableRangeCollection<JobDataFilteringItem>(JobsTemp);
                            ConstructionSites = new ObservableRangeCollection<BasicIdNameItem>(ConstructionSitesTemp);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Rebuilds ConstructionSites from _fullConstructionSites for the selected job. Here the
        /// blank entry is appended at the end rather than inserted first. Exceptions are swallowed
        /// by the empty catch, as in FilterJobByConstructionSite.
        /// </summary>
        public void FilterConstructionSiteByJob()
        {
            try
            {
                ConstructionSites.Clear();
                // A blank job gives every site. A real job gives only the site whose Id equals the
                // job's SiteId, normally one entry plus the blank.
                ConstructionSites.AddRange(SelectedJob.Id == null ? _fullConstructionSites : _fullConstructionSites.Where(x => x.Id == SelectedJob.SiteId), NotifyCollectionChangedAction.Add);
                ConstructionSites.Add(new BasicIdNameItem()
                {
                    Id = null,
                    Name = " "
                });

                // With the blank job chosen and a real site still selected, the narrowed site list
                // is kept. Otherwise both lists are restored from the saved copies.
                if (SelectedJob.Id == null)
                {
                    if (SelectedConstructionSite != null && SelectedConstructionSite.Id != null)
                        return;

                    Jobs = new ObservableRangeCollection<JobDataFilteringItem>(JobsTemp);
                    ConstructionSites = new ObservableRangeCollection<BasicIdNameItem>(ConstructionSitesTemp);
                }
            }
            catch
            {

            }

        }

        #endregion

        #region Utils

        /// <summary>
        /// Builds the picker data from the server reply. Installers get the blank entry appended,
        /// while sites and jobs get it inserted first. Afterwards the Temp collections are
        /// snapshotted, including the blank entries, for later restores.
        /// </summary>
        private void FillModelsFromDTO(ServerFilterInfo filteringData)
        {
            // AddRange adds to the existing FirstInstallers. It only runs when OnNavigatingTo sees
            // a new navigation.
            FirstInstallers.AddRange(filteringData.Installers.Select(x => new BasicIdNameItem
            {
                Id = x.Id,
                Name = x.Name
            }), NotifyCollectionChangedAction.Add);

            FirstInstallers.Add(new BasicIdNameItem()
            {
                Id = null,
                Name = " "
            });


            // Copied into a List so the filters enumerate a fixed snapshot instead of re-running
            // the projection over the server data.
            _fullConstructionSites = new List<BasicIdNameItem>(filteringData.ConstructionSites.Select(x => new BasicIdNameItem
            {
                Id = x.Id,
                Name = x.Name
            }));

            ConstructionSites.Clear();
            ConstructionSites.AddRange(_fullConstructionSites, NotifyCollectionChangedAction.Add);
            ConstructionSites.Insert(0, new BasicIdNameItem()
            {
                Id = null,
                Name = " "
            });

            // Stores a copy, not the reference: later Clear and AddRange on ConstructionSites do
            // not change ConstructionSitesTemp.
            ConstructionSitesTemp = new ObservableRangeCollection<BasicIdNameItem>(ConstructionSites);

            _fullJobs = new List<JobDataFilteringItem>(filteringData.Jobs.Select(x => new JobDataFilteringItem
            {
                Id = x.Id,
                Name = x.Name,
                SiteId = x.ConstructionSiteId
            }))
            ;

            Jobs.Clear();
            Jobs.AddRange(_fullJobs, NotifyCollectionChangedAction.Add);
            Jobs.Insert(0, new JobDataFilteringItem()
            {
                Id = null,
                Name = " ",
                SiteId = null
            });
            // A copy of Jobs with the blank entry first, made after Jobs is filled. Restores in
            // the filter methods and Clear copy from this.
            JobsTemp = new ObservableRangeCollection<JobDataFilteringItem>(Jobs);
        }

        /// <summary>
        /// Turns the screen state into request parameters. Blank text fields become null and other
        /// text is trimmed, so "  A12 " is sent as "A12". Unset pickers and dates stay null.
        /// </summary>
        private AssetFilterParameters FillSearchCriteriaForServerCall()
        {

            var filterData = new AssetFilterParameters
            {
                UserId = SelectedFirstInstaller?.Id,
                JobId = SelectedJob?.Id,
                ConstructionSiteId = SelectedConstructionSite?.Id,
                BatchNumber = String.IsNullOrWhiteSpace(BatchNumber) ? null : BatchNumber?.Trim()
            };

            // Dates are sent as text in yyyy-MM-dd form. A null date stays null because of the ?.
            // operator.
            filterData.DateFrom = DateFrom?.ToString("yyyy-MM-dd");
            filterData.DateTo = DateTo?.ToString("yyyy-MM-dd");

            filterData.LastAssetNo = LastAssetNo;

            filterData.SketchNumber = String.IsNullOrWhiteSpace(SketchNo) ? null : SketchNo?.Trim();

            filterData.SketchItemNumber = String.IsNullOrWhiteSpace(SketchItemNo) ? null : SketchItemNo?.Trim();

            filterData.WMNumber = String.IsNullOrWhiteSpace(WMSN) ? null : WMSN?.Trim();

            // Always asks for the first page. The criteria object is passed on, so later pages can
            // reuse the same filter.
            filterData.PageNumber = 1;

            filterData.PerPageItems = ASSET_RETURNED_PER_PAGE;

            return filterData;
        }

        #endregion
    }
}
