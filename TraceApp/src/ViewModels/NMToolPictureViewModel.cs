/*
 * Shows a photo of a tool tied to the current scan and lets the user take a new one. On arrival,
 * OnNavigatingTo reads an optional ToolPicture record from the navigation parameters and, if its
 * file is found by scan id and date, binds it to ToolPicture. TakePictureCommand captures a photo,
 * stamps the author, device and capture time on that same record (creating one if none was
 * passed), and then reloads the image after clearing the image caches. The picture field is the
 * state shared between navigation and capture, and GoBackCommand leaves the page.
 */
using System;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.Resx;
using Xamarin.Forms;
using TraceApp.Model.SQLTableModel;
using ZXing.Mobile;
using PCLStorage;
using FFImageLoading;
using FFImageLoading.Forms;

namespace TraceApp.ViewModels
{
    public class NMToolPictureViewModel : ViewModelBase
    {
        /// <summary>
        /// Looks up stored tool picture files, by file name right after a capture and by scan id
        /// and date when the page opens; the camera itself is driven through _pictureService.
        /// </summary>
        protected readonly IPicturesService _picturesModelService;
        protected readonly IPictureService _pictureService;
        protected readonly IQualityCheckService _qualityCheckService;
        protected readonly ITorqueService _torqueService;
        protected readonly IDelay _delay;
        protected readonly IDeviceIdentifierService _deviceIdentifierService;



        private Command _goBackCommand;
        public Command GoBackCommand
        {
            get
            {
                return this._goBackCommand;
            }
            private set
            {
                // Each setter returns early on an equal value, so bindings are only notified on a
                // real change.
                if (Object.Equals(this._goBackCommand, value))
                {
                    return;
                }
                this._goBackCommand = value;
                this.OnPropertyChanged("GoBackCommand");
            }
        }

        private Command _takePictureCommand;
        public Command TakePictureCommand
        {
            get
            {
                return this._takePictureCommand;
            }
            private set
            {
                if (Object.Equals(this._takePictureCommand, value))
                {
                    return;
                }
                this._takePictureCommand = value;
                this.OnPropertyChanged("TakePictureCommand");
            }
        }


        /// <summary>
        /// Null until OnNavigatingTo receives a record or TakePicture creates one; TakePicture
        /// edits this object in place rather than replacing it.
        /// </summary>
        private ToolPicture picture;
        private string picturePath;

        private ImageSource _toolPicture;
        public ImageSource ToolPicture
        {
            get
            {
                return this._toolPicture;
            }
            set
            {
                if (Object.Equals(this._toolPicture, value))
                {
                    return;
                }
                this._toolPicture = value;
                this.OnPropertyChanged("ToolPicture");
            }
        }

        public NMToolPictureViewModel(IPictureService pictureService,
                                IQualityCheckService qualityCheckService,
                                IPicturesService picturesService,
                                IUiService uiService,
                                INavigationService navigationService,
                                ILoggerService loggerService,
                                IWeldingService weldingService,
                                IProductService productService,
                                ICommonService commonService,
                                ITorqueService torqueService,
                                IDelay delay,
                                IDeviceIdentifierService deviceIdentifierService)
                                : base(uiService,
                                      navigationService,
                                      loggerService,
                                      weldingService,
                                      productService,
                                      commonService)
        {
            this._picturesModelService = picturesService ?? throw new ArgumentNullException("pictureService");
            this._pictureService = pictureService ?? throw new ArgumentNullException("_pictureService");
            this._qualityCheckService = qualityCheckService ?? throw new ArgumentNullException("qualityCheckService");
            this._torqueService = torqueService ?? throw new ArgumentNullException("torqueService");
            this._delay = delay ?? throw new ArgumentNullException("delay");
            this._deviceIdentifierService = deviceIdentifierService ?? throw new ArgumentNullException("deviceIdentifierService");

            // GoBack is awaited inside the lambda; TakePicture runs fire-and-forget because it
            // returns void.
            this.GoBackCommand = new Command(async () => await GoBack());
            this.TakePictureCommand = new Command(() => TakePicture());
        }

