/*
 * Drives the quality check screen for the product scan kept in the UI property store under
 * "ScanProperty". It loads the check lists, builds one row per step with its photo, status badge,
 * author and date, and shows the scan's overall quality status. OnNavigatingTo calls BuildList,
 * which fills the lists, seeds rows from the first list and restores the list saved for the scan,
 * then posts EditQualityBehavior to set the status and rebuild the rows for that list. Choosing a
 * list in the popup rebuilds the rows through the PropertyChanged handler, and tapping a row opens
 * the step page with the whole row set. RefreshCommand runs a two-step StepWorkflow that resolves
 * the scan id and pushes tracking data, then syncs and uploads photos before refreshing the
 * status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FFImageLoading.Forms;
using PCLStorage;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Model.Models;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Picture = TraceApp.Model.SQLTableModel.Picture;

namespace TraceApp.ViewModels
{
    public class QualityCheckViewModel : Abstract.ViewModelWithProduct
    {
        #region fields
        /// <summary>
        /// Backing fields for the bindable properties below. Each setter returns early when the
        /// value is unchanged, so PropertyChanged fires only on real changes.
        /// </summary>
        private ObservableCollection<QcList> _qcListItems;
        private ObservableCollection<StepDataModel> _qcStepItems;
        private Command _openPoPupListCommand;
        private Command _refreshCommand;

        protected readonly IQualityCheckService _qualityCheckService;
        protected readonly IGenericDataService _genericDataService;
        protected readonly IUserService _userService;
        protected readonly IUploadService _uploadService;
        protected readonly IPicturesService _picturesService;
        protected readonly IDelay _delay;
        /// <summary>
        /// Holds the workflow built by the last RefreshCommandHandler run. It is replaced on every
        /// refresh, so only the latest chain is kept here.
        /// </summary>
        private StepWorkflow _principalWorkflow;

        private bool _isPopupOpen = false;
        private bool _isSelected = false;
        private QcList _selectedQcList;
        private Quality _currentQuality;
        private ImageSource _statusImg;
        private Color _statusTxtColor;

        private string _statusTxt;
        private string _qaListTitle;
        private StepDataModel _selectedQcStep;
        private ICommand _qcStepCommand;
        #endregion

        #region properties
        public ObservableCollection<QcList> QcListItems
        {
            get { return _qcListItems; }
            private set
            {
                if (Equals(QcListItems, value))
                    return;

                _qcListItems = value;
                OnPropertyChanged("QcListItems");
            }
        }

        public ObservableCollection<StepDataModel> QcStepItems
        {
            get { return _qcStepItems; }
            private set
            {
                // Equals on two collections compares references. Assigning a new collection, even
                // with the same rows, still raises the notification, and BuildListStepAsync relies
                // on this to swap the whole row set.
                if (Equals(QcStepItems, value))
                    return;

                _qcStepItems = value;
                OnPropertyChanged("QcStepItems");
            }
        }

        public Command OpenPoPupListCommand
        {
            get { return _openPoPupListCommand; }
            private set
            {
                if (Equals(_openPoPupListCommand, value))
                    return;

                _openPoPupListCommand = value;
                OnPropertyChanged("OpenPoPupListCommand");
            }
        }

        public Command RefreshCommand
        {
            get { return _refreshCommand; }
            private set
            {
                if (Equals(_refreshCommand, value))
                    return;

                _refreshCommand = value;
                OnPropertyChanged("RefreshCommand");
            }
        }

        public bool IsPopupOpen
        {
            get { return _isPopupOpen; }
            set
            {
                if (_isPopupOpen == value)
                    return;
                _isPopupOpen = value;
                OnPropertyChanged("IsPopupOpen");
            }
        }

        /// <summary>
        /// True once a list is chosen and the scan already has at least one picture. While it is
        /// true the list popup stays closed and RefreshCommandHandler takes the photo-sync branch.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// After OnNavigatingTo subscribes its handler, setting a non-null list closes the popup
        /// and rebuilds the step rows. Setting null leaves the rows as they are.
        /// </summary>
        public QcList SelectedQcList
        {
            get => _selectedQcList;
            set
            {
                if (Equals(_selectedQcList, value))
                    return;

                _selectedQcList = value;
                OnPropertyChanged("SelectedQcList");
            }
        }

        public Quality CurrentQuality
        {
            get => _currentQuality;
            set
            {
                if (Equals(_currentQuality, value))
                    return;

                _currentQuality = value;
                OnPropertyChanged("CurrentQuality");
            }
        }

        public ImageSource StatusImg
        {
            get { return _statusImg; }
            set
            {
                if (Equals(_statusImg, value))
                    return;

                _statusImg = value;
                OnPropertyChanged("StatusImg");
            }
        }

        /// <summary>
        /// Hides a base member of the same name, so bindings on this view model get this field. The
        /// null-quality branch of EditQualityBehavior doesn't set it, so the colour set earlier
        /// stays.
        /// </summary>
        public new Color StatusTxtColor
        {
            get { return this._statusTxtColor; }
            set
            {
                if (this._statusTxtColor != value)
                {
                    this._statusTxtColor = value;
                    base.OnPropertyChanged("StatusTxtColor");
                }
            }
        }

        public string StatusTxt
        {
            get { return _statusTxt; }
            set
            {
                if (string.Equals(_statusTxt, value, StringComparison.Ordinal))
                    return;

                _statusTxt = value;
                OnPropertyChanged("StatusTxt");
            }
        }

        public string QaListTitle
        {
            get { return _qaListTitle; }
            set
            {
                if (string.Equals(_qaListTitle, value, StringComparison.Ordinal))
                    return;

                _qaListTitle = value;
                OnPropertyChanged("QaListTitle");
            }
        }

        public StepDataModel SelectedQcStep
        {
            get => _selectedQcStep;
            set
            {
                if (Equals(_selectedQcStep, value))
                    return;

                _selectedQcStep = value;
                OnPropertyChanged("SelectedQcStep");
            }
        }

        public ICommand QcStepCommand
        {
            get => _qcStepCommand;
            set
            {
                if (Equals(_qcStepCommand, value))
                    return;

                _qcStepCommand = value;
                OnPropertyChanged("QcStepCommand");
            }
        }
        #endregion

        /// <summary>
        /// Every service stored here is checked, and a null one throws ArgumentNullException before
        /// any command or collection is created. The base class receives the remaining services.
        /// </summary>
        public QualityCheckViewModel(IUiService uiService,
            INavigationService navigationService,
            TraceApp.DAL.ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            IGenericDataService genericDataService,
            ICommonService commonService,
            ISettingService settingService,
            IScanService scanService,
            IPicturesService picturesModelService,
            IQualityCheckService qualityCheckService,
            IDecoderFactory decoderFactory,
            IUserService userService,
            IUploadService uploadService,
            IPicturesService picturesService,
            IProductImageService productImageService,
            IDelay delay)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService)
        {
            this._qualityCheckService = qualityCheckService ?? throw new ArgumentNullException(nameof(qualityCheckService));
            this._genericDataService = genericDataService ?? throw new ArgumentNullException(nameof(genericDataService));
            this._userService = userService ?? throw new ArgumentNullException(nameof(userService));
            this._uploadService = uploadService ?? throw new ArgumentNullException(nameof(uploadService));
            this._delay = delay ?? throw new ArgumentNullException(nameof(delay));
            this._picturesService = picturesService ?? throw new ArgumentNullException(nameof(picturesService));

            // Commands are created once here. QcStepCommand takes the tapped row as its parameter,
            // and RefreshCommand wraps the async handler so the button can start it.
            QcStepCommand = new Command(QcStepClicked);
            OpenPoPupListCommand = new Command(OpenPoPupListCommandHandler);
            RefreshCommand = new Command(async () => await this.RefreshCommandHandler());

            // The collections start empty rather than null, so bindings have a target and
            // BuildList can call Clear on its first run.
            QcListItems = new ObservableCollection<QcList>();
            QcStepItems = new ObservableCollection<StepDataModel>();

            this.QaListTitle = TraceApp.Resx.AppResources.qc_list + ": ";
        }

        /// <summary>
        /// The parameter must be a StepDataModel. Anything else gives null through the cast, and
        /// GotoStepListPage then fails when it reads SelectedQcStep.QcStep.
        /// </summary>
        private async void QcStepClicked(object obj)
        {
            this.SelectedQcStep = (obj as StepDataModel);
            await GotoStepListPage();
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            // Step and list pages are dropped from the navigation history, so returning here
            // doesn't stack earlier copies of either page.
            await base.OnNavigatingTo(parameters);

            NavigationService.RemoveViewModelHistory<QualityCheckStepViewModel>();
            NavigationService.RemoveViewModelHistory<QualityCheckViewModel>();

            // The handler is detached while BuildList sets SelectedQcList, so restoring the saved
            // list doesn't start a second row rebuild; BuildList does that through
            // EditQualityBehavior. Removing the handler before adding it also keeps repeated
            // navigations from subscribing it twice.
            PropertyChanged -= QualityCheckViewModel_PropertyChangedAsync;
            await BuildList();
            PropertyChanged += QualityCheckViewModel_PropertyChangedAsync;
        }

        private async Task BuildList()
        {
            // The whole load runs on the main thread because it clears and fills collections bound
            // to the view. Any exception inside is logged and then dropped, so the screen stays
            // with whatever was built so far.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    IEnumerable<QcList> QcLists = await _qualityCheckService.GetAllQcListAsync();

                    if (QcLists != null)
                    {
                        QcListItems.Clear();
                        // Lists with any Deleted value are skipped, so only lists where Deleted is
                        // null are offered.
                        foreach (var item in QcLists.Where(x => !x.Deleted.HasValue))
                        {
                            QcListItems.Add(item);
                        }


                        // Rows for the first list are built before the saved selection is read, so
                        // the screen shows steps even when no list was recorded for the scan.
                        await FirstBuildListStepAsync();

                        ScanProperty scan = UiService.GetProperty<ScanProperty>("ScanProperty");
                        Lang currentLang = UiService.GetProperty<Lang>("CurrentLang");

                        if (scan != null)
                        {
                            // The list chosen for this scan is kept as generic data holding the
                            // list id as text. A value that isn't a whole number makes
                            // Convert.ToInt32 throw, and the catch below logs it.
                            var result = await _genericDataService.GetGenericDataAsync(scan.Id, GenericType.QC_LIST);

                            if (!string.IsNullOrEmpty(result))
                                SelectedQcList = QcLists.FirstOrDefault(x => x.Id == Convert.ToInt32(result));
                            else
                                SelectedQcList = null;

                            // Short-circuits to false when no list matches, so the picture count
                            // is only read for a chosen list. For example, a restored list with
                            // three pictures gives true and locks the popup.
                            IsSelected = SelectedQcList != null ? await _picturesModelService.GetCountPicturesByScanId(scan.Id) > 0 : false;

                            // Raises CanExecuteChanged so controls bound to RefreshCommand query
                            // its state again now that IsSelected may have changed.
                            RefreshCommand.ChangeCanExecute();

                            // Posted to run later rather than awaited, so BuildList returns and
                            // OnNavigatingTo re-attaches the handler before the status and rows
                            // are rebuilt.
                            UiService.BeginInvokeOnMainThread(async () => {
                                await EditQualityBehavior();
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.TraceException(ex);
                }
            });
        }

        /// <summary>
        /// Reads the scan id from the property store each time, so it sees an id replaced by a
        /// refresh. Maps the quality status to a badge, text and colour, then rebuilds the rows for
        /// the chosen list.
        /// </summary>
        private async Task EditQualityBehavior()
        {
            ScanProperty scan = UiService.GetProperty<ScanProperty>("ScanProperty");
            CurrentQuality = await _qualityCheckService.GetQuality(scan.Id);

            // With no quality record the scan counts as still to check; only image and text are
            // set here.
            if (CurrentQuality == null)
            {
                StatusImg = ImageSource.FromResource("TraceApp.Assets.pastille_qc_to_check.png");
                StatusTxt = TraceApp.Resx.AppResources.quality_check_to_check;
            }
            else
            {
                switch (CurrentQuality.Status)
                {
                    case QualityCheckStatus.Approved:
                        StatusImg = ImageSource.FromResource("TraceApp.Assets.pastille_qc_approved.png");
                        StatusTxt = TraceApp.Resx.AppResources.quality_check_approved;
                        StatusTxtColor = (Color)Xamarin.Forms.Application.Current.Resources["dark_green"];
                        break;
                    case QualityCheckStatus.Rejected:
                        StatusImg = ImageSource.FromResource("TraceApp.Assets.pastille_qc_not_approved.png");
                        StatusTxt = TraceApp.Resx.AppResources.quality_check_not_approved;
                        StatusTxtColor = (Color)Xamarin.Forms.Application.Current.Resources["dark_red"];
                        break;
                    case QualityCheckStatus.Updated:
                        StatusImg = ImageSource.FromResource("TraceApp.Assets.pastille_qc_updated.png");
                        StatusTxt = TraceApp.Resx.AppResources.quality_check_updated;
                        StatusTxtColor = (Color)Xamarin.Forms.Application.Current.Resources["dark_orange"];
                        break;
                    // Pending and any status not listed share the to-check badge and grey text.
                    case QualityCheckStatus.Pending:
                    default:
                        StatusImg = ImageSource.FromResource("TraceApp.Assets.pastille_qc_to_check.png");
                        StatusTxt = TraceApp.Resx.AppResources.quality_check_to_check;
                        StatusTxtColor = (Color)Xamarin.Forms.Application.Current.Resources["dark_grey"];
                        break;
                }
            }

            await BuildListStepAsync();
        }

        /// <summary>
        /// The list can only be picked while IsSelected is false, so the choice can't change once
        /// the scan has pictures.
        /// </summary>
        private void OpenPoPupListCommandHandler()
        {
            if (!IsSelected)
                IsPopupOpen = true;
        }

        private bool CanRefresh()
        {
            return IsSelected;
        }

        /// <summary>
        /// Sends rows in pages of limit. The page count is count divided by limit, rounded up:
        /// count 250 and limit 100 give 3 pages at offsets 0, 100 and 200. The trace line logs the
        /// database count next to the sum the send callback reports. With count 0 nothing is sent,
        /// and the log shows 0 and 0.
        /// </summary>
        private async Task SendData(string resourceName, Func<Task<int>> getCountAsync, Func<int, int, Task<int>> sendDataAsync, int limit)
        {
            int count = 0;
            int sendCount = 0;

            count = await getCountAsync();

            if (count > 0)
            {
                double nbSubEtape = Math.Ceiling((double)count / (double)limit);

                for (int i = 0; i < nbSubEtape; i++)
                {
                    sendCount += await sendDataAsync(i * limit, limit);
                }
            }

            LoggerService.TraceInfo("{0} : db:{1} ws:{2}", resourceName, count, sendCount);
        }

        private async Task RefreshCommandHandler()
        {
            // Keeps the caught exception so it can be passed to ManageException and logged.
            object exceptionType = null;

            // IsLoading is raised for the whole run and cleared at the end; ManageException also
            // clears it on errors.
            this.IsLoading = true;
            if (this.IsSelected)
            {
                try
                {
                    bool refreshStepsOK = true;
                    bool refreshQCOK = false;
                    // The same scan object is captured by both workflow steps. The second step
                    // reads scan.Id after the first may have replaced it, so the two steps depend
                    // on running in the order they are added.
                    ScanProperty scan = UiService.GetProperty<ScanProperty>("ScanProperty");
                    _principalWorkflow = new StepWorkflow().AddStubStep(
                                             new StepWorkflow().SetStepAction(async () => {
                        // The id is swapped for the one ProductService resolves and saved back
                        // under "ScanProperty", so later reads through UiService use it too. This
                        // happens only when the current id is non-empty.
                        var scanId = scan?.Id;
                        var realScanId = await ProductService.GetRealScanIdForVQRAsync(scanId);
                        if (!string.IsNullOrEmpty(scanId))
                        {
                            scan.Id = realScanId;
                            await UiService.SavePropertyAsync("ScanProperty", scan, false);
                        }
                        /** Envoi du suivi produit (si applicable) **/
                        await _scanService.SendTrackingDataByScanIdAsync(scan.Id);
                    }, false)
                        ).AddStubStep(
                            new StepWorkflow().SetStepAction(async () =>
                            {
                                    // The quality request carries just this scan's id.
                                    var qcIds = new QualityCheckRequest
                                    {
                                        Ids = new List<string> { scan.Id }.AsEnumerable()
                                    };

                                    foreach (var item in await _picturesService.GetNotSentPicturesByScanId(scan.Id))
                                    {
                                        var qcStep = new QualityStep
                                        {
                                            Ids = scan.Id,
                                            Picture = item
                                        };
                                        // Only the outcome of the last photo sent is kept. With no
                                        // unsent photos it stays true, as nothing was left to sync.
                                        refreshStepsOK = await _qualityCheckService.SyncStepQa(qcStep, scan.Id);
                                    }

                                // Runs even when a photo sync returned false. The upload below
                                // needs both flags true.
                                refreshQCOK = await _scanService.GetUpdatedQualitiesDataAsync(qcIds);

                                if (refreshStepsOK && refreshQCOK)
                                {
                                    // The count and list take no scan id, so every unsent picture
                                    // found is uploaded, not just this scan's. One container token
                                    // serves all of them.
                                    if (await _picturesModelService.GetCountNotSentPictures() > 0)
                                    {
                                        var pics = await _picturesModelService.GetNotSentPictures();
                                        var container = await _uploadService.GetContainerUrlToken();

                                        foreach (var pic in pics)
                                        {
                                            await _uploadService.UploadPicture(pic, container);
                                        }
                                    }
                                }
                            }, false)
                            );

                    try
                    {
                        // Errors from the workflow are logged here with no alert. Both flags keep
                        // the last values the steps set, and refreshQCOK stays false if its step
                        // never set it.
                        await _principalWorkflow.ExecuteStep();
                    }
                    catch(Exception ex)
                    {
                        ManageException(ex);
                    }
                    

                    // The status and rows are rebuilt only when both the photo sync and the
                    // quality refresh reported success; otherwise the screen keeps its previous
                    // status.
                    UiService.BeginInvokeOnMainThread(async () =>
                    {
                        if (refreshStepsOK && refreshQCOK)
                            await EditQualityBehavior();
                    });

                }
                catch (NoNetWorkException nne)
                {
                    exceptionType = nne;
                    ManageException(exceptionType);
                    await UiService.OkAlert(AppResources.caution, AppResources.no_network);
                }
                catch (Exception ex)
                {
                    exceptionType = ex;
                    ManageException(exceptionType);
                    await UiService.OkAlert(AppResources.caution, AppResources.errorServerUnreachable);
                }
            }
            else
            {
                // Without a list holding pictures, no photos are synced or uploaded. The workflow
                // only resolves the scan id, sends tracking data and fetches the updated quality.
                bool refreshQCOK = false;
                ScanProperty scan = UiService.GetProperty<ScanProperty>("ScanProperty");
                _principalWorkflow = new StepWorkflow().AddStubStep(
                                        new StepWorkflow().SetStepAction(async () => {
                                            var scanId = scan?.Id;
                                            var realScanId = await ProductService.GetRealScanIdForVQRAsync(scanId);
                                            if (!string.IsNullOrEmpty(scanId))
                                            {
                                                scan.Id = realScanId;
                                                await UiService.SavePropertyAsync("ScanProperty", scan, false);
                                            }

                                            /** Envoi du suivi produit (si applicable) **/
                                            await _scanService.SendTrackingDataByScanIdAsync(scan.Id);
                                        }, false)
                                    ).AddStubStep(
                                        new StepWorkflow().SetStepAction(async () => {
                                            var qcIds = new QualityCheckRequest
                                            {
                                                Ids = new List<string> { scan.Id }.AsEnumerable()
                                            };
                                            refreshQCOK =
                                                await _scanService.GetUpdatedQualitiesDataAsync(qcIds).ConfigureAwait(false);
                                        }, false)
                                    );
                // Here workflow errors reach these catches directly, so a failed step shows an
                // alert. refreshQCOK then stays false and the status isn't rebuilt.
                try
                {
                    await _principalWorkflow.ExecuteStep();

                }
                catch (NoNetWorkException nne)
                {
                    exceptionType = nne;
                    ManageException(exceptionType);
                    await UiService.OkAlert(AppResources.caution, AppResources.no_network);
                }
                catch (Exception ex)
                {
                    exceptionType = ex;
                    ManageException(exceptionType);
                    await UiService.OkAlert(AppResources.caution, AppResources.errorServerUnreachable);
                }
                // Runs after either outcome above, but the status and rows are rebuilt only when
                // the quality refresh succeeded.
                UiService.BeginInvokeOnMainThread(async () =>
                {
                    if (refreshQCOK)
                        await EditQualityBehavior();
                });


            }
            this.IsLoading = false;
        }

        /// <summary>
        /// Reacts only to a non-null SelectedQcList. It closes the popup and rebuilds the rows for
        /// the new list. It is attached only after OnNavigatingTo's first BuildList, so that load
        /// doesn't trigger it.
        /// </summary>
        private async void QualityCheckViewModel_PropertyChangedAsync(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedQcList" && SelectedQcList != null)
            {
                IsPopupOpen = false;
                await BuildListStepAsync();
            }
        }

        /// <summary>
        /// Passes the step page the chosen list, the tapped step and all steps currently shown, in
        /// row order, so it can move between steps. SelectedQcStep must be set first; QcStepClicked
        /// does this.
        /// </summary>
        private Task GotoStepListPage()
        {
            List<QcStep> QcStepItemSrc = new List<QcStep>();

            foreach (StepDataModel qc in QcStepItems)
                QcStepItemSrc.Add(qc.QcStep);

            NavigationParameters navParams = new NavigationParameters();

            // Until a list is chosen the rows shown are those of the first list.
            navParams.Add("QCList", SelectedQcList ?? QcListItems.FirstOrDefault());
            navParams.Add("QCStep", SelectedQcStep.QcStep);
            navParams.Add("QCStepList", QcStepItemSrc);

            return NavigationService.NavigateAsync<QualityCheckStepViewModel>(navParams);
        }

        /// <summary>
        /// Builds every row into a local list and assigns a new collection in one step, so the view
        /// never shows a half-built set. Each row's photo is looked up by the step's Rank and the
        /// scan id. Returns at once when no list is chosen, leaving the current rows.
        /// </summary>
        private async Task BuildListStepAsync()
        {
            if (SelectedQcList == null) return;
            var task = await _qualityCheckService.GetAllQcStepsByListAsync(SelectedQcList);
            ScanProperty scan = UiService.GetProperty<ScanProperty>("ScanProperty");

            var rows = new List<StepDataModel>();
            // A null or empty step result still reaches the assignment below, which then clears
            // the rows.
            if (task != null && task.Any())
            {

                // Sorted by Rank so the rows stand in step order.
                foreach (var item in task.OrderBy(x => x.Rank))
                {
                    var stepData = new StepDataModel();

                    var stepPicture = await _picturesModelService.GetPictureStep(item.Rank, scan.Id);


                    stepData.PictureUrl = await GetPictureSource(stepPicture, item);

                    stepData.PictureStatus = GetStatus(stepPicture);
                    stepData.PictureAuthor = await GetPictureAuthor(stepPicture);
                    // Rows without a photo get the current UTC time as their date, so the date
                    // field is never empty.
                    stepData.PictureDate = stepPicture != null ? stepPicture.Date : DateTime.UtcNow;
                    stepData.QcStep = item;

                    rows.Add(stepData);
                }
            }
            // The rows are those of the chosen list, however many steps the list shown before had.
            QcStepItems = new ObservableCollection<StepDataModel>(rows);
        }

        /// <summary>
        /// Seeds QcStepItems with one entry per step of the first list, in the order the service
        /// returns them, until a list is chosen.
        /// </summary>
        private async Task FirstBuildListStepAsync()
        {
            // Does nothing when no lists were loaded, leaving the existing rows. Unlike
            // BuildListStepAsync it clears and adds to the same collection instead of replacing
            // it.
            if (QcListItems.Any())
            {
                var task = await _qualityCheckService.GetAllQcStepsByListAsync(QcListItems?.FirstOrDefault());
                var taskList = task?.ToList();
                ScanProperty scan = UiService.GetProperty<ScanProperty>("ScanProperty");

                this.QcStepItems.Clear();
                if (taskList != null && taskList.Any())
                {
                    foreach (var item in taskList)
                    {
                        var stepData = new StepDataModel();

                        var stepPicture = await _picturesModelService.GetPictureStep(item.Rank, scan.Id);


                        stepData.PictureUrl = await GetPictureSource(stepPicture, item);

                        stepData.PictureStatus = GetStatus(stepPicture);
                        stepData.PictureAuthor = await GetPictureAuthor(stepPicture);
                        stepData.PictureDate = stepPicture != null ? stepPicture.Date : DateTime.UtcNow;
                        stepData.QcStep = item;

                        this.QcStepItems.Add(stepData);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the step has no photo, an empty string when the author id matches no
        /// user, and otherwise the "by" label plus the user's name, or the login when the name is
        /// empty. The picture's AuthorId must have a value, since reading Value on an empty
        /// nullable throws.
        /// </summary>
        private async Task<string> GetPictureAuthor(Picture picture)
        {
            if (picture != null)
            {
                var author = await _userService.GetUserAsync(picture.AuthorId.Value);
                if (author != null)
                {
                    return String.IsNullOrEmpty(author.Name) ? TraceApp.Resx.AppResources.welding_by_label + " " + author.Login : TraceApp.Resx.AppResources.welding_by_label + " " + author.Name;
                }
                else
                {
                    return String.Empty;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Maps a photo's own status to a badge. A step with no photo, a pending photo and an
        /// unknown status all show the to-check badge.
        /// </summary>
        private ImageSource GetStatus(Picture picture)
        {
            if (picture != null)
            {
                switch (picture.Status)
                {
                    case QualityCheckStatus.Pending:
                        return ImageSource.FromResource("TraceApp.Assets.pastille_qc_to_check.png");
                    case QualityCheckStatus.Approved:
                        return ImageSource.FromResource("TraceApp.Assets.pastille_qc_approved.png");
                    case QualityCheckStatus.Rejected:
                        return ImageSource.FromResource("TraceApp.Assets.pastille_qc_not_approved.png");
                    case QualityCheckStatus.Updated:
                        return ImageSource.FromResource("TraceApp.Assets.pastille_qc_updated.png");
                    default:
                        return ImageSource.FromResource("TraceApp.Assets.pastille_qc_to_check.png");
                }
            }
            else
            {
                return ImageSource.FromResource("TraceApp.Assets.pastille_qc_to_check.png");
            }
        }

        /// <summary>
        /// Picks the image to show in this order: the photo taken for this scan and step rank, then
        /// the step's reference image by PhotoName, then the embedded no-photography icon. A photo
        /// record whose file is missing falls back the same way as a step with no photo.
        /// </summary>
        private async Task<ImageSource> GetPictureSource(Picture picture, QcStep step)
        {
            ImageSource img = new EmbeddedResourceImageSource("TraceApp.Assets.VectorImages.no_photography.svg", typeof(TraceApp.App).Assembly);

            if (picture != null)
            {
                ScanProperty scan = UiService.GetProperty<ScanProperty>("ScanProperty");

                var file = await _picturesModelService.GetPictureFile(scan.Id, step.Rank);

                if (file != null)
                {
                    img = ImageSource.FromFile(file.Path);
                }
                else
                {
                    if (step.PhotoName != null)
                    {
                        var ref_file = await _picturesModelService.GetPictureRefFile(step.PhotoName);
                        if (ref_file != null)
                            img = ImageSource.FromFile(ref_file.Path);
                    }
                }
            }
            else
            {
                if (step.PhotoName != null)
                {
                    var ref_file = await _picturesModelService.GetPictureRefFile(step.PhotoName);
                    if (ref_file != null)
                        img = ImageSource.FromFile(ref_file.Path);
                }
            }

            return img;
        }

        /// <summary>
        /// Logs the error and clears IsLoading so the busy indicator stops. A value that isn't an
        /// Exception reaches the logger as null through the cast.
        /// </summary>
        private void ManageException(object ex)
        {
            LoggerService.TraceException(ex as Exception);
            this.IsLoading = false;
        }

    }
}
