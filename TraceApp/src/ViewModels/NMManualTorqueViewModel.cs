/*
 * Handles manual torque entry, where the user enters or reuses a tool's brand, model and serial
 * number, takes a tool photo and moves on. On arrival the tool stored under "NMLastTool" fills the
 * fields, and FetchPicture shows the photo named under "NMLastToolPicture" and creates a pending
 * ToolPicture record if none exists yet. TakePicture saves a photo named from the scan id and a
 * UTC time, builds the matching record, stores the filename and reloads the image. Next requires a
 * picture, stores the tool, queues the upload of _currentToolPicture, then opens the bolt screen
 * when the scan's torque has measurements and the settings screen otherwise. _currentToolPicture
 * is shared by FetchPicture, TakePicture, the picture page and the upload.
 */
using LanriVex;
using FFImageLoading;
using PCLStorage;
using System;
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
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    public class NMManualTorqueViewModel : NMMainViewModel
    {

        #region -------------- Fields -------------------

        protected readonly ITorqueService _torqueService;
        protected readonly IMeasurementService _measurementService;
        protected readonly IPictureService _pictureService;
        protected readonly IDelay _delay;
        protected readonly IUploadService _uploadService;
        /// <summary>
        /// Filled from picturesModelService, the same argument the base class receives.
        /// </summary>
        protected readonly IPicturesService _picturesService;
        /// <summary>
        /// Supplies the DeviceId stamped on every ToolPicture record built here.
        /// </summary>
        protected readonly IDeviceIdentifierService _deviceIdentifierService;
        /// <summary>
        /// Record that Next uploads and the picture page receives; it is null until FetchPicture or
        /// TakePicture sets it, FetchPicture never replaces it once set, and ClearCommandHandler
        /// does not reset it.
        /// </summary>
        ToolPicture _currentToolPicture;

        #endregion

        #region -------------- Properties --------------

        ImageSource _toolPicture;
        public ImageSource ToolPicture
        {
            get { return _toolPicture; }
            set
            {
                if (Object.Equals(_toolPicture, value))
                    return;

                _toolPicture = value;
                OnPropertyChanged();
            }
        }

        Command _clearCommand;
        public Command ClearCommand
        {
            get => _clearCommand;
            private set
            {
                if (Object.Equals(_clearCommand, value))
                    return;

                _clearCommand = value;
                OnPropertyChanged();
            }
        }

        Command _cancelCommand;
        public Command CancelCommand
        {
            get => _cancelCommand;
            private set
            {
                if (Object.Equals(_cancelCommand, value))
                    return;

                _cancelCommand = value;
                OnPropertyChanged();
            }
        }

        Command _takePictureCommand;
        public Command TakePictureCommand
        {
            get => _takePictureCommand;
            private set
            {
                if (Object.Equals(_takePictureCommand, value))
                    return;

                _takePictureCommand = value;
                OnPropertyChanged();
            }
        }

        Command _nextCommand;
        public Command NextCommand
        {
            get => _nextCommand;
            private set
            {
                if (Object.Equals(_nextCommand, value))
                    return;

                _nextCommand = value;
                OnPropertyChanged();
            }
        }

        Command _pictureClickedCommand;
        public Command PictureClickedCommand
        {
            get => _pictureClickedCommand;
            private set
            {
                if (Object.Equals(_pictureClickedCommand, value))
                    return;

                _pictureClickedCommand = value;
                OnPropertyChanged();
            }
        }
        string _brand;
        public string Brand
        {
            get => _brand;
            set
            {
                if (String.Equals(_brand, value))
                    return;

                _brand = value;
                OnPropertyChanged();
            }
        }


        string _model;
        public string Model
        {
            get => _model;
            set
            {
                if (String.Equals(_model, value))
                    return;

                _model = value;
                OnPropertyChanged();
            }
        }

        string _serialnumber;
        public string SerialNumber
        {
            get => _serialnumber;
            set
            {
                if (String.Equals(_serialnumber, value, StringComparison.Ordinal))
                    return;

                _serialnumber = value;
                OnPropertyChanged();
            }
        }

        DateTime _pictureDate;
        public DateTime PictureDate
        {
            get => _pictureDate;
            set
            {
                // DateTime.Equals compares ticks only, ignoring Kind; ClearCommandHandler sets
                // default(DateTime).
                if (DateTime.Equals(_pictureDate, value))
                    return;

                _pictureDate = value;
                OnPropertyChanged();
            }
        }

        string _pictureAuthor;
        public string PictureAuthor
        {
            get => _pictureAuthor;
            set
            {
                if (String.Equals(_pictureAuthor, value, StringComparison.Ordinal))
                    return;

                _pictureAuthor = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region -------------- Constructor --------------


        public NMManualTorqueViewModel(IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            ISettingService settingService,
            IScanService scanService,
            IDecoderFactory decoderFactory,
            IPicturesService picturesModelService,
            IPictureService pictureService,
            IProductImageService productImageService,
            ITorqueService torqueService,
            IMeasurementService measurementService,
            IGenericDataService genericDataService,
            IDelay delay,
            IUploadService uploadService,
            IDeviceIdentifierService deviceIdentifierService) :
            base(uiService, navigationService, loggerService, weldingService,
                productService, commonService, settingService, scanService, decoderFactory,
                picturesModelService, productImageService, torqueService, measurementService, genericDataService)
        {
            _torqueService = torqueService ?? throw new ArgumentNullException(nameof(torqueService));
            _measurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            _pictureService = pictureService ?? throw new ArgumentNullException(nameof(pictureService));
            _delay = delay ?? throw new ArgumentNullException(nameof(delay));
            _uploadService = uploadService ?? throw new ArgumentNullException(nameof(uploadService));
            _picturesService = picturesModelService ?? throw new ArgumentNullException(nameof(picturesModelService));
            _deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException(nameof(deviceIdentifierService));

            // TakePicture is async void and handles its own exceptions in its catch block.
            ClearCommand = new Command(ClearCommandHandler);
            CancelCommand = new Command(CancelCommandHandler);
            NextCommand = new Command(async () => await NextCommandHandler());
            PictureClickedCommand = new Command(async () => await PictureClickedCommandHandler());
            TakePictureCommand = new Command(TakePicture);
        }
        #endregion

        #region -------------- Public Methods -----------

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            // Written by NextCommandHandler; on a first visit it is null and the fields stay as
            // they are.
            var lastTool = UiService.GetProperty<NMTool>("NMLastTool");

            if (lastTool != null)
            {
                Brand = lastTool.Brand;
                SerialNumber = lastTool.SerialNumber;
                Model = lastTool.Model;
            }

            // Runs after the fields are filled, so the picture and its record load last.
            await FetchPicture();
        }

        #endregion

        #region -------------- Private Methods ----------

        /// <summary>
        /// Resets only what is on screen; stored properties and _currentToolPicture stay, and with
        /// ToolPicture now null Next shows the picture alert until a photo is taken or the page is
        /// reopened.
        /// </summary>
        void ClearCommandHandler()
        {
            Brand = String.Empty;
            SerialNumber = String.Empty;
            Model = String.Empty;
            ToolPicture = null;
            PictureDate = default(DateTime);
            PictureAuthor = null;
        }

        void CancelCommandHandler()
        {
            NavigationService.GoBackAsync();
        }

        async Task NextCommandHandler()
        {
            // Only the picture is required; Brand, Model and SerialNumber may be empty.
            if (ToolPicture == null)
            {
                await UiService.OkAlert(AppResources.caution, AppResources.tool_picture);
            }
            else
            {
                var tool = new NMTool
                {
                    Brand = Brand,
                    Model = Model,
                    SerialNumber = SerialNumber
                };

                // "NMTool" is stored for the following steps and "NMLastTool" so the next visit to
                // this page is prefilled.
                await UiService.SavePropertyAsync("NMTool", tool);
                await UiService.SavePropertyAsync("NMLastTool", tool);

                // SyncStep only queues the upload on the main thread and returns. Navigation below
                // does not wait for the upload to finish; upload errors are shown from inside the
                // queued delegate.
                await SyncStep();

                // ScanProperty comes from the base class; its Id selects the torque record for
                // this scan.
                var torque = await _torqueService.GetTorqueAsync(ScanProperty.Id);

                // A null torque and a torque with no measurements both lead to the settings
                // screen.
                if (torque != null && torque.Measurements.Count > 0)
                {
                    // The newest measurement by CreatedAt sets the count; for example, six entries
                    // in its MeasurementOrderedArray pass "6" to FetchMeasurements.
                    var lastMeasurement = torque.Measurements.OrderBy(m => m.CreatedAt).Last();
                    TorqueLimits = _measurementService.FetchTorqueLimits(torque.TorqueTarget);
                    TorqueMeasurements = _measurementService.FetchMeasurements(lastMeasurement.MeasurementOrderedArray.Count.ToString(), null, TorqueLimits);
                    // Both results are stored as properties, and NMBoltViewModel is opened
                    // afterwards.
                    await UiService.SavePropertyAsync("TorqueTarget", TorqueLimits);
                    await UiService.SavePropertyAsync("NMMeasurements", TorqueMeasurements);
                    await NavigationService.NavigateAsync<NMBoltViewModel>();
                }
                else
                {
                    await NavigationService.NavigateAsync<NMSettingsViewModel>();
                }
            }
        }

        async Task FetchPicture()
        {
            // Written by TakePicture; when it is null or empty the method returns before building
            // a record, so _currentToolPicture can stay null.
            var filename = UiService.GetProperty<string>("NMLastToolPicture");

            if (String.IsNullOrEmpty(filename))
                return;

            IFile file = await _picturesService.GetToolPictureFile(filename);

            if (file != null)
            {
                // Same sequence as GetPictureFromStorage with clear set to true.
                ToolPicture = null;
                await _delay.WaitAsync(100);
                ImageService.Instance.InvalidateMemoryCache();
                await ImageService.Instance.InvalidateDiskCacheAsync();
                ToolPicture = ImageSource.FromFile(file.Path);
            }
            else
            {
                ToolPicture = null;
            }
            // The photo taken keeps its record, whose date names the file that Next uploads.
            if (_currentToolPicture != null)
                return;

            // Otherwise the ToolPicture record is built even when the file is missing, with the
            // current time. user is assumed non-null and would throw otherwise.
            var user = UiService.GetProperty<User>("UserProperty");
            var deviceId = _deviceIdentifierService.GetDeviceId();

            // Date is the current UTC time, not when the stored photo was taken.
            var picture = new ToolPicture
            {
                ScanId = ScanProperty.Id,
                AuthorId = user.UserId,
                Status = QualityCheckStatus.Pending,
                UserId = user.UserId,
                DeviceId = deviceId,
                Date = DateTime.UtcNow,
                Sent = false,
            };

            PictureDate = picture.Date;
            PictureAuthor = AppResources.welding_by_label + " " + user.Name;
            _currentToolPicture = picture;
        }
        async void TakePicture()
        {
            // Taken once so that the filename and the record's Date share the same instant; scan
            // id 42 gives "42_" followed by the formatted time and "_tool.jpg", with a literal T
            // between date and time.
            var date = DateTime.UtcNow;
            var filename = $"{ScanProperty.Id}_{date.ToString("yyyyMMddTHHmmss")}_tool.jpg";

            try
            {
                // A false result leaves the record, the stored properties and the image unchanged.
                var photo = await _pictureService.TakePicture("Pictures", filename, 70, 1920);

                if (photo)
                {
                    var user = UiService.GetProperty<User>("UserProperty");
                    var deviceId = _deviceIdentifierService.GetDeviceId();

                    var picture = new ToolPicture
                    {
                        ScanId = ScanProperty.Id,
                        AuthorId = user.UserId,
                        Status = QualityCheckStatus.Pending,
                        UserId = user.UserId,
                        DeviceId = deviceId,
                        Date = date,
                        Sent = false,
                    };

                    PictureDate = picture.Date;
                    PictureAuthor = AppResources.welding_by_label + " " + user.Name;
                    // Replaces any record that FetchPicture created, so Next uploads the record
                    // that matches this photo.
                    _currentToolPicture = picture;

                    // "NMToolPicture" is stored for later steps and "NMLastToolPicture" for
                    // FetchPicture on the next visit.
                    await UiService.SavePropertyAsync("NMToolPicture", filename);
                    await UiService.SavePropertyAsync("NMLastToolPicture", filename);

                    // The camera catch block below also covers this load and the property saves,
                    // so a failure in any of them shows the camera error.
                    await GetPictureFromStorage(filename, true);
                }
            }
            catch
            {
                await UiService.OkAlert("Error", AppResources.error_camera);
            }
        }

        /// <summary>
        /// Same lookup and cache flush as in the info screen; here every caller passes clear as
        /// true.
        /// </summary>
        async Task GetPictureFromStorage(string filename, bool clear)
        {
            IFile file = await _picturesService.GetToolPictureFile(filename);

            if (file != null)
            {
                ToolPicture = null;
                if (clear)
                {
                    await _delay.WaitAsync(100);
                    ImageService.Instance.InvalidateMemoryCache();
                    await ImageService.Instance.InvalidateDiskCacheAsync();
                }
                ToolPicture = ImageSource.FromFile(file.Path);
            }
            else
            {
                ToolPicture = null;
            }
        }

        async Task PictureClickedCommandHandler()
        {
            // _currentToolPicture may be null if no filename was stored and no photo was taken.
            var navParams = new NavigationParameters
            {
                { "Picture", _currentToolPicture },
            };

            await NavigationService.NavigateAsync<NMToolPictureViewModel>(navParams);
        }

        /// <summary>
        /// The outer catches cover only setting IsLoading and queueing the delegate; upload
        /// failures are caught inside the delegate.
        /// </summary>
        async Task SyncStep()
        {
            try
            {
                // IsLoading is reset only inside the queued delegate, whether the upload succeeds
                // or throws.
                IsLoading = true;

                UiService.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // After ConfigureAwait(false), the rest of the delegate, including the
                        // alerts and the IsLoading reset, may continue off the main thread.
                        var container = await _uploadService.GetContainerUrlToken().ConfigureAwait(false);
                        await _uploadService.UploadToolPicture(_currentToolPicture, container);
                    }
                    catch (NoNetWorkException)
                    {
                        await UiService.OkAlert(AppResources.caution, AppResources.no_network);
                    }
                    catch (Exception)
                    {
                        await UiService.OkAlert(AppResources.caution, AppResources.errorServerUnreachable);
                    }
                    finally
                    {
                        IsLoading = false;
                    }
                });
            }
            catch (NoNetWorkException)
            {
                await UiService.OkAlert(AppResources.caution, AppResources.no_network);
            }
            catch (Exception)
            {
                await UiService.OkAlert(AppResources.caution, AppResources.errorServerUnreachable);
            }

        }
        #endregion
    }
}
