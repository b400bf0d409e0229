/*
 * Scanner screen for job QR codes. A QR code that passes the URL check against the blacklist
 * service, or a Data Matrix whose text starts with "http", is shown as a website through
 * IsQrCodeWebsite and QrCodeWebsite without stopping analysis. A QR code of up to 16 allowed
 * characters is returned to the previous page under the "ScanJob" key, and any other QR code shows
 * an alert. Results in other formats are ignored.
 */
using System;
using System.Text.RegularExpressions;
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
    public class ScanJobQrViewModel : ScannerViewModelBase
    {
        private IScanBlacklistService _blacklistService;

        private bool _isQrCodeWebsite;
        /// <summary>
        /// Both setters raise PropertyChanged only when the value actually changes, so scanning the
        /// same website again does not notify the view.
        /// </summary>
        public bool IsQrCodeWebsite 
        {
            get => _isQrCodeWebsite;
            set 
            {
                if (_isQrCodeWebsite == value)
                    return;
                _isQrCodeWebsite = value;
                OnPropertyChanged(nameof(IsQrCodeWebsite));
            }
        }

        private string _qrCodeWebsite;
        public string QrCodeWebsite
        {
            get => _qrCodeWebsite;
            set
            {
                if (_qrCodeWebsite == value)
                    return;
                _qrCodeWebsite = value;
                OnPropertyChanged(nameof(QrCodeWebsite));
            }
        }

        public ScanJobQrViewModel(IUiService uiService
                                , INavigationService navigationService
                                , ILoggerService loggerService
                                , IWeldingService weldingService
                                , IProductService productService
                                , IScanBlacklistService blacklistService
                                , ICommonService commonService)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            _blacklistService = blacklistService;
        }

        ///PROTECTED
        protected override Task CancelCommandHandler()
        {
            IsAnalyzing = false;
            IsScanning = false;
            return NavigationService.GoBackAsync();
        }

        protected override Task ScanResultCommandHandler(Result result)
        {
            if (result.BarcodeFormat == BarcodeFormat.QR_CODE)
            {
                // Matches zero to 16 characters of letters in either case, digits, hyphens,
                // underscores and spaces; for example "Job 42" matches, an empty text matches, and
                // a 17-character code does not.
                var regex = new Regex(@"^(?i)[a-z0-9-_ ]{0,16}(?-i)$");
                // A website result leaves IsAnalyzing unchanged, so scanning continues while the
                // website is displayed.
                if(ScanUrlUtil.IsValidUrl(result.Text, _blacklistService))
                {
                    IsQrCodeWebsite = true;
                    QrCodeWebsite = result.Text;
                }
                else if (regex.IsMatch(result.Text))
                {
                    IsAnalyzing = false;
                    var navigationParameters = new NavigationParameters { { "ScanJob", result.Text } };
                    UiService.BeginInvokeOnMainThread(async () =>
                    {
                        await NavigationService.GoBackAsync(navigationParameters);
                    });
                    // IsScanning is cleared at once, while the back navigation runs later on the
                    // main thread.
                    IsScanning = false;
                }
                else
                {
                    IsAnalyzing = false;
                    UiService.BeginInvokeOnMainThread(async () =>
                    {
                        await UiService.OkAlert(AppResources.caution, AppResources.qr_invalid);
                        IsAnalyzing = true;
                    });
                }                
            }
            else if (result.BarcodeFormat == BarcodeFormat.DATA_MATRIX && result.Text.StartsWith("http"))
            {
                IsQrCodeWebsite = true;
                QrCodeWebsite = result.Text;
            }
            return Task.FromResult(0);
        }
    }
}
