/*
 * Shows the notification picture for the item that was last scanned, on a page that only displays
 * it and can go back. On navigation it reads the scan id from the "ScanProperty" held by the UI
 * service and asks the pictures service for the matching notification file. It binds that file, or
 * an embedded placeholder SVG when there is none, to RefPicture. GoBackCommand pops the page.
 */
using System;
using PCLStorage;
using Xamarin.Forms;
using TraceApp.Resx;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using FFImageLoading.Forms;

namespace TraceApp.ViewModels
{
    public class PictureNotificationViewModel : TraceApp.Abstract.ViewModelBase
    {
        protected readonly IPicturesService _picturesModelService;
        protected readonly IPictureService _pictureService;
        protected readonly IDelay _delay;


        #region Properties
        private Command goBackCommand;
        /// <summary>
        /// Assigned once in the constructor; the equality check keeps a reassignment of the same
        /// command from raising PropertyChanged.
        /// </summary>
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

        private ImageSource refPicture;

        /// <summary>
        /// Bound by the view and set in OnNavigatingTo; setting the same source again raises no
        /// change notification.
        /// </summary>
        public ImageSource RefPicture
        {
            get { return refPicture; }
            set
            {
                if (Equals(refPicture, value))
                {
                    return;
                }
                refPicture = value;
                OnPropertyChanged("RefPicture");
            }
        }

        #endregion

        public PictureNotificationViewModel(IPictureService pictureService, IPicturesService picturesService,
            IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
            IWeldingService weldingService, IProductService productService, ICSVReader csvReader, ICommonService commonService, IDelay delay) : base(uiService,
            navigationService, loggerService, weldingService, productService, commonService)
        {
            // Every dependency is required, and a null argument throws ArgumentNullException while
            // the view model is being built.
            _picturesModelService = picturesService ?? throw new ArgumentNullException(nameof(pictureService));
            _pictureService = pictureService ?? throw new ArgumentNullException(nameof(_pictureService));
            _delay = delay ?? throw new ArgumentNullException(nameof(delay));

            // The async lambda becomes the command's Action, so GoBack runs without the caller
            // awaiting it.
            GoBackCommand = new Command(async () => await GoBack());
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            // The base class handling completes before the picture is resolved.
            await base.OnNavigatingTo(parameters);
            var barcode = UiService.GetProperty<ScanProperty>("ScanProperty").Id;

            var file = await _picturesModelService.GetNotificationPictureFile(barcode);
            // A null file means no notification picture exists for this barcode, so the
            // placeholder is shown instead of an empty image.
            if (file != null)
            {
                RefPicture = ImageSource.FromFile(file.Path);
            }
            else
            {
                // The SVG is looked up by its manifest resource name in the assembly that contains
                // App.
                RefPicture = new EmbeddedResourceImageSource("TraceApp.Assets.VectorImages.no_photography.svg",
                    typeof(App).Assembly);
            }
        }
        
        private async Task GoBack()
        {
            await NavigationService.GoBackAsync();
        }
    }
}
