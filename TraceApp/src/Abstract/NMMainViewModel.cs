/*
 * Abstract base for torque screens that reads its data from the UiService property store rather
 * than from navigation parameters. On navigation it first lets the base class load its own state,
 * then pulls the torque tool, the limits per level, the measurements, the tool picture filename
 * and the assembly info under fixed keys. The values come from whatever code stored those keys
 * before this page opened. Properties raise change notification only when the new value differs,
 * while TorqueLimits and ToolPictureFilename are plain fields that raise none.
 */
using LanriVex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;

namespace TraceApp.Abstract
{
    /// <summary>
    /// ViewModel for torquing scan screen
    /// </summary>
    public abstract class NMMainViewModel : ViewModelWithProduct
    {
        #region Attributes
        /// <summary>
        /// Public field, so assigning it raises no PropertyChanged; bindings see the dictionary as
        /// it was when they read it. It is filled from the "TorqueTarget" key in OnNavigatingTo.
        /// </summary>
        public ObservableDictionary<TorqueMeasurement.LimitLevel, TorqueLimit> TorqueLimits;
        #endregion

        #region Properties
        private bool _isTorquing;
        public bool IsTorquing
        {
            get { return _isTorquing; }
            set
            {
                // Skipping equal values avoids redundant notifications and re-renders of bound
                // controls.
                if (_isTorquing == value) return;

                _isTorquing = value;
                OnPropertyChanged(nameof(IsTorquing));
            }
        }

        private List<TorqueMeasurement> _torqueMeasurements;

        public List<TorqueMeasurement> TorqueMeasurements
        {
            get { return _torqueMeasurements; }
            set
            {
                // List<T> does not override Equals, so this is a reference comparison: adding
                // items to the same list instance and assigning it back raises nothing.
                if (Equals(TorqueMeasurements, value)) return;
                _torqueMeasurements = value;
                OnPropertyChanged(nameof(TorqueMeasurements));
            }
        }

        private NMTool _torqueTool;
        public NMTool TorqueTool
        {
            get { return _torqueTool; }
            set
            {
                if (Equals(_torqueTool, value)) return;
                _torqueTool = value;
                OnPropertyChanged(nameof(TorqueTool));
            }
        }

        private TorqueAssemblyInfo _torqueAssembly;
        public TorqueAssemblyInfo TorqueAssembly
        {
            get { return _torqueAssembly; }
            set
            {
                if (Equals(_torqueAssembly, value)) return;
                _torqueAssembly = value;
                OnPropertyChanged(nameof(TorqueAssembly));
            }
        }

        /// <summary>
        /// Plain field read from "NMToolPicture"; changing it later does not notify the view.
        /// </summary>
        public string ToolPictureFilename;
        #endregion

        #region Constructor
        public NMMainViewModel(IUiService uiService, INavigationService navigationService,
            ILoggerService loggerService, IWeldingService weldingService,
            IProductService productService, ICommonService commonService,
            ISettingService settingService, IScanService scanService,
            IDecoderFactory decoderFactory, IPicturesService picturesModelService,
            IProductImageService productImageService, ITorqueService torqueService,
            IMeasurementService measurementService,
            IGenericDataService genericDataService)
            : base(uiService, navigationService, loggerService, weldingService,
                   productService, commonService, settingService, scanService,
                   decoderFactory, picturesModelService, productImageService)
        {
        }
        #endregion

        #region Life-cycle methods
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            // The base call runs first so that state it loads from the property store is set
            // before the torque data below.
            await base.OnNavigatingTo(parameters);

            TorqueTool = UiService.GetProperty<NMTool>("NMTool");
            TorqueLimits = UiService.GetProperty<ObservableDictionary<TorqueMeasurement.LimitLevel, TorqueLimit>>("TorqueTarget");

            TorqueMeasurements = UiService.GetProperty<List<TorqueMeasurement>>("NMMeasurements");
            ToolPictureFilename = UiService.GetProperty<string>("NMToolPicture");
            TorqueAssembly = UiService.GetProperty<TorqueAssemblyInfo>("NMTorqueAssembly");
        }
        #endregion
    }

    /// <summary>
    /// Plain data holder for the torque tool's identification, read from the "NMTool" key.
    /// </summary>
    public class NMTool
    {
        public string Brand { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
    }
}
