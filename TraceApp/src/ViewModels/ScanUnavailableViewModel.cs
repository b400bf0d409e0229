/*
 * Backs the page used when a code cannot be scanned. It collects an article reference, an EAN and
 * an optional traceability value, then forwards them to the product information page. Values
 * arrive as navigation parameters in OnNavigatingTo. A New navigation reads a "NewVirtualQR" info
 * object and a scan id, other modes read an "EAN" string, and "Tracability" and "FusionCode" are
 * read in every mode. The commands only navigate: two open scan pages, one goes back, and
 * NextCommandhandler packs the collected values into parameters for ProductInfoViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    public partial class ScanUnavailableViewModel : ViewModelWithFooter
    {
        #region private field

        private VQRMode _virtualQrMode;
        /// <summary>
        /// Set only from a "ScanId" parameter on a New navigation and passed on unchanged under the
        /// same key to the product page. It stays null if that parameter never arrived.
        /// </summary>
        private string _scanId;

        private string? _artRef;
        private string? _eAN;
        /// <summary>
        /// Taken from a "FusionCode" parameter and forwarded only when non-empty. The constructor
        /// starts it as an empty string, so that check needs no null case.
        /// </summary>
        private string? _fusionCode;
        private string? _traceability;
        /// <summary>
        /// Holds the whole traceability scan result. Only its Value is mirrored into the bound
        /// Traceability string, while the full object is forwarded to the next page.
        /// </summary>
        private ScanCallBackModel? _traceability2D;
        private Keyboard? _selectKeyboard;
        private ObservableCollection<ManufacturerItem>? _manufacturerItems;
        private readonly IDecoderFactory _decoderFactory;
        #endregion

        #region Binding property

        public string? ArtRef
        {
            get => _artRef;
            set
            {
                // The ordinal comparison skips the change notification when the text is identical,
                // including null to null.
                if (string.Equals(_artRef, value, StringComparison.Ordinal)) return;
                _artRef = value;
                OnPropertyChanged(nameof(ArtRef));
            }
        }

        public string? EAN
        {
            get => _eAN;
            set
            {
                if (string.Equals(_eAN, value, StringComparison.Ordinal)) return;
                _eAN = value;
                OnPropertyChanged(nameof(EAN));
            }
        }

        public string? Traceability
        {
            get => _traceability;
            set
            {
                if (string.Equals(_traceability, value, StringComparison.Ordinal)) return;
                _traceability = value;
                OnPropertyChanged(nameof(Traceability));
            }
        }

        public Keyboard? SelectKeyboard
        {
            get => _selectKeyboard;
            set
            {
                if (Equals(_selectKeyboard, value)) return;
                _selectKeyboard = value;
                OnPropertyChanged(nameof(SelectKeyboard));
            }
        }
        public ObservableCollection<ManufacturerItem>? ManufacturerItems
        {
            get => _manufacturerItems;
            set
            {
                // Compares through the getter, which returns the same backing field, so assigning
                // the current collection raises no notification.
                if (Equals(ManufacturerItems, value)) return;
                _manufacturerItems = value;
                OnPropertyChanged(nameof(ManufacturerItems));
            }
        }

        #endregion

        #region Command

        private Command _getEANCommand;
        public Command GetEANCommand
        {
            get => _getEANCommand;
            private set
            {
                if (Equals(_getEANCommand, value)) return;
                _getEANCommand = value;
                OnPropertyChanged(nameof(GetEANCommand));
            }
        }
        private Command _getTraceabilityCommand;
        public Command GetTraceabilityCommand
        {
            get => _getTraceabilityCommand;
            private set
            {
                if (Equals(_getTraceabilityCommand, value)) return;
                _getTraceabilityCommand = value;
                OnPropertyChanged(nameof(GetTraceabilityCommand));
            }
        }
        private Command _cancelCommand;
        public Command CancelCommand
        {
            get => _cancelCommand;
            private set
            {
                if (Equals(_cancelCommand, value)) return;
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }
        private Command _nextCommand;
        public Command NextCommand
        {
            get => _nextCommand;
            private set
            {
                if (Equals(_nextCommand, value)) return;
                _nextCommand = value;
                OnPropertyChanged(nameof(NextCommand));
            }
        }

        #endregion

        #region Constructor

        public ScanUnavailableViewModel(IUiService uiService
            , INavigationService navigationService
            , ILoggerService loggerService
            , IWeldingService weldingService
            , IProductService productService
            , ICommonService commonService
            , IDecoderFactory decoderFactory
            ,ISettingService settingService
            ) : base(uiService, navigationService
                , loggerService, weldingService
                , productService, commonService,settingService)
        {
            _decoderFactory = decoderFactory ?? throw new ArgumentNullException(nameof(decoderFactory));
            // Starts with an empty scan result so NextCommandhandler can read
            // _traceability2D.Value without a null check when no "Tracability" parameter was ever
            // received.
            _traceability2D = new ScanCallBackModel(string.Empty, string.Empty);
            Traceability = string.Empty;
            _fusionCode = string.Empty;
            // The collection is created here and only filled on a New navigation in
            // OnNavigatingTo, so the ?. calls there find it unless it was replaced with null.
            ManufacturerItems = new ObservableCollection<ManufacturerItem>();

            GetEANCommand = new Command(GetEANCommandHandler);
            GetTraceabilityCommand = new Command(GetTraceabilityCommandHandler);
            CancelCommand = new Command(CancelCommandHandler);
            NextCommand = new Command(NextCommandhandler);

            DisableAllCommand = true;
        }

        #endregion

        #region overrides
        public override async Task OnNavigatingTo(NavigationParameters? parameters)
        {
            await base.OnNavigatingTo(parameters);
            // Only a New navigation fills the list and reads the virtual QR info and scan id.
            // Other modes only pick up a fresh EAN in the else branch.
            if (parameters?.NavigationMode == NavigationMode.New)
            {
                // Builds the manufacturer list once, on first entry, so returning to the page does
                // not add the same items again. Enum values other than BRIRETO and Other get no
                // list entry.
                foreach (var type in AttributeHelper.EnumToList<ManufacturerType>())
                {
                    switch (type)
                    {
                        case ManufacturerType.GF:
                            ManufacturerItems?.Add(new ManufacturerItem(type, AppResources.tv_virtualLabel_productGf)); break;
                        case ManufacturerType.Other:
                            ManufacturerItems?.Add(new ManufacturerItem(type, AppResources.tv_virtualLabel_productOther)); break;
                    }
                }
                if(parameters.ContainsKey("NewVirtualQR"))
                {
                    // The cast throws InvalidCastException if the value under this key is not a
                    // VirtualQrInfo, and the same holds for the other casts in this method.
                    var newVirtualQRInfo = (VirtualQrInfo)parameters["NewVirtualQR"];
                    ArtRef = newVirtualQRInfo.ArtRef;
                    EAN = newVirtualQRInfo.EAN;
                }
                if (parameters.ContainsKey("ScanId"))
                {
                    _scanId = (string)parameters["ScanId"];
                }
            }
            else
            {
                if (parameters.ContainsKey("EAN"))
                {
                    EAN = (string)parameters["EAN"];
                }
            }
            // Read in every navigation mode, so a traceability result passed on a later entry
            // replaces the earlier one and its Value is shown through Traceability. The key
            // spelling must match the one NextCommandhandler writes.
            if (parameters.ContainsKey("Tracability"))
            {
                _traceability2D = (ScanCallBackModel)parameters["Tracability"];
                Traceability = _traceability2D.Value;

            }
            // Overwrites the fusion code only when the key is present. Otherwise the earlier
            // value, empty at first, is kept.
            if (parameters.ContainsKey("FusionCode"))
            {
                _fusionCode = (string)parameters["FusionCode"];
            }
        }

        public override Task OnNavigatedFrom(NavigationParameters parameters)
        {

            return base.OnNavigatedFrom(parameters);

        }

        #endregion

        #region Commands Handler
        /// <summary>
        /// Like the two handlers below, this starts navigation without awaiting it. The task is
        /// discarded, so the command returns at once and errors from the navigation are not seen
        /// here.
        /// </summary>
        void GetEANCommandHandler()
        {
            _ = NavigationService.NavigateAsync<ScanEANViewModel>(null, null, true);
        }

        void GetTraceabilityCommandHandler()
        {
            _ = NavigationService.NavigateAsync<ScanEANAndTraceabilityViewModel>(null, null, true);
        }

        void CancelCommandHandler()
        {
            _= NavigationService.GoBackAsync(null, null,
                    true, 1);
        }

        /// <summary>
        /// This is async void because Command takes a void action, so nothing awaits it and the
        /// server and network errors are caught here and shown as alerts.
        /// </summary>
        async void NextCommandhandler()
        {
            try
            {
                // CanNextExecute comes from the base class and decides whether navigation happens
                // at all. When it returns false, only the finally block runs.
                if (await CanNextExecute())
                {
                    var newVirtualQrInfo = new VirtualQrInfo
                    {
                        EAN = EAN,
                        ArtRef = ArtRef,
                        VQRMode = _virtualQrMode
                    };

                    // Reuses the "NewVirtualQR" and "ScanId" key names that this page itself reads
                    // in OnNavigatingTo.
                    var navParams = new NavigationParameters
                    {
                        {"NewVirtualQR", newVirtualQrInfo },
                        {"ScanId", _scanId }
                    };

                    // Traceability and fusion code are optional. Each is added only when its value
                    // is non-empty, so an absent key means none was captured.
                    if (!string.IsNullOrEmpty(_traceability2D.Value))
                    {
                        navParams.Add("Tracability", _traceability2D);
                    }
                    if (!string.IsNullOrEmpty(_fusionCode))
                    {
                        navParams.Add("FusionCode", _fusionCode);
                    }
                    await NavigationService.NavigateAsync<ProductInfoViewModel>(navParams, null, true);
                }
            }
            catch (InternalServerException ex)
            {
                // Both catch blocks log the exception, then show its status code as the alert
                // title with the server-unreachable message.
                LoggerService.TraceException(ex);
                await UiService.OkAlert(ex.StatusCode.ToString(), AppResources.errorServerUnreachable);
                return;
            }
            catch (NetWorkException ex)
            {
                LoggerService.TraceException(ex);
                await UiService.OkAlert(ex.StatusCode.ToString(), AppResources.errorServerUnreachable);
                return;
            }
            finally
            {
                // Runs on every exit, including after the alerts and when CanNextExecute returns
                // false, so the loading flag is cleared in all cases.
                IsLoading = false;
            }
        }
        #endregion

    }
}
