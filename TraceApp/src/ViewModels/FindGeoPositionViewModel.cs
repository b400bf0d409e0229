/*
 * Guides the user towards a stored target position by comparing it with live fixes from the device
 * location API or a Bluetooth GNSS receiver, combined with compass readings. OnNavigatingTo must
 * run first: it loads the target for a scan id, picks the position source, loads the distance
 * thresholds, subscribes to the compass and takes an initial fix. Each later fix goes through the
 * Position setter, which moves the current-position map pin, and then UpdateCalculPosition, which
 * derives distance, colour and beep band, the accuracy warning, the target pin and the arrow
 * bearing. Pin edits are queued to the main thread and serialised by one semaphore. Stop, called
 * on Back, Cancel and leaving the page, unsubscribes the feeds and drops the audio service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Dranelia.InterApp.Core;
using NmeaParser.Gnss;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Extensions;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.UserControl;
using TraceApp.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Position = TraceApp.Model.Position;
using MeasurementType = TraceApp.Model.GpsMeasurementType;

namespace TraceApp.ViewModels
{
    public class FindGeoPositionViewModel : ViewModelWithProduct
    {
        /// <summary>
        /// Labels double as keys in Pins: the pin with this label is removed and re-added on every
        /// position change, while the TARGET_LABEL pin is added once and then left alone.
        /// </summary>
        public const string CURRENT_POSITION_LABEL = "Current position";
        public const string TARGET_LABEL = "Target";
        #region attributes
        protected readonly IGeoLocationService _geolocationService;
        protected readonly IFindParametersService _findParametersService;
        protected IAudioService _audioService;
        protected readonly IWakeDeviceService _wakeDeviceService;
        protected readonly IMessageService _messageService;
        protected readonly IBluetoothLeicaService _bluetoothLeicaService;
        /// <summary>
        /// Single-slot lock so each remove-and-add of the current pin and each check-and-add of the
        /// target pin finishes before the next queued pin update starts.
        /// </summary>
        private SemaphoreSlim _listLock = new SemaphoreSlim(1, 1);

        private ObservableCollection<CustomPin> _pins = new ObservableCollection<CustomPin>();
        public ObservableCollection<CustomPin> Pins
        {
            get => _pins;
            set
            {
                if (Equals(Pins, value))
                    return;
                this._pins = value;
                this.OnPropertyChanged(nameof(Pins));
            }
        }

        

        private IList<Position> positions;

        /// <summary>
        /// Target position. Its Model is filled in OnNavigatingTo from the stored geolocation or
        /// the "FindModuleABD" parameter; while it is null, distance and bearing are not computed.
        /// </summary>
        private ValidateModel<Position> _geoPosition;
        public ValidateModel<Position> GeoPosition
        {
            get => _geoPosition;
            set
            {
                if (Equals(GeoPosition, value)) return;
                this._geoPosition = value;
                this.OnPropertyChanged(nameof(GeoPosition));
            }
        }

        /// <summary>
        /// True when the source is neither Invalid nor Manual; this makes the target a
        /// PrecisePosition and selects the RTK asset icon.
        /// </summary>
        private bool _isPreciseGeoPosition;

        public bool IsPreciseGeoPosition
        {
            get => _isPreciseGeoPosition;
            set
            {
                if (_isPreciseGeoPosition == value)
                    return;

                this._isPreciseGeoPosition = value;
                this.OnPropertyChanged(nameof(IsPreciseGeoPosition));
            }
        }

        private double _bearing;

        /// <summary>
        /// Arrow angle from CalculateBearing. It is not normalised, so it lies between just above
        /// -360 and 360.
        /// </summary>
        public double Bearing
        {
            get => _bearing;
            set
            {
                if (_bearing == value)
                    return;

                this._bearing = value;
                this.OnPropertyChanged(nameof(Bearing));
            }
        }

        private string _guideText;

        public string GuideText
        {
            get => _guideText;
            set
            {
                if (string.Equals(_guideText, value))
                    return;

                this._guideText = value;
                this.OnPropertyChanged(nameof(GuideText));
            }
        }

        /// <summary>
        /// Set when the remaining distance is smaller than the reported accuracy of the current
        /// fix.
        /// </summary>
        private bool _isWarning;

        public bool IsWarning
        {
            get => _isWarning;
            set
            {
                if (_isWarning == value)
                    return;

                this._isWarning = value;
                this.OnPropertyChanged(nameof(IsWarning));
            }
        }

        private bool _isRunning;

        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                if (_isRunning == value)
                    return;

                this._isRunning = value;
                this.OnPropertyChanged(nameof(IsRunning));
            }
        }

        /// <summary>
        /// Metres between the target and the current position, from CalculateDistance.
        /// </summary>
        private double _distance;

        public double Distance
        {
            get => _distance;
            set
            {
                if (_distance == value)
                    return;

                this._distance = value;
                this.OnPropertyChanged(nameof(Distance));
            }
        }

        private ImageSource _assetGPSSource;

        public ImageSource AssetGPSSource
        {
            get => _assetGPSSource;
            set
            {
                if (Equals(_assetGPSSource, value))
                    return;
                this._assetGPSSource = value;
                this.OnPropertyChanged(nameof(AssetGPSSource));
            }
        }

        private ImageSource _liveGPSSource;

        public ImageSource LiveGPSSource
        {
            get => _liveGPSSource;
            set
            {
                if (Equals(_liveGPSSource, value))
                    return;
                this._liveGPSSource = value;
                this.OnPropertyChanged(nameof(LiveGPSSource));
            }
        }

        private double _compassProp;

        public double CompassProp
        {
            get => _compassProp;
            set
            {
                if (Equals(_compassProp, value))
                    return;
                this._compassProp = value;
                this.OnPropertyChanged(nameof(CompassProp));
            }
        }

        /// <summary>
        /// Accuracy of the current fix, taken from the GNSS monitor's horizontal error or from
        /// Location.Accuracy. ManageWarning compares it with Distance.
        /// </summary>
        private double _accuracy;

        public double Accuracy
        {
            get => _accuracy;
            set
            {
                if (_accuracy == value)
                    return;
                _accuracy = value;
                OnPropertyChanged(nameof(Accuracy));
            }
        }

        private Color indicatorColor;

        public Color IndicatorColor
        {
            get => indicatorColor;
            set
            {
                if (indicatorColor == value)
                    return;

                indicatorColor = value;
                OnPropertyChanged(nameof(IndicatorColor));
            }
        }

        /// <summary>
        /// The setter also moves the current-position pin. It does not recompute the distance, so
        /// callers run UpdateCalculPosition after assigning.
        /// </summary>
        public Position Position
        {
            get => _position;
            set
            {
                if (Equals(value, _position))
                    return;

                _position = value;
                OnPropertyChanged(nameof(Position));

                ChangePositionPin(value);
            }
        }

        private string _accuracyModel;
        public string AccuracyModel
        {
            get => _accuracyModel;
            set
            {
                if (string.Equals(_accuracyModel, value))
                    return;
                this._accuracyModel = value;
                this.OnPropertyChanged(nameof(AccuracyModel));
            }
        }

        private GpsMeasurementType? _gpsMeasurementType;
        /// <summary>
        /// Null until a "GpsSource" parameter arrives. OnNavigatingTo rewrites LeicaGPSIntegration
        /// to Gnss, so later checks only ever see Gnss for that source.
        /// </summary>
        public GpsMeasurementType? GpsMeasurementType
        {
            get => _gpsMeasurementType;
            set
            {
                if (Equals(GpsMeasurementType, value))
                    return;
                this._gpsMeasurementType = value;
                this.OnPropertyChanged(nameof(GpsMeasurementType));
            }
        }

        private bool _isMockLocation;
        public bool IsMockLocation
        {
            get => _isMockLocation;
            set
            {
                if (_isMockLocation == value)
                    return;

                this._isMockLocation = value;
                this.OnPropertyChanged(nameof(IsMockLocation));
            }
        }

        private bool _isManualGPS;
        public bool IsManualGPS
        {
            get => _isManualGPS;
            set
            {
                if (_isManualGPS == value)
                    return;

                this._isManualGPS = value;
                this.OnPropertyChanged(nameof(IsManualGPS));
            }
        }

        private bool _isGnssPosition;
        public bool IsGnssPosition
        {
            get => _isGnssPosition;
            set
            {
                if (_isGnssPosition == value)
                    return;

                this._isGnssPosition = value;
                this.OnPropertyChanged(nameof(IsGnssPosition));
            }
        }

        public FindParameters _findParameters;

        /// <summary>
        /// When set, OnNavigatedFrom deletes the stored geolocation for _scanId.
        /// </summary>
        private bool _scanFromAbdAsset;
        /// <summary>
        /// Key for loading and deleting the stored target: the "ScanId" parameter if present,
        /// otherwise ScanProperty.Id.
        /// </summary>
        private string _scanId;
        private FindParameters _findParametersModel;

        private Position _position;
        private System.Timers.Timer _timer;
        private bool _gettingLocation;

        /// <summary>
        /// Supplies the thresholds D1, D2 and D3. FillGPSIndicator and GetPinColor read them as
        /// descending band limits above the fixed 0.04 band.
        /// </summary>
        public FindParameters FindParameters
        {
            get => _findParametersModel;
            set
            {
                if (Equals(_findParametersModel, value))
                    return;
                _findParametersModel = value;
                OnPropertyChanged(nameof(FindParameters));
            }
        }

        Command _backCommand;

        public Command BackCommand
        {
            get => _backCommand;
            private set
            {
                if (Equals(_backCommand, value))
                    return;
                this._backCommand = value;
                this.OnPropertyChanged(nameof(BackCommand));
            }
        }

        Command _cancelCommand;

        public Command CancelCommand
        {
            get => _cancelCommand;
            private set
            {
                if (Equals(_cancelCommand, value))
                    return;
                this._cancelCommand = value;
                this.OnPropertyChanged(nameof(CancelCommand));
            }
        }

        /// <summary>
        /// Latest compass event. CalculateBearing does nothing until the first reading arrives.
        /// </summary>
        private Xamarin.Essentials.CompassChangedEventArgs _lastestCompassReading;

        private ICommand _positionCHanged;

        /// <summary>
        /// Command taking a PrecisePosition and routed to PositionCHangedHandler. Stop sets it to
        /// null.
        /// </summary>
        public ICommand PositionCHanged
        {
            get => _positionCHanged;
            set
            {
                if (Equals(_positionCHanged, value))
                    return;
                this._positionCHanged = value;
                this.OnPropertyChanged(nameof(PositionCHanged));
            }
        }

        #endregion
        /// <summary>
        /// Rejects null for each service it keeps, wires Back and Cancel to the same
        /// Stop-then-go-back sequence, and creates an empty GeoPosition so OnNavigatingTo can fill
        /// its Model later.
        /// </summary>
        public FindGeoPositionViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
            IWeldingService weldingService, IProductService productService,
            ICommonService commonService, ISettingService settingService,
            IScanService scanService, IDecoderFactory decoderFactory, IPicturesService picturesService,
            IProductImageService productImageService,
            IFindParametersService findParametersService, 
            IGeoLocationService geolocationService, IAudioService audioService,
            IWakeDeviceService wakeDeviceService, 
            IMessageService messageService,
            IBluetoothLeicaService bluetoothNmeaService) :
            base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService)
        {
            _geolocationService = geolocationService ?? throw new ArgumentNullException(nameof(geolocationService));
            _findParametersService = findParametersService  ?? throw new ArgumentNullException(nameof(findParametersService));
            _audioService = audioService ?? throw new ArgumentNullException(nameof(audioService));
            _wakeDeviceService = wakeDeviceService ?? throw new ArgumentNullException(nameof(wakeDeviceService));
            _messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));
            _bluetoothLeicaService = bluetoothNmeaService ?? throw new ArgumentNullException(nameof(bluetoothNmeaService));

            BackCommand = new Command(async () =>
            {
                await BackCommandhandler();
            });
            CancelCommand = new Command(async () =>
            {
                await CancelCommandHandler();
            });

            GeoPosition = new ValidateModel<Position>();

            PositionCHanged = new Xamarin.Forms.Command<PrecisePosition>((position) => PositionCHangedHandler(position));

            IsGnssPosition = false;
        }

        /// <summary>
        /// Registered on the Bluetooth service only when the source is Gnss, so it needs no source
        /// check of its own.
        /// </summary>
        private void LeicaPositionCHangedHandler(PrecisePosition precisePosition)
        {
            UpdatePosition(precisePosition);
        }

        /// <summary>
        /// Ignores fixes when no source is set or the source is Gnss. With Gnss, only the Bluetooth
        /// feed moves the position, so the two feeds never alternate.
        /// </summary>
        private void PositionCHangedHandler(PrecisePosition position)
        {
            if (GpsMeasurementType.HasValue && GpsMeasurementType != MeasurementType.Gnss)
            {
                UpdatePosition(position);
            }
        }

        /// <summary>
        /// The Position setter skips an equal value, but the distance pipeline still reruns on
        /// every call whose position is non-null.
        /// </summary>
        private void UpdatePosition(PrecisePosition position)
        {
            Position = position;

            if (Position != null)
            {
                Accuracy = (double)position.PositionAccuracy.Value;
                UpdateCalculPosition();
            }
        }

        /// <summary>
        /// Stops the feeds before leaving so no beep or fix is handled during navigation.
        /// </summary>
        private async Task CancelCommandHandler()
        {
            Stop();
            await NavigationService.GoBackAsync();
        }

        private async Task BackCommandhandler()
        {
            Stop();
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Turns off beeping, the compass feed, the Bluetooth feed and the wake lock. It also nulls
        /// the position command and the audio service, so a second call (Back, then OnNavigatedFrom)
        /// or a fix that arrives after leaving plays no beep.
        /// </summary>
        private void Stop()
        {
            _audioService?.Stop();
            Compass.ReadingChanged -= Compass_ReadingChanged;

            if (_bluetoothLeicaService != null)
            {
                _bluetoothLeicaService.Stop();
                _bluetoothLeicaService.PositionChangedCommand = null;
            }

            _wakeDeviceService.SetWakeMode(false);
            this.PositionCHanged = null;
            _audioService = null;
        }

        /// <summary>
        /// Calls base first, then Stop. For scans that came from an ABD asset, the stored target
        /// geolocation is deleted when the page is left.
        /// </summary>
        public override async Task OnNavigatedFrom(NavigationParameters parameters)
        {
            await base.OnNavigatedFrom(parameters);

            Stop();

            if (_scanFromAbdAsset)
            {
                await _geolocationService.DeleteGeolocationAsync(_scanId);
            }
        }

        /// <summary>
        /// Wakes the device first, then configures the source and target from the parameters. With
        /// null parameters nothing else runs, and FindParameters stays null.
        /// </summary>
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            _wakeDeviceService.SetWakeMode(true);

            if(parameters != null)
            {
                if(parameters.ContainsKey("GpsSource"))
                {
                    GpsMeasurementType = (MeasurementType)parameters["GpsSource"];
                    IsPreciseGeoPosition = GpsMeasurementType != MeasurementType.Invalid && GpsMeasurementType != MeasurementType.Manual;

                    // The scan id is resolved before the stored location is fetched with it.
                    this._scanId = parameters.ContainsKey("ScanId") ? (string)parameters["ScanId"] : this.ScanProperty.Id;

                    if (parameters.TryGetValueAs<string, object, bool>("ScannedFromAbdAsset", out var val))
                    {
                        _scanFromAbdAsset = val;
                    }

                    var location = await _geolocationService.GetGeolocationAsync(_scanId);

                    // Leica path: asks the first listed Bluetooth device for localisation when one
                    // exists, then runs as Gnss with IsMockLocation set. Without a device, the
                    // later GNSS monitor read may find nothing.
                    if (GpsMeasurementType == MeasurementType.LeicaGPSIntegration)
                    {
                        var device = _bluetoothLeicaService.GetDevices().FirstOrDefault();
                        if (device != null)
                        {
                            await _bluetoothLeicaService.GetLocalization(device);
                        }
                        GpsMeasurementType = MeasurementType.Gnss;
                        IsMockLocation = true;
                    }
                    else
                    {
                        IsMockLocation = false;
                    }

                    IsManualGPS = GpsMeasurementType == MeasurementType.Manual;

                    if (location != null)
                    {
                        // A precise source keeps height and height accuracy. For example, a
                        // location with Accuracy 0.02 builds a PrecisePosition and shows "0.02" in
                        // AccuracyModel; a missing accuracy shows "NA".
                        GeoPosition.Model = IsPreciseGeoPosition ? new PrecisePosition(location.Longitude.Value, location.Latitude.Value, location.High, location.Accuracy, location.HighAccuracy)
                            : new Position(location.Longitude.Value, location.Latitude.Value, location.Accuracy);
                        AccuracyModel = GeoPosition.Model.Accuracy.HasValue ? GeoPosition.Model.Accuracy.ToString() : "NA";
                    }
                    // Raised even when no location was stored, so validation reports the empty
                    // model.
                    GeoPosition.RaiseValidation();
                }
                else if (parameters.ContainsKey("FindModuleABD"))
                {
                    var gpsFinderModuleAbdAsset = parameters["FindModuleABD"] as Position;
                    if (gpsFinderModuleAbdAsset != null)
                    {
                        GeoPosition.Model = gpsFinderModuleAbdAsset;
                        GeoPosition.RaiseValidation();
                    }
                }

                // Any failure here, such as loading the parameters or starting the compass, is
                // logged and alerted, and the no-GPS icon is shown; the page stays open.
                // GetCurrentPosition handles its own failures by going back.
                try
                {
                    FindParameters = this._findParametersService.GetSQLFindParameters();

                    if (IsPreciseGeoPosition)
                    {
                        AssetGPSSource = ImageSource.FromResource("TraceApp.Assets.ic_gps_rtk.png");
                    }
                    else
                    {
                        AssetGPSSource = ImageSource.FromResource("TraceApp.Assets.ic_gps.png");
                    }

                    LiveGPSSource = ImageSource.FromResource("TraceApp.Assets.ic_gps.png");

                    if (GpsMeasurementType == MeasurementType.Gnss)
                    {
                        IsGnssPosition = true;
                        // Live Bluetooth fixes enter through LeicaPositionCHangedHandler.
                        _bluetoothLeicaService.PositionChangedCommand = new Xamarin.Forms.Command<PrecisePosition>(LeicaPositionCHangedHandler);
                    }

                    // IsLoading stays true until the first successful UpdateCalculPosition.
                    IsLoading = true;
                    IsRunning = true;

                    // Subscribing before Start means the first reading is not missed.
                    Compass.ReadingChanged += Compass_ReadingChanged;
                    Compass.Start(SensorSpeed.UI);
                    await GetCurrentPosition();

                    // Covers the case where no fix computed a distance. If UpdateCalculPosition
                    // already queued a target pin, the duplicate check inside SetTargetPositionPin
                    // skips this one.
                    SetTargetPositionPin(this.GeoPosition.Model);
                }
                catch (Exception ex)
                {
                    LoggerService.TraceException(ex);
                    _messageService.LongAlert(AppResources.gps_compass_not_available);
                    this.LiveGPSSource = ImageSource.FromResource("TraceApp.Assets.ic_gps_none.png");
                    this.GuideText = AppResources.find_text_no_gps;
                }
            }
        }

        #region gps

        /// <summary>
        /// Runs on each compass event: keeps the reading for later recalculation, publishes the
        /// magnetic heading and refreshes the bearing.
        /// </summary>
        private void Compass_ReadingChanged(object sender, CompassChangedEventArgs e)
        {
            _lastestCompassReading = e;
            CompassProp = e.Reading.HeadingMagneticNorth;
            CalculateBearing();
        }

        /// <summary>
        /// Needs the target, the current position and a compass reading. For example, a
        /// DistanceCalculator.Bearing result of 90 becomes (360 - 90) % 360 = 270; with a heading
        /// of 30, x = 330 and Bearing = 330 - 270 = 60.
        /// </summary>
        private void CalculateBearing()
        {
            if (this.GeoPosition.Model != null && Position != null && _lastestCompassReading != null)
            {
                double number = DistanceCalculator.Bearing(this.GeoPosition.Model, Position);
                number = (360 - number) % 360;

                double x = (double)(360 - _lastestCompassReading.Reading.HeadingMagneticNorth);

                Bearing = (double)x - number;
            }
        }

        public static double ToRad(double degrees)
        {
            return degrees * (Math.PI / 180);
        }

        public static double ToDegrees(double radians)
        {
            return radians * 180 / Math.PI;
        }

        /// <summary>
        /// Converts radians to degrees folded into 0 to 360 for inputs above minus one turn, so
        /// -π/2 gives (-90 + 360) % 360 = 270.
        /// </summary>
        public static double ToBearing(double radians)
        {
            return (ToDegrees(radians) + 360) % 360;
        }

        /// <summary>
        /// Picks the colour, guide text and beep from Distance. Comparisons are strict, so a
        /// distance exactly equal to D1, D2, D3 or 0.04 falls through to the final red branch and
        /// stops audio. With D1=10, D2=5 and D3=1, a distance of 3 gives dark blue and
        /// PlayBeep(500). Bands closer to the target use smaller beep values.
        /// </summary>
        private void FillGPSIndicator()
        {
            if (Distance > this.FindParameters.D1)
            {
                IndicatorColor = (Color)Application.Current.Resources["dark_red"];
                this.GuideText = AppResources.find_text_guide;
                _audioService?.Stop();
            }
            else if (Distance < this.FindParameters.D1 && Distance > this.FindParameters.D2)
            {
                IndicatorColor = (Color)Application.Current.Resources["purple"];
                this.GuideText = AppResources.find_text_guide;
                _audioService?.PlayBeep(1000);
            }
            else if (Distance < this.FindParameters.D2 && Distance > this.FindParameters.D3)
            {
                IndicatorColor = (Color)Application.Current.Resources["dark_blue"];
                this.GuideText = AppResources.find_text_guide;
                _audioService?.PlayBeep(500);


            }
            else if (Distance < this.FindParameters.D3 && Distance > 0.04)
            {
                IndicatorColor = (Color)Application.Current.Resources["yellow"];
                this.GuideText = AppResources.find_text_guide;
                _audioService?.PlayBeep(300);
            }
            else if (Distance < 0.04)
            {
                // Near
                IndicatorColor = (Color)Application.Current.Resources["dark_green"];
                _audioService?.PlayBeep(0);
            }
            else
            {
                // Far
                IndicatorColor = (Color)Application.Current.Resources["dark_red"];
                this.GuideText = AppResources.find_text_guide;
                _audioService?.Stop();
            }
        }

        /// <summary>
        /// Location.CalculateDistance returns kilometres, which are scaled to metres: 0.012 km
        /// gives 12. The caller guarantees both positions are non-null.
        /// </summary>
        private double CalculateDistance()
        {
            Location position1 = new Location(this.GeoPosition.Model.Latitude, this.GeoPosition.Model.Longitude);
            Location position2 = new Location(Position.Latitude, Position.Longitude);
            double distance = Location.CalculateDistance(position1, position2, DistanceUnits.Kilometers);

            return distance * 1000;
        }

        /// <summary>
        /// Location permission is requested when not already granted. Failures while taking the fix
        /// (unsupported, disabled, no permission or any other) all alert the user, show the no-GPS
        /// icon and navigate back.
        /// </summary>
        private async Task GetCurrentPosition()
        {
            if (await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location) != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var status = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Location);
                var locationstatus = status[Plugin.Permissions.Abstractions.Permission.Location];
            }
            try
            {
                if(GpsMeasurementType == MeasurementType.Gnss)
                {
                    // Reads one snapshot from the receiver. With no monitor nothing changes here,
                    // and positions arrive later through the Bluetooth command.
                    var monitor = _bluetoothLeicaService.GetGnssMonitor();

                    if (monitor != null)
                    {
                        Accuracy = monitor.HorizontalError;

                        Position = new Position(monitor.Longitude, monitor.Latitude, Accuracy);

                        this.LoggerService.TraceInfo("New Postion x={0} , y={1}", monitor.Latitude, monitor.Longitude);
                        UpdateCalculPosition();
                    }

                }
                else
                {
                    await UpdateCurrentPosition();
                }



            }
            catch (FeatureNotSupportedException ex)
            {
                // Handle not supported on device exception
                LoggerService.TraceException(ex);
                _messageService.LongAlert(AppResources.gps_compass_not_available);
                this.LiveGPSSource = ImageSource.FromResource("TraceApp.Assets.ic_gps_none.png");
                this.GuideText = AppResources.find_text_no_gps;
                await this.NavigationService.GoBackAsync();
            }
            catch (FeatureNotEnabledException ex)
            {
                // Handle not enabled on device exception
                LoggerService.TraceException(ex);
                _messageService.LongAlert(AppResources.gps_compass_not_available);
                this.LiveGPSSource = ImageSource.FromResource("TraceApp.Assets.ic_gps_none.png");
                this.GuideText = AppResources.find_text_no_gps;
                await this.NavigationService.GoBackAsync();
            }
            catch (PermissionException ex)
            {
                // Handle permission exception
                LoggerService.TraceException(ex);
                _messageService.LongAlert(AppResources.gps_compass_not_available);
                this.LiveGPSSource = ImageSource.FromResource("TraceApp.Assets.ic_gps_none.png");
                this.GuideText = AppResources.find_text_no_gps;
                await this.NavigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                // Unable to get location
                LoggerService.TraceException(ex);
                _messageService.LongAlert(AppResources.gps_compass_not_available);
                this.LiveGPSSource = ImageSource.FromResource("TraceApp.Assets.ic_gps_none.png");
                this.GuideText = AppResources.find_text_no_gps;
                await this.NavigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Requests a single best-accuracy fix with a 10-second timeout. A null result leaves
        /// Position unchanged and IsLoading true.
        /// </summary>
        private async Task UpdateCurrentPosition()
        {
            Location locationCompass = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10)));

            if (locationCompass != null)
            {
                Accuracy = locationCompass.Accuracy.Value;

                Position = new Position(locationCompass.Longitude, locationCompass.Latitude, Accuracy);

                this.LoggerService.TraceInfo("New Postion x={0} , y={1}", Position.Latitude, Position.Longitude);
                UpdateCalculPosition();
            }
        }

        /// <summary>
        /// Skipped for a null position or an Invalid source; a null source type still passes. The
        /// pin edit is queued to the main thread and runs after this method returns, then the
        /// bearing is refreshed against the new position.
        /// </summary>
        private void ChangePositionPin(Position position)
        {
            if (position == null || GpsMeasurementType == MeasurementType.Invalid)
                return;

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await _listLock.WaitAsync();

                    var originalPin = Pins.FirstOrDefault(x => x != null && x.Label == CURRENT_POSITION_LABEL);
                    if (originalPin != null) Pins.Remove(originalPin);

                    var pin = new CustomPin
                    {
                        Label = CURRENT_POSITION_LABEL,
                        Position = new Xamarin.Forms.Maps.Position(position.Latitude, position.Longitude),
                        IconColor = "#03A9F4"
                    };

                    Pins.Add(pin);

                    CalculateBearing();
                }
                finally
                {
                    _listLock.Release();
                }
            });
        }

        /// <summary>
        /// Adds the target pin at most once. Its colour is fixed from Distance at the moment it is
        /// added and is not updated as the user moves.
        /// </summary>
        private void SetTargetPositionPin(Position position)
        {
            if (position == null)
                return;

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await _listLock.WaitAsync();

                    // This early return still releases the lock through the finally block.
                    if (Pins.FirstOrDefault(x => x.Label == TARGET_LABEL) != null) return;

                    var pin = new CustomPin
                    {
                        Label = TARGET_LABEL,
                        Position = new Xamarin.Forms.Maps.Position(position.Latitude, position.Longitude),
                        IconColor = GetPinColor(Distance)
                    };

                    Pins.Add(pin);
                }
                finally
                {
                    _listLock.Release();
                }
            });
        }

        /// <summary>
        /// Uses the same bands as FillGPSIndicator, except that distances beyond D1 and exact
        /// boundary values return the brown "far" colour.
        /// </summary>
        private string GetPinColor(double distance)
        {
            if (distance < FindParameters.D1 && distance > FindParameters.D2)
            {
                return "#702FA0";
            }
            else if (distance < FindParameters.D2 && distance > FindParameters.D3)
            {
                return "#1965A3";
            }
            else if (distance < this.FindParameters.D3 && distance > 0.04)
            {
                return "#FFC000";
            }
            else if (distance < 0.04)
            {
                // Near
                return "#007A3D";
            }
            else
            {
                // Far
                return "#795548";
            }
        }

        /// <summary>
        /// Distance is computed first because the indicator, the warning and the target pin colour
        /// all read it. The method returns early until both target and current position exist.
        /// </summary>
        private void UpdateCalculPosition()
        {
            if (this.GeoPosition.Model == null || Position == null)
                return;

            Distance = CalculateDistance();

            FillGPSIndicator();
            ManageWarning();
            SetTargetPositionPin(this.GeoPosition.Model);
            CalculateBearing();

            this.LoggerService.TraceInfo("New Postion x={0} , y={1}", Position.Latitude, Position.Longitude);
            this.IsLoading = false;
        }

        /// <summary>
        /// Does nothing once Stop has cleared the audio service.
        /// </summary>
        public void StopBeeping()
        {
            _audioService?.Stop();
        }

        /// <summary>
        /// For example, a distance of 3 m with an accuracy of 5 m sets the warning; at 6 m it
        /// clears.
        /// </summary>
        private void ManageWarning()
        {
            if (Distance < Accuracy)
            {
                IsWarning = true;
            }
            else
            {
                IsWarning = false;
            }
        }


        #endregion
    }
}
