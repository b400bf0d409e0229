/*
 * Loads the torque record for the scanned item, sorts its measurement sessions by creation time
 * and shows one session at a time as a donut chart of bolt results, with the tool and operator
 * beside it. OnNavigatingTo fetches the record, builds the assembly info and limits, loads the
 * users and then calls SwitchMeasurement. Next and Previous reuse that same method after moving
 * _currentIndex. SwitchMeasurement replaces TorqueMeasurements, BoltData, the colours and the
 * angles in one pass, so all four describe the same session. The command handlers save shared
 * properties through UiService before navigating, and the target screens read their input from
 * those properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Syncfusion.SfChart.XForms;
using TraceApp.Abstract;
using TraceApp.Model;
using TraceApp.Utils;
using TraceApp.Factory;
using TraceApp.Model.SQLTableModel;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Services.Interfaces;

namespace TraceApp.ViewModels
{
    /// <summary>
    /// View model for browsing past tightening sessions of the scanned item, one session at a time,
    /// with its tool, operator and bolt results.
    /// </summary>
    public class NMHistoryViewModel : NMMainViewModel
    {
        //--------------------------------------------------
        // Properties
        //--------------------------------------------------

        protected readonly ITorqueService _torqueService;
        protected readonly IMeasurementService _measurementService;
        /// <summary>
        /// Used only in OnNavigatingTo, to load the operator list that SwitchMeasurement searches
        /// by UserId.
        /// </summary>
        protected readonly IUserService _userService;

        /// <summary>
        /// The record fetched for ScanProperty.Id. It supplies the assembly fields, the torque
        /// target for the limits and the session count used for TorqueNavigation.Next.
        /// </summary>
        private Torque _torqueHistory;
        /// <summary>
        /// The record's sessions sorted by CreatedAt. _currentIndex is a position in this list, not
        /// in the unsorted _torqueHistory.Measurements.
        /// </summary>
        private List<Measurement> MeasurementHistory;
        /// <summary>
        /// Stays null until the first load, so arithmetic on it also yields null and the Next and
        /// Previous checks fail until then.
        /// </summary>
        private int? _currentIndex;
        /// <summary>
        /// Rebuilt on every new navigation from the user service.
        /// </summary>
        private List<User> Users;

        //--------------------------------------------------
        // UI Components
        //--------------------------------------------------

        public class Navigation : TraceApp.Model.BindableBase
        {
            /// <summary>
            /// Both values are counts, not indexes. At index 0 of 3 sessions, Previous is 0 and
            /// Next is 2, so zero on either side means that end of the list is reached.
            /// </summary>
            int _next, _previous;

            public int Next
            {
                get { return _next; }
                set
                {
                    // Skipping equal values keeps PropertyChanged from firing when
                    // SwitchMeasurement writes the same count again.
                    if (_next == value)
                        return;

                    _next = value;
                    OnPropertyChanged(nameof(Next));
                }
            }

            public int Previous
            {
                get { return _previous; }
                set
                {
                    if (_previous == value)
                        return;

                    _previous = value;
                    OnPropertyChanged(nameof(Previous));
                }
            }
        }

        //--------------------------------------------------
        // Commands
        //--------------------------------------------------

        private Command infoCommand;
        public Command InfoCommand
        {
            get { return infoCommand; }
            private set
            {
                if (Equals(infoCommand, value))
                    return;

                infoCommand = value;
                OnPropertyChanged(nameof(InfoCommand));
            }
        }

        private Command viewCommand;
        public Command ViewCommand
        {
            get { return viewCommand; }
            private set
            {
                if (Equals(viewCommand, value))
                    return;

                viewCommand = value;
                OnPropertyChanged(nameof(ViewCommand));
            }
        }

        private Command newCommand;
        /// <summary>
        /// Starts a new manual torque session for the same assembly.
        /// </summary>
        public Command NewCommand
        {
            get { return newCommand; }
            private set
            {
                if (Equals(newCommand, value))
                    return;

                newCommand = value;
                OnPropertyChanged(nameof(NewCommand));
            }
        }

        private Command nextCommand;
        public Command NextCommand
        {
            get { return nextCommand; }
            private set
            {
                if (Equals(nextCommand, value))
                    return;

                nextCommand = value;
                OnPropertyChanged(nameof(NextCommand));
            }
        }

        private Command previousCommand;
        public Command PreviousCommand
        {
            get { return previousCommand; }
            private set
            {
                if (Equals(previousCommand, value))
                    return;

                previousCommand = value;
                OnPropertyChanged(nameof(PreviousCommand));
            }
        }

        //--------------------------------------------------
        // Bindable Properties
        //--------------------------------------------------

        private ObservableCollection<BoltItem> _boltData;
        /// <summary>
        /// One entry per bolt of the shown session. It is cleared and refilled on each switch, and
        /// BoltData[i] lines up with Colors[i].
        /// </summary>
        public ObservableCollection<BoltItem> BoltData
        {
            get { return _boltData; }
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
            get { return _colorModel; }
            set
            {
                if (Equals(_colorModel, value))
                    return;

                _colorModel = value;
                OnPropertyChanged(nameof(ColorModel));
            }
        }

        private List<Color> colors;
        /// <summary>
        /// GenerateGraph assigns a new list each time. Equals compares list references, so every
        /// call raises the change and the chart picks up the new colours.
        /// </summary>
        public List<Color> Colors
        {
            get { return colors; }
            set
            {
                if (Equals(Colors, value))
                    return;

                colors = value;
                OnPropertyChanged(nameof(Colors));
            }
        }

        private Measurement currentMeasurement;
        /// <summary>
        /// The session at _currentIndex in MeasurementHistory. Its tool fields and UserId feed the
        /// tool info and CurrentUsername.
        /// </summary>
        public Measurement CurrentMeasurement
        {
            get { return currentMeasurement; }
            set
            {
                if (Equals(currentMeasurement, value))
                    return;

                currentMeasurement = value;
                OnPropertyChanged(nameof(CurrentMeasurement));
            }
        }

        private string currentUsername;
        /// <summary>
        /// string.Equals on two strings is an ordinal comparison, and two nulls count as equal, so
        /// an unknown operator seen twice raises no change.
        /// </summary>
        public string CurrentUsername
        {
            get { return currentUsername; }
            set
            {
                if (string.Equals(currentUsername, value))
                    return;

                currentUsername = value;
                OnPropertyChanged(nameof(CurrentUsername));
            }
        }

        private Navigation torqueNavigation;
        /// <summary>
        /// Created once in the constructor. SwitchMeasurement changes its Next and Previous instead
        /// of replacing it, so bindings follow the inner properties' own change events.
        /// </summary>
        public Navigation TorqueNavigation
        {
            get { return torqueNavigation; }
            set
            {
                if (Equals(torqueNavigation, value))
                    return;

                torqueNavigation = value;
                OnPropertyChanged(nameof(TorqueNavigation));
            }
        }

        //--------------------------------------------------
        // Donut Graph
        //--------------------------------------------------

        private float _startAngle;
        /// <summary>
        /// Together with EndAngle, this spans exactly 360 degrees, so the donut makes one full turn
        /// starting from this rotation.
        /// </summary>
        public float StartAngle
        {
            get { return _startAngle; }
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
            get { return _endAngle; }
            set
            {
                if (_endAngle == value)
                    return;

                _endAngle = value;
                OnPropertyChanged(nameof(EndAngle));
            }
        }

        //--------------------------------------------------
        // Constructor
        //--------------------------------------------------

        public NMHistoryViewModel(
            IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            ISettingService settingService,
            IScanService scanService,
            IDecoderFactory decoderFactory,
            IPicturesService picturesModelService,
            IProductImageService productImageService,
            ITorqueService torqueService,
            IMeasurementService measurementService,
            IGenericDataService genericDataService,
            IUserService userService
            ) :
            base(uiService, navigationService, loggerService,
                weldingService, productService, commonService, settingService,
                scanService, decoderFactory, picturesModelService,
                productImageService, torqueService, measurementService,
                genericDataService)
        {
            // Only the torque service is null-checked here. The other two services are assigned as
            // they come.
            _torqueService = torqueService ?? throw new ArgumentNullException(nameof(torqueService));
            _measurementService = measurementService;
            _userService = userService;

            // The instance lives for the whole view model, so bindings to its properties keep
            // working across switches.
            TorqueNavigation = new Navigation();

            BoltData = new ObservableCollection<BoltItem>();

            // The explicit null makes the first OnNavigatingTo choose the newest session.
            _currentIndex = null;

            // Command takes a plain action, so each async lambda is started and not awaited by the
            // command. A second tap can start a handler again before the first one finishes.
            InfoCommand = new Command(async () => { await InfoCommandHandler(); });
            ViewCommand = new Command(async () => { await ViewCommandHandler(); });
            NewCommand = new Command(async () => { await NewCommandHandler(); });
            NextCommand = new Command(async () => { await NextCommandHandler(); });
            PreviousCommand = new Command(async () => { await PreviousCommandHandler(); });
        }

        //--------------------------------------------------
        // Init
        //--------------------------------------------------

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            // The base call runs first. The code below reads ScanProperty and sets TorqueAssembly,
            // TorqueLimits and TorqueMeasurements, which are inherited members.
            await base.OnNavigatingTo(parameters);

            // Unlike NMBoltViewModel, parameters is not null-checked here.
            if (parameters.NavigationMode == NavigationMode.New)
            {
                { // Fetch measurement history
                    _torqueHistory = await _torqueService.GetTorqueAsync(ScanProperty.Id);
                    // The sessions are sorted oldest first, so the last index is the newest
                    // session.
                    MeasurementHistory = _torqueHistory.Measurements.OrderBy(m => m.CreatedAt).ToList();
                }

                { // Generate TorqueAssembly
                    // Built only from the stored record, so the assembly shown matches the history
                    // and not any current edit. TwoSided is false when Side is null or empty and
                    // true for any other text.
                    TorqueAssembly = new TorqueAssemblyInfo
                    {
                        FlangeArticleRef = _torqueHistory.FlangeArticleRef,
                        AdaptorArticleRef = _torqueHistory.FlangeAdaptorArticleRef,
                        GasketArticleRef = _torqueHistory.GasketArticleRef,
                        GasketType = _torqueHistory.GasketType,
                        Side = _torqueHistory.Side,
                        TwoSided = !string.IsNullOrEmpty(_torqueHistory.Side),

                        GreasedBolt = _torqueHistory.GreasedBolt
                    };
                }

                { // Generate TorqueLimits
                    // Fetched once per load from the record's TorqueTarget. Every session's
                    // measurements are then judged against these same limits.
                    TorqueLimits = _measurementService.FetchTorqueLimits(_torqueHistory.TorqueTarget);
                }

                // _currentIndex is null only on first entry, so the screen starts on the newest
                // session. Later visits keep the index already chosen.
                if (_currentIndex == null)
                    _currentIndex = MeasurementHistory.Count() - 1;

                // Get users
                var resultUsers = await (_userService.GetUserListAsync());
                // A copy of the returned sequence, so later lookups enumerate a fixed list.
                Users = new List<User>(resultUsers);

                // Users must be loaded before the switch, because SwitchMeasurement looks up the
                // operator name in this list.
                SwitchMeasurement(_currentIndex);
            }
        }

        /// <summary>
        /// Shows the session at currentIndex. A null index returns before anything is cleared, so
        /// the previous display stays as it was.
        /// </summary>
        private void SwitchMeasurement(int? currentIndex)
        {
            if (!currentIndex.HasValue)
                return;

            // Clearing first stops slices from the old session from building up with the new ones.
            BoltData.Clear();

            { // current measurement
                // Indexes the sorted MeasurementHistory, the same list the bounds checks in
                // Next/Previous use.
                CurrentMeasurement = MeasurementHistory[currentIndex.Value];
                // An unknown UserId leaves CurrentUsername null instead of throwing.
                CurrentUsername = Users.FirstOrDefault(u => u.UserId == CurrentMeasurement?.UserId)?.Name;

            }

            { // Navigator
                // Previous equals the index, because the list is sorted oldest first. Index 2 has
                // two older sessions before it.
                TorqueNavigation.Previous = currentIndex.Value;
                // With 5 sessions at index 1, Previous = 1 and Next = 5 - 1 - 1 = 3.
                TorqueNavigation.Next = _torqueHistory.Measurements.Count - currentIndex.Value - 1;
            }

            { // Tool Info
                // A new tool object is made for each switch and filled from the session's tool
                // fields.
                TorqueTool = new NMTool();
                TorqueTool.Brand = CurrentMeasurement.ToolBrand;
                TorqueTool.SerialNumber = CurrentMeasurement.ToolSerialNumber;
                TorqueTool.Model = CurrentMeasurement.ToolModel;
                // InfoCommandHandler saves this filename for the info screen.
                ToolPictureFilename = CurrentMeasurement.ToolPictureFilename;
            }

            // Receives the bolt count as a string, the ordered values and the shared limits. The
            // result replaces TorqueMeasurements, which the loop, GenerateGraph and SetDonutAngles
            // all read next.
            TorqueMeasurements = _measurementService.FetchMeasurements(CurrentMeasurement.MeasurementOrderedArray.Count.ToString(), CurrentMeasurement.MeasurementOrderedArray, TorqueLimits);

            var bolts = TorqueMeasurements;
            foreach (TorqueMeasurement value in bolts)
            {
                // Past results are read-only: every bolt is locked and torqued, so every slice
                // shows green or red and never the pending colour.
                value.IsLocked = true;
                value.IsTorqued = true;
                // Each slice gets the same integer weight, e.g. 100 / 6 = 16.
                BoltData.Add(new BoltItem(value.Name, 100 / bolts.Count));
            }

            // Neither call depends on the other; both only need TorqueMeasurements to be set
            // above.
            GenerateGraph();
            SetDonutAngles();
        }

        /// <summary>
        /// Gives one colour per bolt in list order. Unlike the bolt screen, no bolt is selected
        /// here, so there is no GraphIndex or SelectedColor.
        /// </summary>
        public void GenerateGraph()
        {
            var bolts = TorqueMeasurements;
            var colors = new List<Color>();

            foreach (var value in bolts)
            {
                // After SwitchMeasurement every bolt is torqued, so that path always enters this
                // branch. The dark blue case is reached only when the method is called on
                // untorqued bolts that still read zero.
                if (value.IsTorqued || value.Value != 0)
                {
                    // Both limits are inclusive, matching getBoltColor in NMBoltViewModel.
                    if (value.Value >= value.TorqueRequiredInfo[TorqueMeasurement.LimitLevel.VALID_LEVEL].MinValue && value.Value <= value.TorqueRequiredInfo[TorqueMeasurement.LimitLevel.VALID_LEVEL].MaxValue)
                    {
                        // With limits 40 to 50, a value of 50 is green and 50.1 falls to dark red.
                        colors.Add((Color)Application.Current.Resources["green"]);
                    }
                    else
                    {
                        colors.Add((Color)Application.Current.Resources["dark_red"]);
                    }
                }
                else
                {
                    colors.Add((Color)Application.Current.Resources["dark_blue"]);
                }
            }

            Colors = colors;
        }

        private void SetDonutAngles()
        {
            // Same rotation as the bolt screen: the first slice is centred at 270 degrees, and the
            // integer division truncates, e.g. 180 / 7 = 25.
            var count = TorqueMeasurements.Count;
            // Both operands are int, so the division truncates before the float conversion. A
            // session with zero bolts throws DivideByZeroException here.
            float half_angle = 180 / count;
            StartAngle = (float)270 - half_angle;
            EndAngle = StartAngle + (float)360;
        }

        //--------------------------------------------------

        //--------------------------------------------------
        // Command Handlers
        //--------------------------------------------------

        private async Task InfoCommandHandler()
        {
            // The info screen reads the tool and its picture from these saved properties.
            await UiService.SavePropertyAsync("NMTool", TorqueTool);
            // The filename is saved separately from the tool object, and the info screen reads
            // both.
            await UiService.SavePropertyAsync("NMToolPicture", ToolPictureFilename);
            await NavigationService.NavigateAsync<NMInfoViewModel>();
        }

        private async Task ViewCommandHandler()
        {
            // NMBoltViewModel reads these saved properties. FromHistory makes it lock the bolts
            // and go back without saving.
            await UiService.SavePropertyAsync("NMMeasurements", TorqueMeasurements);
            await UiService.SavePropertyAsync("NMTorqueAssembly", TorqueAssembly);
            // The limits are saved under the key "TorqueTarget", not under a name of their own.
            await UiService.SavePropertyAsync("TorqueTarget", TorqueLimits);
            await NavigationService.NavigateAsync<NMBoltViewModel>(new NavigationParameters()
            {
                { "FromHistory", true }
            });
        }

        private async Task NewCommandHandler()
        {
            // Only the assembly is passed on. The new session starts without the history's tool or
            // measurements.
            await UiService.SavePropertyAsync("NMTorqueAssembly", TorqueAssembly);
            await NavigationService.NavigateAsync<NMManualTorqueViewModel>();
        }

        private async Task NextCommandHandler()
        {
            // _currentIndex is only null before the first load. A null comparison is false, so
            // both handlers do nothing until then.
            if (_currentIndex + 1 < MeasurementHistory.Count())
            {
                // The index is moved before the switch, because SwitchMeasurement reads the value
                // it is given.
                _currentIndex++;
                SwitchMeasurement(_currentIndex);
            }
        }

        private async Task PreviousCommandHandler()
        {
            // At index 0 the check is -1 >= 0, which is false, so the oldest session stays shown.
            if (_currentIndex - 1 >= 0)
            {
                _currentIndex--;
                SwitchMeasurement(_currentIndex);
            }
        }
        //--------------------------------------------------
    }
}
