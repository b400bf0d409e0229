/*
 * Lets the user view, retake or delete the photo for one entry of a picture series, which is
 * identified by scan id and rank. OnNavigatingTo, on a new navigation only, takes the Picture
 * passed as "Picture", finds its stored file, binds it to StepPicture and remembers the path.
 * TakePicture captures a photo under a name built from the current scan id and the rank. It then
 * updates the record's author, device, date and status, flags the scan's quality record as
 * modified, saves both and reloads the image with the caches cleared. DeletePicture removes the
 * file and the record, then goes back. All three commands read the picture field set during
 * navigation.
 */
using System;
using PCLStorage;
using Xamarin.Forms;
using TraceApp.Resx;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using FFImageLoading;
using TraceApp.DAL;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;

namespace TraceApp.ViewModels
{
    public class PictureViewModel : TraceApp.Abstract.ViewModelBase
    {
        protected readonly IFileHelper _fileHelperService;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;
        protected readonly IPicturesService _picturesModelService;
        protected readonly IPictureService _pictureService;
        protected readonly IQualityCheckService _qualityCheckService;
        protected readonly IDelay _delay;

        #region Properties
        private Command goBackCommand;
        public Command GoBackCommand {
            get
            {
                return goBackCommand;
            }
            private set
            {
                if (Equals(goBackCommand, value))
                {
                    return;
                }
                goBackCommand = value;
                OnPropertyChanged("GoBackCommand");
            }
        }

        private Command cancelCommand;
        public Command CancelCommand
        {
            get
            {
                return cancelCommand;
            }
            private set
            {
                if (Equals(cancelCommand, value))
                {
                    return;
                }
                cancelCommand = value;
                OnPropertyChanged("CancelCommand");
            }
        }


        private Command takePictureCommand;
        public Command TakePictureCommand
        {
            get { return takePictureCommand; }
            private set
            {
                if (Equals(takePictureCommand, value))
                {
                    return;
                }
                takePictureCommand = value;
                OnPropertyChanged("TakePictureCommand");
            }
        }

        /// <summary>
        /// The record passed in on a new navigation; TakePicture, GetPictureFromStorage and
        /// DeletePicture all read or change it, so they depend on OnNavigatingTo having stored it.
        /// </summary>
        private Picture picture;

        /// <summary>
        /// Path of the file found when the page was opened, or null when none existed; it is set
        /// only in OnNavigatingTo and is used by DeletePicture.
        /// </summary>
        private string picturePath;
        
        private ImageSource _stepPicture;
        private ImageSource stepPicture;

        /// <summary>
        /// Bound by the view; GetPictureFromStorage sets it to null before assigning the reloaded
        /// source.
        /// </summary>
        public ImageSource StepPicture
        {
            get { return stepPicture; }
            set
            {
                if (Equals(stepPicture, value))
                {
                    return;
                }
                stepPicture = value;
                OnPropertyChanged("StepPicture");
            }
        }
        #endregion

        public PictureViewModel(IPictureService pictureService, IQualityCheckService qualityCheckService,
            IPicturesService picturesService, IUiService uiService, INavigationService navigationService,
            ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, IDelay delay,
            IFileHelper fileHelperService, IDeviceIdentifierService deviceIdentifierService) : base(uiService,
            navigationService, loggerService, weldingService, productService,commonService)
        {
            // Every dependency is required; a null argument throws ArgumentNullException at
            // construction.
            _picturesModelService = picturesService ?? throw new ArgumentNullException(nameof(pictureService));
            _pictureService = pictureService ?? throw new ArgumentNullException(nameof(_pictureService));
            _qualityCheckService = qualityCheckService ?? throw new ArgumentNullException(nameof(qualityCheckService));
            _delay = delay ?? throw new ArgumentNullException(nameof(delay));
            _fileHelperService = fileHelperService ?? throw new ArgumentNullException(nameof(fileHelperService));
            _deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException(nameof(deviceIdentifierService));

            GoBackCommand = new Command(async () => await GoBack());
            CancelCommand = new Command(async () => await DeletePicture());
            // TakePicture is async void, so it is passed directly as the command's Action.
            TakePictureCommand = new Command(TakePicture);
        }
        
