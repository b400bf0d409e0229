/*
 * Runs the screen that starts a manual welding record: it loads the welding machines, takes a
 * machine serial number and a fusion number, and on launch writes a text report and stores it as
 * an in-progress welding. LaunchCommandHandler builds the report in a fixed order: a heading with
 * the date, serial number and fusion data, then a block for the scanned product, then one block
 * per linked product sorted by rank. Each block is a comma-separated header line plus a value row,
 * filled from a decoded traceability code or a catalog product. A PropertyChanged handler,
 * attached in OnNavigatingTo, copies a machine picked in the popup into the serial number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Xamarin.Forms;

using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using System.Globalization;
using GFProduct = TraceApp.Model.GFProduct;

namespace TraceApp.ViewModels
{
    /// <summary>
    /// The scan being welded comes from the inherited ScanProperty, and its Id keys every lookup
    /// and the stored record. The other shared services, such as navigation, products, users and
    /// decoders, also come from ViewModelWelding.
    /// </summary>
    public class WeldingManualSetupViewModel : ViewModelWelding
    {
        #region Fields
        protected readonly IWeldinAirSerializer _weldinAirSerializer;
        protected readonly IGenericDataService _genericDataService;
        protected readonly ILinkedProductService _linkedProductService;
        protected readonly IGeoLocationService _geoLocationService;
        protected readonly ICommonService _commonService;
        protected readonly IMessageService _messageService;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;

        /// <summary>
        /// This value is written into every product field of the report when the scanned product
        /// yields no traceability code at all.
        /// </summary>
        private const string emptyReport = "--------------------";
        private string sNWelding;
        private string fusionNumber;
        private bool isPopupOpen;
        private string selectedMachine;
        private ObservableCollection<string> weldingMachinesList;
        private Command cancelCommand;
        private Command launchCommand;
        private Command goToScanFusionBarcodeCommand;
        private Command openPoPupListCommand;
        #endregion
        #region Properties
        /// <summary>
        /// This holds the welding machine serial number, typed by hand or copied from
        /// SelectedMachine. Launch rejects it when it is empty or longer than 20 characters. As in
        /// the other setters here, an equal value raises no PropertyChanged, so setting the same
        /// machine twice does not run the selection handler again.
        /// </summary>
        public string SNWelding
        {
            get => sNWelding;
            set
            {
                if (string.Equals(sNWelding, value, StringComparison.Ordinal))
                {
                    return;
                }

                sNWelding = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The launch step accepts only 1 to 6 digits, e.g. "004512", so int.Parse at save time
        /// cannot overflow.
        /// </summary>
        public string FusionNumber
        {
            get => fusionNumber;
            set
            {
                if (string.Equals(fusionNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                fusionNumber = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// OpenPoPupListCommand sets this to true, and the selection handler sets it back to false
        /// once a machine is chosen.
        /// </summary>
        public bool IsPopupOpen
        {
            get => isPopupOpen;
            set
            {
                if (isPopupOpen == value)
                {
                    return;
                }

                isPopupOpen = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A change to a non-null value makes the PropertyChanged handler close the popup and copy
        /// the name into SNWelding.
        /// </summary>
        public string SelectedMachine
        {
            get => selectedMachine;
            set
            {
                if (string.Equals(selectedMachine, value, StringComparison.Ordinal))
                {
                    return;
                }

                selectedMachine = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The constructor creates this once, and OnNavigatingTo only adds to that same instance,
        /// so the view keeps its binding.
        /// </summary>
        public ObservableCollection<string> WeldingMachinesList
        {
            get => weldingMachinesList; private set
            {
                if (Equals(weldingMachinesList, value))
                {
                    return;
                }

                weldingMachinesList = value;

                OnPropertyChanged();
            }
        }

        public Command CancelCommand
        {
            get => cancelCommand; private set
            {
                if (Equals(cancelCommand, value))
                {
                    return;
                }

                cancelCommand = value;

                OnPropertyChanged();
            }
        }

        public Command LaunchCommand
        {
            get => launchCommand; private set
            {
                if (Equals(launchCommand, value))
                {
                    return;
                }

                launchCommand = value;

                OnPropertyChanged();
            }
        }

        public Command GoToScanFusionBarcodeCommand
        {
            get => goToScanFusionBarcodeCommand; private set
            {
                if (Equals(goToScanFusionBarcodeCommand, value))
                {
                    return;
                }

                goToScanFusionBarcodeCommand = value;

                OnPropertyChanged();
            }
        }

        public Command OpenPoPupListCommand
        {
            get => openPoPupListCommand; private set
            {
                if (Equals(openPoPupListCommand, value))
                {
                    return;
                }

                openPoPupListCommand = value;

                OnPropertyChanged();
            }
        }


        #endregion

        #region Constructor
        /// <summary>
        /// Each service not passed on to the base class is checked here, so a missing dependency
        /// throws ArgumentNullException when the view model is built rather than later during
        /// launch. The commands are created once, so their bindings stay the same while the view
        /// model lives.
        /// </summary>
        public WeldingManualSetupViewModel(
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
          : base(uiService,
                navigationService,
                loggerService,
                weldingService,
                productService,
                commonService,
                settingService,
                scanService,
                decoderFactory,
                picturesService,
                productImageService,
                userService,
                appLinkService)
        {
            _weldinAirSerializer = weldinAirSerializer ?? throw new ArgumentNullException(nameof(weldinAirSerializer));
            _genericDataService = genericDataService ?? throw new ArgumentNullException(nameof(genericDataService));
            _linkedProductService = linkedProductService ?? throw new ArgumentNullException(nameof(linkedProductService));

            _geoLocationService = geoLocationService ??
                throw new ArgumentNullException(nameof(geoLocationService));

            _geoLocationService = geoLocationService ??
                throw new ArgumentNullException(nameof(geoLocationService));

            _commonService = commonService ?? throw new ArgumentNullException(nameof(commonService));

            _messageService = messageService ??
                throw new ArgumentNullException(nameof(messageService));

            _deviceIdentifierService = deviceIdentifierService ??
                throw new ArgumentNullException(nameof(deviceIdentifierService));

            CancelCommand = new Command(async () => await CancelCommandHandler());
            LaunchCommand = new Command(async () => await LaunchCommandHandler());
            GoToScanFusionBarcodeCommand = new Command(async () => await GoToScanFusionBarcodeCommandHandler());
            OpenPoPupListCommand = new Command(OpenPoPupListCommandHandler);
            WeldingMachinesList = new ObservableCollection<string>();
        }
        #endregion
        #region Methods
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            // Removing the handler before adding it again keeps exactly one subscription however
            // many times the page is navigated to. It also means the list fill below runs without
            // the handler attached.
            PropertyChanged -= WeldingManualSetupViewModel_PropertyChanged;
            // The loop resumes on the calling context, so the ObservableCollection is changed on
            // the UI thread. Entries are added to the existing list, so a second visit appends the
            // machines again. Blank machine names are skipped.
            foreach (var machine in await WeldingService.GetAllWeldingMachine())
            {
                if (!string.IsNullOrWhiteSpace(machine))
                {
                    WeldingMachinesList.Add(machine);
                }
            }
            PropertyChanged += WeldingManualSetupViewModel_PropertyChanged;
        }

        /// <summary>
        /// Null is ignored, so clearing the selection does not overwrite a serial number typed by
        /// hand.
        /// </summary>
        private void WeldingManualSetupViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedMachine) && SelectedMachine != null)
            {
                IsPopupOpen = false;
                SNWelding = SelectedMachine;

            }
        }
        /// <summary>
        /// This leaves the screen without storing anything.
        /// </summary>
        private Task CancelCommandHandler()
        {
            return NavigationService.GoBackAsync();
        }
        private void OpenPoPupListCommandHandler()
        {
            IsPopupOpen = true;
        }

        /// <summary>
        /// Nothing is saved and the screen stays open until the fusion number and serial number
        /// pass every check. The report is then built step by step and stored, and the app moves to
        /// the in-progress screen. A failure while reading product data only drops that product's
        /// block, while the heading lines and the save still run.
        /// </summary>
        private async Task LaunchCommandHandler()
        {
            var report = new StringBuilder();
            if (string.IsNullOrEmpty(FusionNumber) || string.IsNullOrEmpty(SNWelding))
            {
                _messageService.LongAlert(AppResources.welding_missing_data);
            }
            else if (FusionNumber.Length > 6 || !FusionNumber.ToCharArray().All(char.IsDigit))
            {
                _messageService.LongAlert(AppResources.wrong_data);
            }
            else if (SNWelding.Length > 20)
            {
                _messageService.LongAlert(AppResources.wrong_data);
            }
            else
            {
                var createdDate = DateTime.UtcNow;
                // The current user is read from the UI property store and then loaded again
                // through the user service. Its UserId is passed twice to the save call.
                var currentUser = UiService.GetProperty<User>("UserProperty");
                var user = await UserService.GetUserAsync(currentUser.UserId);
                var deviceId = _deviceIdentifierService.GetDeviceId();
                var jobnumber = await _genericDataService.GetGenericDataAsync(ScanProperty.Id, GenericType.ChantierID);
                // The operator reference is a 17-digit UTC timestamp, an underscore and the device
                // ID. It is printed in the report and also stored as the welder reference.
                var welderRef = $"{createdDate:yyyyMMddHHmmssfff}_{deviceId}";
                var trenchDepth = await _genericDataService.GetGenericDataAsync(ScanProperty.Id, GenericType.TrenchDepth);
                double.TryParse(trenchDepth, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsedTrenchDepth);

                // These two lines format the date with the current culture's default format,
                // unlike welderRef. A missing job number prints as "----".
                report.AppendLine($"Print out date: {createdDate}");
                report.AppendLine($"Serial Number: {SNWelding}");
                report.AppendLine("Fusion Number:,Welding Date/Time:,Job Number:,Operator Identity:");
                report.AppendLine($"{FusionNumber},{createdDate},{(jobnumber ?? "----")},{welderRef}");

                var lang = UiService.GetProperty<Lang>("CurrentLang");
                IEnumerable<LinkedProduct> linkedProducts;
                try
                {
                    // This starts with an empty code, so the report block below is skipped unless
                    // one of the branches supplies a code.
                    TraceabilityModel traceabilityExtractorLight = new TraceabilityModel() { TraceabilityCode = string.Empty };
                    var productTracaibilityRaw = await ProductService.GetTraceability(ScanProperty.Id);
                    // A stored traceability record with a code is copied as is. Without one, a
                    // code is built from the scan's own fields.
                    if (productTracaibilityRaw == null || string.IsNullOrEmpty(productTracaibilityRaw.TraceabilityCode))
                    {
                        var tr = TraceabilityExtractor.TraceabilityCodeWithCheckDigit(ScanProperty);
                        if (tr == null)
                        {
                            // The single space counts as a non-empty code, so the block is still
                            // printed, with every field filled with dashes.
                            traceabilityExtractorLight = new TraceabilityModel()
                            {
                                TraceabilityCode = " ",
                                Manufacturer = emptyReport,
                                Component = emptyReport,
                                SDR = emptyReport,
                                Material = emptyReport,
                                Dimension = emptyReport,
                                BatchNumber = emptyReport
                            };
                        }
                        else
                        {
                            var decoderType = CommonService.GetDecoderType(tr);
                            // The decoder is picked from the shape of the code and created for the
                            // welding process before it decodes the full code.
                            traceabilityExtractorLight = await _decoderFactory.CreateForType(decoderType, (int)ProcessValidation.Welding).DecodeWholeAsync(tr);
                        }
                    }
                    else
                    {
                        traceabilityExtractorLight = new TraceabilityModel()
                        {
                            TraceabilityCode = productTracaibilityRaw.TraceabilityCode,
                            Manufacturer = productTracaibilityRaw.Manufacturer,
                            Component = productTracaibilityRaw.Component,
                            SDR = productTracaibilityRaw.SDR,
                            Material = productTracaibilityRaw.Material,
                            Dimension = productTracaibilityRaw.Dimension,
                            BatchNumber = productTracaibilityRaw.BatchNumber
                        };
                    }
                    if (!string.IsNullOrEmpty(traceabilityExtractorLight.TraceabilityCode))
                    {
                        // Passing string.Empty fills each {0} with nothing, giving headers such as
                        // "Manufacturer :". Linked products use their rank here instead.
                        report.AppendLine(string.Format("Lenght {0}:,Manufacturer {0}:,Compenent Type {0}:,Dimension {0},Batch No {0}:,SDR {0}:,Material S {0}:", string.Empty));
                        // The trench depth fills the length column, and a decimal comma becomes a
                        // dot, e.g. "1,5" prints as "1.5", so it does not split the
                        // comma-separated row. Commas are also removed from the component name for
                        // the same reason.
                        report.AppendLine($"{(trenchDepth ?? "----").Replace(",", ".")},{traceabilityExtractorLight.Manufacturer},{traceabilityExtractorLight.Component.Replace(",", string.Empty)},{traceabilityExtractorLight.Dimension},{traceabilityExtractorLight.BatchNumber},{traceabilityExtractorLight.SDR},{traceabilityExtractorLight.Material}");
                    }
                    else if (await ProductService.GetVirualQrCode(ScanProperty.Id) == null)
                    {
                        var gfProduct = await ProductService.GetGFProductByArticleRefAsync(ScanProperty.Art, lang);
                        if (gfProduct != null)
                        {
                            report.AppendLine(string.Format("Lenght {0}:,Manufacturer {0}:,Compenent Type {0}:,Dimension {0},Batch No {0}:,SDR {0}:,Material S {0}:", string.Empty));
                            // The batch number comes from the scan, not from the catalog product.
                            report.AppendLine($"{(trenchDepth ?? "----").Replace(",", ".")},{gfProduct.Manufacturer},{gfProduct.Name},{gfProduct.Dimension},{ScanProperty.Bat},{gfProduct.SDR},{gfProduct.Material}");
                        }
                    }
                    else
                    {
                        // This lookup passes the article reference with an empty EAN, in the
                        // current language.
                        var gfProduct = await ProductService.GetProductByArticleRefOrEANAsync<GFProduct>(ScanProperty.Art, string.Empty, lang);
                        if (gfProduct != null)
                        {
                            report.AppendLine(string.Format("Lenght {0}:,Manufacturer {0}:,Compenent Type {0}:,Dimension {0},Batch No {0}:,SDR {0}:,Material S {0}:", string.Empty));
                            report.AppendLine($"{(trenchDepth ?? "----").Replace(",", ".")},{gfProduct.Manufacturer},{gfProduct.Name},{gfProduct.Dimension},{ScanProperty.Bat},{gfProduct.SDR},{gfProduct.Material}");
                        }
                    }
                }
                catch (System.InvalidOperationException)
                {
                }
                catch (Exception ex)
                {
                    LoggerService.TraceException(ex);
                }
                // Linked products are read after the main block, so their blocks always follow it
                // in the report.
                linkedProducts = await _linkedProductService.GetLinkProductFromScanIdAsync(ScanProperty.Id);

                // A linked reference that is not a scan is decoded directly only if it is 26 or 40
                // digits, or exactly 16 word characters.
                Regex regexIso = new Regex(@"^\d{26}$|^\d{40}$");
                Regex regexASTM = new Regex(@"^\w{16}$");

                if (linkedProducts.Any())
                {
                    // Ordering by rank fixes the block order, so rank 1 comes before rank 2
                    // whatever order the service returns.
                    linkedProducts = linkedProducts.OrderBy(x => x.Rank);
                    foreach (var linkedProduct in linkedProducts)
                    {
                        // The reference string is parsed the same way as a fresh scan. Only a
                        // result of ScanResult.Scan yields scan fields to work with.
                        var scaninfo = _commonService.ExtractScanInfo(linkedProduct.Ref);
                        if (scaninfo.ScanResult == ScanResult.Scan)
                        {
                            // Each linked product has its own try block, so a failure drops only
                            // that product's block and the loop goes on to the next rank.
                            try
                            {
                                // A traceability code is built only when all three parts are
                                // present. Otherwise the linked product is looked up by its
                                // article reference.
                                if (!string.IsNullOrEmpty(scaninfo.NewScanProperty.Tr1) &&
                                    !string.IsNullOrEmpty(scaninfo.NewScanProperty.Bat) &&
                                    !string.IsNullOrEmpty(scaninfo.NewScanProperty.Tr2))
                                {
                                    var tr = TraceabilityExtractor.TraceabilityCodeWithCheckDigit(scaninfo.NewScanProperty);

                                    var decoderType = CommonService.GetDecoderType(tr);
                                    var traceabilityExtractorLight = await _decoderFactory.CreateForType(decoderType, (int)ProcessValidation.Welding).DecodeWholeAsync(tr);
                                    if (traceabilityExtractorLight != null)
                                    {
                                        // The rank fills {0}, e.g. rank 2 gives "Lenght 2:". The
                                        // linked product's own length fills the first column
                                        // instead of the trench depth.
                                        report.AppendLine(string.Format("Lenght {0}:,Manufacturer {0}:,Compenent Type {0}:,Dimension {0},Batch No {0}:,SDR {0}:,Material S {0}:", linkedProduct.Rank));
                                        report.AppendLine($"{linkedProduct.Length},{traceabilityExtractorLight.Manufacturer},{traceabilityExtractorLight.Component.Replace(",", string.Empty)},{traceabilityExtractorLight.Dimension},{traceabilityExtractorLight.BatchNumber},{traceabilityExtractorLight.SDR},{traceabilityExtractorLight.Material}");
                                    }
                                }
                                else
                                {
                                    var gfProduct = await ProductService.GetGFProductByArticleRefAsync(scaninfo.NewScanProperty.Art, lang);
                                    if (gfProduct != null)
                                    {
                                        report.AppendLine(string.Format("Lenght {0}:,Manufacturer {0}:,Compenent Type {0}:,Dimension {0},Batch No {0}:,SDR {0}:,Material S {0}:", linkedProduct.Rank));
                                        // The batch comes from the linked scan's own fields.
                                        report.AppendLine($"{linkedProduct.Length},{gfProduct.Manufacturer},{gfProduct.Name},{gfProduct.Dimension},{scaninfo.NewScanProperty.Bat},{gfProduct.SDR},{gfProduct.Material}");
                                    }
                                }
                            }
                            catch (System.InvalidOperationException)
                            {
                            }
                            catch (Exception ex)
                            {
                                LoggerService.TraceException(ex);
                            }
                        }
                        else
                        {
                            if (regexIso.IsMatch(linkedProduct.Ref) || regexASTM.IsMatch(linkedProduct.Ref))
                            {
                                try
                                {
                                    // The reference is passed to the decoder unchanged, with no
                                    // check digit added.
                                    var l2dbm = linkedProduct.Ref;
                                    var decoderType = CommonService.GetDecoderType(l2dbm);
                                    var traceabilityExtractorLight = await _decoderFactory.CreateForType(decoderType, (int)ProcessValidation.Welding).DecodeWholeAsync(l2dbm);
                                    if (traceabilityExtractorLight != null)
                                    {
                                        report.AppendLine(string.Format("Lenght {0}:,Manufacturer {0}:,Compenent Type {0}:,Dimension {0},Batch No {0}:,SDR {0}:,Material S {0}:", linkedProduct.Rank));
                                        report.AppendLine($"{linkedProduct.Length},{traceabilityExtractorLight.Manufacturer},{traceabilityExtractorLight.Component.Replace(",", string.Empty)},{traceabilityExtractorLight.Dimension},{traceabilityExtractorLight.BatchNumber},{traceabilityExtractorLight.SDR},{traceabilityExtractorLight.Material}");
                                    }
                                }
                                catch (System.InvalidOperationException)
                                {
                                }
                                catch (Exception ex)
                                {
                                    LoggerService.TraceException(ex);
                                }

                            }
                            else
                            {
                                // This branch looks up the linked product's reference as an EAN, as
                                // LinkProductViewModel does, and prints its block with the linked
                                // length and rank.
                                var gfProduct = await ProductService.GetProductByArticleRefOrEANAsync<GFProduct>(null, linkedProduct.Ref, lang);
                                if (gfProduct != null)
                                {
                                    report.AppendLine(string.Format("Lenght {0}:,Manufacturer {0}:,Compenent Type {0}:,Dimension {0},Batch No {0}:,SDR {0}:,Material S {0}:", linkedProduct.Rank));
                                    // An EAN lookup carries no batch, so that column is filled
                                    // with "----".
                                    report.AppendLine($"{linkedProduct.Length},{gfProduct.Manufacturer},{gfProduct.Name},{gfProduct.Dimension},----,{gfProduct.SDR},{gfProduct.Material}");
                                }
                            }
                        }
                    }
                }

                // Line endings are normalized to "\n", so the stored report is the same whatever
                // the platform's newline is.
                var reportData = report.ToString().Replace(Environment.NewLine, "\n");
                // The record is saved with status InProgress, "0" as the fourth argument, the
                // fusion number parsed to int, and the serial number. Navigation runs only after
                // the save has finished.
                await WeldingService.AddWeldingManualAsync(ScanProperty.Id, welderRef, user.UserId, "0", WeldingStatus.InProgress, reportData, createdDate, user.UserId, deviceId, int.Parse(FusionNumber), SNWelding);
                await NavigationService.NavigateAsync<WeldingManualInProgessViewModel>();
            }
        }
        /// <summary>
        /// This opens the scanner screen used to read a fusion barcode.
        /// </summary>
        private Task GoToScanFusionBarcodeCommandHandler()
        {
            return NavigationService.NavigateAsync<ScanFusionBarcodeViewModel>();
        }
        #endregion
    }
}
