/*
 * Scanner screen that links scanned codes to a product or job. Linear codes and plain Data Matrix
 * codes are collected without leaving the page: EAN-13 and Code 39 fill the EAN, Code 128 and such
 * Data Matrix codes fill the traceability value, and ITF only raises FusionFound. QR codes, and
 * Data Matrix codes containing '/', ':' and '&', go to ExtractQr, which shows an accepted URL as a
 * website or returns the code under "ScanCode" when CommonService classes it as a job or valid.
 * NoQrCommand ends the screen without such a code, returning the collected values.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;
using ZXing;

namespace TraceApp.ViewModels
{
    public class ScanLinkedViewModel : ScannerViewModelBase
    {

        #region "Declarations"

        private string _ean;
        private ScanCallBackModel _traceability;
        private string _fusion;
        private bool _barcodeScanned;
        private IScanBlacklistService _blacklistService;

        public Command NoQrCommand { get; private set; }

        /// <summary>
        /// Set by the extract methods on a successful EAN or traceability read and not cleared
        /// anywhere in this class.
        /// </summary>
        public bool CodeFound { get; set; }

        public bool EANFound { get; set; }

        public bool TraceabilityFound { get; set; }

        public bool FusionFound { get; set; }

        public bool BarcodeScanned { get; set; }
        #endregion

        #region "Constructors"
        public ScanLinkedViewModel(IUiService uiService
                                 , INavigationService navigationService
                                 , ILoggerService loggerService
                                 , IWeldingService weldingService
                                 , IProductService productService
                                 , IScanBlacklistService blacklistService
                                 , ICommonService commonService)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            _blacklistService = blacklistService;
            // The EAN and traceability start empty so NoQrCommandHandler can test them with
            // IsNullOrEmpty.
            _ean = string.Empty;
            _fusion = string.Empty;
            _traceability = new ScanCallBackModel(string.Empty, string.Empty);
            _barcodeScanned = false;
            EANFound = false;
            TraceabilityFound = false;
            FusionFound = false;
            CodeFound = false;
            NoQrCommand = new Command(async () => await NoQrCommandHandler());
        }

        #endregion

        #region "Protected"

        protected override Task CancelCommandHandler()
        {
            IsAnalyzing = false;
            IsScanning = false;
            return NavigationService.GoBackAsync();
        }

        protected override Task ScanResultCommandHandler(Result result)
        {
            // Analysis is paused while the result is handled. The EAN, traceability and ITF
            // branches resume it at once, the QR path only through its alerts, and the default
            // branch after its alert is dismissed.
            IsAnalyzing = false;
            switch (result.BarcodeFormat)
            {
                case BarcodeFormat.CODE_39:
                case BarcodeFormat.EAN_13:
                    ExtractEAN(result);
                    IsAnalyzing = true;
                    break;
                case BarcodeFormat.CODE_128:
                    ExtractTraceability(result);
                    IsAnalyzing = true;
                    break;
                case BarcodeFormat.DATA_MATRIX:
                    // All three characters must be present for the code to be handled as a scan
                    // code; otherwise its text is read as traceability, as for Code 128.
                    if (result.Text.Contains("/") && result.Text.Contains(":") && result.Text.Contains("&"))
                    {
                        ExtractQr(result);
                    }
                    else
                    {
                        // As in the Code 128 branch, analysis is resumed after the traceability
                        // read here.
                        ExtractTraceability(result);
                        IsAnalyzing = true;
                    }
                    break;
                case BarcodeFormat.ITF:
                    // An ITF read only sets FusionFound; its text is not stored.
                    FusionFound = true;
                    IsAnalyzing = true;                      
                    break;
                case BarcodeFormat.QR_CODE:
                    ExtractQr(result);
                    break;
                default:
                    UiService.BeginInvokeOnMainThread(async () =>
                    {
                        await UiService.OkAlert(AppResources.caution, AppResources.invalid_scan);
                        IsAnalyzing = true;
                    });
                    break;
            }
            return Task.FromResult(0);
        }


        #endregion

        #region "Private"

        private void ExtractQr(Result result)
        {
            ScanResult tempresult = ScanResult.Invalid;
            IsAnalyzing = false;
            // An accepted URL is shown as a website and the method returns with analysis still
            // paused.
            if (ScanUrlUtil.IsValidUrl(result.Text, _blacklistService))
            {
                IsQrCodeWebsite = true;
                QrCodeWebsite = result.Text;
                return;
            }
            else if (result.BarcodeFormat == BarcodeFormat.QR_CODE || result.BarcodeFormat == BarcodeFormat.DATA_MATRIX)
            {
                var info = CommonService.ExtractScanInfo(result.Text);
                tempresult = info.ScanResult;
            }
            else
            {
                tempresult = ScanResult.Invalid;
            }

            switch (tempresult)
            {
                // Job and valid codes are both returned to the previous page under "ScanCode", as
                // a ScanCallBackModel with an empty type and the raw text.
                case ScanResult.Job:
                case ScanResult.Valid:
                    try
                    {
                        IsAnalyzing = false;
                        var navigationParameters = new NavigationParameters();
                        var qrCode = new ScanCallBackModel(string.Empty, result.Text);
                        navigationParameters.Add("ScanCode", qrCode);
                        UiService.BeginInvokeOnMainThread(async () =>
                        {
                            await NavigationService.GoBackAsync(navigationParameters);
                        });
                        // Cleared immediately, while the navigation is queued on the main thread.
                        IsScanning = false;
                    }
                    catch (InvalidOperationException ex)
                    {
                        LoggerService.TraceException(ex);
                        IsAnalyzing = false;
                        UiService.BeginInvokeOnMainThread(async () =>
                        {
                            await UiService.OkAlert(AppResources.caution, AppResources.qr_invalid);
                            IsAnalyzing = true;
                        });
                    }
                    break;
                case ScanResult.Invalid:
                    UiService.BeginInvokeOnMainThread(async () =>
                    {
                        await UiService.OkAlert(AppResources.caution, AppResources.qr_invalid);
                        IsAnalyzing = true;
                    });
                    break;
            }
        }

        private void ExtractEAN(Result result)
        {
            // A later EAN scan replaces the earlier one.
            _ean = result.Text;
            _barcodeScanned = true;
            CodeFound = true;
            EANFound = true;
        }

        private void ExtractTraceability(Result result)
        {
            try
            {
                // If resolving the decoder type throws InvalidOperationException, the earlier
                // traceability value and flags stay as they were.
                var type = CommonService.GetDecoderType(result.Text);
                _traceability = new ScanCallBackModel(type, result.Text);
                _barcodeScanned = true;
                CodeFound = true;
                TraceabilityFound = true;
            }
            catch (InvalidOperationException ex)
            {
                LoggerService.TraceException(ex);
                IsAnalyzing = false;
                UiService.BeginInvokeOnMainThread(async () =>
                {
                    await UiService.OkAlert(AppResources.caution, AppResources.traceability_invalid);
                    IsAnalyzing = true;
                });
            }
        }

        /// <summary>
        /// Returns to the previous page with whatever was collected; when neither EAN nor
        /// traceability was read it stops scanning and goes back with no parameters.
        /// </summary>
        private Task NoQrCommandHandler()
        {
            // The current language from the UI properties is passed to every product lookup.
            var currentLang = UiService.GetProperty<Lang>("CurrentLang");

            if (string.IsNullOrEmpty(_ean) && string.IsNullOrEmpty(_traceability.Value))
            {
                IsAnalyzing = false;
                IsScanning = false;
                return NavigationService.GoBackAsync();
            }

            var parameters = new NavigationParameters();

            if(!string.IsNullOrEmpty(_traceability.Value))
            {
                // The traceability is sent under the key "Tracability" only when it was read.
                parameters.Add("Tracability", _traceability);
            }

            if(!string.IsNullOrEmpty(_ean))
            {
                // The EAN is wrapped in a VirtualQrInfo under "NewVirtualQR", and its VQRMode is
                // set by the lookups below.
                var virtualQR = new VirtualQrInfo { EAN = _ean };
                parameters.Add("NewVirtualQR", virtualQR);

                // Product lookup by code, blocking on each async query; the type is tried in order
                // BRIRETO, Accastillage, Conso, and the first match sets the mode.
                var article = Task.Run(async () => await ProductService.GetProductByArticleRefOrEANAsync<GFProduct>(null, _ean, currentLang)).Result;
                // Each mode is assigned before its lookup result is checked, so a later miss
                // overwrites it. Example: an EAN found only as an OtherProduct passes through GF
                // and Accastillage and ends as Conso; one found nowhere ends as None.
                virtualQR.VQRMode = VQRMode.GF;

                if(article == null)
                {
                    var productRef = Task.Run(async () => await ProductService.GetProductByArticleRefOrEANAsync<ProductRef>(null, _ean, currentLang)).Result;
                    virtualQR.VQRMode = VQRMode.Accastillage;

                    if (productRef == null)
                    {
                        var otherProductRef = Task.Run(async () => await ProductService.GetProductByArticleRefOrEANAsync<OtherProduct>(null, _ean, currentLang)).Result;
                        virtualQR.VQRMode = VQRMode.Conso;

                        if (otherProductRef == null)
                        {
                            virtualQR.VQRMode = VQRMode.None;
                            // Navigation goes back with the same parameters whether or not a
                            // product was found; only VQRMode differs.
                            return NavigationService.GoBackAsync(parameters);
                        }
                    }
                }
                return NavigationService.GoBackAsync(parameters);
            }
            else
            {
                return NavigationService.GoBackAsync(parameters);
            }
        }
        #endregion

    }
}
