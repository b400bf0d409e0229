/*
 * Drives the screen for one step of a quality-check list: it shows up to four instruction texts,
 * the step's reference picture, and the picture taken for the current scan with its status, author
 * and date. A new navigation reads the list, the step and the ordered step list from the
 * parameters, and BuildSteps then loads the stored picture and status; BuildSteps also runs on
 * later navigations and after a sync. TakePicture captures a photo, stores a Picture record for
 * the scan and step rank, refreshes the view and records the list id as generic data for the scan.
 * SyncStep pushes tracking data and unsent step pictures, refreshes quality data, uploads the
 * remaining pictures and rebuilds the view. GoBack and GoNext move along qcStepList by opening
 * this view model again with a neighbouring step. The methods share qcList, qcStep, qcStepList,
 * currentStepPicture and the "ScanProperty" UI property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FFImageLoading;
using FFImageLoading.Forms;
using PCLStorage;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    /// <summary>
    /// The class is not partial, so members used here but not declared, such as UiService,
    /// NavigationService, ProductService, _scanService, _picturesModelService and IsLoading, come
    /// from ViewModelWithProduct.
    /// </summary>
    public class QualityCheckStepViewModel : ViewModelWithProduct
    {
        /// <summary>
        /// Services only this view model needs; the constructor rejects a null for each of them
        /// with ArgumentNullException.
        /// </summary>
        protected readonly IPictureService _pictureService;
        protected readonly IQualityCheckService _qualityCheckService;
        protected readonly IUserService _userService;
        protected readonly IUploadService _uploadService;
        protected readonly IGenericDataService _genericDataService;
        protected readonly IDelay _delay;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;

        #region Commands

        /// <summary>
        /// Only the constructor assigns the command properties, and their setters raise change
        /// notification only when the instance really changes.
        /// </summary>
        private Command _takePictureCommand;

        public Command TakePictureCommand
        {
            get => _takePictureCommand;
            private set
            {
                if (Equals(_takePictureCommand, value)) return;
                _takePictureCommand = value;
                OnPropertyChanged(nameof(TakePictureCommand));
            }
        }

        private Command _goBackCommand;

        public Command GoBackCommand
        {
            get => _goBackCommand;
            private set
            {
                if (Equals(_goBackCommand, value)) return;
                _goBackCommand = value;
                OnPropertyChanged(nameof(GoBackCommand));
            }
        }

        private Command _goNextCommand;

        public Command GoNextCommand
        {
            get => _goNextCommand;
            private set
            {
                if (Equals(_goNextCommand, value)) return;
                _goNextCommand = value;
                OnPropertyChanged(nameof(GoNextCommand));
            }
        }

        private Command _syncStepCommand;

        public Command SyncStepCommand
        {
            get => _syncStepCommand;
            private set
            {
                if (Equals(_syncStepCommand, value)) return;
                _syncStepCommand = value;
                OnPropertyChanged(nameof(SyncStepCommand));
            }
        }

        /// <summary>
        /// The property over this field raises no change notification, so the view sees only the
        /// value present when it binds; the constructor sets it before any binding.
        /// </summary>
        public ICommand pictureClickedCommand;

        public ICommand PictureClickedCommand => pictureClickedCommand;

        public ICommand pictureRefClickedCommand;
        public ICommand PictureRefClickedCommand => pictureRefClickedCommand;

        #endregion

        #region Attributes

        /// <summary>
        /// These are set only by a New navigation in OnNavigatingTo. BuildSteps, GetRefPicture,
        /// TakePicture and the navigation methods read qcStep, so they expect that navigation to
        /// have run first.
        /// </summary>
        QcList qcList = null;
        QcStep qcStep;
        List<QcStep> qcStepList;

        /// <summary>
        /// The Picture record for the current scan and step rank, or null when none has been taken;
        /// SetPictureStatus reads its Status, so that method is called only after this is non-null.
        /// </summary>
        private Picture currentStepPicture;

        private ImageSource _StatusImg;

        /// <summary>
        /// Like the other bound properties below, the setter skips notification when the new value
        /// equals the current one.
        /// </summary>
        public ImageSource StatusImg
        {
            get => _StatusImg;
            set
            {
                if (Equals(_StatusImg, value)) return;
                _StatusImg = value;
                OnPropertyChanged(nameof(StatusImg));
            }
        }

        private ImageSource _RefPictureUrl;

        public ImageSource RefPictureUrl
        {
            get => _RefPictureUrl;
            set
            {
                if (Equals(_RefPictureUrl, value)) return;
                _RefPictureUrl = value;
                OnPropertyChanged(nameof(RefPictureUrl));
            }
        }

        private string _StatusTxt;

        public string StatusTxt
        {
            get => _StatusTxt;
            set
            {
                if (string.Equals(_StatusTxt, value, StringComparison.Ordinal)) return;
                _StatusTxt = value;
                OnPropertyChanged(nameof(StatusTxt));
            }
        }

        /// <summary>
        /// Color is a struct, so == compares its channel values rather than references.
        /// </summary>
        private Color statusTxtColor;

        public Color StatusTxtColor
        {
            get => statusTxtColor;
            set
            {
                if (statusTxtColor == value) return;
                statusTxtColor = value;
                OnPropertyChanged(nameof(StatusTxtColor));
            }
        }

        private ImageSource _StepPicture;

        public ImageSource StepPicture
        {
            get => _StepPicture;
            set
            {
                if (Equals(_StepPicture, value)) return;
                _StepPicture = value;
                OnPropertyChanged(nameof(StepPicture));
            }
        }

        private string listTitle;

        public string ListTitle
        {
            get => listTitle;
            set
            {
                if (string.Equals(listTitle, value, StringComparison.Ordinal)) return;
                listTitle = value;
                OnPropertyChanged(nameof(ListTitle));
            }
        }

        private string stepTitle;

        public string StepTitle
        {
            get => stepTitle;
            set
            {
                if (string.Equals(stepTitle, value, StringComparison.Ordinal)) return;
                stepTitle = value;
                OnPropertyChanged(nameof(StepTitle));
            }
        }

        /// <summary>
        /// TextStep1 to TextStep4 hold the names of the first four instructions in order; any
        /// further instructions are not shown.
        /// </summary>
        private string textStep1;

        public string TextStep1
        {
            get => textStep1;
            set
            {
                if (string.Equals(textStep1, value, StringComparison.Ordinal)) return;
                textStep1 = value;
                OnPropertyChanged(nameof(TextStep1));
            }
        }

        private string textStep2;

        public string TextStep2
        {
            get => textStep2;
            set
            {
                if (string.Equals(textStep2, value, StringComparison.Ordinal)) return;
                textStep2 = value;
                OnPropertyChanged(nameof(TextStep2));
            }
        }

        private string textStep3;

        public string TextStep3
        {
            get => textStep3;
            set
            {
                if (string.Equals(textStep3, value, StringComparison.Ordinal)) return;
                textStep3 = value;
                OnPropertyChanged(nameof(TextStep3));
            }
        }

        private string textStep4;

        public string TextStep4
        {
            get => textStep4;
            set
            {
                if (string.Equals(textStep4, value, StringComparison.Ordinal)) return;
                textStep4 = value;
                OnPropertyChanged(nameof(TextStep4));
            }
        }

        /// <summary>
        /// Holds the picture's own date when a picture exists, and the current UTC time otherwise
        /// (see BuildSteps).
        /// </summary>
        private DateTime _pictureDate;

        public DateTime PictureDate
        {
            get => _pictureDate;
            set
            {
                if (DateTime.Equals(_pictureDate, value)) return;
                _pictureDate = value;
                OnPropertyChanged(nameof(PictureDate));
            }
        }

        private string _pictureAuthor;

        public string PictureAuthor
        {
            get => _pictureAuthor;
            set
            {
                if (string.Equals(_pictureAuthor, value, StringComparison.Ordinal)) return;
                _pictureAuthor = value;
                OnPropertyChanged(nameof(PictureAuthor));
            }
        }

        #endregion


        /// <summary>
        /// Shared services go to the base class; the rest are stored after the null checks, and
        /// then every command is wired to its handler.
        /// </summary>
        public QualityCheckStepViewModel(IGenericDataService genericDataService,
                                         IUploadService uploadService,
                                         IPictureService pictureService,
                                         IPicturesService picturesService,
                                         IProductImageService productImageService,
                                         IQualityCheckService qualityCheckService,
                                         IUiService uiService,
                                         Utils.INavigationService navigationService,
                                         ILoggerService loggerService,
                                         IWeldingService weldingService,
                                         IProductService productService,
                                         ICommonService commonService,
                                         ISettingService settingService,
                                         IScanService scanService,
                                         IDecoderFactory decoderFactory,
                                         IUserService userService,
                                         IDelay delay,
                                         IDeviceIdentifierService deviceIdentifierService)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService)
        {
            _pictureService = pictureService ?? throw new ArgumentNullException(nameof(pictureService));
            _qualityCheckService = qualityCheckService ?? throw new ArgumentNullException(nameof(qualityCheckService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _uploadService = uploadService ?? throw new ArgumentNullException(nameof(uploadService));
            _genericDataService = genericDataService ?? throw new ArgumentNullException(nameof(genericDataService));
            _delay = delay ?? throw new ArgumentNullException(nameof(delay));
            _deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException(nameof(deviceIdentifierService));

            // TakePicture is async void and is passed directly; its own catch handles failures,
            // because nothing awaits it.
            TakePictureCommand = new Command(TakePicture);
            GoBackCommand = new Command(async () => await GoBack());
            GoNextCommand = new Command(async () => await GoNext());

            pictureClickedCommand = new Command(async () => await PictureClicked());
            pictureRefClickedCommand = new Command(async () => await PictureRefClicked());

            SyncStepCommand = new Command(async () => await SyncStep());
        }

        /// <summary>
        /// refreshStepsOK and refreshQCOK decide whether the final upload pass runs. Both start
        /// false and are read later inside the lambda posted to the main thread.
        /// </summary>
        private async Task SyncStep()
        {
            bool refreshStepsOK;
            bool refreshQCOK;
            try
            {
                refreshStepsOK = false;
                refreshQCOK = false;
                IsLoading = true;
                // The real scan id is resolved from the stored scan's id; when there is no stored
                // scan, null is passed.
                var scan = UiService.GetProperty<ScanProperty>("ScanProperty");
                var realScanId = await ProductService.GetRealScanIdForVQRAsync(scan?.Id);
                // The resolved id replaces the stored one only when the scan has a non-empty id.
                // Saving it means later reads of "ScanProperty" in BuildSteps and TakePicture see
                // the new id.
                if (!string.IsNullOrEmpty(scan?.Id))
                {
                    scan.Id = realScanId;
                    await UiService.SavePropertyAsync("ScanProperty", scan, false);
                }
                await _scanService.SendTrackingDataByScanIdAsync(scan.Id);
                // The request carries one id, the current scan, so only that scan's quality data
                // is refreshed.
                QualityCheckRequest qcIds = new QualityCheckRequest() { Ids = new List<string>() { scan.Id }.AsEnumerable() };
                var picturesNotSent = await _picturesModelService.GetNotSentPicturesByScanId(scan.Id);
                // The scan's unsent pictures are synced one at a time, and refreshStepsOK keeps
                // only the result of the last call. Results true then false leave it false; with
                // no unsent pictures it stays false and the upload pass below is skipped.
                foreach (var pic in picturesNotSent)
                {
                    QualityStep qualityStep = new QualityStep()
                    {
                        Ids = scan.Id,
                        Picture = pic
                    };
                    // ConfigureAwait(false) lets the rest of the method resume off the UI thread,
                    // which is why the UI work below is posted through BeginInvokeOnMainThread.
                    var refreshStep = await _qualityCheckService.SyncStepQa(qualityStep, scan.Id).ConfigureAwait(false);
                    refreshStepsOK = refreshStep;
                }
                var refreshQC = await _scanService.GetUpdatedQualitiesDataAsync(qcIds).ConfigureAwait(false);
                refreshQCOK = refreshQC;
                // SyncStep does not await the posted lambda, so failures inside it are handled by
                // the inner catch and never reach the outer ones.
                UiService.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        if (refreshStepsOK && refreshQCOK)
                        {
                            // GetNotSentPictures takes no scan id, so this pass uploads every
                            // unsent picture it returns, not only this scan's. The container token
                            // is fetched once and reused for each upload.
                            if (await _picturesModelService.GetCountNotSentPictures() > 0)
                            {
                                IEnumerable<Picture> pics = await _picturesModelService.GetNotSentPictures();
                                var container = await _uploadService.GetContainerUrlToken();
                                foreach (var pic in pics)
                                {

                                    await _uploadService.UploadPicture(pic, container);
                                }
                            }
                        }
                        // The view is rebuilt from storage whether or not both refreshes
                        // succeeded.
                        await BuildSteps();
                        // The loading indicator is cleared once the sync ends, whatever its result.
                        // The catch blocks clear it through ManageException.
                        IsLoading = false;
                    }
                    catch (Exception e)
                    {
                        ManageException(e);
                        await UiService.OkAlert(AppResources.caution, AppResources.errorServerUnreachable);
                    }
                });
            }
            catch (NoNetWorkException ex)
            {
                ManageException(ex);
                await UiService.OkAlert(AppResources.caution, AppResources.no_network);
            }
            catch (Exception e)
            {
                ManageException(e);
                await UiService.OkAlert(AppResources.caution, AppResources.errorServerUnreachable);
            }
        }

        /// <summary>
        /// Delegates to the base class first, then loads the step only when parameters are present.
        /// </summary>
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            if (parameters != null)
            {
                // Only a new navigation reloads the list, step, instructions and reference
                // picture. Other modes, such as coming back from the picture page, keep these
                // fields and just rebuild the step picture and status from storage.
                if (parameters?.NavigationMode == NavigationMode.New)
                {
                    qcList = parameters.GetValue<QcList>("QCList");
                    qcStep = parameters.GetValue<QcStep>("QCStep");
                    qcStepList = parameters.GetValue<List<QcStep>>("QCStepList");
                    ListTitle = qcList.Name;
                    StepTitle = qcStep.Name;
                    IEnumerable<QcInstruction> qcIntructions = await _qualityCheckService.GetAllQcIntructionsByStepAsync(qcStep);
                    ObservableCollection<QcInstruction> instructions = new ObservableCollection<QcInstruction>();
                    // i counts the instructions from 1, and case n copies instructions[n-1], the
                    // item just added. With three instructions, TextStep1 to TextStep3 are set and
                    // TextStep4 keeps its previous value.
                    int i = 1;
                    foreach (QcInstruction qcI in qcIntructions)
                    {
                        instructions.Add(qcI);
                        switch (i)
                        {
                            case 1:
                                TextStep1 = instructions[0].Name;
                                break;
                            case 2:
                                TextStep2 = instructions[1].Name;
                                break;
                            case 3:
                                TextStep3 = instructions[2].Name;
                                break;
                            case 4:
                                TextStep4 = instructions[3].Name;
                                break;
                        }
                        i++;
                    }
                    await GetRefPicture();

                }
                await BuildSteps();
            }
        }

        /// <summary>
        /// Looks up the stored picture by the step rank and the scan id from "ScanProperty", then
        /// fills the picture, date, author and status, or resets them when no picture exists.
        /// </summary>
        private async Task BuildSteps()
        {
            ScanProperty scan = UiService.GetProperty<ScanProperty>("ScanProperty");
            currentStepPicture = await _picturesModelService.GetPictureStep(qcStep.Rank, scan.Id);
            if (currentStepPicture != null)
            {

                // clear is false here, so a normal reload does not wipe the image caches.
                await GetPictureFromStorage(scan.Id, false);

                PictureDate = currentStepPicture.Date;
                // The author starts empty and is filled only when the picture has an AuthorId and
                // the user is found. The label uses the user's Name, or Login when Name is null or
                // empty.
                PictureAuthor = string.Empty;
                if (currentStepPicture.AuthorId.HasValue)
                {
                    var user = await _userService.GetUserAsync(currentStepPicture.AuthorId.Value);

                    if (user != null)
                    {
                        PictureAuthor = string.IsNullOrEmpty(user.Name) ? $"{AppResources.welding_by_label} {user.Login}" : $"{AppResources.welding_by_label} {user.Name}";
                    }
                }
                SetPictureStatus();
            }
            else
            {
                // With no picture, the view falls back to the to-check badge, text and grey color
                // that SetPictureStatus also uses as its default.
                StepPicture = null;
                PictureDate = DateTime.UtcNow;
                PictureAuthor = null;
                StatusImg = ImageSource.FromResource("TraceApp.Assets.pastille_qc_to_check.png");
                StatusTxt = AppResources.quality_check_to_check;
                StatusTxtColor = (Color)Application.Current.Resources["dark_grey"];
            }
        }

        /// <summary>
        /// Uses the local file named by the step's PhotoName. When PhotoName is null or no file is
        /// found, the embedded no-photography SVG is shown instead.
        /// </summary>
        private async Task GetRefPicture()
        {
            if (qcStep.PhotoName != null)
            {
                IFile picture = await _picturesModelService.GetPictureRefFile(qcStep.PhotoName);
                if (picture != null)
                {
                    RefPictureUrl = ImageSource.FromFile(picture.Path);
                    return;
                }
            }
            RefPictureUrl = new EmbeddedResourceImageSource("TraceApp.Assets.VectorImages.no_photography.svg", typeof(App).Assembly);
        }

        private async Task GotoQCListCommandHandler()
        {
            await NavigationService.NavigateAsync<QCListViewModel>();
        }

        /// <summary>
        /// Shows the stored file for scanId and the step rank, or clears the picture when there is
        /// none.
        /// </summary>
        private async Task GetPictureFromStorage(string scanId, bool clear)
        {
            var scan = UiService.GetProperty<ScanProperty>("ScanProperty");
            var file = await _picturesModelService.GetPictureFile(scanId, qcStep.Rank);
            if (file != null)
            {
                // Setting null first makes the next assignment a real change even when the new
                // source would equal the old one. With clear, it waits 100 ms and then empties
                // FFImageLoading's memory and disk caches, so a photo retaken under the same file
                // name is read again rather than taken from a cache.
                StepPicture = null;
                if (clear)
                {
                    await _delay.WaitAsync(100);
                    ImageService.Instance.InvalidateMemoryCache();
                    await ImageService.Instance.InvalidateDiskCacheAsync();
                }
                StepPicture = ImageSource.FromFile(file.Path);
            }
            else
            {
                StepPicture = null;
            }
        }

        /// <summary>
        /// Builds the file name from the scan id and step rank; scan "S1" at rank 3 gives
        /// "S1_picture_3.jpg". That keeps one picture file per scan and step.
        /// </summary>
        private async void TakePicture()
        {
            var scan = UiService.GetProperty<ScanProperty>("ScanProperty");
            string picName = $"{scan.Id}_picture_{qcStep.Rank}.jpg";
            try
            {
                // A record is stored and the view refreshed only when the picture service reports
                // a successful capture.
                if (await _pictureService.TakePicture("Pictures", picName, 70, 1920))
                {
                    var currentUser = UiService.GetProperty<User>("UserProperty");
                    string deviceToken = _deviceIdentifierService.GetDeviceId();

                    // The new record names the current user as both author and user, starts in the
                    // to-check status, and is marked neither sent nor synced.
                    var picture = new Picture()
                    {
                        ScanId = scan.Id,
                        Rank = qcStep.Rank,
                        AuthorId = currentUser.UserId,
                        Status = QualityCheckStatus.QualityCheckStatusToCheck,
                        UserId = currentUser.UserId,
                        DeviceId = deviceToken,
                        Date = DateTime.UtcNow,
                        Sent = false,
                        Synced = false,
                    };
                    await _picturesModelService.AddOrUpdatePictureAsync(picture);
                    // currentStepPicture is replaced before the refresh, and clear is true, so the
                    // new photo bypasses the image caches.
                    currentStepPicture = picture;
                    await GetPictureFromStorage(scan.Id, true);
                    PictureDate = picture.Date;
                    // Unlike BuildSteps, the author text here uses the current user's Name with no
                    // Login fallback.
                    PictureAuthor = AppResources.welding_by_label + " " + currentUser.Name;
                    SetPictureStatus();
                    // Set data tablet identifier
                    string currentDataTablet = await _genericDataService.GetGenericDataAsync(scan.Id, GenericType.QCIdentifier).ConfigureAwait(false);
                    var currentSelectedDataTablet = qcList.Id.ToString();
                    if (!(currentSelectedDataTablet.Equals(currentDataTablet)))
                    {
                        await _genericDataService.AddGenericDataAsync(currentUser.UserId, deviceToken, scan.Id, GenericType.QCIdentifier, currentSelectedDataTablet);
                    }

                }
            }
            catch
            {
                await UiService.OkAlert("Error", AppResources.error_camera);
            }
        }

        /// <summary>
        /// Maps currentStepPicture.Status to the badge image, text and color. Approved,
        /// not-approved and updated each return early with their own styling; to-check, a null
        /// status and any other value fall through to the grey to-check styling after the switch.
        /// </summary>
        private void SetPictureStatus()
        {
            QualityCheckStatus? status = currentStepPicture.Status;
            if (status.HasValue)
            {
                switch (status.Value)
                {
                    case QualityCheckStatus.QualityCheckStatusToCheck:
                        break;
                    case QualityCheckStatus.QualityCheckStatusApproved:
                        StatusImg = ImageSource.FromResource("TraceApp.Assets.pastille_qc_approved.png");
                        StatusTxt = AppResources.quality_check_approved;
                        StatusTxtColor = (Color)Application.Current.Resources["dark_green"];
                        return;
                    case QualityCheckStatus.QualityCheckStatusNotApproved:
                        StatusImg = ImageSource.FromResource("TraceApp.Assets.pastille_qc_not_approved.png");
                        StatusTxt = AppResources.quality_check_not_approved;
                        StatusTxtColor = (Color)Application.Current.Resources["dark_red"];
                        return;
                    case QualityCheckStatus.QualityCheckStatusUpdated:
                        StatusImg = ImageSource.FromResource("TraceApp.Assets.pastille_qc_updated.png");
                        StatusTxt = AppResources.quality_check_updated;
                        StatusTxtColor = (Color)Application.Current.Resources["dark_orange"];
                        return;
                    default:
                        break;
                }
            }

            StatusImg = ImageSource.FromResource("TraceApp.Assets.pastille_qc_to_check.png");
            StatusTxt = AppResources.quality_check_to_check;
            StatusTxtColor = (Color)Application.Current.Resources["dark_grey"];
        }

        /// <summary>
        /// Passes the current picture record to the picture page; it is null when no picture has
        /// been taken for this step.
        /// </summary>
        private async Task PictureClicked()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add("Picture", currentStepPicture);
            await NavigationService.NavigateAsync<PictureViewModel>(navigationParameters);
        }

        /// <summary>
        /// Passes only the list and step ids, not the objects, to the reference-picture page.
        /// </summary>
        private async Task PictureRefClicked()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add("list", qcList.Id);
            navigationParameters.Add("step", qcStep.Id);
            await NavigationService.NavigateAsync<PictureRefViewModel>(navigationParameters);
        }

        /// <summary>
        /// On the first step, going back leaves the sequence for QualityCheckViewModel. Otherwise
        /// it opens a fresh page for the previous step, carrying the same list and step list, so
        /// that page runs a New navigation.
        /// </summary>
        private async Task GoBack()
        {
            if (qcStepList != null && qcList != null)
            {
                int currentIndex = qcStepList.FindIndex(x => x.Id == qcStep.Id);
                if (currentIndex == 0)
                {
                    await NavigationService.NavigateAsync<QualityCheckViewModel>();
                }
                else
                {
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Add("QCList", qcList);
                    navigationParameters.Add("QCStep", qcStepList[currentIndex - 1]);
                    navigationParameters.Add("QCStepList", qcStepList);
                    await NavigationService.NavigateAsync<QualityCheckStepViewModel>(navigationParameters);
                }
            }
            else
            {
                await NavigationService.NavigateAsync<QualityCheckViewModel>();
            }
        }

        /// <summary>
        /// On the last step, going next returns to QualityCheckViewModel; otherwise it opens the
        /// following step. The conditional keeps the index in range: with 5 steps and index 2, the
        /// step at index 3 is passed.
        /// </summary>
        private async Task GoNext()
        {
            if (qcStepList != null && qcList != null)
            {
                int currentIndex = qcStepList.FindIndex(x => x.Id == qcStep.Id);
                if (currentIndex == qcStepList.Count - 1)
                {
                    await NavigationService.NavigateAsync<QualityCheckViewModel>();
                }
                else
                {
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Add("QCList", qcList);
                    navigationParameters.Add("QCStep", currentIndex + 1 < qcStepList.Count ? qcStepList[currentIndex + 1] : qcStepList.Last());
                    navigationParameters.Add("QCStepList", qcStepList);
                    await NavigationService.NavigateAsync<QualityCheckStepViewModel>(navigationParameters);
                }
            }
            else
            {
                await NavigationService.NavigateAsync<QualityCheckViewModel>();
            }
        }

        /// <summary>
        /// Every handled failure is logged and clears IsLoading, so the loading indicator does not
        /// stay on after an error.
        /// </summary>
        private void ManageException(Exception ex)
        {
            LoggerService.TraceException(ex);
            IsLoading = false;
        }
    }
}
