/*
 * Handles one camera scan page: each decoded barcode is sorted by format into an EAN, a
 * traceability code, a fusion code or a QR/Data Matrix payload, and the first three are kept in
 * fields with found-flags raised for the view. ScanResultCommandHandler dispatches every result. A
 * QR that passes the URL check only arms the load-product-data button; that button, or a non-URL
 * QR directly, goes through OldProductData to OkOption, RejectOption or SameOption. OkOption
 * records traceability, pulls the product's quality, picture and torque data when the device is
 * online and has nothing unsynced, creates the local scan and navigates on. NoQrCommandHandler
 * instead builds a VirtualQrInfo from the stored EAN and traceability and opens product info or
 * the scan-unavailable page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.WindowsAzure.Storage.Blob;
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
using ZXing;
using Command = Xamarin.Forms.Command;

namespace TraceApp.ViewModels
{
    public class NewScanAllViewModel : ScannerViewModelBase
    {
        /// <summary>
        /// Last CODE_39 or EAN_13 text read. Empty means no EAN yet, and NoQrCommandHandler chooses
        /// its path from that.
        /// </summary>
        private string _ean;
        /// <summary>
        /// Decoder type and raw text of the last traceability barcode. An empty Value means no
        /// traceability has been read.
        /// </summary>
        private ScanCallBackModel _traceability;
        /// <summary>
        /// Fusion code of at least 24 characters. It comes from an ITF read, or from the QR's
        /// Fu1/Fu2 when exactly one of them qualifies. Once set, QR handling keeps it.
        /// </summary>
        private string _fusion;
        protected readonly IScanService _scanService;
        protected readonly IGenericDataService _genericDataService;
        protected readonly IUploadService _uploadService;
        protected readonly IUserService _userService;
        protected readonly IQualityCheckService _qualityCheckService;
        protected readonly IDecoderFactory _decoderFactory;
        protected readonly ITorqueService _torqueService;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;
        protected readonly IMessageService _messageService;
        private IFlowModel _flowModel;
        private IScanBlacklistService _blacklistService;

        private Command _noQrCommand;
        private Boolean _codeFound;
        private Boolean _eanFound;
        private Boolean _traceabilityFound;
        private Boolean _fusionFound;
        private Boolean _barcodeScanned;
        private Boolean _loadProductDataVisible;
        private ZXing.Result _codeFoundResult;
        private ICommand _loadProductDataCommand;

        /// <summary>
        /// Computed and without a setter, so the CodeFound and TraceabilityFound setters raise its
        /// change notification for it.
        /// </summary>
        public bool ShowManualInput => !CodeFound && !TraceabilityFound;
        public Command NoQrCommand { get => _noQrCommand; private set { if (Equals(_noQrCommand, value)) return; _noQrCommand = value; OnPropertyChanged(); } }
        public bool CodeFound { get => _codeFound; set { if (_codeFound == value) return; _codeFound = value; OnPropertyChanged("ShowManualInput"); OnPropertyChanged("CodeFoundAndNoQr"); OnPropertyChanged(); } }
        /// <summary>
        /// Also computed, and notified by both CodeFound and LoadProductDataVisible. Example: a
        /// valid URL QR makes LoadProductDataVisible true, so this becomes false even while
        /// CodeFound is true.
        /// </summary>
        public bool CodeFoundAndNoQr => CodeFound && !LoadProductDataVisible;
        public bool EANFound { get => _eanFound; set { if (_eanFound == value) return; _eanFound = value; OnPropertyChanged(); } }
        public bool TraceabilityFound { get => _traceabilityFound; set { if (_traceabilityFound == value) return; _traceabilityFound = value; OnPropertyChanged("ShowManualInput"); OnPropertyChanged(); } }
        public bool FusionFound { get => _fusionFound; set { if (_fusionFound == value) return; _fusionFound = value; OnPropertyChanged(); } }
        public bool BarcodeScanned { get => _barcodeScanned; set { if (_barcodeScanned == value) return; _barcodeScanned = value; OnPropertyChanged(); } }
        public bool LoadProductDataVisible { get => _loadProductDataVisible; set { if (_loadProductDataVisible == value) return; _loadProductDataVisible = value; OnPropertyChanged("CodeFoundAndNoQr"); OnPropertyChanged(); } }
        /// <summary>
        /// Holds the last barcode result. LoadProductDataCommandHandler replays this one, so it is
        /// set before that button can become visible.
        /// </summary>
        public ZXing.Result CodeFoundResult { get => _codeFoundResult; set { if (Equals(_codeFoundResult, value)) return; _codeFoundResult = value; OnPropertyChanged(); } }
        public ICommand LoadProductDataCommand { get => _loadProductDataCommand; private set { if (Equals(_loadProductDataCommand, value)) return; _loadProductDataCommand = value; OnPropertyChanged(); } }

        /// <summary>
        /// Every service except the flow model and the blacklist service is required, and a null
        /// one throws ArgumentNullException here.
        /// </summary>
        public NewScanAllViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
             IWeldingService weldingService, IProductService productService, ICommonService commonService, 
             IScanService scanService, IUploadService uploadService, IGenericDataService genericDataService,
             IQualityCheckService qualityCheckService, IUserService userService, IDecoderFactory decoderFactory, ITorqueService torqueService,
             IFlowModel flowModel, IScanBlacklistService blacklistService, IDeviceIdentifierService deviceIdentifierService, IMessageService messageService)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            _blacklistService = blacklistService;
            _flowModel = flowModel;
            _scanService = scanService ?? throw new ArgumentNullException(nameof(scanService));
            _genericDataService = genericDataService ?? throw new ArgumentNullException(nameof(genericDataService));
            _uploadService = uploadService ?? throw new ArgumentNullException(nameof(uploadService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _qualityCheckService = qualityCheckService ?? throw new ArgumentNullException(nameof(qualityCheckService));
            _decoderFactory = decoderFactory ?? throw new ArgumentNullException(nameof(decoderFactory));
            _torqueService = torqueService ?? throw new ArgumentNullException(nameof(torqueService));
            _deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException(nameof(deviceIdentifierService));
            _messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));

            // Starting empty means nothing has been scanned, which the emptiness checks in
            // NoQrCommandHandler rely on.
            _ean = string.Empty;
            _fusion = string.Empty;
            _traceability = new ScanCallBackModel(string.Empty, string.Empty);

            // The backing fields already default to false and the setters return early on equal
            // values, so these assignments raise no change notifications.
            BarcodeScanned = false;
            EANFound = false;
            TraceabilityFound = false;
            FusionFound = false;

            CodeFound = false;


            // NoQrCommand awaits its async handler inside the lambda. LoadProductDataCommand runs
            // synchronously, but the work it starts carries on in async void methods.
            NoQrCommand = new Command(async () => await NoQrCommandHandler());
            LoadProductDataCommand = new Command(LoadProductDataCommandHandler);

        }

        /// <summary>
        /// Runs for each decoded result. Analysis is paused first and the result kept in
        /// CodeFoundResult. CODE_128, CODE_39 and EAN_13 resume analysis at once so further codes
        /// can be collected; the other branches resume only where their handler or alert does so.
        /// </summary>
        protected override async Task ScanResultCommandHandler(ZXing.Result result)
        {
            IsAnalyzing = false;
            IsQrCodeWebsite = false;
            LoadProductDataVisible = false;
            CodeFoundResult = result;

            switch (result.BarcodeFormat)
            {
                case BarcodeFormat.DATA_MATRIX:
                    // A Data Matrix without '/', ':' or '&' is taken as a plain traceability code.
                    // Any one of those characters sends it through QR handling; for example, text
                    // containing a colon goes to ExtractQr.
                    if (!result.Text.Contains("/") && !result.Text.Contains(":") && !result.Text.Contains("&"))
                    {
                        ExtractTraceability(result);
                    }
                    else
                    {
                        ExtractQr(result);
                    }
                    break;
                // CODE_128 is always traceability, and analysis resumes right after the attempt.
                case BarcodeFormat.CODE_128:
                    ExtractTraceability(result);
                    IsAnalyzing = true;
                    break;
                // CODE_39 and EAN_13 are both stored as the EAN.
                case BarcodeFormat.CODE_39:
                case BarcodeFormat.EAN_13:
                    ExtractEAN(result);
                    IsAnalyzing = true;
                    break;
                case BarcodeFormat.QR_CODE:
                    ExtractQr(result);
                    break;
                // ITF carries the fusion code, and ExtractFusion decides when analysis resumes.
                case BarcodeFormat.ITF:
                    ExtractFusion(result);
                    break;
                // Unsupported formats show a warning and resume analysis only after it is
                // dismissed.
                default:
                    UiService.BeginInvokeOnMainThread(async () =>
                    {
                        await UiService.OkAlert(AppResources.caution, AppResources.invalid_scan);
                        IsAnalyzing = true;
                    });
                    break;
            }
        }

        /// <summary>
        /// Contains no await, so it completes within the scan handler. A URL accepted by
        /// ScanUrlUtil.IsValidUrl against the blacklist only switches the page to website mode.
        /// Unless ExtractScanInfo rejects it, it also shows the load-product-data button and marks
        /// all three codes found; nothing is loaded until that button is pressed.
        /// </summary>
        private async void ExtractQr(ZXing.Result result)
        {
            ScanResult rejectOption = ScanResult.Ok;

            IsAnalyzing = false;
            LoadProductDataVisible = false;
            IsQrCodeWebsite = false;

            if (ScanUrlUtil.IsValidUrl(result.Text, _blacklistService))
            {
                IsQrCodeWebsite = true;
                QrCodeWebsite = result.Text;

                // On Reject, LoadProductDataVisible stays false and the found flags stay
                // unchanged.
                rejectOption = CommonService.ExtractScanInfo(result.Text).ScanResult;

                if (rejectOption != ScanResult.Reject)
                {
                    LoadProductDataVisible = true;
                    EANFound = true;
                    TraceabilityFound = true;
                    FusionFound = true;
                }
            }
            else
            {
                // rejectOption is still Ok here, and OldProductData replaces it anyway.
                OldProductData(result, rejectOption);
            }
        }

        /// <summary>
        /// Turns a scan into one of three outcomes. The incoming reject value is replaced in both
        /// branches. Formats other than QR or Data Matrix are rejected; otherwise ExtractScanInfo
        /// supplies the outcome and the new and old scan properties. Outcomes other than Ok, Reject
        /// and SameQR match no case and do nothing.
        /// </summary>
        private void OldProductData(Result result, ScanResult reject)
        {
            ScanProperty scanProperty = null;
            ScanProperty olderscanProperty = null;

            if (result.BarcodeFormat != BarcodeFormat.QR_CODE && result.BarcodeFormat != BarcodeFormat.DATA_MATRIX)
            {
                reject = ScanResult.Reject;
            }
            else
            {
                var extractedData = CommonService.ExtractScanInfo(result.Text);
                reject = extractedData.ScanResult;
                scanProperty = extractedData.NewScanProperty;
                olderscanProperty = extractedData.OldScanProperty;
            }

            // A fusion code already read from an ITF barcode wins. Example: a 24-character Fu1
            // with an empty Fu2 gives Fu1. Two qualifying values give none, so _fusion stays
            // empty.
            if (string.IsNullOrEmpty(_fusion))
            {
                // The null-conditional access does not throw when scanProperty is null, which it
                // is on the reject branch above.
                var fu = new List<string>() { scanProperty?.Fu1, scanProperty?.Fu2 };

                var fusions = fu.Where(x => !string.IsNullOrEmpty(x) && x.Length >= 24);

                if (fusions.Count() == 1)
                {
                    _fusion = fusions.First();
                }
            }

            switch (reject)
            {
                case ScanResult.Ok:
                    OkOption(scanProperty, olderscanProperty, result);
                    break;
                case ScanResult.Reject:
                    RejectOption();
                    break;
                case ScanResult.SameQR:
                    SameOption();
                    break;
            }
        }

        /// <summary>
        /// Stops the camera and replays the stored CodeFoundResult through OldProductData, which
        /// works out the outcome again itself.
        /// </summary>
        private void LoadProductDataCommandHandler()
        {
            IsAnalyzing = false;
            IsScanning = false;

            ScanResult rejectOption = ScanResult.Ok;

            rejectOption = CommonService.ExtractScanInfo(CodeFoundResult.Text).ScanResult;

            OldProductData(CodeFoundResult, rejectOption);
        }

        /// <summary>
        /// Opens or creates the scan for an accepted QR. Server data is fetched only when the
        /// device is online and this product id has no unsynced local data; otherwise a new local
        /// scan is created straight away. The UI steps run via BeginInvokeOnMainThread because the
        /// awaits above use ConfigureAwait(false) and may resume off the main thread.
        /// </summary>
        private async void OkOption(ScanProperty scanProperty, ScanProperty olderscanProperty, Result result)
        {
            bool shouldCreateANewScan = true;
            bool onError = false;
            // User and offline flag are read from properties stored through UiService.
            User user = UiService.GetProperty<User>("UserProperty");
            bool offline = UiService.GetProperty<bool>("OFFLine");

            bool scanAlreadyExistOnServer = false;
            string deviceId = _deviceIdentifierService.GetDeviceId();

            // When the QR also names an older scan, that scan's Job generic data is saved as
            // LastJobName before the new scan is handled.
            if (!string.IsNullOrEmpty(olderscanProperty?.Id))
            {
                string lastJob = await _genericDataService.GetGenericDataAsync(olderscanProperty.Id, GenericType.Job);

                await UiService.SavePropertyAsync("LastJobName", lastJob);
            }

            // Traceability is recorded for every accepted QR, before any sync. A failed extraction
            // records an empty TraceabilityCode.
            var traceability = await ExtractTraceability(scanProperty);

            await ProductService.AddTraceabilityAsync(user.UserId, deviceId, scanProperty.Id, traceability);

            if (!await _scanService.HasUnsyncedDataAsync(scanProperty.Id).ConfigureAwait(false) && !offline)
            {
                try
                {
                    // IsLoading is reset only in the catch blocks below or in OnNavigatedFrom, not
                    // after a successful download.
                    IsLoading = true;

                    scanAlreadyExistOnServer = await _scanService.CanFindUpdatedScan(scanProperty.Id).ConfigureAwait(false);

                    // The server lookup decides the outcome. True means fetch data and open the
                    // scan. False with no exception is the only path that ends on WelcomeViewModel
                    // with the qr_code_used message.
                    shouldCreateANewScan = scanAlreadyExistOnServer;

                    if (shouldCreateANewScan)
                    {
                        string qaList = await _genericDataService
                            .GetGenericDataAsync(scanProperty.Id, GenericType.QualityList);

                        // Only a numeric QualityList value is used. Its quality-check list is
                        // downloaded when CheckQcList returns false; empty or non-numeric values
                        // skip this step.
                        if (int.TryParse(qaList, out int id))
                        {
                            if (!await _qualityCheckService.CheckQcList(int.Parse(qaList)))
                            {
                                await _qualityCheckService.GetAndSaveAllQcAsync(int.Parse(qaList));
                            }
                        }

                        // The container from GetContainerUrlToken is passed to the product picture
                        // download; the quality-check step pictures are fetched without it.
                        CloudBlobContainer container = await _uploadService.GetContainerUrlToken().ConfigureAwait(false);

                        await _uploadService.DownloadQualityCheckStepsPictures().ConfigureAwait(false);

                        await _uploadService.DownloadProductPictures(scanProperty.Id, container).ConfigureAwait(false);

                        // Asks for updated quality data for this single scan id.
                        QualityCheckRequest request = new QualityCheckRequest
                        {
                            Ids = new List<string> { scanProperty.Id }.AsEnumerable()
                        };

                        await _scanService.GetUpdatedQualitiesDataAsync(request).ConfigureAwait(false);

                        await _torqueService.GetAndSaveTorqueHistory(scanProperty.Id).ConfigureAwait(false);
                    }
                }
                catch (UnauthorizedException ex)
                {
                    // An authorization failure is left to the main-thread prompt below instead of
                    // creating a scan here.
                    IsLoading = false;
                    onError = true;
                    LoggerService.TraceException(ex);
                }
                catch (DataNotModifiedException)
                {
                    // Not logged, and still leads to a new local scan. scanAlreadyExistOnServer
                    // keeps whatever CanFindUpdatedScan returned before the throw, so a true
                    // result still opens WorkViewModel directly.
                    IsLoading = false;
                    shouldCreateANewScan = true;
                }
                catch (Exception e)
                {
                    // Any other failure is logged and falls back to a new local scan opened
                    // through the flow model.
                    IsLoading = false;
                    shouldCreateANewScan = true;
                    LoggerService.TraceException(e);
                }
            }
            else
            {
                // Offline, or with unsynced data for this id, the server is not consulted.
                shouldCreateANewScan = true;
            }

            UiService.BeginInvokeOnMainThread(async () =>
            {
                if (onError)
                {
                    // Yes switches the app to offline mode and goes on to create the scan. No
                    // sends the user to DownloadWaiterViewModel without creating one.
                    if (await UiService.YesNoAlert(AppResources.caution, AppResources.Wrong_auth))
                    {
                        await UiService.SavePropertyAsync("OFFLine", true);
                        shouldCreateANewScan = true;
                    }
                    else
                    {
                        IsScanning = false;
                        await NavigationService.NavigateAsync<DownloadWaiterViewModel>(forceReload: true);
                        return;
                    }
                }

                if (shouldCreateANewScan)
                {
                    // Passes the fusion code gathered so far, which may be empty, along with the
                    // raw QR text.
                    bool isScanCreated = await _scanService
                            .AddNewScanAsync(user.UserId, deviceId, scanProperty.Id, scanProperty.Art, _fusion, result.Text, string.Empty);

                    // The QR text (WP, which the asset list reads back to open the asset) is written
                    // only when a new scan row was actually created.
                    if (isScanCreated)
                    {
                        await _genericDataService.AddGenericDataAsync(user.UserId, deviceId, scanProperty.Id, GenericType.WP, result.Text);
                    }

                    // Stored under the key "ScanProperty" before either navigation below.
                    await UiService.SavePropertyAsync(nameof(ScanProperty), scanProperty, false);

                    IsScanning = false;

                    // A scan found on the server opens WorkViewModel directly, while a locally
                    // created one goes through the flow model first.
                    if (scanAlreadyExistOnServer)
                    {
                        await NavigationService.NavigateAsync<WorkViewModel>(forceReload: true);
                    }
                    else
                    {
                        await _flowModel.BeginFlowOrNavigateTo(typeof(WorkViewModel), null);
                    }
                }
                else
                {
                    IsScanning = false;
                    await NavigationService.NavigateAsync<WelcomeViewModel>(forceReload: true);
                    _messageService.ShortAlert(AppResources.qr_code_used);
                }
            });
        }

        /// <summary>
        /// SameQR stops scanning and returns to the previous page without an alert.
        /// </summary>
        private void SameOption()
        {
            UiService.BeginInvokeOnMainThread(() =>
            {
                IsScanning = false;
                NavigationService.GoBackAsync();
            });
        }

        /// <summary>
        /// Reject warns and resumes analysis only once the alert is closed.
        /// </summary>
        private void RejectOption()
        {
            UiService.BeginInvokeOnMainThread(async () =>
            {
                await UiService.OkAlert(AppResources.caution, AppResources.qr_invalid);
                IsAnalyzing = true;
            });
        }

        /// <summary>
        /// Stores the text as read; a later CODE_39 or EAN_13 read replaces it.
        /// </summary>
        private void ExtractEAN(ZXing.Result result)
        {
            _ean = result.Text;
            BarcodeScanned = true;
            CodeFound = true;
            EANFound = true;
        }

        /// <summary>
        /// Keeps the decoder type with the raw text so NoQrCommandHandler can decode it later. An
        /// InvalidOperationException leaves the previous _traceability and the flags untouched,
        /// shows a warning and resumes analysis after it.
        /// </summary>
        private void ExtractTraceability(ZXing.Result result)
        {
            try
            {
                string decoderType = CommonService.GetDecoderType(result.Text);
                _traceability = new ScanCallBackModel(decoderType, result.Text);

                BarcodeScanned = true;
                CodeFound = true;
                TraceabilityFound = true;
            }
            catch (InvalidOperationException ioe)
            {
                LoggerService.TraceException(ioe);

                IsAnalyzing = false;

                UiService.BeginInvokeOnMainThread(async () =>
                {
                    await UiService.OkAlert(AppResources.caution, AppResources.traceability_invalid);
                    IsAnalyzing = true;
                });
            }
        }

        /// <summary>
        /// Builds the traceability code with check digit from the QR's scan property and decodes it
        /// with a decoder chosen by its type. A null code, or an InvalidOperationException while
        /// setting up, returns a completed task with an empty TraceabilityCode, so OkOption always
        /// has something to record. The alert is not awaited.
        /// </summary>
        private Task<TraceabilityModel> ExtractTraceability(ScanProperty scanProperty)
        {
            string traceability = string.Empty;
            try
            {
                traceability = TraceabilityExtractor.TraceabilityCodeWithCheckDigit(scanProperty);
                if (traceability != null)
                {
                    string decoderType = CommonService.GetDecoderType(traceability);
                    IDecoderProvider decoder = _decoderFactory.CreateForType(decoderType, 1);

                    return decoder.DecodeWholeAsync(traceability);
                }
            }
            catch (InvalidOperationException)
            {
                UiService.BeginInvokeOnMainThread(async () =>
                {
                    await UiService.OkAlert(AppResources.caution, AppResources.traceability_decode_invalid);
                });
            }

            return Task.FromResult(new TraceabilityModel { TraceabilityCode = string.Empty });
        }

        /// <summary>
        /// Uses the same 24-character minimum as the Fu1/Fu2 rule in OldProductData. Example: a
        /// 20-character read only warns, while a 24-character one is stored and analysis resumes at
        /// once.
        /// </summary>
        private void ExtractFusion(ZXing.Result result)
        {
            if (result.Text.Length >= 24)
            {
                _fusion = result.Text;
                FusionFound = true;
                IsAnalyzing = true;
            }
            else
            {
                // Analysis resumes once the warning is dismissed, so a short read warns once.
                UiService.BeginInvokeOnMainThread(async () =>
                {
                    await UiService.OkAlert(AppResources.caution, AppResources.fusion_decode_invalid);
                    IsAnalyzing = true;
                });
            }
        }

        private Task DoneCommandHandler()
        {
            var parameters = new NavigationParameters();
            if (!string.IsNullOrEmpty(_traceability.Value))
            {
                parameters.Add("Tracability", _traceability);
            }
            if (!string.IsNullOrEmpty(_ean))
            {
                parameters.Add("EAN", _ean);
            }
            if (!string.IsNullOrEmpty(_fusion))
            {
                parameters.Add("FusionCode", _fusion);
            }

            IsAnalyzing = false;
            IsScanning = false;
            return NavigationService.GoBackAsync(parameters);
        }

        /// <summary>
        /// IsLoading can still be true after OkOption's successful download path, so it is cleared
        /// when the page is left.
        /// </summary>
        public override async Task OnNavigatedFrom(NavigationParameters parameters)
        {
            await base.OnNavigatedFrom(parameters);
            IsLoading = false;
        }

        /// <summary>
        /// Builds a virtual QR for a product without a usable QR. With neither an EAN nor
        /// traceability, it goes straight to ScanUnavailableViewModel carrying only the fusion
        /// code. Otherwise traceability decoding sets ArtSERIAL and a reference. An EAN then
        /// refines the mode by looking the product up locally and, when it is missing, refreshing
        /// product lists from the server.
        /// </summary>
        private async Task NoQrCommandHandler()
        {
            IsAnalyzing = false;
            IsScanning = false;
            string decodedArtRef = string.Empty;

            VirtualQrInfo newVQR = new VirtualQrInfo();

            var parameters = new NavigationParameters();
            if (!string.IsNullOrEmpty(_fusion))
            {
                parameters.Add("FusionCode", _fusion);
            }
            if (string.IsNullOrEmpty(_ean) && string.IsNullOrEmpty(_traceability.Value))
            {
                await NavigationService.NavigateAsync<ScanUnavailableViewModel>(parameters, forceReload: true);
                return;
            }

            // The decoder type and the decoding are recomputed from the stored raw text. An
            // InvalidOperationException shows an alert, and processing continues without the
            // Tracability parameter or an ArtRef.
            if (!string.IsNullOrEmpty(_traceability.Value))
            {
                try
                {
                    string decoderType = CommonService.GetDecoderType(_traceability.Value);
                    IDecoderProvider decoder = _decoderFactory.CreateForType(decoderType, 1);
                    TraceabilityModel traceabilityModel = await decoder.DecodeWholeAsync(_traceability.Value);

                    newVQR.VQRMode = VQRMode.ArtSERIAL;
                    // ArtRef comes from the traceability only when there is no EAN: ItemCode if
                    // present, else Component. decodedArtRef always keeps Component as the
                    // fallback for the EAN path below.
                    if (string.IsNullOrEmpty(_ean))
                    {
                        if (!string.IsNullOrEmpty(traceabilityModel.ItemCode))
                        {
                            newVQR.ArtRef = traceabilityModel.ItemCode;
                        }
                        else
                        {
                            newVQR.ArtRef = traceabilityModel.Component;
                        }
                    }
                    decodedArtRef = traceabilityModel.Component;
                    parameters.Add("Tracability", _traceability);
                }
                catch (InvalidOperationException)
                {
                    UiService.BeginInvokeOnMainThread(async () =>
                    {
                        await UiService.OkAlert(AppResources.caution, AppResources.traceability_decode_invalid);
                    });
                }
            }

            if (!string.IsNullOrEmpty(_ean))
            {
                newVQR.EAN = _ean;
                // A GF product already known locally gives ArtOkRef directly. Otherwise the
                // missing GF product is fetched using the last local modification date.
                if (!await ProductService.CheckGFProductAsync(null, _ean))
                {
                    DateTime lastModifiedProduct = await ProductService.GetTheLastModifiedGFProductDateAsync();

                    // Failures are noted and acted on after the try block. Network errors are
                    // logged and ignored. Unauthorized runs ManageUnauthorizedException and the
                    // lookups below still run. Other exception types are not caught here.
                    int caseSelector = 0;
                    Exception exception = null;
                    try
                    {
                        await ProductService.GetMissingGFProductAsync(null, _ean, lastModifiedProduct);
                    }
                    catch (UnauthorizedException e)
                    {
                        exception = e;
                        caseSelector = 1;
                    }
                    catch (Exception e) when (e is NetWorkException || e is NoNetWorkException)
                    {
                        // network connection issues: nothing to do because this product hasn't already been cached
                        LoggerService.TraceException(e);
                    }

                    switch (caseSelector)
                    {
                        case 1:
                            {
                                UnauthorizedException ue = (UnauthorizedException)exception;
                                LoggerService.TraceException(ue);
                                await ManageUnauthorizedException();
                                break;
                            }
                    }

                    exception = null;

                    // Lookups run in this order: GF product, GF reference, other product. The
                    // first match sets the mode.
                    if (await ProductService.CheckGFProductAsync(null, _ean))
                    {
                        newVQR.VQRMode = VQRMode.ArtOkRef;
                    }
                    else if (await ProductService.CheckGFProductRefAsync(null, _ean))
                    {
                        newVQR.VQRMode = VQRMode.ArtOkRefRefGF;
                    }
                    else if (await ProductService.CheckOtherProductAsync(null, _ean))
                    {
                        newVQR.VQRMode = VQRMode.ArtOkRefRefOT;
                    }
                    else
                    {
                        // With no match, the other-product list is refreshed from its last
                        // modified date and then checked again.
                        DateTime lastModifiedOtherProduct = await ProductService.GetTheLastModifiedOtherProductDateAsync();
                        int caseSwitcher = 0;
                        try
                        {
                            await ProductService.GetAndSaveOtherProductAsync(0, null, lastModifiedOtherProduct);
                        }
                        catch (UnauthorizedException e)
                        {
                            exception = e;
                            caseSwitcher = 1;
                        }
                        catch (Exception e)
                        {
                            exception = e;
                            caseSwitcher = 2;
                        }


                        // Unauthorized is handled and the check continues. Any other failure ends
                        // on ScanUnavailableViewModel with the partly filled virtual QR.
                        switch (caseSwitcher)
                        {
                            case 1:
                                {
                                    UnauthorizedException ue = (UnauthorizedException)exception;
                                    LoggerService.TraceException(ue);
                                    await ManageUnauthorizedException();
                                    break;
                                }
                            case 2:
                                {
                                    Exception e = (Exception)exception;
                                    LoggerService.TraceException(e);
                                    parameters.Add("NewVirtualQR", newVQR);
                                    await NavigationService.NavigateAsync<ScanUnavailableViewModel>(parameters, forceReload: true);
                                    return;
                                }
                        }

                        // Example: an EAN unknown to every list plus a decoded Component gives
                        // ArtSERIAL with that Component as ArtRef. Without a Component, the user
                        // goes to ScanUnavailableViewModel.
                        if (!await ProductService.CheckOtherProductAsync(null, _ean))
                        {
                            newVQR.ArtRef = decodedArtRef;

                            if (!string.IsNullOrEmpty(newVQR.ArtRef))
                            {
                                newVQR.VQRMode = VQRMode.ArtSERIAL;
                            }
                            else
                            {
                                parameters.Add("NewVirtualQR", newVQR);
                                await NavigationService.NavigateAsync<ScanUnavailableViewModel>(parameters, forceReload: true);

                                return;
                            }

                        }
                        else
                        {
                            newVQR.VQRMode = VQRMode.ArtOkRefRefOT;
                        }
                    }
                }
                else
                {
                    newVQR.VQRMode = VQRMode.ArtOkRef;
                }
            }

            // If decoding failed and there is no EAN, VQRMode still holds the value VirtualQrInfo
            // starts with.
            parameters.Add("NewVirtualQR", newVQR);
            await NavigationService.NavigateAsync<ProductInfoViewModel>(parameters, forceReload: true);
        }

        public event PropertyChangedEventHandler propertyChanged;
    }
}
