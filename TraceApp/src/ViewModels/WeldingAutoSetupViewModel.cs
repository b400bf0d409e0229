/*
 * Prepares and starts an automatic welding session for the current scan. When the page is shown,
 * it loads the stored scan, keeps its QR value and sets the fusion code from navigation
 * parameters, the scan's Fu1 field or the saved Fusion value. The launch command checks the fusion
 * code and gathers data: user certificate, generic data, linked products and geolocation. It
 * serializes this to XML, shares it as a file, stores a welding record, opens the progress page
 * and launches the external app. The scan-barcode command opens the scanner, which hands the code
 * back on return.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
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
using TraceApp.StatiClass;
using TraceApp.Utils;
using Xamarin.Forms;


namespace TraceApp.ViewModels
{
    public class WeldingAutoSetupViewModel : ViewModelWelding
    {
        protected readonly IWeldinAirSerializer _weldinAirSerializer;
        protected readonly IGenericDataService _genericDataService;
        protected readonly ILinkedProductService _linkedProductService;
        protected readonly IGeoLocationService _geoLocationService;
        protected readonly IMessageService _messageService;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;

        /// <summary>
        /// Read from the stored scan in OnNavigatingTo; LaunchCommandHandler uses it, so navigation
        /// must run before launch, or a QR is always built from the scan fields.
        /// </summary>
        private string _qrCode;

        #region Public Properties

        private string _fusionCode;
        public string FusionCode
        {
            get => _fusionCode;
            set
            {
                // Ordinal comparison skips the change notification when the same code is assigned
                // again, such as when a value is restored on return.
                if (string.Equals(_fusionCode, value, StringComparison.Ordinal))
                    return;

                _fusionCode = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Commands
        private Command _cancelCommand;
        public Command CancelCommand
        {
            get => _cancelCommand;
            private set
            {
                if (Equals(_cancelCommand, value))
                {
                    return;
                }

                _cancelCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _launchCommand;
        public Command LaunchCommand
        {
            get => _launchCommand;
            private set
            {
                if (Equals(_launchCommand, value))
                {
                    return;
                }

                _launchCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _goToScanFusionBarcodeCommand;
        public Command GoToScanFusionBarcodeCommand
        {
            get => _goToScanFusionBarcodeCommand;
            private set
            {
                if (Equals(_goToScanFusionBarcodeCommand, value))
                {
                    return;
                }

                _goToScanFusionBarcodeCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Constructor

        public WeldingAutoSetupViewModel(
            IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            ISettingService settingService,
            IScanService scanService,
            IDecoderFactory decoderFactory,
            IUserService userService,
            IAppLinkService appLinkService,
            IWeldinAirSerializer weldinAirSerializer,
            IGenericDataService genericDataService,
            ILinkedProductService linkedProductService,
            IPicturesService picturesService,
            IProductImageService productImageService,
            IGeoLocationService geoLocationService,
            IMessageService messageService,
            IDeviceIdentifierService deviceIdentifierService)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService, userService, appLinkService)
        {

            // Each injected service is null-checked so a missing registration fails at
            // construction rather than on first use.
            _weldinAirSerializer = weldinAirSerializer ?? throw new ArgumentNullException(nameof(weldinAirSerializer));
            _genericDataService = genericDataService ?? throw new ArgumentNullException(nameof(genericDataService));
            _linkedProductService = linkedProductService ?? throw new ArgumentNullException(nameof(linkedProductService));
            _geoLocationService = geoLocationService ?? throw new ArgumentNullException(nameof(geoLocationService));
            _geoLocationService = geoLocationService ?? throw new ArgumentNullException(nameof(geoLocationService));
            _messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));
            _deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException(nameof(deviceIdentifierService));

            // Each command wraps an async handler; LaunchCommandHandler catches its own
            // exceptions, so failures surface as alerts rather than escaping the command.
            CancelCommand = new Command(async () => await CancelCommandHandler());
            LaunchCommand = new Command(async () => await LaunchCommandHandler());
            GoToScanFusionBarcodeCommand = new Command(async () => await GoToScanFusionBarcodeCommandHandler());
        }
        #endregion

        #region Overrides

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);            
            
            // Reads the persisted scan rather than ScanProperty alone, so the stored QR and Fusion
            // values are the source of truth.
            var scan = await _scanService.GetScanByIdAsync(ScanProperty.Id);
            _qrCode = scan.QR;

            if (parameters?.NavigationMode == NavigationMode.New)
            {
                // On first entry, Fu1 is used only when Fu2 is empty; with both filled the code is
                // left unset and may be filled from scan.Fusion below.
                if (!string.IsNullOrEmpty(ScanProperty.Fu1) && string.IsNullOrEmpty(ScanProperty.Fu2))
                    FusionCode = ScanProperty.Fu1;
            }
            // Back from scan FusionCode View
            else if (parameters.ContainsKey("FusionCode"))
            {
                // Returning from the scanner with a code stores it on the scan record at once, so
                // it survives later navigation.
                FusionCode = (string)parameters["FusionCode"];
                scan.Fusion = FusionCode;
                await _scanService.UpdateScanAsync(scan);
            }

            // Fallback for any mode: if no code was set above, the previously saved Fusion value
            // is shown.
            if (string.IsNullOrEmpty(FusionCode) && !string.IsNullOrEmpty(scan.Fusion))
            {
                FusionCode = scan.Fusion;
            }
        }
        #endregion

        #region Handlers

        private Task CancelCommandHandler()
        {
            return NavigationService.GoBackAsync();
        }

        private async Task LaunchCommandHandler()
        {
            try
            {
                var storagePermission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                // Storage permission is requested when missing, but the handler carries on
                // whatever the result is.
                if (storagePermission != PermissionStatus.Granted)
                {
                    var statuses = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    var status = statuses[Permission.Storage];
                }

                if (string.IsNullOrEmpty(FusionCode))
                {
                    _messageService.LongAlert(AppResources.welding_missing_data);                    
                    return;
                }  

                // Codes shorter than 24 characters are rejected: a 23-character code shows the
                // invalid-fusion alert and nothing is exported.
                if(FusionCode.Length < 24)
                {
                    _messageService.LongAlert(AppResources.welding_invalid_fusion);
                    return;
                }

                // Captured once so the export identifier and the stored welding time match.
                var now = DateTime.UtcNow;
                // Export file name is the scan id plus "_1.xml", for example id "ABC" gives
                // "ABC_1.xml"; the same name is passed to the launched app.
                string exportFilename = $"{ScanProperty.Id}_1.xml";

                string qr;
                // With no QR on the stored scan, one is built from the scan fields: each field is
                // URL-encoded except the fusion code, which goes in as typed, and FU2 is left
                // empty.
                if (string.IsNullOrEmpty(_qrCode))
                {
                    qr = $"HTTP://TRACE-CODE.EXAMPLE?{System.Web.HttpUtility.UrlEncode(ScanProperty.Id)}&ART={System.Web.HttpUtility.UrlEncode(ScanProperty.Art)}" +
                   $"&TR1={System.Web.HttpUtility.UrlEncode(ScanProperty.Tr1)}&TR2={System.Web.HttpUtility.UrlEncode(ScanProperty.Tr2)}" +
                   $"&BAT={System.Web.HttpUtility.UrlEncode(ScanProperty.Bat)}&FU1={FusionCode}" +
                   $"&TR3={System.Web.HttpUtility.UrlEncode(ScanProperty.Tr3)}&TR4={System.Web.HttpUtility.UrlEncode(ScanProperty.Tr4)}&FU2=";
                    // ArtId.Description is updated only on this branch, to the scan's article
                    // value.
                    ArtId.Description = ScanProperty.Art;
                }
                else
                {
                    qr = _qrCode;
                }
                

                var user = UiService.GetProperty<User>("UserProperty");
                // The user is reloaded by id from the stored UiService property; its UserId is
                // used for the certificate lookup and the welding record.
                var userCurrent = await UserService.GetUserAsync(user.UserId);

                var deviceId = _deviceIdentifierService.GetDeviceId();

                // Generic Data for Welding
                var serialNr = await _genericDataService.GetGenericDataAsync(ScanProperty.Id, GenericType.Nr2);
                var gapOrderRef = await _genericDataService.GetGenericDataAsync(ScanProperty.Id, GenericType.Nr3);
                var lining = await _genericDataService.GetGenericDataAsync(ScanProperty.Id, GenericType.Nr4);

                double? voltage = null;
                // Nr4 generic data is parsed with the invariant culture, so "12.5" gives 12.5; an
                // empty or unparsable value leaves voltage null.
                if (!string.IsNullOrEmpty(lining) && 
                    double.TryParse(lining, NumberStyles.Number, CultureInfo.InvariantCulture, out var voltageValue))
                    voltage = voltageValue;


                // LinkedProduct Data (transmitter serial number 1,
                // transmitter serial number 2,
                // transmitter length 1 in meter,
                // transmitter length 2 in meter)
                var linkedProducts = await _linkedProductService.GetLinkProductFromScanIdAsync(ScanProperty.Id);

                // Prefers the start-measurement position and falls back to the session-start one;
                // if both are missing, null latitude and longitude go to the serializer.
                Geolocation geolocation = await _geoLocationService.GetGeolocationAsync(ScanProperty.Id, GpsMeasurementType.StartMeasurement);
                if (geolocation == null)
                {
                    geolocation = await _geoLocationService.GetGeolocationAsync(ScanProperty.Id, GpsMeasurementType.BeginSession);
                }

                // Fill transmitter serial number and length (with rank)
                string tSN1 = null;
                string tSN2 = null;
                double?[] tLength = null;
                // Without linked products, both serial numbers and the whole length array stay
                // null.
                if (linkedProducts.Any())
                {
                    // The array always has two slots; with one linked product the second serial
                    // and length stay null.
                    tLength = new double?[2];

                    // Sorting by Rank fixes which product is first and which is second; the first
                    // two by rank are used and any others are ignored.
                    linkedProducts = linkedProducts.OrderBy(x => x.Rank);
                    tSN1 = linkedProducts.FirstOrDefault()?.Ref;
                    tSN2 = linkedProducts.Skip(1)?.FirstOrDefault()?.Ref;

                    tLength[0] = linkedProducts.FirstOrDefault()?.Length;
                    tLength[1] = linkedProducts.Skip(1)?.FirstOrDefault()?.Length;
                }


                // The inner catch handles only InvalidOperationException, reported as a format
                // problem; any other error reaches the outer catch, which shows the raw exception
                // message.
                try
                {
                    var certificates = await _userService.GetCurrentCertificatesAsync(userCurrent.UserId);
                    // Defaults to "0" when the user has no certificate of type "electro"; when
                    // there are several, the first in list order is used.
                    string certificateNumber = "0";
                    foreach (var certificate in certificates)
                    {
                        if (certificate.Type == "electro")
                        {
                            certificateNumber = certificate.Number;
                            break;
                        }
                    }                   
                    
                    var xmlData = _weldinAirSerializer.Serialize(qr, certificateNumber, serialNr, tSN1, tSN2, tLength, voltage, gapOrderRef,
                                                  geolocation?.Latitude, geolocation?.Longitude, FusionCode);

                    // Identifier is the UTC time as a 17-digit year-to-millisecond stamp, an
                    // underscore, then the device id.
                    var exportGuid = $"{now.ToString("yyyyMMddHHmmssfff")}_{deviceId}";

                    // The file is shared before the record is stored, so if sharing throws, no
                    // welding record is added.
                    await _appLinkService.ShareFileAsync(exportFilename, xmlData);
                    await WeldingService.AddWeldingAsync(ScanProperty.Id, exportGuid, userCurrent.UserId, certificateNumber, WeldingStatus.Weld, xmlData, 
                                                         now, userCurrent.UserId, deviceId);

                    // Go to welding prograss page
                    await NavigationService.NavigateAsync<WeldingAutoInProgressViewModel>();

                    // Tells the launched app that welding has started and which exported file to
                    // read; the progress page is already open by then.
                    var parameters = new List<KeyValuePair<string, string>>(2)
                    {
                        new KeyValuePair<string, string>("Status", "WELDING"),
                        new KeyValuePair<string, string>("File", exportFilename)
                    };
                    await TryLaunchApp(parameters.ToArray());
                }
                catch (InvalidOperationException ex)
                {
                    LoggerService.TraceException(ex);
                    _messageService.LongAlert(AppResources.welding_bad_format);
                }

            }
            catch (Exception ex)
            {
                LoggerService.TraceException(ex);
                _messageService.LongAlert(ex.Message);
            }
        }

        private Task GoToScanFusionBarcodeCommandHandler()
        {
            // The scanner page returns the code through the "FusionCode" parameter handled in
            // OnNavigatingTo.
            return NavigationService.NavigateAsync<ScanFusionBarcodeViewModel>();
        }
        #endregion
    }
}
