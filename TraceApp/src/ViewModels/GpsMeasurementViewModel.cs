/*
 * Records a GPS position for the scanned product. The position comes from a Bluetooth antenna in
 * precise mode, from the phone's location service, or is entered by hand in manual mode. On
 * arrival, OnNavigatingTo reads the measurement source and shows a position already stored for the
 * scan; if none is stored, it fetches one through GetCurrentPosition. A one-second timer keeps
 * refetching while StopUpdating or the shared ProductFilter.stopUpdating flag is false.
 * Submitting, leaving the page or a validated fix sets both flags, which ends the timer at its
 * next tick. Back and Cancel stop a pending fetch through two cancellation sources.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TraceApp.Abstract;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using TraceApp.Model.SQLTableModel;
using TraceApp.Model;
using System.Threading;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.StatiClass;
using TraceApp.Services.Interfaces;
using TraceApp.Factory;
using NmeaParser.Gnss;
using TraceApp.Utils;
using Position = TraceApp.Model.Position;

namespace TraceApp.ViewModels
{
    /// <summary>
    /// ScanProperty, inherited from ViewModelWithProduct, supplies the scan id under which
    /// positions are loaded and stored.
    /// </summary>
    public class GpsMeasurementViewModel : ViewModelWithProduct
    {
        protected readonly IGeoLocationService _geolocationService;
        protected readonly IMessageService _messageService;
        protected readonly ILocationService _locationService;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;
        protected readonly IBluetoothLeicaService _bluetoothLeicaService;


        #region Fields

        /// <summary>
        /// Cancels the position request itself. Once cancelled it stays cancelled until
        /// RefreshCommandhandler replaces it, so fetches made before then receive a cancelled
        /// token.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// Cancels the 20-second timeout delay of the current fetch. GetCurrentPosition replaces it
        /// for each fetch and disposes it when that fetch ends, so Cancel on it can meet a disposed
        /// source.
        /// </summary>
        private CancellationTokenSource _gpsTask;

        /// <summary>
        /// Set once this view model has navigated back or the user has left the page, so that a
        /// pending fetch does not navigate back a second time.
        /// </summary>
        private bool _wentBack;

        /// <summary>
        /// True while a fetch comes from the timer. GetCurrentPosition then skips the loading
        /// indicator, and its finally block resets this to false.
        /// </summary>
        private bool autoRefresh;
        /// <summary>
        /// Routes GetCurrentPosition to the antenna; OnNavigatingTo sets it only for
        /// Current_High_Accuracy, which includes the test source mapped to it.
        /// </summary>
        private bool isPreciseGeoPosition;
        /// <summary>
        /// Together with ProductFilter.stopUpdating, this keeps the one-second timer alive: the
        /// timer runs while either flag is false.
        /// </summary>
        private bool stopUpdating;
        private ValidateModel<Position> geoPosition;
        private MapType typeMap;
        private GpsMeasurementType gpsMeasurementType;
        private bool isManual;
        private string accuracy;
        private bool _isSubmitVisible;
        /// <summary>
        /// True when the page was opened with the Current_Test source; Refresh then fetches again
        /// instead of reading the GNSS monitor.
        /// </summary>
        private bool _isMockLocation;

        private Command submitCommand;
        private Command refreshCommand;
        private Command backCommand;
        private Command cancelCommand;
        private Command changeMapTypeCommand;
        private ICommand getPositionCommand;

        #endregion

        #region Public attributes
        /// <summary>
        /// Setters in this region raise PropertyChanged only when the value really changes, so
        /// assigning the same value again causes no UI update.
        /// </summary>
        public bool AutoRefresh
        {
            get => autoRefresh;
            set
            {
                if (autoRefresh == value)
                    return;

                autoRefresh = value;
                OnPropertyChanged(nameof(AutoRefresh));
            }
        }

        public bool IsPreciseGeoPosition
        {
            get => isPreciseGeoPosition;
            set
            {
                if (isPreciseGeoPosition == value)
                    return;

                isPreciseGeoPosition = value;
                OnPropertyChanged(nameof(IsPreciseGeoPosition));
            }
        }

        public bool StopUpdating
        {
            get => stopUpdating;
            set
            {
                if (stopUpdating == value)
                    return;

                stopUpdating = value;
                OnPropertyChanged(nameof(StopUpdating));
            }
        }

        /// <summary>
        /// Compared with Equals on the wrapper, so assigning GeoPosition.Model elsewhere never goes
        /// through this setter or raises this notification.
        /// </summary>
        public ValidateModel<Position> GeoPosition
        {
            get => geoPosition;
            set
            {
                if (Equals(GeoPosition, value))
                    return;

                geoPosition = value;
                OnPropertyChanged(nameof(GeoPosition));
            }
        }

        public MapType TypeMap
        {
            get => typeMap;
            set
            {
                if (typeMap == value)
                    return;

                typeMap = value;
                OnPropertyChanged(nameof(TypeMap));
            }
        }

        public GpsMeasurementType GpsMeasurementType
        {
            get => gpsMeasurementType;
            set
            {
                if (gpsMeasurementType == value)
                    return;

                gpsMeasurementType = value;
                OnPropertyChanged(nameof(GpsMeasurementType));
            }
        }

        public bool IsManualGPS
        {
            get => isManual;
            set
            {
                if (isManual == value)
                    return;

                isManual = value;
                OnPropertyChanged(nameof(IsManualGPS));
            }
        }

        /// <summary>
        /// Compared ordinally, so text differing only in case still counts as a change.
        /// </summary>
        public string Accuracy
        {
            get => accuracy;
            set
            {
                if (string.Equals(accuracy, value, StringComparison.Ordinal))
                    return;

                accuracy = value;
                OnPropertyChanged(nameof(Accuracy));
            }
        }

        public bool IsSubmitVisible
        {
            get => _isSubmitVisible;
            set
            {
                if (_isSubmitVisible == value)
                    return;

                _isSubmitVisible = value;
                OnPropertyChanged(nameof(IsSubmitVisible));
            }
        }

        public bool IsMockLocation
        {
            get => _isMockLocation;
            set
            {
                if (_isMockLocation == value)
                    return;

                _isMockLocation = value;
                OnPropertyChanged(nameof(IsMockLocation));
            }
        }
        
        public Command SubmitCommand
        {
            get => submitCommand;
            private set
            {
                if (Equals(submitCommand, value))
                    return;

                submitCommand = value;
                OnPropertyChanged(nameof(SubmitCommand));
            }
        }

        public Command RefreshCommand
        {
            get => refreshCommand;
            private set
            {
                if (Equals(refreshCommand, value))
                    return;

                refreshCommand = value;
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }

        public Command BackCommand
        {
            get => backCommand;
            private set
            {
                if (Equals(backCommand, value))
                    return;

                backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        public Command CancelCommand
        {
            get => cancelCommand;
            private set
            {
                if (Equals(cancelCommand, value))
                    return;

                cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }
        public Command ChangeMapTypeCommand
        {
            get => changeMapTypeCommand;
            private set
            {
                if (Equals(changeMapTypeCommand, value))
                    return;

                changeMapTypeCommand = value;
                OnPropertyChanged(nameof(ChangeMapTypeCommand));
            }
        }

        public ICommand GetPositionCommand
        {
            get => getPositionCommand;
            private set
            {
                if (Equals(getPositionCommand, value))
                    return;

                getPositionCommand = value;
                OnPropertyChanged(nameof(GetPositionCommand));
            }
        }

        #endregion

        #region Constructors
        public GpsMeasurementViewModel(IUiService uiService, INavigationService navigationService, DAL.ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService, IScanService scanService, IDecoderFactory decoderFactory, IPicturesService picturesService, IProductImageService productImageService,
            IGeoLocationService geolocationService,
            IMessageService messageService,
            ILocationService locationService,
            IDeviceIdentifierService deviceIdentifierService,
            IBluetoothLeicaService bluetoothLeicaService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService)

        {
            // Each injected service is required; a null argument fails construction at once.
            _geolocationService = geolocationService ?? throw new ArgumentNullException(nameof(geolocationService));
            _messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));
            _locationService = locationService ?? throw new ArgumentNullException(nameof(locationService));
            _deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException(nameof(deviceIdentifierService));
            _bluetoothLeicaService = bluetoothLeicaService ?? throw new ArgumentNullException(nameof(bluetoothLeicaService));

            // The async handlers are wrapped in lambdas because Command takes a synchronous
            // delegate, so each command returns at its handler's first await.
            SubmitCommand = new Command(async () => await SubmitCommandhandler());
            RefreshCommand = new Command(async () => await RefreshCommandhandler());
            BackCommand = new Command(async () => await BackCommandhandler());
            ChangeMapTypeCommand = new Command(ChangeMapTypeCommandHandler);
            CancelCommand = new Command(() => CancelCommandHandler());
            // Receives a position from the view as the command parameter.
            GetPositionCommand = new Command<Position>(position => GetPositionCommandHandler(position));
            GeoPosition = new ValidateModel<Position>();
            // Both sources exist from the start so Back and Cancel can call Cancel before any
            // fetch has run.
            _tokenSource = new CancellationTokenSource();
            _gpsTask = new CancellationTokenSource();
            IsSubmitVisible = true;
        }

        private void GetPositionCommandHandler(Position position)
        {
            // Replaces only the model inside GeoPosition; no validation is raised here. The log
            // writes longitude as x and latitude as y.
            GeoPosition.Model = position;
            LoggerService.TraceDebug("New Position x={0}, y={1}", GeoPosition.Model.Longitude, GeoPosition.Model.Latitude);
        }
        #endregion

        #region Overriden methods

        public override Task OnNavigatedFrom(NavigationParameters parameters)
        {
            // Both flags are set so the timer stops at its next tick instead of fetching for a
            // page that is no longer shown.
            StopUpdating = true;
            ProductFilter.stopUpdating = true;
            // Any way of leaving keeps a fetch still pending from navigating back from the page
            // then shown; OnNavigatingTo clears it.
            _wentBack = true;
            return base.OnNavigatedFrom(parameters);
        }

        public async override Task OnNavigatingTo(NavigationParameters parameters)
        {
            // _wentBack is cleared after the base call so this visit can again go back on failure.
            await base.OnNavigatingTo(parameters);
            _wentBack = false;
            // Records whether a stored position exists; at the end it keeps manual entry off when
            // one does.
            bool LocationCheck = false;

            if (parameters != null)
            {
                var currentPositionavailable = false;

                if (parameters.ContainsKey("GpsSource"))
                {


                    // Current_Test is treated as Current_High_Accuracy with the mock flag on, so
                    // it takes the antenna path while Refresh skips the GNSS monitor.
                    GpsMeasurementType = (GpsMeasurementType)parameters["GpsSource"];

                    if (GpsMeasurementType == GpsMeasurementType.Current_Test)
                    {
                        GpsMeasurementType = GpsMeasurementType.Current_High_Accuracy;
                        IsMockLocation = true;

                    }
                    else
                    {
                        IsMockLocation = false;
                    }
                    IsManualGPS = (GpsMeasurementType == GpsMeasurementType.Manual);


                    // Loads the position already stored for this scan and source; null means none
                    // has been recorded yet.
                    var geolocation = await _geolocationService.GetGeolocationAsync(this.ScanProperty.Id, GpsMeasurementType);
                    if (geolocation != null)
                    {
                        LocationCheck = true;
                    }

                    switch (GpsMeasurementType)
                    {
                        #region Current Location
                        case GpsMeasurementType.Current:
                            IsPreciseGeoPosition = false;
                            if (geolocation != null)
                            {
                                // A stored fix is shown as-is and validated, and Submit is hidden
                                // because there is nothing new to send.
                                GeoPosition.Model = new Position((double)geolocation.Longitude, (double)geolocation.Latitude, geolocation.Accuracy);
                                GeoPosition.RaiseValidation();

                                IsSubmitVisible = false;
                                currentPositionavailable = true;
                                // Shows the stored accuracy as text, or "NA" when the stored fix
                                // has none.
                                Accuracy = GeoPosition.Model.Accuracy != null ? GeoPosition.Model.Accuracy.ToString() : "NA";
                            }
                            else
                                currentPositionavailable = await GetCurrentPosition();
                            break;
                        #endregion
                        #region Manual
                        // Unlike Current, a stored fix here also turns manual entry off. Without
                        // one, a device fix is fetched only to prefill the map, and its result
                        // does not set currentPositionavailable.
                        case GpsMeasurementType.Manual:
                            IsPreciseGeoPosition = false;
                            if (geolocation != null)
                            {
                                GeoPosition.Model = new Position((double)geolocation.Longitude, (double)geolocation.Latitude, geolocation.Accuracy);
                                GeoPosition.RaiseValidation();

                                IsSubmitVisible = false;
                                currentPositionavailable = true;
                                Accuracy = GeoPosition.Model.Accuracy != null ? GeoPosition.Model.Accuracy.ToString() : "NA";
                                IsManualGPS = false;
                            }
                            else
                                await GetCurrentPosition().ConfigureAwait(false);
                            break;
                        #endregion
                        #region Leica

                        case GpsMeasurementType.Current_High_Accuracy:
                            {
                                IsPreciseGeoPosition = true;
                                if (geolocation != null)
                                {


                                    // Builds a PrecisePosition with height and high accuracy, the
                                    // form the precise Submit path casts to.
                                    GeoPosition.Model = new PrecisePosition((double)geolocation.Longitude, (double)geolocation.Latitude, (double)geolocation.High, geolocation.Accuracy, geolocation.HighAccuracy);
                                    GeoPosition.RaiseValidation();

                                    IsSubmitVisible = false;
                                    currentPositionavailable = true;
                                    Accuracy = GeoPosition.Model.Accuracy != null ? GeoPosition.Model.Accuracy.ToString() : "NA";
                                }
                                else
                                    currentPositionavailable = await GetCurrentPosition();
                                break;
                            }

                            #endregion
                    }
                }

                // Worked case: source Current, nothing stored, fetch timed out. GetCurrentPosition
                // has already gone back and set _wentBack, so this block is skipped. If the fetch
                // failed through one of its alert catches instead, _wentBack is still false, and
                // this alert and navigation follow.
                if (!currentPositionavailable && !IsManualGPS && !_wentBack)
                {
                    _messageService.LongAlert(Resx.AppResources.gps_not_available);
                    LoggerService.TraceInfo("No current position available");
                    await this.NavigationService.GoBackAsync();
                }


                // When GeoPosition reports IsValidate, both flags are set, so the timer started
                // below returns false at its first tick and ends.
                if (GeoPosition.IsValidate)
                {
                    StopUpdating = true;
                    ProductFilter.stopUpdating = true;
                }
                // Recomputed from the source because the Manual branch may have cleared it; a
                // stored fix clears it again below.
                IsManualGPS = (GpsMeasurementType == GpsMeasurementType.Manual);
                if (IsManualGPS == false)
                {
                    // Manual mode never polls; every other source starts a one-second timer.
                    StartTimer();
                }

                if (LocationCheck) { IsManualGPS = false; }
            }
        }
        #endregion

        /// <summary>
        /// Does nothing while no position is shown. Otherwise it stops polling, hides Submit and
        /// stores the fix for the current user and device.
        /// </summary>
        private async Task SubmitCommandhandler()
        {

            if (GeoPosition.Model != null)
            {

                StopUpdating = true;
                ProductFilter.stopUpdating = true;
                // The user comes from the UI property store under "UserProperty"; its UserId is
                // stored with the fix.
                var user = this.UiService.GetProperty<User>("UserProperty");

                string deviceId = _deviceIdentifierService.GetDeviceId();


                GeoPosition.RaiseValidation();

                IsSubmitVisible = false;

                if (GpsMeasurementType == GpsMeasurementType.Manual)
                    IsManualGPS = false;
                // LeicaControllerTest.AntennaOrNot picks the storage form. The precise path casts
                // the model to PrecisePosition; the other passes it as a plain Position together
                // with the page's measurement type.
                if (LeicaControllerTest.AntennaOrNot)
                {


                    await AddGeoposition(user.UserId, deviceId, ScanProperty.Id, (PrecisePosition)GeoPosition.Model);

                }
                else
                {

                    await AddGeoposition(user.UserId, deviceId, ScanProperty.Id, GeoPosition.Model, GpsMeasurementType);

                }
            }
        }

        /// <summary>
        /// Restarts polling and asks for a new fix. Manual mode only refetches and reopens manual
        /// entry. Other modes start another timer; on success they reopen Submit and, unless mock,
        /// replace the fix with the GNSS monitor's latest reading. A failed first fetch starts yet
        /// another timer and tries once more. Any exception is written to the console.
        /// </summary>
        private async Task RefreshCommandhandler()
        {
            try
            {
                StopUpdating = false;
                ProductFilter.stopUpdating = false;



                // A fresh source is needed because a cancelled one stays cancelled; this way a
                // request made after Back or Cancel is not handed an already cancelled token.
                this._tokenSource = new CancellationTokenSource();
                if (GpsMeasurementType == GpsMeasurementType.Manual)
                {
                    //Update GeoPosition with requested data
                    GeoPosition.ResetValidation();

                    IsSubmitVisible = true;
                    IsManualGPS = true;
                    await GetCurrentPosition().ConfigureAwait(false);

                }
                else
                {

                    // Each call adds a timer; timers already running keep ticking until both flags
                    // are true.
                    StartTimer();
                    if (await GetCurrentPosition().ConfigureAwait(false))
                    {
                        //Update GeoPosition with requested data
                        GeoPosition.ResetValidation();

                        IsSubmitVisible = true;
                        IsManualGPS = false;
                        if (!IsMockLocation)
                        {
                            // The monitor's horizontal error becomes the position accuracy, and no
                            // high accuracy is given. If the monitor is null, the fetched fix
                            // stays.
                            GnssMonitor monitor = _bluetoothLeicaService.GetGnssMonitor();
                            if (monitor != null)
                            {
                                GeoPosition.Model = new PrecisePosition(monitor.Longitude, monitor.Latitude,
                                monitor.Altitude, monitor.HorizontalError, null);
                            }






                        }
                        else
                        {
                            // With the mock source, the fix is fetched a second time instead of
                            // reading the monitor.
                            if (await GetCurrentPosition().ConfigureAwait(false))
                            {
                                //Update GeoPosition with requested data
                                GeoPosition.ResetValidation();
                                IsSubmitVisible = true;
                            }
                        }
                    }
                    else
                    {
                        StartTimer();
                        if (await GetCurrentPosition().ConfigureAwait(false))
                        {
                            //Update GeoPosition with requested data
                            GeoPosition.ResetValidation();
                            IsSubmitVisible = true;
                        }
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(ex); }
        }

        private Task BackCommandhandler()
        {
            // The flags stop the timer, and _wentBack keeps GetCurrentPosition's cancel path from
            // navigating back a second time.
            ProductFilter.stopUpdating = true;
            StopUpdating = true;
            _wentBack = true;
            // The timeout first, so a pending fetch ends as a cancel without a toast; then the
            // request.
            try
            {
                // The timeout source may already be disposed by the using block of a finished
                // fetch; that case is ignored.
                _gpsTask.Cancel();
            }
            catch (ObjectDisposedException) { }
            _tokenSource.Cancel();
            return this.NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Stops polling and the loading indicator and cancels the request and the timeout, but
        /// stays on the page. _wentBack is not set, so a fetch ended here through the timeout can
        /// still navigate back in non-manual mode.
        /// </summary>
        private void CancelCommandHandler()
        {
            try
            {
                ProductFilter.stopUpdating = true;
                // Any exception from the flags or from Cancel, such as on a disposed source, is
                // written to the console.
                IsLoading = false;
                StopUpdating = true;
                _tokenSource.Cancel();
                _gpsTask.Cancel();
            }
            catch (Exception ex) { Console.WriteLine(ex); }
        }


        /// <summary>
        /// Gets one fix from the antenna or from the phone, with a 20 second timeout. A timeout or
        /// cancel goes back to the previous page, except in manual mode or once the page has been
        /// left. Returns true only when a position was set.
        /// </summary>
        private async Task<bool> GetCurrentPosition()
        {
            // Location permission is requested only when it is not already granted.
            var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            // request permission if not granted
            if (permissionStatus != PermissionStatus.Granted)
            {
                var permissionResults = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                // Best practice to always check that the key exists
                var status = permissionResults[Permission.Location];
            }
            // Timer-driven fetches (AutoRefresh true) run without the loading indicator.
            if (!this.AutoRefresh)
            {
                IsLoading = true;
            }


            bool returnValue = false;

            try
            {

                if (this.IsPreciseGeoPosition)
                {
                    // The request uses _tokenSource, while the 20000 ms delay uses a new _gpsTask,
                    // so Back can end the wait without touching the request.
                    var task = this._bluetoothLeicaService.GetPrecisePosition(_tokenSource.Token);

                    using (this._gpsTask = new CancellationTokenSource())
                    {
                        // WhenAny races the fix against a 20-second delay. If the delay finishes
                        // first, or is cancelled through _gpsTask, it is the task returned, and
                        // the fetch throws OperationCanceledException. Nothing here cancels the
                        // request after a timeout.
                        if ((await Task.WhenAny(task, Task.Delay(20000, this._gpsTask.Token))) == task)
                        {
                            var position = await task;
                            // A null precise fix clears the shown position and returns false; the
                            // finally block still runs.
                            if (position == null)
                            {
                                // user probably closed the location
                                LoggerService.TraceDebug("Position null, user probably closed location.");
                                GeoPosition.Model = null;
                                return false;
                            }
                            else
                            {
                                // The altitude is also written to the static
                                // LeicaControllerTest.Altitude.
                                LeicaControllerTest.Altitude = position.Altitude.Value;
                                LoggerService.TraceDebug("New precise Position x={0}, y={1}, z={2}", position.Longitude, position.Latitude, position.Altitude);

                                GeoPosition.Model = position;
                            }
                        }
                        else
                            throw new OperationCanceledException();

                    }
                }
                else
                {
                    // Same 20-second race as the antenna path, against the phone's location
                    // service.
                    var task = this._locationService.GetPositionAsync(this._tokenSource.Token);

                    using (this._gpsTask = new CancellationTokenSource())
                    {
                        if ((await Task.WhenAny(task, Task.Delay(20000, this._gpsTask.Token))) == task)
                        {
                            GeoPosition.Model = await task;
                            LoggerService.TraceDebug("New Position x={0}, y={1}", GeoPosition.Model.Longitude, GeoPosition.Model.Latitude);

                        }
                        else
                            throw new OperationCanceledException();
                    }
                }
                // Reached only after a fix was set.
                returnValue = true;
            }


            catch (InvalidOperationException ex)
            {
                // InvalidOperationException and TaskCanceledException, for example a request
                // cancelled through _tokenSource, show the not-available alert but stay on the
                // page. TaskCanceledException is caught here before the OperationCanceledException
                // clause.
                this.LoggerService.TraceException(ex);
                _messageService.LongAlert(Resx.AppResources.gps_not_available);
            }
            catch (TaskCanceledException ex)
            {
                this.LoggerService.TraceException(ex);
                _messageService.LongAlert(Resx.AppResources.gps_not_available);
            }

            catch (OperationCanceledException ex)
            {
                // OperationCanceledException here comes from the timeout or from _gpsTask. It
                // shows no alert and goes back once, unless manual entry is active or the page was
                // already left.
                this.LoggerService.TraceException(ex);
                if (GpsMeasurementType != GpsMeasurementType.Manual && !_wentBack)
                {
                    _wentBack = true;
                    await this.NavigationService.GoBackAsync();
                }
            }
            catch (Exception ex) { Console.WriteLine(ex); }
            finally
            {
                // Runs on every exit, including the early null return, so neither the timer's
                // AutoRefresh flag nor the loading indicator stays set.
                AutoRefresh = false;
                IsLoading = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Stores a phone or manual fix under the current scan id with the page's measurement type;
        /// altitude and high accuracy are sent as null.
        /// </summary>
        private async Task AddGeoposition(int userId, string deviceId, string scanId, Position geoPosition, GpsMeasurementType gpsMeasurementType)
        {
            await _geolocationService.AddGeolocationAsync(userId, deviceId, this.ScanProperty.Id, gpsMeasurementType, geoPosition.Longitude, geoPosition.Latitude, null, geoPosition.Accuracy, null);
        }
        /// <summary>
        /// Stores an antenna fix, always tagged Current_High_Accuracy, with altitude, position
        /// accuracy and high accuracy.
        /// </summary>
        private async Task AddGeoposition(int userId, string deviceId, string scanId, PrecisePosition geoPosition)
        {
            await _geolocationService.AddGeolocationAsync(userId, deviceId, this.ScanProperty.Id, GpsMeasurementType.Current_High_Accuracy, geoPosition.Longitude, geoPosition.Latitude, geoPosition.Altitude, geoPosition.PositionAccuracy, geoPosition.HighAccuracy);
        }
        /// <summary>
        /// Street switches to Satellite; any other type, such as Satellite or Hybrid, switches to
        /// Street.
        /// </summary>
        private void ChangeMapTypeCommandHandler()
        {
            if (TypeMap != MapType.Street)
                TypeMap = MapType.Street;
            else
                TypeMap = MapType.Satellite;
        }




        private void StartTimer()
        {
            // Device.StartTimer repeats while the callback returns true. Each tick posts a fetch
            // to the main thread while either flag is false, and returns false once both are true.
            // Ticks do not wait for a fetch to finish, so a fetch slower than one second can
            // overlap the next.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (StopUpdating == false || ProductFilter.stopUpdating == false)
                    Device.BeginInvokeOnMainThread(UpdateUserDataAsync);
                else
                    return false;
                return true;
            });
        }
        /// <summary>
        /// Marks the fetch as timer-driven so no loading indicator appears. The flags are checked
        /// again because they can change between the tick and this main-thread call.
        /// </summary>
        private async void UpdateUserDataAsync()
        {
            AutoRefresh = true;
            if (StopUpdating == false || ProductFilter.stopUpdating == false)
            {
                await GetCurrentPosition();
            }

        }
    }
}
