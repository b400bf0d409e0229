/*
 * Shows a torque tool's brand, model, serial number and picture on a screen that only offers a way
 * back. OnNavigatingTo lets the base class run first, then copies the fields from TorqueTool and
 * loads the image named by ToolPictureFilename; both of these come from the base class. Loading
 * the image clears ToolPicture, waits through IDelay and flushes FFImageLoading's memory and disk
 * caches before pointing at the file, so the image is read from the file again rather than served
 * from cache. BackCommand only navigates back.
 */
using LanriVex;
using FFImageLoading;
using PCLStorage;
using System;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    public class NMInfoViewModel : NMMainViewModel
    {
        #region -------------- Fieds --------------------


        /// <summary>
        /// Receives the second IPicturesService constructor argument (picturesService);
        /// picturesModelService goes to the base class instead.
        /// </summary>
        protected readonly IPicturesService _picturesService;
        /// <summary>
        /// Used only by GetPictureFromStorage, before the image caches are flushed.
        /// </summary>
        protected readonly IDelay _delay;

        #endregion

        #region -------------- Properties ---------------

        ImageSource _toolPicture;
        public ImageSource ToolPicture
        {
            get { return _toolPicture; }
            set
            {
                // Object.Equals is true for the same instance or two nulls, so reassigning the
                // current source raises no PropertyChanged.
                if (Object.Equals(_toolPicture, value))
                    return;

                _toolPicture = value;
                OnPropertyChanged();
            }
        }

        Command _backCommand;
        public Command BackCommand
        {
            get => _backCommand;
            private set
            {
                if (Object.Equals(_backCommand, value))
                    return;

                _backCommand = value;
                OnPropertyChanged();
            }
        }

        string _brand;
        public string Brand
        {
            get => _brand;
            set
            {
                // String.Equals(string, string) is ordinal and case-sensitive, and two nulls count
                // as equal.
                if (String.Equals(_brand, value))
                    return;

                _brand = value;
                OnPropertyChanged();
            }
        }

        string _model;
        public string Model
        {
            get => _model;
            set
            {
                if (String.Equals(_model, value))
                    return;

                _model = value;
                OnPropertyChanged();
            }
        }

        string _serialnumber;
        public string SerialNumber
        {
            get => _serialnumber;
            set
            {
                if (String.Equals(_serialnumber, value, StringComparison.Ordinal))
                    return;

                _serialnumber = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region -------------- Constructor --------------


        public NMInfoViewModel(IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            ISettingService settingService,
            IScanService scanService,
            IDecoderFactory decoderFactory,
            IPicturesService picturesModelService,
            IPictureService pictureService,
            IPicturesService picturesService,
            IProductImageService productImageService,
            ITorqueService torqueService,
            IMeasurementService measurementService,
            IGenericDataService genericDataService,
            IDelay delay,
            IUploadService uploadService)
            : base(uiService, navigationService, loggerService, weldingService,
                productService, commonService, settingService, scanService, decoderFactory,
                picturesModelService, productImageService, torqueService, measurementService, genericDataService)
        {

            _picturesService = picturesService ?? throw new ArgumentNullException(nameof(picturesService));
            _delay = delay ?? throw new ArgumentNullException(nameof(delay));
            // Built once here; the private setter keeps outside code from replacing it.
            BackCommand = new Command(async () => await BackCommandHandler());
        }
        #endregion

        #region -------------- Public Methods -----------

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            // The base handling completes before TorqueTool and ToolPictureFilename are read.
            await base.OnNavigatingTo(parameters);
            // With no tool, Brand, SerialNumber and Model keep whatever values they already had.
            if (TorqueTool != null)
            {
                Brand = TorqueTool.Brand;
                SerialNumber = TorqueTool.SerialNumber;
                Model = TorqueTool.Model;
            }

            // A null filename leaves ToolPicture unchanged; an empty string still goes to the
            // lookup.
            if (ToolPictureFilename != null)
            {
                await GetPictureFromStorage(ToolPictureFilename, true);
            }
        }
        #endregion

        #region -------------- Private Methods ----------

        async Task BackCommandHandler()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Looks the file up through the pictures service; if it is found, ToolPicture is set to
        /// null, then with clear the method waits and flushes both caches, then points ToolPicture
        /// at the file path, and a missing file leaves ToolPicture null.
        /// </summary>
        async Task GetPictureFromStorage(string filename, bool clear)
        {
            IFile file = await _picturesService.GetToolPictureFile(filename);

            if (file != null)
            {
                // Null first so the view drops the current image before the caches are flushed and
                // the new source is set.
                ToolPicture = null;
                if (clear)
                {
                    await _delay.WaitAsync(100);
                    ImageService.Instance.InvalidateMemoryCache();
                    await ImageService.Instance.InvalidateDiskCacheAsync();
                }
                ToolPicture = ImageSource.FromFile(file.Path);
            }
            else
            {
                ToolPicture = null;
            }
        }

        #endregion
    }
}
