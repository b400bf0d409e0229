/*
 * Shows the product photo for the current scan and lets the user replace it with a new camera
 * shot. The scan is read from the UI property "ScanProperty", and its Id keys both the
 * stored-picture lookup and the saved file name. On navigation the stored picture is shown if one
 * exists, otherwise an embedded resource named by the "ProductImage" parameter. After a successful
 * shot the picture is reloaded with the image caches cleared, and the product is updated for that
 * scan.
 */
using TraceApp.Utils;
using System;
using TraceApp.Business;
using TraceApp.ViewModels;
using TraceApp.DAL;
using TraceApp.Abstract;
using TraceApp.Services.Interfaces;
using TraceApp.Model;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;
using PCLStorage;
using System.IO;
using FFImageLoading;

namespace TraceApp.ViewModels
{
    public class ProductPictureViewModel : ViewModelBase
    {
        /// <summary>
        /// Stored-picture side: it looks up the product picture file and updates the product after
        /// a new shot. It is distinct from _pictureService, which is the one asked to take the
        /// picture.
        /// </summary>
        protected readonly IPicturesService _picturesModelService;
        protected readonly IPictureService _pictureService;
        /// <summary>
        /// Injected wait, used in GetPictureFromStorage before the image caches are invalidated.
        /// </summary>
        protected readonly IDelay _delay;
        private bool _isValidVisible;

        private Command _goBackCommand;
        private Command _cancelCommand;
        private Command _takePictureCommand;
        private ImageSource _stepPicture;

        public bool IsValidVisible { get { return _isValidVisible; } set { if (_isValidVisible == value) return; _isValidVisible = value; OnPropertyChanged(nameof(IsValidVisible)); } }
        public Command GoBackCommand { get { return _goBackCommand; } private set { if (Equals(_goBackCommand, value)) return; _goBackCommand = value; OnPropertyChanged(nameof(GoBackCommand)); } }
        public Command CancelCommand { get { return _cancelCommand; } private set { if (Equals(_cancelCommand, value)) return; _cancelCommand = value; OnPropertyChanged(nameof(CancelCommand)); } }
        public Command TakePictureCommand { get { return _takePictureCommand; } private set { if (Equals(_takePictureCommand, value)) return; _takePictureCommand = value; OnPropertyChanged(nameof(TakePictureCommand)); } }
        public ImageSource StepPicture { get { return _stepPicture; } set { if (Equals(_stepPicture, value)) return; _stepPicture = value; OnPropertyChanged(nameof(StepPicture)); } }

        public ProductPictureViewModel(IPictureService pictureService, IQualityCheckService qualityCheckService, IPicturesService picturesService, IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICSVReader csvReader, ICommonService commonService, IDelay delay)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            _picturesModelService = picturesService ?? throw new ArgumentNullException(nameof(pictureService));
            _pictureService = pictureService ?? throw new ArgumentNullException(nameof(_pictureService));
            _delay = delay ?? throw new ArgumentNullException(nameof(delay));

            GoBackCommand = new Command(async () => { await GoBack(); });
            TakePictureCommand = new Command(TakePicture);
        }

        /// <summary>
        /// Async void because it runs from a command, so every failure inside the try ends in an
        /// error alert instead of propagating. The file name is fixed per scan: for example Id
        /// "A12" gives "A12_assets.jpg", so every retake for that scan uses the same name.
        /// </summary>
        private async void TakePicture()
        {
            var scan = UiService.GetProperty<ScanProperty>("ScanProperty");
            string fileName = $"{scan.Id}_assets.jpg";
            try
            {
                var photo = await _pictureService.TakePicture("Pictures", fileName, 70, 1920);
                // Only a true result reloads the picture and updates the product. On false nothing
                // changes.
                if (photo)
                {
                    await GetPictureFromStorage(scan.Id, true);
                    await _picturesModelService.UpdateProduct(scan.Id);
                }
            }
            catch
            {
                await UiService.OkAlert("Error", Resx.AppResources.error_camera);
            }
        }

        /// <summary>
        /// Rebinds StepPicture to the stored file for scanId, or to null if there is none. With
        /// clear set, the view is emptied first and FFImageLoading's memory and disk caches are
        /// invalidated. This is needed because the new photo is found by the same scan id, and the
        /// image could otherwise come from cache.
        /// </summary>
        private async Task GetPictureFromStorage(string scanId, bool clear)
        {
            var scan = UiService.GetProperty<ScanProperty>("ScanProperty");
            var file = await _picturesModelService.GetProductPictureFile(scanId);
            if (file != null)
            {
                // Dropping the image first makes the bound view release the old picture before a
                // source is bound again.
                StepPicture = null;
                if (clear)
                {
                    await _delay.WaitAsync(100);
                    ImageService.Instance.InvalidateMemoryCache();
                    await ImageService.Instance.InvalidateDiskCacheAsync();
                }
                StepPicture = ImageSource.FromFile(file.Path);
            }
            else
            {
                StepPicture = null;
            }
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            var scan = UiService.GetProperty<ScanProperty>("ScanProperty");
            string photo = parameters.GetValue<string>("ProductImage");
            var file = await _picturesModelService.GetProductPictureFile(scan.Id);
            // A stored photo takes priority over the resource. If neither exists, StepPicture
            // keeps its current value and IsValidVisible is left alone.
            if (file != null)
                StepPicture = ImageSource.FromFile(file.Path);
            else if (!string.IsNullOrEmpty(photo))
            {
                StepPicture = ImageSource.FromResource(photo);
                IsValidVisible = false;
            }
        }

        private async Task GoBack()
        {
            await NavigationService.GoBackAsync();

        }
    }
}
