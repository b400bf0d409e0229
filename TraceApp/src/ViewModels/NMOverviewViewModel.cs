/*
 * Drives the overview step of a manual torque sequence by reading the inherited
 * TorqueMeasurements, TorqueLimits, ScanProperty and TorqueAssembly state. On navigation it builds
 * one equal donut slice per bolt, colored by its measured state, and rotates the donut so the
 * first slice is centered on 270 degrees. Redo wipes every measurement and sends the user back to
 * bolt entry. Save locks the measurements and appends a Measurement record to the Torque stored
 * for the scanned asset, creating that Torque if needed. It then clears the stored assembly info
 * and moves on to the step the flow model chooses.
 */
using System;
using System.Linq;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using TraceApp.Abstract;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.StatiClass;
using TraceApp.Utils;
using TraceApp.Factory;
using TraceApp.Business;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;

namespace TraceApp.ViewModels
{
    /// <summary>
    /// Adds the chart data, angles and the redo/save workflow to the inherited measurement context.
    /// </summary>
    public class NMOverviewViewModel : NMMainViewModel
    {
        #region Services

        /// <summary>
        /// These are kept for this class's own handlers; the torque and measurement services are
        /// also passed to the base constructor.
        /// </summary>
        protected readonly ILoginService _loginService;
        protected readonly IUserService _userService;
        protected readonly ITorqueService _torqueService;
        protected readonly IMeasurementService _measurementService;
        protected readonly IMessageService _messageService;

        #endregion Services

        #region Commands

        private Command _redoCommand;

        public Command RedoCommand
        {
            get => _redoCommand;
            private set
            {
                // Skipping an identical assignment avoids raising PropertyChanged when nothing
                // changed.
                if (Equals(_redoCommand, value))
                    return;
                _redoCommand = value;
                OnPropertyChanged(nameof(RedoCommand));
            }
        }

        private Command _saveCommand;

        public Command SaveCommand
        {
            get => _saveCommand;
            private set
            {
                if (Equals(_saveCommand, value))
                    return;
                _saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }

        #endregion Commands

        #region Properties

        /// <summary>
        /// Each slice is one BoltItem; GenerateGraph appends to this collection, so it must exist
        /// before that method runs.
        /// </summary>
        private ObservableCollection<BoltItem> _boltData;

        public ObservableCollection<BoltItem> BoltData
        {
            get => _boltData;
            set
            {
                if (Equals(BoltData, value))
                    return;
                _boltData = value;
                OnPropertyChanged(nameof(BoltData));
            }
        }

        private ChartColorModel _colorModel;

        public ChartColorModel ColorModel
        {
            get => _colorModel;
            set
            {
                if (Equals(_colorModel, value))
                    return;
                _colorModel = value;
                OnPropertyChanged(nameof(ColorModel));
            }
        }

        /// <summary>
        /// Index-aligned with BoltData: the color at position i paints the slice at position i,
        /// because both are filled in the same loop.
        /// </summary>
        private List<Color> _colors;

        public List<Color> Colors
        {
            get => _colors;
            set
            {
                if (Equals(Colors, value))
                    return;
                _colors = value;
                this.OnPropertyChanged(nameof(Colors));
            }
        }

        private string _currentUsername;

        public string CurrentUsername
        {
            get => _currentUsername;
            set
            {
                if (String.Equals(_currentUsername, value))
                    return;
                _currentUsername = value;
                OnPropertyChanged(nameof(CurrentUsername));
            }
        }

        private DateTime _currentDateTime;

        public DateTime CurrentDateTime
        {
            get => _currentDateTime;
            set
            {
                if (DateTime.Equals(_currentDateTime, value))
                    return;
                _currentDateTime = value;
                OnPropertyChanged(nameof(CurrentDateTime));
            }
        }



        /// <summary>
        /// Set only by SetDonutAngles; EndAngle is always StartAngle plus 360 so the donut forms a
        /// full circle.
        /// </summary>
        private float _startAngle;

        public float StartAngle
        {
            get => _startAngle;
            set
            {
                if (_startAngle == value)
                    return;
                _startAngle = value;
                OnPropertyChanged(nameof(StartAngle));
            }
        }

        private float _endAngle;

        public float EndAngle
        {
            get => _endAngle;
            set
            {
                if (_endAngle == value)
                    return;
                _endAngle = value;
                OnPropertyChanged(nameof(EndAngle));
            }
        }

        private List<TorqueMeasurement> _measurementsOrdered;

        public List<TorqueMeasurement> TorqueMeasurementsOrdered
        {
            get => _measurementsOrdered;
            set
            {
                if (Equals(TorqueMeasurementsOrdered, value))
                    return;
                _measurementsOrdered = value;
                OnPropertyChanged(nameof(TorqueMeasurementsOrdered));
            }
        }

        /// <summary>
        /// Consulted after a successful save to decide which page comes next.
        /// </summary>
        private IFlowModel _flowModel;

        #endregion Properties

        #region CTOR

        public NMOverviewViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
            IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService,
            IScanService scanService, IDecoderFactory decoderFactory, IPicturesService picturesModelService, IProductImageService productImageService,
            ITorqueService torqueService, IMeasurementService measurementService, IGenericDataService genericDataService, ILoginService loginService,
            IUserService userService, IFlowModel flowModel, IMessageService messageService)
            : base(
                uiService: uiService,
                navigationService: navigationService,
                loggerService: loggerService,
                weldingService: weldingService,
                productService: productService,
                commonService: commonService,
                settingService: settingService,
                scanService: scanService,
                decoderFactory: decoderFactory,
                picturesModelService: picturesModelService,
                productImageService: productImageService,
                torqueService: torqueService,
                measurementService: measurementService,
                genericDataService: genericDataService)
        {
            _flowModel = flowModel;
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _torqueService = torqueService ?? throw new ArgumentNullException(nameof(torqueService));
            _measurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            _messageService = messageService ?? throw new ArgumentNullException(nameof(messageService));

            // Created here so GenerateGraph can add slices without a null check.
            BoltData = new ObservableCollection<BoltItem>();

            // The handlers are async, so these commands return to the UI as soon as the first
            // await yields.
            RedoCommand = new Command(async () => { await RedoCommandHandler(); });
            SaveCommand = new Command(async () => { await SaveCommandHandler(); });
        }

