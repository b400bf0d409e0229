/*
 * Backs a page that picks how an asset's GPS position is measured, shows the stored position for
 * the chosen source and reads, saves or clears the asset's trench depth, with every read and write
 * keyed by ScanProperty.Id. On a new navigation, OnNavigatingTo builds the source list, loads the
 * stored trench depth, lets SelectSourceMeasurement choose a source from the stored geolocations
 * and then lists Bluetooth NMEA devices. Only after that setup is
 * GeoPositionViewModel_PropertyChanged subscribed, so later source changes load that source's
 * position and, for GnssRtk, ask for Bluetooth permission and refresh the device list. The Find
 * and Fitting commands open measurement pages for the chosen source, and the Submit and Delete
 * commands write the trench depth. LeicaControllerTest.AntennaOrNot is set on source changes and
 * read when the page is shown again, to choose between a plain and a precise position.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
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
    /// <summary>
    /// Holds one asset's location state; ScanProperty.Id is the key for every geolocation and
    /// trench-depth lookup below.
    /// </summary>
    public class GeoPositionViewModel : ViewModelWithProduct
    {
        protected readonly IGeoLocationService _geolocationService;
        protected readonly IGenericDataService _genericDataService;
        protected readonly IBluetoothLeicaService _bluetoothLeicaService;
        protected readonly IMessageService _messageService;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;
        /// <summary>
        /// A plain field with no change notification, set only on a new navigation from the stored
        /// permissions; it decides whether GnssRtk is offered as a source, whether a stored RTK
        /// location is shown, and whether Fitting is visible for GnssRtk.
        /// </summary>
        public bool GeoPositionPermission = false;
        private GpsMeasurementSource _selectedSource;
        /// <summary>
        /// The equality check drops assignments of the same instance, so the source-change handler
        /// runs only for a real change once it is subscribed.
        /// </summary>
        public GpsMeasurementSource SelectedSource
        {
            get => _selectedSource;
            set
            {
                if (Equals(_selectedSource, value))
                {
                    return;
                }

                _selectedSource = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Gives the display binding path as text, so a view bound to SourceItems can show each
        /// source's DisplayName.
        /// </summary>
        public string GpsMeasurementSourceDisplayMember => nameof(GpsMeasurementSource.DisplayName);

        private ValidateModel<double?> _trenchDepth;
        /// <summary>
        /// Wraps a nullable depth whose only rule, added in the constructor, is that a value is
        /// present; the constructor assigns it once and never replaces it.
        /// </summary>
        public ValidateModel<double?> TrenchDepth
        {
            get => _trenchDepth;
            set
            {
                if (Equals(TrenchDepth, value))
                {
                    return;
                }

                _trenchDepth = value;
                OnPropertyChanged();
            }
        }
        private bool _isPreciseGeoPosition;
        /// <summary>
        /// Set true for GnssRtk by SelectSourceMeasurement and by the source-change handler after
        /// devices were listed; FillNmeaDeviceSource sets it false when it finds no device.
        /// </summary>
        public bool IsPreciseGeoPosition
        {
            get => _isPreciseGeoPosition;
            set
            {
                if (_isPreciseGeoPosition == value)
                {
                    return;
                }

                _isPreciseGeoPosition = value;
                OnPropertyChanged();
            }
        }
        private bool _hasGPSPosition;
        private IBluetoothPermission _bluetoothPermission;
        private readonly IAppLauncher _appLauncher;

        /// <summary>
        /// This file only ever sets it to true; SelectSourceMeasurement does so in every branch
        /// except the one that finds a stored Manual location.
        /// </summary>
        public bool HasGPSPosition
        {
            get => _hasGPSPosition;
            set
            {
                if (_hasGPSPosition == value)
                {
                    return;
                }

                _hasGPSPosition = value;
                OnPropertyChanged();
            }
        }
        private Position _currentPosition;
        /// <summary>
        /// Holds either a Position or a PrecisePosition, which also carries height and height
        /// accuracy; it stays null until a stored geolocation is found, and FindCommandHandler does
        /// nothing while it is null.
        /// </summary>
        public Position GeoPosition
        {
            get => _currentPosition;
            set
            {
                if (Equals(_currentPosition, value))
                {
                    return;
                }

                _currentPosition = value;
                OnPropertyChanged();
            }
        }
        private bool _isSubmitVisible;
        public bool IsSubmitVisible
        {
            get => _isSubmitVisible;
            set
            {
                if (_isSubmitVisible == value)
                {
                    return;
                }

                _isSubmitVisible = value;
                OnPropertyChanged();
            }
        }
        private bool _isFittingVisible;
        public bool IsFittingVisible
        {
            get => _isFittingVisible;
            set
            {
                if (_isFittingVisible == value)
                {
                    return;
                }

                _isFittingVisible = value;
                OnPropertyChanged();
            }
        }
        private ObservableCollection<GpsMeasurementSource> _sourceItems;
        /// <summary>
        /// Filled only on a new navigation; SelectSourceMeasurement picks from it with First, which
        /// throws when no item of the wanted type is present.
        /// </summary>
        public ObservableCollection<GpsMeasurementSource> SourceItems
        {
            get => _sourceItems;
            set
            {
                if (Equals(SourceItems, value))
                {
                    return;
                }

                _sourceItems = value;
                OnPropertyChanged();
            }
        }
        private GpsMeasurementSource _nmeaDevice;
        /// <summary>
        /// The entry chosen from NmeaDevices; its DisplayName is compared with the mock-device text
        /// and with Bluetooth device names to decide how to measure.
        /// </summary>
        public GpsMeasurementSource NmeaDevice
        {
            get => _nmeaDevice;
            set
            {
                if (Equals(_nmeaDevice, value))
                {
                    return;
                }

                _nmeaDevice = value;
                OnPropertyChanged();
            }
        }
        private ObservableCollection<GpsMeasurementSource> _nmeaDevices;
        /// <summary>
        /// Rebuilt by FillNmeaDeviceSource: an optional mock entry first, then one entry per
        /// Bluetooth device.
        /// </summary>
        public ObservableCollection<GpsMeasurementSource> NmeaDevices
        {
            get => _nmeaDevices;
            set
            {
                if (Equals(NmeaDevices, value))
                {
                    return;
                }

                _nmeaDevices = value;
                OnPropertyChanged();
            }
        }

        private Command _submitCommand;
        /// <summary>
        /// The command properties have private setters and are assigned once, in the constructor.
        /// </summary>
        public Command SubmitCommand
        {
            get => _submitCommand;
            private set
            {
                if (Equals(_submitCommand, value))
                {
                    return;
                }

                _submitCommand = value;
                OnPropertyChanged();
            }
        }
        private Command _fittingCommand;
        public Command FittingCommand
        {
            get => _fittingCommand;
            private set
            {
                if (Equals(_fittingCommand, value))
                {
                    return;
                }

                _fittingCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _deleteCommand;
        public Command DeleteCommand
        {
            get => _deleteCommand;
            private set
            {
                if (Equals(_deleteCommand, value))
                {
                    return;
                }

                _deleteCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _findCommand;
        public Command FindCommand
        {
            get => _findCommand;
            private set
            {
                if (Equals(_findCommand, value))
                {
                    return;
                }

                _findCommand = value;
                OnPropertyChanged(nameof(FindCommand));
            }
        }

        /// <summary>
        /// Note the argument order passed to the base differs from this constructor's order:
        /// decoderFactory goes before picturesModelService and productImageService.
        /// </summary>
        public GeoPositionViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService, IScanService scanService, IPicturesService picturesModelService, IProductImageService productImageService, IDecoderFactory decoderFactory, IGeoLocationService geoLocationService, IGenericDataService genericDataService, IBluetoothLeicaService bluetoothLeicaService, IMessageService messageService, IDeviceIdentifierService deviceIdentifierService,
            IBluetoothPermission bluetoothPermission,
            IAppLauncher appLauncher)
                : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesModelService, productImageService)
        {
            // Every dependency is required; a null one throws ArgumentNullException before any
            // state is built.
            _geolocationService = geoLocationService ?? throw new ArgumentNullException(nameof(geoLocationService));
            _genericDataService = genericDataService ?? throw new ArgumentNullException(nameof(genericDataService));
            _bluetoothLeicaService = bluetoothLeicaService ?? throw new ArgumentNullException(nameof(bluetoothLeicaService));
            _messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));
            _deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException(nameof(deviceIdentifierService));
            _bluetoothPermission = bluetoothPermission ?? throw new ArgumentNullException(nameof(bluetoothPermission));
            _appLauncher = appLauncher ?? throw new ArgumentNullException(nameof(appLauncher));

            TrenchDepth = new ValidateModel<double?>();
            // Valid only while Model has a value, so an empty depth fails validation.
            TrenchDepth.AddRule(x => x.HasValue);
            // Any property change raised by the depth model, such as a new Model value, recomputes
            // button visibility through TrenchChanged.
            TrenchDepth.PropertyChanged += TrenchChanged;
            SourceItems = new ObservableCollection<GpsMeasurementSource>();
            NmeaDevices = new ObservableCollection<GpsMeasurementSource>();
            // Each command runs its async handler from a non-generic Command, so the returned Task
            // is not handed back to the caller.
            FittingCommand = new Command(async () => await FittingCommandHandler());
            SubmitCommand = new Command(async () => await SubmitCommandHandler());
            DeleteCommand = new Command(async () => await DeleteCommandHandler());
            FindCommand = new Command(async () => await FindCommandHandler());
        }
        /// <summary>
        /// Opens FindGeoPositionViewModel with a "GpsSource" parameter, but only once GeoPosition
        /// is known; the Trenchdepth source matches no case and does nothing.
        /// </summary>
        private async Task FindCommandHandler()
        {
            if (GeoPosition != null)
            {
                var parameters = new NavigationParameters
                {
                    {"GpsSource",SelectedSource.Source }
                };

               switch (SelectedSource.Source)
                {
                    case GpsMeasurementType.Manual:
                    case GpsMeasurementType.Mobile:
                    await NavigationService.NavigateAsync<FindGeoPositionViewModel>(parameters);
                        break;
                    case GpsMeasurementType.GnssRtk:
                        // The simulated device is not connected to; the page is opened with
                        // GnssRtkMock as the source instead.
                        if (NmeaDevice != null && NmeaDevice.DisplayName == AppResources.mock_location_device)
                        {
                            parameters = new NavigationParameters
                             {
                                {"GpsSource",GpsMeasurementType.GnssRtkMock }
                             };
                            await NavigationService.NavigateAsync<FindGeoPositionViewModel>(parameters);
                        }
                        else
                        {
                            // Only when no entry is chosen is the list filled, and its first entry
                            // then becomes NmeaDevice; unlike the fitting path, no Bluetooth
                            // permission is requested here.
                            if (NmeaDevice == null) await FillNmeaDeviceSource();

                            // Matches by name and takes the first device on duplicates; a null
                            // NmeaDevice matches no named device.
                            BluetoothNMEADevice device = _bluetoothLeicaService.GetDevices().FirstOrDefault(a => a.Name == NmeaDevice?.DisplayName);
                            if (device != null)
                            {
                                _messageService.LongAlert("Connecting with " + device.Name);
                                // wait to resolve connection and fill data of Leica
                                await _bluetoothLeicaService.GetLocalization(device);

                                // The monitor is read only after the connection attempt; a null
                                // monitor gets the connection alert and a monitor that
                                // ValidLocationNMEA rejects gets the invalid-location alert, so
                                // the page opens only on a valid NMEA location.
                                NmeaParser.Gnss.GnssMonitor monitor = _bluetoothLeicaService.GetGnssMonitor();
                                if (monitor is not null)
                                {
                                    if (_bluetoothLeicaService.ValidLocationNMEA(monitor))
                                    {
                                       await NavigationService.NavigateAsync<FindGeoPositionViewModel>(parameters);
                                    }
                                    else
                                    {
                                        _messageService.LongAlert(AppResources.invalid_location_nmea);
                                    }
                                }
                                else
                                {
                                    _messageService.LongAlert(AppResources.check_nmea_connection);
                                }
                            }
                            else
                            {
                                // A chosen entry with no matching Bluetooth device gets the NMEA
                                // warning here, while the fitting path shows a different warning
                                // text.
                                _messageService.LongAlert(AppResources.nmea_warning);
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Unsubscribes first so that the SelectedSource and GeoPosition assignments made during
        /// setup do not run the source-change handler; the handler is attached again near the end.
        /// </summary>
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            PropertyChanged -= GeoPositionViewModel_PropertyChanged;
            // Both the stored permissions and the current location permission are read before
            // choosing between first setup and a return to the page.
            PermissionDataModel permissions = await _settingService.GetPermissionsAsync();
            var GLocation = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);
            // A new navigation runs the full setup; any other mode only reloads the stored
            // location for the source already chosen.
            if (parameters?.NavigationMode == NavigationMode.New)
            {
                GeoPositionPermission = permissions.GeoPosition;
                #region SourceMeasurement
                SourceItems.Add(new GpsMeasurementSource(GpsMeasurementType.Manual, AppResources.gps_source_manual));
                SourceItems.Add(new GpsMeasurementSource(GpsMeasurementType.Mobile, AppResources.gps_source_phone));
                SourceItems.Add(new GpsMeasurementSource(GpsMeasurementType.Trenchdepth, AppResources.manual_gps));
                // The GnssRtk source is offered only when the stored permissions allow it.
                if (GeoPositionPermission)
                {
                    SourceItems.Add(new GpsMeasurementSource(GpsMeasurementType.GnssRtk, AppResources.gps_source_gnss_rtk));
                }
                #endregion
                #region Trench depth
                // The depth is stored as text; with the invariant culture "0.8" parses to 0.8, and
                // an empty or unparsable value leaves Model null, which fails the HasValue rule.
                string trenchDepthStringValue = await _genericDataService.GetGenericDataAsync(ScanProperty.Id, GenericType.Trenchdepth);
                if (double.TryParse(trenchDepthStringValue, NumberStyles.Number, CultureInfo.InvariantCulture, out double trenchDepthDoubleValue))
                {
                    TrenchDepth.Model = trenchDepthDoubleValue;
                }
                #endregion
                // Order matters: SelectSourceMeasurement reads TrenchDepth.Model and SourceItems,
                // and the visibility step needs the source it selects.
                await SelectSourceMeasurement();
                TrenchDepth.RaiseValidation();
                ButtonVisibiltyManagement();

               // Runs after the source is chosen; it does nothing unless that source is GnssRtk.
               // As a source change does, it sets whether a receiver measures for this asset.
               LeicaControllerTest.AntennaOrNot = await FillNmeaDeviceSource();
            }
            else if (SelectedSource == null)
            {
                // Returning here also skips re-attaching the change handler and the location
                // permission request below.
                return;
            }
            else
            {
                // On a return from a measurement page, the location just stored for the current
                // source is read again.
                Geolocation existingGeolocation = await _geolocationService.GetGeolocationAsync(ScanProperty.Id, SelectedSource.Source);
                if (existingGeolocation != null)
                {
                    // Altitude is null when coming from old page
                    if (!existingGeolocation.High.HasValue)
                    {
                        existingGeolocation.High = LeicaControllerTest.Altitude;
                    }

                    // The shared AntennaOrNot value set on the last source change decides whether
                    // height and height accuracy are shown; Longitude, Latitude and, for the
                    // precise case, High must have values or Value throws.
                    if (LeicaControllerTest.AntennaOrNot == true)
                    {
                        GeoPosition = new PrecisePosition(existingGeolocation.Longitude.Value, existingGeolocation.Latitude.Value, existingGeolocation.High.Value, existingGeolocation.Accuracy, existingGeolocation.HighAccuracy);
                    }
                    else
                    {
                        GeoPosition = new Position(existingGeolocation.Longitude.Value, existingGeolocation.Latitude.Value, existingGeolocation.Accuracy);
                    }
                }
            }
            // Attached only after all setup assignments, so only later user changes reach the
            // handler.
            PropertyChanged += GeoPositionViewModel_PropertyChanged;
            // Location permission is requested here only when the check made before setup did not
            // return Granted.
            if (GLocation != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var Location = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Location });
                GLocation = Location[Plugin.Permissions.Abstractions.Permission.Location];
            }
        }
        /// <summary>
        /// Passes straight to the base implementation; setters that omit the name report their own
        /// property through CallerMemberName.
        /// </summary>
        public override async void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }
        /// <summary>
        /// Returns true only when the GnssRtk source is selected and at least one device entry was
        /// listed; any exception shows the receiver warning and yields false, and IsLoading is
        /// always reset.
        /// </summary>
        private async Task<bool> FillNmeaDeviceSource()
        {
            try
            {
                // For any source other than GnssRtk nothing is listed and the method falls through
                // to return false.
                if (SelectedSource.Source == GpsMeasurementType.GnssRtk)
                {
                    IsLoading = true;
                    // Clearing first keeps repeated calls from adding the same devices twice.
                    NmeaDevices.Clear();

                    Xamarin.Essentials.Location mock = null;
                    try
                    {
                        // A one-second location request is used only to learn whether locations
                        // come from a mock provider.
                        mock = await Xamarin.Essentials.Geolocation.GetLocationAsync(new Xamarin.Essentials.GeolocationRequest { Timeout = TimeSpan.FromMilliseconds(1000) });
                    }
                    catch (Exception)
                    {
                        // Without a location fix no simulated device is listed; receivers still are.
                    }

                    System.Collections.Generic.List<BluetoothNMEADevice> devices = _bluetoothLeicaService.GetDevices();
                    // The mock entry is added before the Bluetooth devices, so it becomes the
                    // default NmeaDevice when present.
                    if (mock is not null && mock.IsFromMockProvider)
                    {
                        NmeaDevices.Add(new GpsMeasurementSource(GpsMeasurementType.GnssRtk, AppResources.mock_location_device));
                    }
                    foreach (BluetoothNMEADevice device in devices)
                    {
                        NmeaDevices.Add(new GpsMeasurementSource(GpsMeasurementType.GnssRtk, device.Name));
                    }

                    // For example, a mock fix plus two paired devices gives three entries and
                    // selects the mock one; zero entries shows the warning and leaves the result
                    // false.
                    if (NmeaDevices.Count >= 1)
                    {
                        NmeaDevice = NmeaDevices.FirstOrDefault();
                        return true;
                    }
                    else
                    {
                        _messageService.LongAlert(AppResources.nmea_warning);
                        IsPreciseGeoPosition = false;
                    }
                }
            }
            catch (Exception) { _messageService.LongAlert(AppResources.nmea_warning); }
            finally { IsLoading = false; }
            return false;
        }
        /// <summary>
        /// Detaching here keeps source changes made while the page is not shown from running the
        /// handler; OnNavigatingTo attaches it again.
        /// </summary>
        public override Task OnNavigatedFrom(NavigationParameters parameters)
        {
            PropertyChanged -= GeoPositionViewModel_PropertyChanged;
            return base.OnNavigatedFrom(parameters);
        }
        /// <summary>
        /// Chooses the initial source from stored data in priority order: a GnssRtk location, then
        /// Mobile, then Manual, and with none stored, Trenchdepth if a depth was loaded, else
        /// Mobile. For example, with no RTK location but a stored Mobile one, Mobile is selected
        /// and shown.
        /// </summary>
        private async Task SelectSourceMeasurement()
        {
            Geolocation measurementSourceGnssRtk =
                await _geolocationService.GetGeolocationAsync(
                        ScanProperty.Id,
                        GpsMeasurementType.GnssRtk);
            if (measurementSourceGnssRtk != null && !measurementSourceGnssRtk.High.HasValue)
            {
                // A saved RTK location without a height takes
                // LeicaControllerTest.Altitude.
                measurementSourceGnssRtk.High = LeicaControllerTest.Altitude;
            }
            // A stored RTK location selects GnssRtk even when GeoPositionPermission is false; only
            // the displayed position depends on that flag.
            if (measurementSourceGnssRtk != null)
            {
                if (GeoPositionPermission)
                {
                    GeoPosition = new PrecisePosition(measurementSourceGnssRtk.Longitude.Value, measurementSourceGnssRtk.Latitude.Value, measurementSourceGnssRtk.High.Value,
                        measurementSourceGnssRtk.Accuracy, measurementSourceGnssRtk.HighAccuracy);
                }

                SelectedSource = SourceItems.First(x => x.Source == GpsMeasurementType.GnssRtk);
                HasGPSPosition = true;
            }
            else
            {
                Geolocation measurementSourceMobile =
                    await _geolocationService.GetGeolocationAsync(
                            ScanProperty.Id,
                            GpsMeasurementType.Mobile);
                if (measurementSourceMobile != null)
                {
                    GeoPosition = new Position(measurementSourceMobile.Longitude.Value, measurementSourceMobile.Latitude.Value, measurementSourceMobile.Accuracy);

                    SelectedSource = SourceItems.First(x => x.Source == GpsMeasurementType.Mobile);
                    HasGPSPosition = true;
                }
                else
                {
                    Geolocation measureMentSourceManual =
                        await _geolocationService.GetGeolocationAsync(
                                ScanProperty.Id,
                                GpsMeasurementType.Manual);
                    if (measureMentSourceManual != null)
                    {
                        GeoPosition = new Position(measureMentSourceManual.Longitude.Value, measureMentSourceManual.Latitude.Value, measureMentSourceManual.Accuracy);

                        SelectedSource = SourceItems.First(x => x.Source == GpsMeasurementType.Manual);
                    }
                    else
                    {
                        HasGPSPosition = true;

                        if (TrenchDepth.Model.HasValue)
                        {
                            SelectedSource = SourceItems.First(x => x.Source == GpsMeasurementType.Trenchdepth);
                        }
                        else
                        {
                            SelectedSource = SourceItems.First(x => x.Source == GpsMeasurementType.Mobile);
                        }
                    }
                }
            }
            // The change handler is detached during this call, so this is where the precise flag
            // is set for the first source.
            IsPreciseGeoPosition = SelectedSource.Source == GpsMeasurementType.GnssRtk;
        }
        /// <summary>
        /// Any change raised by the depth model, valid or not, recomputes both buttons.
        /// </summary>
        private void TrenchChanged(object sender, PropertyChangedEventArgs e)
        {
            ButtonVisibiltyManagement();
        }
        /// <summary>
        /// Runs as an async void event handler; it reacts to a new source and to a replaced
        /// TrenchDepth.
        /// </summary>
        private async void GeoPositionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedSource) && SelectedSource != null)
            {
                // Reset first, so it stays false unless the GnssRtk path below lists at least one
                // device.
                LeicaControllerTest.AntennaOrNot = false;
                if (SelectedSource.Source == GpsMeasurementType.Manual ||
                    SelectedSource.Source == GpsMeasurementType.Mobile)
                {
                    IsPreciseGeoPosition = false;
                    // When nothing is stored for the new source, GeoPosition keeps the previous
                    // source's value.
                    Geolocation measurementSourceManual = await _geolocationService.GetGeolocationAsync(ScanProperty.Id, SelectedSource.Source);
                    if (measurementSourceManual != null)
                    {
                        GeoPosition = new Position(measurementSourceManual.Longitude.Value, measurementSourceManual.Latitude.Value, measurementSourceManual.Accuracy);
                    }
                }
                else if (SelectedSource.Source == GpsMeasurementType.GnssRtk)
                {
                    // Denial alerts and returns, leaving AntennaOrNot false and
                    // IsPreciseGeoPosition as it was.
                    Xamarin.Essentials.PermissionStatus status = await _bluetoothPermission.RequestAsync();
                    if (status != Xamarin.Essentials.PermissionStatus.Granted)
                    {
                        _messageService.LongAlert(AppResources.bluetooth_perm_required);
                        return;
                    }


                    // Devices are listed before the stored RTK location is loaded; with none
                    // found, no precise position is shown.
                    if (await FillNmeaDeviceSource())
                    {
                        IsPreciseGeoPosition = true;
                        LeicaControllerTest.AntennaOrNot = true;
                        Geolocation measurementSourceGnssRtk = await _geolocationService.GetGeolocationAsync(ScanProperty.Id, SelectedSource.Source);
                        // A stored RTK location without a height takes
                        // LeicaControllerTest.Altitude before the precise position is built.
                        if (measurementSourceGnssRtk != null && !measurementSourceGnssRtk.High.HasValue)
                        {
                            // Altitude is null when coming from old page
                            measurementSourceGnssRtk.High = LeicaControllerTest.Altitude;
                        }
                        if (measurementSourceGnssRtk != null)
                        {
                            GeoPosition = new PrecisePosition(measurementSourceGnssRtk.Longitude.Value, measurementSourceGnssRtk.Latitude.Value, measurementSourceGnssRtk.High.Value,
                                measurementSourceGnssRtk.Accuracy, measurementSourceGnssRtk.HighAccuracy);
                        }

                        // Location permission is checked again here because an RTK source also
                        // asks for it after choosing a device.
                        var GLocation = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);
                        if (GLocation != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            var Location = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Location });
                            GLocation = Location[Plugin.Permissions.Abstractions.Permission.Location];
                        }
                    }
                }
            }
            else if (e.PropertyName == nameof(TrenchDepth))
            {
                ButtonVisibiltyManagement();
            }
        }
        /// <summary>
        /// Opens GpsMeasurementViewModel for the chosen source; unlike Find it needs no known
        /// GeoPosition and does not fill the device list, and Trenchdepth matches no case.
        /// </summary>
        private async Task FittingCommandHandler()
        {
            var parameters = new NavigationParameters
            {
                {"GpsSource",SelectedSource.Source }
            };
            switch (SelectedSource.Source)
            {
                case GpsMeasurementType.Manual:
                case GpsMeasurementType.Mobile:
                    await NavigationService.NavigateAsync<GpsMeasurementViewModel>(parameters);
                    break;

                case GpsMeasurementType.GnssRtk:
                    // For GnssRtk, Bluetooth permission is required before any device is used;
                    // denial only alerts.
                    Xamarin.Essentials.PermissionStatus status = await _bluetoothPermission.RequestAsync();

                    if (status != Xamarin.Essentials.PermissionStatus.Granted)
                    {
                        _messageService.LongAlert(AppResources.bluetooth_perm_required);
                        return;
                    }

                    // The simulated device opens the measurement page with GnssRtkMock, with no
                    // Bluetooth connection.
                    if (NmeaDevice != null && NmeaDevice.DisplayName == AppResources.mock_location_device)
                    {
                        parameters = new NavigationParameters
                        {
                            {"GpsSource",GpsMeasurementType.GnssRtkMock }
                        };
                        await NavigationService.NavigateAsync<GpsMeasurementViewModel>(parameters);
                    }
                    else
                    {
                        // The device is found by name and must produce a valid NMEA location
                        // before the page opens.
                        BluetoothNMEADevice device = _bluetoothLeicaService.GetDevices().Where(a => a.Name == NmeaDevice?.DisplayName).FirstOrDefault();
                        if (device != null)
                        {
                            _messageService.LongAlert("Connecting with " + device.Name);
                            // wait to resolve connection and fill data of Leica
                            await _bluetoothLeicaService.GetLocalization(device);

                            NmeaParser.Gnss.GnssMonitor monitor = _bluetoothLeicaService.GetGnssMonitor();
                            if (monitor != null)
                            {
                                if (_bluetoothLeicaService.ValidLocationNMEA(monitor))
                                {
                                    await NavigationService.NavigateAsync<GpsMeasurementViewModel>(parameters);
                                }
                                else
                                {
                                    _messageService.LongAlert(AppResources.invalid_location_nmea);
                                }
                            }
                            else
                            {
                                _messageService.LongAlert(AppResources.check_nmea_connection);
                            }
                        }
                        else
                        {
                            _messageService.LongAlert(AppResources.leicaWarning);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// For GnssRtk, a denied Bluetooth permission alerts, opens the app settings and skips
        /// saving the depth.
        /// </summary>
        private async Task SubmitCommandHandler()
        {
            if (SelectedSource?.Source == GpsMeasurementType.GnssRtk)
            {
                Xamarin.Essentials.PermissionStatus status = await _bluetoothPermission.RequestAsync();
                if (status != Xamarin.Essentials.PermissionStatus.Granted)
                {
                    _messageService.LongAlert(AppResources.bluetooth_perm_required);
                    await _appLauncher.OpenAppSettings();
                    return;
                }
            }

            // Saves only a depth that has a value; an empty depth only shows a prompt.
            if (TrenchDepth.Model.HasValue)
            {
                await CreateOrUpdateTrenchDepth().ConfigureAwait(false);
            }
            else
            {
                _messageService.LongAlert(AppResources.enter_trenchDepth);
            }
        }
        private async Task DeleteCommandHandler()
        {
            // After the user confirms, Model is cleared before the stored value is, so the
            // validation that follows sees an empty depth.
            if (await UiService.YesNoAlert(AppResources.caution, AppResources.are_you_sure))
            {
                TrenchDepth.Model = null;
                await DeleteTrenchDepth().ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Saves the depth for the current user and device; the cast relies on the HasValue check
        /// in SubmitCommandHandler, as a null Model would throw InvalidOperationException.
        /// </summary>
        private async Task CreateOrUpdateTrenchDepth()
        {
            User user = UiService.GetProperty<User>("UserProperty");
            string aura = _deviceIdentifierService.GetDeviceId();
            // Written with the invariant culture, for example 1.5 as "1.5", so the parse in
            // OnNavigatingTo reads it back unchanged.
            await _genericDataService.AddGenericDataAsync(
                        user.UserId,
                        aura,
                        ScanProperty.Id,
                        GenericType.Trenchdepth,
                        ((double)TrenchDepth.Model).ToString(CultureInfo.InvariantCulture)).ConfigureAwait(false);
            // Validation and button visibility are refreshed after the write so the view matches
            // the stored value.
            TrenchDepth.RaiseValidation();
            ButtonVisibiltyManagement();
        }
        /// <summary>
        /// Clears the stored depth by writing null as its value through the same call used for
        /// saving.
        /// </summary>
        private async Task DeleteTrenchDepth()
        {
            User user = UiService.GetProperty<User>("UserProperty");
            string aura = _deviceIdentifierService.GetDeviceId();
            await _genericDataService.AddGenericDataAsync(
                        user.UserId,
                        aura,
                        ScanProperty.Id,
                        GenericType.Trenchdepth,
                        null).ConfigureAwait(false);
            TrenchDepth.RaiseValidation();
            ButtonVisibiltyManagement();
        }
        /// <summary>
        /// Does nothing until a source is chosen; Fitting is shown for Manual and Mobile, for
        /// GnssRtk only with GeoPositionPermission, and never for Trenchdepth or any other source.
        /// </summary>
        private void ButtonVisibiltyManagement()
        {
            if (SelectedSource == null)
            {
                return;
            }

            switch (SelectedSource.Source)
            {
                case GpsMeasurementType.Manual:
                case GpsMeasurementType.Mobile:
                    IsFittingVisible = true;
                    // Submit visibility is the same for every source, the negation of
                    // TrenchDepth.IsValidate; for example, Mobile with IsValidate true shows
                    // Fitting and hides Submit.
                    IsSubmitVisible = !TrenchDepth.IsValidate;
                    break;

                case GpsMeasurementType.GnssRtk:
                    IsFittingVisible = GeoPositionPermission;
                    IsSubmitVisible = !TrenchDepth.IsValidate;
                    break;

                case GpsMeasurementType.Trenchdepth:
                default:
                    IsFittingVisible = false;
                    IsSubmitVisible = !TrenchDepth.IsValidate;
                    break;
            }
        }
    }
}
