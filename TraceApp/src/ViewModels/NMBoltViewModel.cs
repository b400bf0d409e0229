/*
 * A view model steps through the torque measurements of a set of bolts, one bolt at a time, and
 * drives a donut graph with one segment per bolt. On a new navigation, OnNavigatingTo picks the
 * starting bolt, fills BoltData with equal shares, sets the donut angles and colours the segments
 * through GenerateGraph. The Next, Back and Redo commands then change the current measurement's
 * flags and call GoToBolt or navigate away. GoToBolt saves the list under the "NMMeasurements" key
 * and recolours the graph. SelectedBolt, CurrentMeasurement and GraphIndex must stay in step with
 * the inherited TorqueMeasurements list.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using TraceApp.Abstract;
using TraceApp.Model;
using TraceApp.DAL;
using TraceApp.Business;
using TraceApp.Utils;
using TraceApp.Services.Interfaces;
using TraceApp.Extensions;
using TraceApp.Factory;

namespace TraceApp.ViewModels
{
    /// <summary>
    /// TorqueMeasurements comes from the base view model. Every method here reads that shared list
    /// and never replaces it.
    /// </summary>
    public class NMBoltViewModel : NMMainViewModel
    {
        //--------------------------------------------------
        // Commands
        //--------------------------------------------------

        private Command backCommand;
        /// <summary>
        /// Each command setter is private and skips the change notification when the same instance
        /// is assigned again.
        /// </summary>
        public Command BackCommand
        {
            get { return backCommand; }
            private set
            {
                if (Equals(backCommand, value))
                    return;

                backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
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

        private Command redoCommand;
        public Command RedoCommand
        {
            get { return redoCommand; }
            private set
            {
                if (Equals(redoCommand, value))
                    return;

                redoCommand = value;
                OnPropertyChanged(nameof(RedoCommand));
            }
        }

        //--------------------------------------------------
        // Bindable properties
        //--------------------------------------------------

        private ObservableCollection<BoltItem> _boltData;
        /// <summary>
        /// BoltData is created once in the constructor. OnNavigatingTo clears and refills it, so a
        /// view bound to it keeps the same collection instance.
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

        private List<Color> colors;
        /// <summary>
        /// GenerateGraph replaces Colors with a new list each time, so the Equals guard does not
        /// suppress the notification.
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

        private Color selectedColor;
        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                if (selectedColor == value)
                    return;

                selectedColor = value;
                OnPropertyChanged(nameof(SelectedColor));
            }
        }

        /// <summary>
        /// SelectedBolt holds the measurement's Name, not a list position. It is a field because
        /// OnNavigatingTo passes it as an out argument, which a property cannot be, so changes to
        /// it raise no notification.
        /// </summary>
        public int SelectedBolt;

        private bool isFromHistory;
        public bool IsFromHistory
        {
            get { return isFromHistory; }
            set
            {
                if (isFromHistory == value)
                    return;

                isFromHistory = value;
                OnPropertyChanged(nameof(IsFromHistory));
            }
        }

        private int graphIndex;
        /// <summary>
        /// GraphIndex is the position of the selected bolt in TorqueMeasurements.
        /// UpdateSelectedBoltColor relies on it rather than on the bolt's Name.
        /// </summary>
        public int GraphIndex
        {
            get { return graphIndex; }
            set
            {
                if (graphIndex == value)
                    return;

                graphIndex = value;
                OnPropertyChanged(nameof(GraphIndex));
            }
        }

        //--------------------------------------------------
        // Donut Graph
        //--------------------------------------------------

        private float _startAngle;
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

        //--------------------------------------------------
        // Properties
        //--------------------------------------------------

        TorqueMeasurement currentMeasurement;
        /// <summary>
        /// CurrentMeasurement is the measurement that the Next and Redo commands change. List.Find
        /// leaves it null when no measurement has the requested Name.
        /// </summary>
        public TorqueMeasurement CurrentMeasurement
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

        //--------------------------------------------------
        // Constructor
        //--------------------------------------------------

        public NMBoltViewModel(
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
            IGenericDataService genericDataService
            ) : base(uiService, navigationService, loggerService,
                weldingService, productService, commonService, settingService,
                scanService, decoderFactory, picturesModelService,
                productImageService, torqueService, measurementService,
                genericDataService)
        {
            BoltData = new ObservableCollection<BoltItem>();

            BackCommand = new Command(async () => { await BackCommandHandler(); });
            NextCommand = new Command(async () => { await NextCommandHandler(); });
            RedoCommand = new Command(async () => { await RedoCommandHandler(); });
        }

        //--------------------------------------------------
        // Init
        //--------------------------------------------------

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            // Setup runs only on a new navigation, so returning to this page keeps the current
            // bolt and graph state.
            if (parameters?.NavigationMode == NavigationMode.New)
            {
                if (parameters.TryGetValueAs("FromHistory", out bool result))
                    IsFromHistory = result;

                // SelectedBolt is filled straight from the parameter when present; otherwise bolt 1
                // is both the selected bolt and the current measurement.
                if (parameters.TryGetValueAs("SelectedBolt", out SelectedBolt))
                    CurrentMeasurement = TorqueMeasurements.Find(x => x.Name == SelectedBolt);
                else
                    CurrentMeasurement = TorqueMeasurements.Find(x => x.Name == (SelectedBolt = 1));

                BoltData.Clear();

                var bolts = TorqueMeasurements;
                foreach (TorqueMeasurement value in bolts)
                {
                    if (IsFromHistory)
                    {
                        // In history mode, every bolt is locked and marked torqued, so Redo and
                        // Next leave the values alone and GenerateGraph shows each bolt's range
                        // colour.
                        value.IsLocked = true;
                        value.IsTorqued = true;
                    }
                    // The share uses integer division. With 3 bolts, each segment gets 33 and the
                    // total is 99, not 100.
                    BoltData.Add(new BoltItem(value.Name, 100 / bolts.Count));
                }

                SetDonutAngles();
                GenerateGraph();
            }
        }

        //--------------------------------------------------

        //--------------------------------------------------
        // Business Logic
        //--------------------------------------------------

        public void GenerateGraph()
        {
            var bolts = TorqueMeasurements;
            var colors = new List<Color>();

            var i = 0;
            foreach (var value in bolts)
            {
                // A bolt that is torqued or has a nonzero value shows its range colour. An
                // untouched bolt shows dark_blue.
                if (value.IsTorqued || value.Value != 0)
                {
                    colors.Add(getBoltColor(value));
                }
                else
                {
                    colors.Add((Color)Application.Current.Resources["dark_blue"]);
                }

                // When no bolt's Name matches SelectedBolt, GraphIndex and SelectedColor keep
                // their previous values.
                if (value.Name == SelectedBolt)
                {
                    GraphIndex = i;
                    // The selected bolt is shown in its range colour only once it is torqued. A
                    // value entered without pressing Next still shows grey here.
                    if (value.IsTorqued)
                        SelectedColor = colors.Last();
                    else
                        SelectedColor = (Color)Application.Current.Resources["grey"];
                }

                i++;
            }

            Colors = colors;
        }

        private Color getBoltColor(TorqueMeasurement measurement)
        {
            // Both limits of VALID_LEVEL are inclusive. With Min 10 and Max 12, a value of 12 is
            // green and 12.5 is dark_red.
            if (measurement.Value >= measurement.TorqueRequiredInfo[TorqueMeasurement.LimitLevel.VALID_LEVEL].MinValue && measurement.Value <= measurement.TorqueRequiredInfo[TorqueMeasurement.LimitLevel.VALID_LEVEL].MaxValue)
            {
                return (Color)Application.Current.Resources["green"];
            }

            return (Color)Application.Current.Resources["dark_red"];
        }

        /// <summary>
        /// Unlike GenerateGraph, this sets the range colour without checking IsTorqued. It finds
        /// the bolt by position, and ElementAtOrDefault gives null when GraphIndex is past the end,
        /// which leaves SelectedColor unchanged.
        /// </summary>
        public void UpdateSelectedBoltColor()
        {
            if (GraphIndex < 0)
                return;

            var bolt = TorqueMeasurements.ElementAtOrDefault(GraphIndex);

            if (!(bolt is null))
            {
                var value = bolt.Value;
                SelectedColor = getBoltColor(bolt);
            }
        }

        //--------------------------------------------------
        // Command Handlers
        //--------------------------------------------------

        private async Task BackCommandHandler()
        {
            // History mode goes back without saving. Otherwise the list is stored before moving to
            // the overview.
            if (IsFromHistory)
            {
                await NavigationService.GoBackAsync(null, null, true, 1);
            }
            else
            {
                await UiService.SavePropertyAsync("NMMeasurements", TorqueMeasurements);
                await NavigationService.NavigateAsync<NMOverviewViewModel>();
            }
        }

        private async Task RedoCommandHandler()
        {
            // A locked measurement cannot be redone. An unlocked one has its value and flags
            // cleared, and the list is saved.
            if (!CurrentMeasurement.IsLocked)
            {
                CurrentMeasurement.Value = 0;
                CurrentMeasurement.IsLocked = false;
                CurrentMeasurement.IsTorqued = false;

                await UiService.SavePropertyAsync("NMMeasurements", TorqueMeasurements);
            }
        }

        private async Task NextCommandHandler()
        {
            if (!(CurrentMeasurement is null))
            {
                if (!CurrentMeasurement.IsLocked)
                {
                    CurrentMeasurement.IsTorqued = true;
                }

                // Moving on relies on the next bolt having Name SelectedBolt + 1. With 4 bolts,
                // bolt 3 moves to 4, but bolt 4 tests 4 >= 5, which fails and leaves through
                // BackCommandHandler.
                if (!(TorqueMeasurements is null) && TorqueMeasurements.Count >= (SelectedBolt + 1))
                {
                    SelectedBolt += 1;
                    GoToBolt(SelectedBolt);
                }
                else
                {
                    await BackCommandHandler();
                }
            }
        }

        public void GoToBolt(int selected)
        {
            // The save is started but not awaited, so the selection switches before storing
            // finishes. Locked measurements are not saved.
            if (!CurrentMeasurement.IsLocked)
            {
                UiService.SavePropertyAsync("NMMeasurements", TorqueMeasurements);
            }

            SelectedBolt = selected;
            // The graph is rebuilt after the switch so that GraphIndex, SelectedColor and Colors
            // follow the new SelectedBolt.
            CurrentMeasurement = TorqueMeasurements.Find(x => x.Name == selected);
            GenerateGraph();
        }

        private void SetDonutAngles()
        {
            var count = TorqueMeasurements.Count;
            // This is integer division. With 4 bolts, the half angle is 45, so StartAngle is 225
            // and EndAngle is 585. With 7 bolts, it is 25, not 25.7.
            float half_angle = 180 / count;
            // Subtracting half of one segment's 360 / count sweep centres the first segment on 270
            // degrees. EndAngle is always one full turn after StartAngle.
            StartAngle = (float)270 - half_angle;
            EndAngle = StartAngle + (float)360;
        }
    }

    /// <summary>
    /// A BoltItem pairs a bolt's Name with its percentage share of the donut, as filled in by
    /// OnNavigatingTo.
    /// </summary>
    public class BoltItem
    {
        public int BoltId { get; set; }
        public double Value { get; set; }

        public BoltItem(int boltId, double value)
        {
            BoltId = boltId;
            Value = value;
        }
    }
}