        #endregion CTOR

        #region "Override"

        /// <summary>
        /// Clearing history means the back button cannot return to the earlier entry pages from
        /// here.
        /// </summary>
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            NavigationService.ClearHistory();
            // The graph and angles are computed only after the base call, from TorqueMeasurements
            // as it stands then.
            await base.OnNavigatingTo(parameters);
            GenerateGraph();
            SetDonutAngles();
            // Stamped once on arrival and later used as CreatedAt of the saved measurement, not
            // the moment Save is pressed.
            CurrentDateTime = DateTime.Now;
        }

        #endregion "Override"

        #region method

        public void GenerateGraph()
        {
            List<Color> colors = new List<Color>();
            foreach (var torqueMeasurement in TorqueMeasurements)
            {
                // Integer division gives each slice the same value, so the proportions stay equal
                // despite rounding: with 3 bolts each gets 33. With no measurements the loop body
                // never runs.
                BoltData.Add(new BoltItem(torqueMeasurement.Name, 100 / TorqueMeasurements.Count));
                // A bolt counts as measured if it is flagged torqued or holds any nonzero value;
                // otherwise it is painted dark_blue.
                if (torqueMeasurement.IsTorqued || torqueMeasurement.Value != 0)
                {
                    // The check is inclusive at both ends against the VALID_LEVEL limits: with min
                    // 90 and max 110, a value of 110 is green and 111 is dark_red.
                    if (torqueMeasurement.Value >= torqueMeasurement.TorqueRequiredInfo[TorqueMeasurement.LimitLevel.VALID_LEVEL].MinValue &&
                        torqueMeasurement.Value <= torqueMeasurement.TorqueRequiredInfo[TorqueMeasurement.LimitLevel.VALID_LEVEL].MaxValue)
                        colors.Add((Color)Application.Current.Resources["green"]);
                    else
                        colors.Add((Color)Application.Current.Resources["dark_red"]);
                }
                else
                {
                    colors.Add((Color)Application.Current.Resources["dark_blue"]);
                }
            }

            // Assigning a fresh list, rather than mutating the old one, makes the setter raise the
            // change for the chart.
            Colors = colors;
        }

        private void SetDonutAngles()
        {
            // Each slice spans 360/number degrees, so stepping back by half a slice (180/number)
            // from 270 centers the first slice there. With 8 bolts, sum is 22, StartAngle 248 and
            // EndAngle 608. A count of zero throws DivideByZeroException.
            var number = TorqueMeasurements.Count;
            var sum = 180 / number;
            StartAngle = 270 - sum;
            EndAngle = StartAngle + 360;
        }

        #endregion method

        #region Command Handler

        private async Task RedoCommandHandler()
        {
            // Nothing is changed unless the user confirms.
            bool response = await UiService.YesNoAlert(AppResources.caution, AppResources.NM_clear);
            if (response)
            {
                foreach (var torqueMeasurement in TorqueMeasurements)
                {
                    // All three flags are reset so the bolt page starts every bolt as unmeasured
                    // and editable.
                    torqueMeasurement.Value = 0;
                    torqueMeasurement.IsTorqued = false;
                    torqueMeasurement.IsLocked = false;
                }
                // Persisted before navigating, so the stored copy under "NMMeasurements" matches
                // the cleared values.
                await UiService.SavePropertyAsync("NMMeasurements", TorqueMeasurements);
                await NavigationService.NavigateAsync<NMBoltViewModel>();
            }
        }