        private async void TakePicture()
        {
            // One timestamp feeds both the file name and picture.Date, which keeps the record's
            // date in step with the stored file. For scan Id 42 the name is "42_", then the
            // 15-character yyyyMMddTHHmmss stamp, then "_tool.jpg".
            DateTime datetime = DateTime.UtcNow;
            ScanProperty scanProperty = UiService.GetProperty<ScanProperty>("ScanProperty");
            string filename = $"{scanProperty.Id}_{datetime.ToString("yyyyMMddTHHmmss")}_tool.jpg";
            try
            {
                // When this returns false, the record and the shown image are left untouched.
                bool res = await this._pictureService.TakePicture("Pictures", filename, 70, 1920);
                if (res)
                {
                    User user = UiService.GetProperty<User>("UserProperty");
                    string deviceId = _deviceIdentifierService.GetDeviceId();

                    if (picture == null)
                    {
                        // Opened without a record (no photo yet): the photo gets its own record
                        // for this scan, as NMManualTorqueViewModel builds it.
                        picture = new ToolPicture
                        {
                            ScanId = scanProperty.Id,
                            Status = QualityCheckStatus.Pending,
                        };
                    }
                    // These fields are overwritten even on a record that came in through
                    // navigation. Sent is reset to false, so the record reads as not yet sent
                    // after every new photo.
                    picture.AuthorId = user.UserId;
                    picture.UserId = user.UserId;
                    picture.DeviceId = deviceId;
                    picture.Date = datetime;
                    picture.Sent = false;

                    // clear is true here so that cached images are dropped before the new file is
                    // shown.
                    await GetPictureFromStorage(filename, clear: true);
                }
            }
            catch (Exception ex)
            {
                // Any failure inside the try, from the camera or from the file lookup, is written
                // to the console and shown to the user as a camera error.
                System.Console.WriteLine(ex);
                await UiService.OkAlert("Error", AppResources.error_camera);
            }
        }

        private async Task GetPictureFromStorage(string filename, bool clear)
        {
            IFile file = await _picturesModelService.GetToolPictureFile(filename);
            if (file != null)
            {
                if (clear)
                {
                    // The short wait runs before both caches are invalidated; only after that is
                    // the new source assigned, so a cached image is not reused for the fresh
                    // capture.
                    await _delay.WaitAsync(100);
                    ImageService.Instance.InvalidateMemoryCache();
                    await ImageService.Instance.InvalidateDiskCacheAsync();
                }
                this.ToolPicture = ImageSource.FromFile(file.Path);
            }
            else
            {
                // A file that is not found blanks the image instead of leaving the previous one on
                // screen.
                this.ToolPicture = null;
            }
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            // Base navigation handling runs first, before this page reads its own parameter.
            await base.OnNavigatingTo(parameters);

            try
            {
                // This comes from the navigation parameters and stays null if none was passed;
                // TakePicture then makes a record for the photo it takes.
                picture = parameters.GetValue<ToolPicture>("Picture");
                if (picture != null)
                {
                    // The file is found from ScanId and Date, so Date must match the capture time
                    // used when the photo was saved.
                    IFile file = await this._picturesModelService.GetToolPictureFile(picture.ScanId, picture.Date);
                    if (file != null)
                    {
                        this.picturePath = file.Path;
                        this.ToolPicture = ImageSource.FromFile(this.picturePath);
                    }
                    else
                    {
                        // Only the path is reset here; ToolPicture keeps whatever it held before.
                        this.picturePath = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while loading are only logged; the page opens with no image and no
                // alert.
                LoggerService.TraceException(ex);
            }
        }

        private async Task GoBack()
        {
            // Leaves this page; no parameters are passed back to the previous page from here.
            await NavigationService.GoBackAsync(null, null, true, 1);
        }
    }
}
