/*
 * Displays the reference photo attached to one quality-check step. On navigation it reads the
 * "list" and "step" ids from the navigation parameters and loads every step of that list through
 * the quality-check service. It picks the step whose id matches, and if that step names a photo it
 * asks the pictures service for the reference file and binds it to RefPicture. When the step has
 * no photo name, or no file is found, RefPicture is left as it was, which is null on a new
 * instance. GoBackCommand pops the page.
 */
using System;
using System.Linq;
using PCLStorage;
using Xamarin.Forms;
using TraceApp.Resx;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model.SQLTableModel;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;

namespace TraceApp.ViewModels
{
    public class PictureRefViewModel : TraceApp.Abstract.ViewModelBase
    {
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

        private ImageSource _refPicture;
        private ImageSource refPicture;
        /// <summary>
        /// Set only in OnNavigatingTo; the equality check skips change notification when the same
        /// source is assigned again.
        /// </summary>
        public ImageSource RefPicture
        {
            get
            {
                return refPicture;
            }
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

        public PictureRefViewModel(IPictureService pictureService, IPicturesService picturesService,
            IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
            IWeldingService weldingService, IProductService productService, ICommonService commonService, IDelay delay,
            IQualityCheckService qualityCheckService) : base(uiService,
            navigationService, loggerService, weldingService, productService,commonService)
        {
            // Each required dependency throws ArgumentNullException when null, so a misconfigured
            // container fails at construction.
            _picturesModelService = picturesService ?? throw new ArgumentNullException(nameof(pictureService));
            _pictureService = pictureService ?? throw new ArgumentNullException(nameof(_pictureService));
            _qualityCheckService = qualityCheckService ?? throw new ArgumentNullException(nameof(qualityCheckService));
            _delay = delay ?? throw new ArgumentNullException(nameof(delay));

            // The async lambda is wrapped as the command's Action, so GoBack runs without the
            // caller awaiting it.
            GoBackCommand = new Command(async () => await GoBack());
        }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            // GetValue<int> is given a default of 0 when "step" is absent, so the lookup then asks
            // for step 0. Step ids repeat from list to list, so the step is looked up in its list.
            var stepId = parameters.GetValue<int>("step");
            // A QcList carrying only the Id serves as the lookup key; a missing "list" parameter
            // gives 0 here in the same way as "step".
            var steps = await _qualityCheckService.GetAllQcStepsByListAsync(new QcList { Id = parameters.GetValue<int>("list") });
            // The id is matched only among the steps of the requested list, so the same step id in
            // another list is never picked.
            var step = steps.FirstOrDefault(x => x.Id == stepId);
            // Only steps with a photo name have a reference picture to load.
            if (step.PhotoName != null)
            {
                var file = await _picturesModelService.GetPictureRefFile(step.PhotoName);
                // A null file leaves RefPicture unchanged, so the page shows whatever was bound
                // before.
                if (file != null)
                {
                    RefPicture = ImageSource.FromFile(file.Path);
                }
            }
        }
        
        private async Task GoBack()
        {
            await NavigationService.GoBackAsync();
        }
    }
}