        private async void TakePicture()
        {
            var scan = UiService.GetProperty<ScanProperty>("ScanProperty");
            
            // The scan's quality record is read before capturing so it can be flagged once the
            // photo is saved; it can be null, which the flagging step skips.
            var CurrentQuality = await _qualityCheckService.GetQuality(scan.Id); 
            
            // For example, scan id "A12" and rank 3 give "A12_picture_3.jpg"; a retake of the same
            // rank produces the same name.
            var pictureName = $"{scan.Id}_picture_{picture.Rank}.jpg";
            
            try
            {
                // The record is changed only when the service reports a successful capture; a
                // false result leaves everything as it was.
                if (await _pictureService.TakePicture("Pictures", pictureName, 70, 1920))
                {
                    var user = UiService.GetProperty<User>("UserProperty");
                    var deviceId = _deviceIdentifierService.GetDeviceId();

                    picture.AuthorId = user.UserId;
                    
                    // A picture already sent is recorded as modified (PHOTO_W_MODIFY), while one
                    // never sent is PHOTO_OK. This test must come before Sent is reset below, or
                    // every retake would count as new.
                    if (picture.Sent == true)
                    {
                        picture.Status = QualityCheckStatus.PHOTO_W_MODIFY;
                    }
                    else
                    {
                        picture.Status = QualityCheckStatus.PHOTO_OK;
                    }
                    picture.UserId = user.UserId;
                    picture.DeviceId = deviceId;
                    picture.Date = DateTime.UtcNow;
                    // Resetting both flags marks the new capture as not yet sent or synced.
                    picture.Sent = false;
                    picture.Synced = false;

                    // The scan-level quality record is moved to PHOTO_W_MODIFY and saved whenever
                    // a photo is taken; without a record this is skipped.
                    if (CurrentQuality != null)
                    {
                        CurrentQuality.Status = QualityCheckStatus.PHOTO_W_MODIFY;
                        await _qualityCheckService.AddOrUpdateQuality(CurrentQuality);
                    }
                    
                    await _picturesModelService.AddOrUpdatePictureAsync(picture);
                    // The record is saved before reloading, and clear set to true forces the image
                    // caches to be emptied so the new capture is shown.
                    await GetPictureFromStorage(scan.Id, true);
                }
            }
            catch (Exception exception)
            {
                // Any failure while capturing or saving ends in the same camera error alert; the
                // exception details are not shown.
                await UiService.OkAlert("Error", AppResources.error_camera);
            }
        }
        
        /// <summary>
        /// Looks up the file for scanId and the current picture's rank; with clear set, the cached
        /// image for that path is discarded before rebinding.
        /// </summary>
        private async Task GetPictureFromStorage(string scanId, bool clear)
        {
            var scan = UiService.GetProperty<ScanProperty>("ScanProperty");
            var file = await _picturesModelService.GetPictureFile(scanId, picture.Rank);
            if (file != null)
            {
                // The bound image is dropped first so the view releases the old picture before the
                // caches are cleared and the source is assigned again.
                StepPicture = null;
                if (clear)
                {
                    // After a short wait through IDelay, both FFImageLoading caches are
                    // invalidated, so the same file path, now holding the new capture, is decoded
                    // again rather than served from cache.
                    await _delay.WaitAsync(100);
                    ImageService.Instance.InvalidateMemoryCache();
                    await ImageService.Instance.InvalidateDiskCacheAsync();
                }
                StepPicture = ImageSource.FromFile(file.Path);
            }
            else
            {
                // No stored file means nothing is shown.
                StepPicture = null;
            }
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            try
            {
                // Only a fresh navigation loads the picture; returning to this page from another
                // keeps the current picture and image.
                if (parameters.NavigationMode == NavigationMode.New)
                {
                    picture = parameters.GetValue<Picture>("Picture");

                    var file = await _picturesModelService.GetPictureFile(picture.ScanId, picture.Rank);
                    if (file != null)
                    {
                        picturePath = file.Path;
                        StepPicture = ImageSource.FromFile(picturePath);
                    }
                    else
                    {
                        // A null path makes DeletePicture skip file deletion and remove only the
                        // record.
                        picturePath = null;
                    }
                }
            }
            catch (Exception e)
            {
                // A loading failure is written to the console, and the page stays without an
                // image.
                Console.WriteLine(e);
            }
        }

        private async Task GoBack()
        {
            await NavigationService.GoBackAsync();
        }
        
        private async Task DeletePicture()
        {
            // The file is removed only when one was found at navigation.
            if (!string.IsNullOrEmpty(picturePath))
            {
                _fileHelperService.DeleteFile(picturePath);
            }
            
            var deviceId = _deviceIdentifierService.GetDeviceId();
            var user = UiService.GetProperty<User>("UserProperty");

            // The record is deleted with the current user and device ids, and only after that does
            // the page go back.
            await _picturesModelService.DeletePictureAsync(picture, user.UserId, deviceId);
            await NavigationService.GoBackAsync();
        }
    }
}
