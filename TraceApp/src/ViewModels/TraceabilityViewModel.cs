/*
 * Scanner page that accepts Code 128 and Data Matrix barcodes, works out a decoder type for the
 * scanned text and returns both to the previous page through navigation parameters. An
 * InvalidOperationException while resolving the type shows an alert and then resumes scanning.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using TraceApp.Utils;
using TraceApp.Abstract;
using TraceApp.Services.Interfaces;
using TraceApp.DAL;
using TraceApp.Business;
using ZXing.Mobile;
using ZXing;
using TraceApp.Model;
using TraceApp.Resx;

namespace TraceApp.ViewModels
{
    public class TraceabilityViewModel : ScannerViewModelBase
    {
        public TraceabilityViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            // TryInverted and TryHarder make ZXing also try inverted images and spend more effort
            // on each frame; the camera resolution comes from the resolution selector delegate.
            Optional = new MobileBarcodeScanningOptions
            {
                PossibleFormats = new List<ZXing.BarcodeFormat>()
                {
                    BarcodeFormat.CODE_128,
                    BarcodeFormat.DATA_MATRIX,

                },
                CameraResolutionSelector = HandleCameraResolutionSelectorDelegate,
                TryInverted = true,
                TryHarder = true,
            };
        }

        protected override Task ScanResultCommandHandler(Result result)
        {
            // Results in any other format are ignored, and the completed task is returned without
            // changing scanner state.
            if (result.BarcodeFormat == BarcodeFormat.CODE_128 || result.BarcodeFormat == BarcodeFormat.DATA_MATRIX)
            {
                try
                {
                    // Analysis stops before GetDecoderType, so no further frames are processed
                    // while this result is handled.
                    IsAnalyzing = false;
                    string type = CommonService.GetDecoderType(result.Text);
                    GoBack(type, result.Text);
                    IsScanning = false;
                }
                catch (InvalidOperationException)
                {
                    // For an unrecognised code, analysis restarts only after the user dismisses
                    // the alert, which runs on the main thread.
                    IsAnalyzing = false;
                    UiService.BeginInvokeOnMainThread(async () =>
                    {
                        await UiService.OkAlert(AppResources.caution, AppResources.traceability_invalid);
                        IsAnalyzing = true;
                    });
                }
            }
            return Task.FromResult(0);

        }

        private void GoBack(string type, string text)
        {
            IsAnalyzing = false;
            ScanCallBackModel scanModel = new ScanCallBackModel(type, text);
            var navigationParam = new NavigationParameters { { NavigationParameterKeys.Tracability, scanModel } };
            // Navigation runs on the main thread and carries the ScanCallBackModel under the
            // Tracability key for the previous page to read.
            UiService.BeginInvokeOnMainThread(async () => { await NavigationService.GoBackAsync(navigationParam); });
            IsScanning = false;
        }
    }
}
