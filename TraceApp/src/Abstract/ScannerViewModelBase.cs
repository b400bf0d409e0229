/*
 * Abstract base for camera barcode-scan pages built on ZXing. The constructor wires the cancel,
 * flashlight, result and website commands and sets scan options for six barcode formats, with a
 * callback that picks the camera resolution. After navigation completes, scanning and analysis are
 * switched on. Cancelling switches both off again before navigating back. Each decoded barcode
 * goes to ScanResultCommandHandler, which subclasses must implement. A subclass can set
 * QrCodeWebsite so the redirect command can open that address in the browser.
 */
using LanriVex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace TraceApp.Abstract
{
    /// <summary>
    /// View model for any scan page
    /// Provide the common region for scan screen
    /// </summary>
    public abstract class ScannerViewModelBase : ViewModelBase
    {
        #region Private Attributes
        #endregion

        #region Properties

        /// <summary>
        /// Set true in OnNavigatedTo and false by CancelCommandHandler; the scanner view is
        /// expected to bind to it together with IsAnalyzing.
        /// </summary>
        private bool _isScanning;
        public bool IsScanning
        {
            get { return _isScanning; }
            set
            {
                if (_isScanning == value) return;
                _isScanning = value;
                OnPropertyChanged(nameof(IsScanning));
            }
        }

        private bool _isAnalyzing;
        public bool IsAnalyzing
        {
            get { return _isAnalyzing; }
            set
            {
                if (_isAnalyzing == value) return;
                _isAnalyzing = value;
                OnPropertyChanged(nameof(IsAnalyzing));
            }
        }

        /// <summary>
        /// Mirrors the torch state only through this class's own toggles; it is never read back
        /// from the camera.
        /// </summary>
        private bool _isFlashlightOn;
        public bool IsFlashlightOn
        {
            get { return _isFlashlightOn; }
            set
            {
                if (_isFlashlightOn == value) return;
                _isFlashlightOn = value;
                OnPropertyChanged(nameof(IsFlashlightOn));
            }
        }

        private MobileBarcodeScanningOptions _optional;
        public MobileBarcodeScanningOptions Optional
        {
            get { return _optional; }
            set
            {
                if (Equals(_optional, value)) return;
                _optional = value;
                OnPropertyChanged(nameof(Optional));
            }
        }

        private Command<Result> _scanResultCommand;
        public Command<Result> ScanResultCommand
        {
            get { return _scanResultCommand; }
            private set
            {
                if (Equals(ScanResultCommand, value)) return;
                _scanResultCommand = value;
                OnPropertyChanged(nameof(ScanResultCommand));
            }
        }

        private Command _cancelCommand;
        public Command CancelCommand
        {
            get { return _cancelCommand; }
            private set
            {
                if (Equals(_cancelCommand, value)) return;
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        private Command<ZXingScannerView> _flashlightToggleCommand;
        public Command<ZXingScannerView> FlashlightToggleCommand
        {
            get { return _flashlightToggleCommand; }
            private set
            {
                if (Equals(_flashlightToggleCommand, value)) return;
                _flashlightToggleCommand = value;
                OnPropertyChanged(nameof(FlashlightToggleCommand));
            }
        }

        private string _qrCodeWebsite;
        public string QrCodeWebsite
        {
            get { return _qrCodeWebsite; }
            set
            {
                // Ordinal comparison, so URLs differing only in letter case count as different and
                // raise a notification.
                if (string.Equals(_qrCodeWebsite, value, StringComparison.Ordinal)) return;
                _qrCodeWebsite = value;
                OnPropertyChanged(nameof(QrCodeWebsite));
            }
        }

        private bool _isQrCodeWebsite;
        public bool IsQrCodeWebsite
        {
            get { return _isQrCodeWebsite; }
            set
            {
                if (_isQrCodeWebsite == value) return;
                _isQrCodeWebsite = value;
                OnPropertyChanged(nameof(IsQrCodeWebsite));
            }
        }

        private System.Windows.Input.ICommand _redirectToWebsiteCommand;
        public System.Windows.Input.ICommand RedirectToWebsiteCommand
        {
            get { return _redirectToWebsiteCommand; }
            private set
            {
                if (Equals(_redirectToWebsiteCommand, value)) return;
                _redirectToWebsiteCommand = value;
                OnPropertyChanged(nameof(RedirectToWebsiteCommand));
            }
        }

        #endregion

        #region Constructors
        public ScannerViewModelBase(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            // Each command wraps its handler in a lambda so the view can bind commands while the
            // handlers stay overridable or private.
            CancelCommand = new Command(async () => await CancelCommandHandler());

            FlashlightToggleCommand = new Command<ZXingScannerView>((scan) => FlashlightToggleCommandHandler(scan));

            ScanResultCommand = new Command<Result>(async (scan) => await ScanResultCommandHandler(scan));

            RedirectToWebsiteCommand = new Command(async () => await RedirectToWebsiteCommandHandler());

            // TryHarder makes ZXing spend more time per frame for accuracy, and TryInverted also
            // tries light-on-dark codes. Only the listed formats are decoded.
            Optional = new MobileBarcodeScanningOptions()
            {
                PossibleFormats = new List<BarcodeFormat>
                {
                    BarcodeFormat.QR_CODE,
                    BarcodeFormat.DATA_MATRIX,
                    BarcodeFormat.EAN_13,
                    BarcodeFormat.CODE_39,
                    BarcodeFormat.CODE_128,
                    BarcodeFormat.ITF
                },
                CameraResolutionSelector = HandleCameraResolutionSelectorDelegate,
                TryInverted = true,
                TryHarder = true
            };
        }
        #endregion

        #region Life-cycle methods
        public override async Task OnNavigatedTo(NavigationParameters parameters)
        {
            await base.OnNavigatedTo(parameters);

            // Both flags are raised only after the page is shown, so decoding does not start
            // during navigation.
            IsAnalyzing = true;
            IsScanning = true;
        }
        /// <summary>
        /// Choose the highest resolution among those whose ratio is closest to the screen ratio
        /// </summary>
        /// <param name="availableResolutions">All resolution returned by camera</param>
        /// <returns>Highest resolution</returns>
        protected virtual CameraResolution HandleCameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions)
        {
            // Screen width over height is compared with each resolution's height over width.
            // Example: screen 1080x1920 gives 0.5625; for 1920x1080, 1280x720 and 640x480 the
            // ratios are 0.5625, 0.5625 and 0.75, so 0.5625 is closest. Filtering keeps the first
            // two, and ordering by area returns 1920x1080. An empty list makes Aggregate throw,
            // and on a tie in distance the later ratio wins.
            var ratio = App.DisplayScreenWidth / App.DisplayScreenHeight;
            var closest = availableResolutions.Select(x => (double)x.Height / x.Width).Aggregate((x, y) => (Math.Abs(x - ratio) < Math.Abs(y - ratio)) ? x : y);

            // Exact double equality works here because closest was produced by this same division
            // on one of these resolutions.
            return availableResolutions.Where(x => (double)x.Height / x.Width == closest).OrderByDescending(x => x.Height * x.Width).First();
        }
        #endregion

        #region Virtual & Abstract Methods
        private async Task RedirectToWebsiteCommandHandler()
        {
            // Does nothing when no website was set.
            if(!string.IsNullOrEmpty(QrCodeWebsite))
            {
                await Browser.OpenAsync(QrCodeWebsite);
            }
        }
        /// <summary>
        /// Handle the command "cancel scan" (e.g: go back to the previous scene)
        /// </summary>
        /// <returns>Async task</returns>
        protected virtual Task CancelCommandHandler()
        {
            // Scanning stops before navigation, so no result arrives while the page is leaving.
            IsAnalyzing = false;
            IsScanning = false;
            return NavigationService.GoBackAsync();
        }
        /// <summary>
        /// Handle the command "press flashlight button on scanning camera"
        /// </summary>
        /// <param name="scan">Camera of barcode scanning</param>
        private void FlashlightToggleCommandHandler(ZXingScannerView scan)
        {
            IsFlashlightOn = !IsFlashlightOn;

            // The torch is toggled on the view passed as the command parameter, so the binding
            // must supply the scanner view.
            scan.ToggleTorch();
        }
        /// <summary>
        /// Handle the result of any barcode, define in any child
        /// </summary>
        /// <param name="scan">Barcode result</param>
        /// <returns>Async each barcode handler</returns>
        protected abstract Task ScanResultCommandHandler(Result scan);
        #endregion
    }
}
