/*
 * Scanner screen that accepts only EAN-13 and Code 39 barcodes and returns the scanned text to the
 * previous page under the "EAN" key. Any other format shows an invalid-barcode alert, after which
 * scanning resumes; cancelling goes back with no parameters.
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
    public class ScanEANViewModel : ScannerViewModelBase
    {
        public ScanEANViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            Optional.PossibleFormats = new List<BarcodeFormat>{ BarcodeFormat.EAN_13, BarcodeFormat.CODE_39 };
        }

        protected override Task CancelCommandHandler()
        {
            IsAnalyzing = false;
            IsScanning = false;
            return NavigationService.GoBackAsync();
        }

        protected override Task ScanResultCommandHandler(Result result)
        {
            // Both branches pause analysis before queuing work on the main thread; only the
            // failure branch turns it back on, after the alert is dismissed.
            if(result.BarcodeFormat == BarcodeFormat.EAN_13 || result.BarcodeFormat == BarcodeFormat.CODE_39)
            {
                IsAnalyzing = false;
                var navigation = new NavigationParameters { { "EAN", result.Text } };
                UiService.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.GoBackAsync(navigation);
                    // Scanning is switched off only after the back navigation has completed.
                    IsScanning = false;
                });
            }
            else
            {
                IsAnalyzing = false;
                UiService.BeginInvokeOnMainThread(async () =>
                {
                    await UiService.OkAlert(AppResources.caution, AppResources.bar_invalid);
                    IsAnalyzing = true;
                });
            }
            return Task.FromResult(0);
        }
    }
}
