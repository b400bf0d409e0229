/*
 * Limits the inherited scanner to ITF and handles each read in ScanResultCommandHandler: an
 * accepted code goes back to the previous screen under the key "FusionCode", and any other read
 * raises a caution alert. Navigation and alerts are queued on the main thread, with IsAnalyzing
 * turned off first so no further read is handled meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using ZXing;

namespace TraceApp.ViewModels
{
    /// <summary>
    /// Scans a fusion code, which must be an ITF barcode of at least 24 characters.
    /// </summary>
    public class ScanFusionBarcodeViewModel : ScannerViewModelBase
    {
        public ScanFusionBarcodeViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            Optional.PossibleFormats = new List<BarcodeFormat>(1) { BarcodeFormat.ITF};
        }

        protected override Task ScanResultCommandHandler(Result scan)
        {
            if(scan.BarcodeFormat == BarcodeFormat.ITF)
            {
                // A shorter ITF read is rejected; analysis pauses while the warning is shown and
                // resumes once it is dismissed.
                if(scan.Text.Length >= 24)
                {
                    IsAnalyzing = false;
                    // The receiving screen must read the key "FusionCode"; the full text is
                    // passed, not cut to 24 characters.
                    var parameters = new NavigationParameters { { "FusionCode", scan.Text } };
                    UiService.BeginInvokeOnMainThread(async () =>
                    {
                        await NavigationService.GoBackAsync(parameters);
                        // Scanning stops only after the back navigation completes, and analysis
                        // stays off until then.
                        IsScanning = false;
                    });
                }
                else
                {
                    IsAnalyzing = false;
                    UiService.BeginInvokeOnMainThread(async () =>
                    {
                        await UiService.OkAlert(AppResources.caution, AppResources.fusion_decode_invalid);
                        IsAnalyzing = true;
                    });
                }
            }
            else
            {
                // Any non-ITF format gets the same warning text as a short ITF read.
                IsAnalyzing = false;
                UiService.BeginInvokeOnMainThread(async () =>
                {
                    await UiService.OkAlert(AppResources.caution, AppResources.fusion_decode_invalid);
                    IsAnalyzing = true;
                });
            }
            // The returned task completes at once, before the queued navigation or alert finishes.
            return Task.FromResult(0);
        }
    }
}
