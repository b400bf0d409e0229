/*
 * Edits the job name, sketch number and sketch item number attached to one scan, and stores them
 * per user and device. On new navigation the saved values and the list of open jobs are loaded,
 * and a job is picked by its stored id or by its stored name. Each text field is a ValidateModel
 * with a non-blank rule, and its change events feed the same handler as the view model's own
 * PropertyChanged. That handler keeps the site name and the button flags in step. Validate writes
 * the confirmed fields to the generic data store and Delete removes all four stored entries.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    /// <summary>
    /// Button visibility is never set directly by the UI; every flag below is recomputed by
    /// ButtonVisibiltyManagement from the three fields' Model and IsValidate values.
    /// </summary>
    public class JobDataViewModel : ViewModelWithProduct
    {
        protected readonly IConstructionSiteService _constructionSiteService;
        protected readonly IGenericDataService _genericDataService;
        protected readonly IUiService _uiService;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;
        /// <summary>
        /// Key for every generic data read, write and delete; it is set only when the page is
        /// reached by a new navigation.
        /// </summary>
        private string _scanId;
        private bool _isPopupOpen;

        #region Public Properties

        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set
            {
                if(_isPopupOpen == value)
                    return;

                _isPopupOpen = value;
                OnPropertyChanged(nameof(IsPopupOpen));
            }
        }

        /// <summary>
        /// Derived flag; the IsCancelVisible and IsDeleteVisible setters raise its change, because
        /// nothing else would tell bindings that it moved.
        /// </summary>
        public bool IsNotCancelOrResetVisible => !IsCancelVisible && !IsDeleteVisible;


        private ValidateModel<string> _jobName;
        public ValidateModel<string> JobName
        {
            get => _jobName;
            set
            {
                if(Equals(JobName,value))
                    return;

                _jobName = value;
                OnPropertyChanged(nameof(JobName));
            }
        }

        private string _siteName;
        public string SiteName
        {
            get => _siteName;
            set
            {
                if(string.Equals(_siteName,value,StringComparison.Ordinal))
                    return;

                _siteName = value;
                OnPropertyChanged(nameof(SiteName));
            }
        }

        private ValidateModel<string> _sketchNumber;
        public ValidateModel<string> SketchNumber
        {
            get => _sketchNumber;
            set
            {
                if(Equals(SketchNumber,value))
                    return;

                _sketchNumber = value;
                OnPropertyChanged(nameof(SketchNumber));
            }
        }

        private ValidateModel<string> _sketchItemNumber;
        public ValidateModel<string> SketchItemNumber
        {
            get => _sketchItemNumber;
            set
            {
                if(Equals(SketchItemNumber,value))
                    return;

                _sketchItemNumber = value;
                OnPropertyChanged(nameof(SketchItemNumber));
            }
        }

        private ObservableCollection<JobModel> _jobsList;
        /// <summary>
        /// Filled in OnNavigatingTo with jobs whose IsDone is not true, plus any stored job that is
        /// done; name lookups elsewhere search only this list.
        /// </summary>
        public ObservableCollection<JobModel> JobsList
        {
            get => _jobsList;
            private set
                {
                    if(Equals(JobsList,value))
                        return;

                    _jobsList = value;
                    OnPropertyChanged(nameof(JobsList));
                }
        }

        private JobModel _selectedJob;
        public JobModel SelectedJob
        {
            get { return _selectedJob; }
            set
            {
                if(Equals(_selectedJob, value))
                    return;

                _selectedJob = value;
                OnPropertyChanged(nameof(SelectedJob));
            }
        }


        private bool _isCancelVisible;
        public bool IsCancelVisible
        {
            get => _isCancelVisible;
            set
            {
                if(_isCancelVisible == value)
                    return;

                _isCancelVisible = value;
                // Raised before IsCancelVisible so the derived flag is refreshed whenever one of
                // its inputs changes; IsDeleteVisible does the same.
                OnPropertyChanged(nameof(IsNotCancelOrResetVisible));
                OnPropertyChanged(nameof(IsCancelVisible));
            }
        }

        private bool _isDeleteVisible;
        public bool IsDeleteVisible
        {
            get => _isDeleteVisible;
            set
            {
                if(_isDeleteVisible == value)
                    return;

                _isDeleteVisible = value;
                OnPropertyChanged(nameof(IsNotCancelOrResetVisible));
                OnPropertyChanged(nameof(IsDeleteVisible));
            }
        }

        private bool _isScanVisible;
        public bool IsScanVisible
        {
            get => _isScanVisible;
            set
            {
                if(_isScanVisible == value)
                    return;

                _isScanVisible = value;
                OnPropertyChanged(nameof(IsScanVisible));
            }
        }

        private bool _isLinkVisible;
        public bool IsLinkVisible
        {
            get => _isLinkVisible;
            set
            {
                if(_isLinkVisible == value)
                    return;

                _isLinkVisible = value;
                OnPropertyChanged(nameof(IsLinkVisible));
            }
        }

        private bool _isValidVisible;
        public bool IsValidVisible
        {
            get => _isValidVisible;
            set
            {
                if(_isValidVisible == value)
                    return;

                _isValidVisible = value;
                OnPropertyChanged(nameof(IsValidVisible));
            }
        }

        #endregion

        #region Commands 
        private Command _scanJobCommand;
        public Command ScanJobCommand
        {
            get => _scanJobCommand;

            private set
            {
                if(Equals(_scanJobCommand,value))
                    return;
                _scanJobCommand = value;
                OnPropertyChanged(nameof(ScanJobCommand));
            }
        }

        private Command _linkProductCommand;
        public Command LinkProductCommand
        {
            get => _linkProductCommand;

            private set
            {
                if(Equals(_linkProductCommand,value))
                    return;
                _linkProductCommand = value;
                OnPropertyChanged(nameof(LinkProductCommand));
            }
        }

        private Command _cancelCommand;
        public Command CancelCommand
        {
            get => _cancelCommand;
            private set
            {
                if(Equals(_cancelCommand, value))
                    return;
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        private Command _validateCommand;
        public Command ValidateCommand
        {
            get => _validateCommand;
            private set
            {
                if(Equals(_validateCommand, value))
                    return;
                _validateCommand = value;
                OnPropertyChanged(nameof(ValidateCommand));
            }
        }

        private Command _deleteCommand;
        public Command DeleteCommand
        {
            get => _deleteCommand;
            private set
            {
                if(Equals(_deleteCommand, value))
                    return;
                _deleteCommand = value;
                OnPropertyChanged(nameof(DeleteCommand));
            }
        }

        private Command _openPoPupListCommand;
        public Command OpenPoPupListCommand
        {
            get => _openPoPupListCommand;
            private set
            {
                if (Equals(_openPoPupListCommand, value))
                    return;
                _openPoPupListCommand = value;
                OnPropertyChanged(nameof(OpenPoPupListCommand));
            }
        }

        private Command<string> _openUriCommand;
        public Command<string> OpenUriCommand
        {
            get => _openUriCommand;
            private set
            {
                if(Equals(OpenUriCommand,value))
                    return;
                _openUriCommand = value;
                OnPropertyChanged(nameof(OpenUriCommand));
            }

        }
        #endregion

        public JobDataViewModel(IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            ISettingService settingService,
            IScanService scanService,
            IConstructionSiteService constructionSiteService,
            IGenericDataService genericDataService,
            IPicturesService picturesModelService,
            IProductImageService productImageService,
            IDecoderFactory decoderFactory,
            IDeviceIdentifierService deviceIdentifierService)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesModelService, productImageService)
        {
            _constructionSiteService = constructionSiteService ?? throw new ArgumentNullException(nameof(constructionSiteService));
            _genericDataService = genericDataService ?? throw new ArgumentNullException(nameof(genericDataService));
            // Stored in a separate field although the same service also goes to the base
            // constructor.
            _uiService = uiService ?? throw new ArgumentNullException(nameof(UiService));
            _deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException(nameof(deviceIdentifierService));

            JobName = new ValidateModel<string>();
            JobName.AddRule(x => !String.IsNullOrWhiteSpace(x));
            // The handler is shared with the view model's own PropertyChanged and tells sources
            // apart only by property name, so a "Model" change on any of the three fields runs the
            // site-name update.
            JobName.PropertyChanged += JobDataViewModel_PropertyChanged;

            SketchNumber = new ValidateModel<string>();
            SketchNumber.AddRule(x => !String.IsNullOrWhiteSpace(x));
            SketchNumber.PropertyChanged += JobDataViewModel_PropertyChanged;
            
            SketchItemNumber = new ValidateModel<string>();
            SketchItemNumber.AddRule(x => !String.IsNullOrWhiteSpace(x));
            SketchItemNumber.PropertyChanged += JobDataViewModel_PropertyChanged;

            ScanJobCommand = new Command(async ()=> await ScanJobCommandHandler());

            LinkProductCommand = new Command(async ()=> await LinkProductCommandHandler());
            
            CancelCommand = new Command(CancelCommandHandler);
            ValidateCommand = new Command(async ()=> await ValidateCommandHandler());
            DeleteCommand = new Command(async ()=> await DeleteCommandHandler());

            // The popup command is enabled only while JobName.IsValidate is false.
            OpenPoPupListCommand = new Command(OpenPoPupListCommandHandler, CanOpenPopup);
            OpenUriCommand = new Command<string>(async (url) =>
            {
                try
                {
                    // new Uri throws UriFormatException for a malformed string; that case is only
                    // logged, so a bad link does nothing visible.
                    await Browser.OpenAsync(new Uri(url)).ConfigureAwait(false);
                }
                catch(UriFormatException uriEx)
                {
                    loggerService.TraceDebug("Cannot open. URI is malformed:" + uriEx);
                }
            });
            // The fields already default to false, so each setter returns early and raises no
            // change here.
            IsScanVisible = IsLinkVisible = IsValidVisible = IsDeleteVisible = IsCancelVisible = false;

            JobsList = new ObservableCollection<JobModel>();
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            // Detaching the self-subscription means setting SelectedJob during loading does not
            // close the popup or refill fields through the handler. Detaching before the re-attach
            // at the end keeps a single subscription however often the page is entered. The
            // subscriptions on the three ValidateModels stay active, so Model changes during
            // loading still update SiteName.
            PropertyChanged -= JobDataViewModel_PropertyChanged;

            // Only a new navigation reloads; coming back to an existing page keeps the current
            // fields and list. A null parameters object also skips loading.
            if(parameters?.NavigationMode == NavigationMode.New)
            {
                _scanId = UiService.GetProperty<ScanProperty>("ScanProperty").Id;

                var jobIdTask = _genericDataService.GetGenericDataAsync(_scanId,GenericType.Jobid);
                var jobNameTask = _genericDataService.GetGenericDataAsync(_scanId, GenericType.Sketch);
                var sketchItemTask = _genericDataService.GetGenericDataAsync(_scanId, GenericType.SketchItem);

                await Task.WhenAll(jobNameTask,sketchItemTask,jobIdTask);

                var jobs = await _constructionSiteService.GetAllJobsAsync().ConfigureAwait(true);
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // IsDone == true drops only jobs marked done, so jobs with false or null stay;
                    // the rest are sorted by name.
                    foreach(var job in jobs.Where(x => !(x.IsDone == true)).OrderBy(x=> x.Name))
                    {
                        JobsList.Add(job);
                    }
                    int? jId = null;
                    var jobIdStr = await _genericDataService.GetGenericDataAsync(_scanId, GenericType.Jobid).ConfigureAwait(true);
                    if(!string.IsNullOrEmpty(jobIdStr))
                    {
                        // A stored id that is not a whole number makes int.Parse throw here.
                        jId = int.Parse(jobIdStr);
                    }

                    var jobNameStr = await _genericDataService.GetGenericDataAsync(_scanId, GenericType.Job).ConfigureAwait(true);

                    // Without a stored id the job is looked up by the stored job name; no match
                    // leaves jId null and no job is selected.
                    if(!jId.HasValue)
                    {
                        var result = await _constructionSiteService.GetJobByNameAsync(jobNameStr).ConfigureAwait(true);
                        jId = result?.Id;
                    }
                    if(jId.HasValue)
                    {
                        var res = await _constructionSiteService.GetJobAsync(jId.Value).ConfigureAwait(true);
                        if(res != null)
                        {
                            // A done job is filtered out above, so it is added back here when it
                            // is the stored one. That guarantees First below finds it.
                            if(!JobsList.Any(x => x.Id == res.Id))
                                JobsList.Add(res);
                            SelectedJob = JobsList.First(x=> x.Id == jId);
                            // Moves the selected job to the top of the list. Example: with jobs A,
                            // B, C and stored id of C, the list becomes C, A, B.
                            JobsList.Move(JobsList.IndexOf(SelectedJob),0);
                        }
                    }

                    // Runs before the sketch values are set, so when a job was found the job name
                    // and site shown come from the job record and not from the free text saved
                    // under GenericType.Job. If no job was found, FillFromJob does nothing and the
                    // saved name is shown as it was stored.
                    FillFromJob(SelectedJob);
                    if(SelectedJob == null && !string.IsNullOrEmpty(jobNameStr))
                    {
                        JobName.Model = jobNameStr;
                    }

                    var sketchnum = await _genericDataService.GetGenericDataAsync(_scanId, GenericType.Sketch).ConfigureAwait(true);
                    // An empty stored value leaves the field as it is rather than writing an empty
                    // string.
                    if(!string.IsNullOrEmpty(sketchnum))
                    {
                        SketchNumber.Model = sketchnum;
                    }
                    var sketchItem = await _genericDataService.GetGenericDataAsync(_scanId, GenericType.SketchItem).ConfigureAwait(true);
                    if(!string.IsNullOrEmpty(sketchItem))
                    {
                        SketchItemNumber.Model = sketchItem;
                    }
                    // Runs validation on the loaded values so IsValidate is current before
                    // ButtonVisibiltyManagement reads it below.
                    JobName.RaiseValidation();
                    SketchNumber.RaiseValidation();
                    SketchItemNumber.RaiseValidation();
                });
            }
            ButtonVisibiltyManagement();
            PropertyChanged += JobDataViewModel_PropertyChanged;
        }

        public override async Task OnNavigatedTo(NavigationParameters parameters)
        {
            await base.OnNavigatedTo(parameters);
            // A "ScanJob" value fills the job name only while JobName.IsValidate is false; a
            // non-string value would make the cast throw.
            if(parameters.ContainsKey("ScanJob"))
            {
                if(!JobName.IsValidate)
                    JobName.Model = (string)parameters["ScanJob"];
            }

        }

        #region private methods

        private bool CanOpenPopup()
        {
            // Tied to JobName alone; the sketch fields do not affect whether the list can open.
            return !JobName.IsValidate;
        }

        #endregion

        #region Events Handler

        private void JobDataViewModel_PropertyChanged(object sender,System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This branch returns in all cases, so a SelectedJob change never reaches the Model
            // branch. A null selection changes nothing.
            if(e.PropertyName == nameof(SelectedJob))
            {
                if(SelectedJob != null)
                {
                    // Picking a job in the popup closes it and copies the job's name and site into
                    // the fields.
                    IsPopupOpen = false;
                    FillFromJob(SelectedJob);
                    ButtonVisibiltyManagement();
                }
                return;
            }
            // Reached for a Model change on any of the three fields, so editing a sketch number
            // also recomputes SiteName from the current job name.
            if (e.PropertyName == nameof(ValidateModel<string>.Model))
            {
                if(string.IsNullOrWhiteSpace(JobName.Model))
                {
                    SiteName = string.Empty;
                }
                else
                {
                    // Exact, case-sensitive match. Example: with a job "Bridge" at site "North",
                    // typing "Bridge" shows "North", while "bridge" finds nothing and shows the
                    // irrelevant text.
                    var job = JobsList.FirstOrDefault(x => x.Name == JobName.Model);
                    if(job != null)
                    {
                        SiteName = job.SiteName;
                    }
                    else
                    {
                        SiteName = AppResources.irrelevant;
                    }
                }
                ButtonVisibiltyManagement();
            }
        }
        #endregion


        #region methods

        void ButtonVisibiltyManagement()
        {
            // Example: JobName.Model "A" with IsValidate false, both sketch fields empty.
            // IsValidVisible becomes true, so Link is hidden, Cancel shows and Delete stays hidden
            // because no field has IsValidate set.
            IsScanVisible = !JobName.IsValidate;
            IsValidVisible = (!string.IsNullOrEmpty(JobName.Model) && !JobName.IsValidate) ||
                (!string.IsNullOrEmpty(SketchNumber.Model) && !SketchNumber.IsValidate) ||
                (!string.IsNullOrEmpty(SketchItemNumber.Model) && !SketchItemNumber.IsValidate);
            IsLinkVisible = !IsValidVisible;

            // Delete shows only when nothing is waiting for validation and at least one field has
            // IsValidate set.
            IsDeleteVisible = !IsValidVisible && (JobName.IsValidate || SketchNumber.IsValidate || SketchItemNumber.IsValidate);
            IsCancelVisible = IsValidVisible;
        }

        #endregion

        #region Command handler
        /// <summary>
        /// Moves to the job scan page; a scanned value comes back through the "ScanJob" parameter
        /// handled in OnNavigatedTo.
        /// </summary>
        private async Task ScanJobCommandHandler()
        {
            await NavigationService.NavigateAsync<ScanJobQrViewModel>();
        }

        private async Task LinkProductCommandHandler()
        {
            await NavigationService.NavigateAsync<LinkProductViewModel>();
        }

        private void CancelCommandHandler()
        {
            // Only fields whose IsValidate is false are cleared, so values already validated stay
            // in place.
            if(!JobName.IsValidate)
            {
                JobName.Model = string.Empty;
                SiteName = string.Empty;
            }

            if(!SketchNumber.IsValidate)
            {
                SketchNumber.Model = string.Empty;
            }

            // The sketch item number is cleared whatever its IsValidate state.
            SketchItemNumber.Model = "";
        }

        private async Task ValidateCommandHandler()
        {
            var user = UiService.GetProperty<User>("UserProperty");
            var deviceId = _deviceIdentifierService.GetDeviceId();

            // Validation runs first so each IsValidate below reflects the text the user has just
            // entered.
            JobName.RaiseValidation();
            SketchNumber.RaiseValidation();
            SketchItemNumber.RaiseValidation();

            // Selects the list job whose name matches exactly, or null for free text. A non-null
            // match runs the handler, which overwrites JobName and SiteName with that job's
            // values.
            SelectedJob = JobsList.FirstOrDefault(x => x.Name == JobName.Model);

            ButtonVisibiltyManagement();

            if(JobName.IsValidate)
            {
                // The job id is stored only for a job from the list that has an id; free text
                // stores just the name under GenericType.Job.
                if(SelectedJob != null && SelectedJob.Id.HasValue)
                {
                    await _genericDataService.AddGenericDataAsync(user.UserId,deviceId, _scanId, GenericType.Jobid, SelectedJob.Id.ToString()).ConfigureAwait(false);
                }
                await _genericDataService.AddGenericDataAsync(user.UserId, deviceId, _scanId, GenericType.Job,JobName.Model).ConfigureAwait(false);
            }

            if(SketchNumber.IsValidate)
            {
                await _genericDataService.AddGenericDataAsync(user.UserId, deviceId, _scanId, GenericType.Sketch,SketchNumber.Model).ConfigureAwait(false);
            }
            if(SketchItemNumber.IsValidate)
            {
                await _genericDataService.AddGenericDataAsync(user.UserId,deviceId, _scanId, GenericType.SketchItem,SketchItemNumber.Model).ConfigureAwait(false);
            }
            // Stores the current SelectedJob, which may be null, under the "SelectedJob" property.
            await SaveAssetJobSelected();
        }

        private async Task DeleteCommandHandler()
        {

            var response = await UiService.YesNoAlert(AppResources.caution,
                                                      AppResources.are_you_sure);
            // A "no" answer leaves both the fields and the stored data untouched.
            if(response)
            {
                JobName.Model = string.Empty;
                SiteName = string.Empty;
                SketchNumber.Model = string.Empty;
                SketchItemNumber.Model = string.Empty;
                // Empty text fails the non-blank rule, so after this step no field has IsValidate
                // set and the Delete button is hidden.
                JobName.RaiseValidation();
                SketchNumber.RaiseValidation();
                SketchItemNumber.RaiseValidation();
                ButtonVisibiltyManagement();
                var user = UiService.GetProperty<User>("UserProperty");
                var deviceId = _deviceIdentifierService.GetDeviceId();
                // The four entries are removed one after another, after the screen has already
                // been cleared.
                await _genericDataService.DeleteGenericDataAsync(user.UserId, deviceId, _scanId, GenericType.Job);
                await _genericDataService.DeleteGenericDataAsync(user.UserId, deviceId, _scanId, GenericType.Jobid);
                await _genericDataService.DeleteGenericDataAsync(user.UserId, deviceId, _scanId, GenericType.Sketch);
                await _genericDataService.DeleteGenericDataAsync(user.UserId, deviceId, _scanId, GenericType.SketchItem);
            }
        }

        void OpenPoPupListCommandHandler()
        {
            // Setting a match here runs the handler, which closes the popup. The next line opens
            // it afterwards, so the popup shows with the matching job preselected.
            SelectedJob = JobsList.FirstOrDefault(x => x.Name == JobName.Model);
            IsPopupOpen = true;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// A null job does nothing, so the current name and site stay. Setting JobName.Model also
        /// fires the Model branch of the handler, and SiteName is then set again from the job.
        /// </summary>
        private void FillFromJob(JobModel job)
        {
            if(job != null)
            {
                JobName.Model = job.Name;
                SiteName = job.SiteName;
            }
        }

        /// <summary>
        /// Saves under the "SelectedJob" key; a null SelectedJob is passed through as is.
        /// </summary>
        private async Task SaveAssetJobSelected()
        {
            await UiService.SavePropertyAsync("SelectedJob", SelectedJob).ConfigureAwait(false);
        }

        #endregion
    }
}