        private async Task SaveCommandHandler()
        {
            // Login and user data are fetched before the prompt, so they are loaded even if the
            // user declines.
            SelectedLoginData loginData = await _loginService.GetSelectedLoginDataAsync();
            User user = await _userService.GetCurrentUserAsync();

            bool response = await UiService.YesNoAlert(AppResources.caution, AppResources.save_sequence);
            // This flag is set whatever the user answers.
            ProductFilter.PreventTorqueTextchanged = true;

            if (response)
            {
                foreach (var torqueMeasurement in TorqueMeasurements)
                {
                    // Every bolt is locked and marked torqued, including ones never measured;
                    // after GenerateGraph, those turn from blue to red or green.
                    torqueMeasurement.IsLocked = true; 
                    torqueMeasurement.IsTorqued = true;
                }

                await UiService.SavePropertyAsync("NMMeasurements", TorqueMeasurements);
                // The VALID_LEVEL limit supplies range and target only when a new Torque is
                // created below.
                TorqueLimit target = TorqueLimits[TorqueMeasurement.LimitLevel.VALID_LEVEL];
                // An existing Torque for the scanned asset is reused, so each save adds one more
                // Measurement to it rather than replacing it.
                Model.SQLTableModel.Torque torque = await _torqueService.GetTorqueAsync(ScanProperty.Id);

                if (torque is null)
                {
                    // Type falls back to "Other" when the product has no description, and Side is
                    // filled only for two-sided assemblies.
                    torque = new Model.SQLTableModel.Torque
                    {
                        Type = string.IsNullOrEmpty(ProductContext.Description) ? "Other" : ProductContext.Description,
                        LicenceId = loginData.LicenceId,
                        AssetId = ScanProperty.Id,
                        TorqueRange = target.Range,
                        TorqueTarget = target.Target,
                        Measurements = new List<Measurement>(),
                        Side = TorqueAssembly.TwoSided ? TorqueAssembly.Side : "",
                        FlangeArticleRef = TorqueAssembly.FlangeArticleRef,
                        FlangeAdaptorArticleRef = TorqueAssembly.AdaptorArticleRef,
                        GasketArticleRef = TorqueAssembly.GasketArticleRef,
                        GasketType = TorqueAssembly.GasketType,
                        GreasedBolt = TorqueAssembly.GreasedBolt,
                    };
                }

                // Applies to both reused and new records, replacing a null gasket type with the
                // "-" placeholder.
                if (torque.GasketType == null)
                    torque.GasketType = "-";

                // Missing tool details are stored as "-" rather than null or empty.
                torque.Measurements.Add(new Measurement
                {
                    UserId = user.UserId,
                    InstallerId = loginData.InstallerId,
                    LicenceId = loginData.LicenceId,
                    ToolType = "manual",
                    ToolPictureFilename = ToolPictureFilename == null ? "-" : ToolPictureFilename,
                    ToolBrand = string.IsNullOrEmpty(TorqueTool?.Brand) ? "-" : TorqueTool.Brand,
                    ToolModel = string.IsNullOrEmpty(TorqueTool?.Model) ? "-" : TorqueTool.Model,
                    ToolSerialNumber = string.IsNullOrEmpty(TorqueTool?.SerialNumber) ? "-" : TorqueTool.SerialNumber,
                    CreatedAt = CurrentDateTime,
                    MeasurementOrderedArray = TorqueMeasurements
                        .OrderBy(x => x.Name)
                        .Select(m => m.Value)
                        .ToList(),
                });

                // On failure the method logs and stops. The measurements stay locked and saved,
                // the assembly info is kept, and no navigation happens.
                bool saveTorqueResult = await _torqueService.SaveTorqueAsync(torque);
                if (!saveTorqueResult)
                {
                    LoggerService.TraceError("Erreur");
                    return;
                }

                // The assembly info is reset to a blank instance only after the torque record was
                // saved.
                await UiService.SavePropertyAsync("NMTorqueAssembly", new TorqueAssemblyInfo());

                // The toast is posted to the main thread because it is raised from an async
                // continuation.
                UiService.BeginInvokeOnMainThread(() => _messageService.ShortAlert(AppResources.torque_seq_saved));
                // Goes to the model type the flow model names when it allows a next step,
                // otherwise to WorkViewModel.
                await NavigationDecision
                    .BeginWith(NavigationService, () => _flowModel.CanNavigateToNextStep(),
                        _flowModel.GetNextNavigationModelType())
                    .Or<WorkViewModel>()
                    .Navigate();
            }
        }

        /// <summary>
        /// Opens the bolt entry page with the chosen index under "SelectedBolt"; the navigation
        /// task is not awaited, so this returns immediately.
        /// </summary>
        public void GoToBolt(int selected)
        {
            NavigationParameters parameters = new NavigationParameters();

            parameters.Add("SelectedBolt", selected);

            NavigationService.NavigateAsync<NMBoltViewModel>(parameters);
        }

        #endregion Command Handler
    }
}
