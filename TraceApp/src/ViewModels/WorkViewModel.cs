/*
 * Drives the work screen for one scanned item. The constructor starts building the button list
 * from the stored flow sequence. Each navigation to the screen reads the permission flags, waits
 * for that list, and then fills every button's badge in parallel from per-scan counts and
 * statuses. The welding badge also records the last weld and the user's eligibility in fields. The
 * welding command handler later reads those fields, and the other handlers read the permission
 * flags, to choose between a warning and a target screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.StatiClass;
using TraceApp.Utils;
using TraceApp.ViewBindingAggregators;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
	/// <summary>
	/// Uses ScanProperty, NavigationService, UiService, WeldingService, _scanService and
	/// _settingService from the base class.
	/// </summary>
	public class WorkViewModel : ViewModelWithProduct
	{
        protected readonly IGenericDataService _genericDataService;
        protected readonly ILinkedProductService _linkedProduct;
        protected readonly IUserService _userService;
        protected readonly IQualityCheckService _qualityCheckService;
        protected readonly INotificationService _notificationService;
        protected readonly ITorqueService _torqueService;

        /// <summary>
        /// InitWorkViewButtonBindings only calls Clear and Add on this instance and never replaces
        /// it, so a view bound to it sees the buttons through collection change events.
        /// </summary>
        private ObservableRangeCollection<WorkViewButtonBinding> _workViewButtonBindings  = new ObservableRangeCollection<WorkViewButtonBinding>();
        public ObservableRangeCollection<WorkViewButtonBinding> WorkViewButtonBindings
        {
            get => _workViewButtonBindings;
            set
            {
                if (Equals(WorkViewButtonBindings, value)) return;
                _workViewButtonBindings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the last weld for the current scan, set by GetWeldingBadge, or null when the scan
        /// has none. It is read by GetWeldingInfo for the badge and by GetNavigationTask to pick
        /// the welding screen.
        /// </summary>
        private Connection _welding;

        /// <summary>
        /// Becomes true when the user lookup returns no user. The welding handler then shows a
        /// disabled-feature alert instead of navigating.
        /// </summary>
        private bool _refuseGoToWelding;

        /// <summary>
        /// Becomes true when any current certificate is expired. It hides the welding badge and
        /// makes the handler show a warning, but navigation to welding still follows.
        /// </summary>
        private bool _expiredWeldingCertificate;

        /// <summary>
        /// Started in the constructor and awaited in OnNavigatingTo before any badge is set.
        /// SetBadge silently drops updates for buttons that are not yet in the list.
        /// </summary>
        private readonly Task _buttonBindingsFilled;

        /// <summary>
        /// Each of these colours is read from the application resources every time the property is
        /// accessed.
        /// </summary>
        private Color FailedColor => (Color)Application.Current.Resources["error_color"];

        private Color SuccessGreenColor => (Color)Application.Current.Resources["validated_color"];

        private Color InProgressColor => (Color)Application.Current.Resources["gf_secondary_action_color"];

        /// <summary>
        /// Used only by InitWorkViewButtonBindings to read which flow buttons exist and in what
        /// order.
        /// </summary>
        private IFlowSequenceService _flowSequenceService;

        private IFlowModel _flowModel;

        private bool _acceptGoToQC;
        /// <summary>
        /// Set from the QualityCheck permission on every navigation. GetQualityCheckBadge checks it
        /// before querying, and the handler checks it before navigating.
        /// </summary>
        public bool AcceptGoToQC
        {
            get => _acceptGoToQC;
            set
            {
                if (_acceptGoToQC == value)
                {
                    return;
                }

                _acceptGoToQC = value;
                OnPropertyChanged();
            }
        }

        private bool _acceptGoToABD;
        /// <summary>
        /// Set from the ABD permission on every navigation and checked by GoToABDCommandHandler.
        /// </summary>
        public bool AcceptGoToABD
        {
            get => _acceptGoToABD;
            set
            {
                if (_acceptGoToABD == value)
                {
                    return;
                }

                _acceptGoToABD = value;
                OnPropertyChanged();
            }
        }

        private bool _acceptGoToTorque;
        /// <summary>
        /// Set from the Torque permission on every navigation and checked by GotoNMCommandHandler.
        /// </summary>
        public bool AcceptGoToTorque
        {
            get => _acceptGoToTorque;
            set
            {
                if (_acceptGoToTorque == value)
                {
                    return;
                }

                _acceptGoToTorque = value;
                OnPropertyChanged();
            }
        }

        #region Commands


        private Command _gotoJobDataCommand;
        /// <summary>
        /// The command setters are private and each command is assigned once in the constructor.
        /// The same instances are copied into the button bindings, so replacing a command
        /// afterwards would not reach buttons already built.
        /// </summary>
        public Command GotoJobDataCommand
        {
            get => _gotoJobDataCommand;
            private set
            {
                if (Equals(_gotoJobDataCommand, value))
                {
                    return;
                }

                _gotoJobDataCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _gotoWeldingCommand;
        public Command GotoWeldingCommand
        {
            get => _gotoWeldingCommand;
            private set
            {
                if (Equals(_gotoWeldingCommand, value))
                {
                    return;
                }

                _gotoWeldingCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _gotoGeoPositionCommand;
        public Command GotoGeoPositionCommand
        {
            get => _gotoGeoPositionCommand;
            private set
            {
                if (Equals(_gotoGeoPositionCommand, value))
                {
                    return;
                }

                _gotoGeoPositionCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _gotoQualityCheckCommand;
        public Command GotoQualityCheckCommand
        {
            get => _gotoQualityCheckCommand;
            private set
            {
                if (Equals(_gotoQualityCheckCommand, value))
                {
                    return;
                }

                _gotoQualityCheckCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _gotoCommentsCommand;
        public Command GotoCommentsCommand
        {
            get => _gotoCommentsCommand;
            private set
            {
                if (Equals(_gotoCommentsCommand, value))
                {
                    return;
                }

                _gotoCommentsCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _gotoProductInfoCommand;
        public Command GotoProductInfoCommand
        {
            get => _gotoProductInfoCommand;
            private set
            {
                if (Equals(_gotoProductInfoCommand, value))
                {
                    return;
                }

                _gotoProductInfoCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _gotoNDTCommand;
        public Command GotoNDTCommand
        {
            get => _gotoNDTCommand;
            private set
            {
                if (Equals(_gotoNDTCommand, value))
                {
                    return;
                }

                _gotoNDTCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _gotoNMCommand;
        public Command GotoNMCommand
        {
            get => _gotoNMCommand;
            private set
            {
                if (Equals(_gotoNMCommand, value))
                {
                    return;
                }

                _gotoNMCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _goToABDCommand;
        public Command GoToABDCommand
        {
            get => _goToABDCommand;
            private set
            {
                if (Equals(_goToABDCommand, value))
                {
                    return;
                }

                _goToABDCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _goToAssetDocsCommand;

        public Command GoToAssetDocsCommand
        {
            get => _goToAssetDocsCommand;
            private set
            {
                if (Equals(_goToAssetDocsCommand, value))
                {
                    return;
                }

                _goToAssetDocsCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Takes the services the base class needs plus the ones used here. Every service stored
        /// here except the flow sequence service is rejected when null.
        /// </summary>
        public WorkViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
                             IWeldingService weldingService, IProductService productService, ICommonService commonService,
                             ISettingService settingService, IScanService scanService, IGenericDataService genericDataService,
                             ILinkedProductService linkedProduct, IUserService userService, INotificationService notificationService,
                             IQualityCheckService qualityCheckService, IPicturesService picturesService, IProductImageService productImageService,
                             ITorqueService torqueService, IFlowSequenceService flowSequenceService, IDecoderFactory decoderFactory) :
            base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService)
        {
            _flowSequenceService = flowSequenceService;
            _genericDataService = genericDataService ?? throw new ArgumentNullException(nameof(genericDataService));
            _linkedProduct      = linkedProduct ?? throw new ArgumentNullException(nameof(linkedProduct));
            _userService        = userService ?? throw new ArgumentNullException(nameof(userService));
            _qualityCheckService= qualityCheckService ?? throw new ArgumentNullException(nameof(qualityCheckService));
            _notificationService= notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _torqueService = torqueService ?? throw new ArgumentNullException(nameof(torqueService));

            // The commands must exist before InitWorkViewButtonBindings is called below, because
            // each binding copies its command reference when it is created. Otherwise the buttons
            // would hold null commands.
            GotoJobDataCommand = new Command(async () => await GotoJobDataCommandHandler());

            GotoWeldingCommand = new Command(async () => await GotoWeldingCommandHandler());

            GotoGeoPositionCommand = new Command(async () => await GotoGeoPositionCommandHandler());

            GotoQualityCheckCommand = new Command(async () => await GotoQualityCheckCommandHandler());

            GotoCommentsCommand = new Command(async () => await GotoCommentsCommandHandler());

            GotoProductInfoCommand = new Command(async () => await GotoProductInfoCommandHandler());

            GotoNDTCommand = new Command(async () => await GotoNDTCommandHandler());
            GotoNMCommand = new Command(async () => await GotoNMCommandHandler());

            GoToABDCommand = new Command(async () => await GoToABDCommandHandler());

            GoToAssetDocsCommand = new Command(async () => await GoToAssetDocsCommandHandler());

            // The bindings are filled after the flow sequence has been read, so the list may still
            // be empty when the constructor returns; the badges wait for them.
            _buttonBindingsFilled = InitWorkViewButtonBindings();
        }

        #region Life cycle

        /// <summary>
        /// Calls the base first, then applies permissions, then waits for the buttons, and only
        /// then starts the badge queries. The badges are skipped entirely when there is no scan id.
        /// </summary>
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            var permissions = await _settingService.GetPermissionsAsync();

            NavigationService.RemoveViewModelHistory<NewScanAllViewModel>();

            // These flags are set before the badge tasks start because GetQualityCheckBadge reads
            // AcceptGoToQC to decide whether to query at all.
            AcceptGoToQC  = permissions.QualityCheck;
            AcceptGoToABD = permissions.ABD;
            AcceptGoToTorque = permissions.Torque;

            var scanProperty = UiService.GetProperty<ScanProperty>("ScanProperty");

            // Waiting here guarantees that SetBadge finds the buttons that the flow sequence
            // includes.
            await _buttonBindingsFilled;
            if (scanProperty?.Id != null)
            {
                // All eight queries run concurrently. WhenAll waits for every one of them, so the
                // badges that succeed are set even if another task throws, and that exception
                // surfaces here afterwards.
                await Task.WhenAll(
                    GetJobDataBadge(scanProperty.Id),
                    GetNotificationBadge(scanProperty.Id),
                    GetWeldingBadge(scanProperty.Id),
                    GetNdtDataBadge(scanProperty.Id),
                    GetGeolocationBadge(scanProperty.Id),
                    GetQualityCheckBadge(scanProperty.Id),
                    GetAssetBadge(scanProperty.Id),
                    GetTorqueBadge(scanProperty.Id)
                ).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Clears the history only on a fresh forward navigation. Returning to this page keeps the
        /// existing history.
        /// </summary>
        public override Task OnNavigatedTo(NavigationParameters parameters)
        {
            if (parameters?.NavigationMode == NavigationMode.New)
            {
                NavigationService.ClearHistory();
            }

            return base.OnNavigatedTo(parameters);
        }
        #endregion

        protected override bool CanWorkNavigated()
        {
            return false;
        }

        #region Badge
        /// <summary>
        /// Updates the first button whose key matches. If the flow sequence has no such button, the
        /// update is ignored. A null background resets the button to Color.Default.
        /// </summary>
        private void SetBadge(FlowKey workViewButtonType,
                             WorkButtonStatus buttonStatus,
                             string secondaryText,
                             Color? specialBackground)
        {
            var vm = WorkViewButtonBindings.FirstOrDefault(x => x.ButtonType == workViewButtonType);

            if (vm != null)
            {
                vm.WorkButtonStatus = buttonStatus;
                vm.SecondaryText    = secondaryText;
                vm.SpecialBackground = specialBackground ?? Color.Default;
            }
        }

        /// <summary>
        /// Turns a raw count into a status without text. For example, 3 becomes Completed with no
        /// secondary text, and 0 or a negative number becomes None.
        /// </summary>
        private void SetBadge(FlowKey workViewButtonType, int count)
        {
            SetBadge(workViewButtonType, 
                     count > 0 ? WorkButtonStatus.Completed : WorkButtonStatus.None, 
                     null, Color.Default);
        }

        /// <summary>
        /// Adds linked products, non-null job data and non-null simple product info for the scan.
        /// For example, 1 + 0 + 2 = 3 gives a Completed badge.
        /// </summary>
        private async Task GetJobDataBadge(string scanId)
        {
            var countJD = 0;

            // The continuation runs before this await resumes, so countJD holds the full sum at
            // SetBadge. If any query faults or is cancelled, the sum stays 0 and the exception is
            // absorbed by the continuation rather than thrown.
            await Task.WhenAll(_linkedProduct.GetCountFromScanIdAsync(scanId),
                               _genericDataService.GetCountNonNullGenericDataAsync(scanId, GenericType.Jobdata),
                               _genericDataService.GetCountNonNullGenericDataAsync(scanId, GenericType.ProductInfoSimple))
                                .ContinueWith(t =>
                                {
                                    if (t.Status == TaskStatus.RanToCompletion && t.Result.Any())
                                    {
                                        foreach (var count in t.Result)
                                        {
                                            countJD += count;
                                        }
                                    }
                                }).ConfigureAwait(false);

            SetBadge(FlowKey.JobData, countJD);
        }

        /// <summary>
        /// Resets both flags first so results from an earlier visit do not carry over. It then
        /// loads the user and the last weld in parallel and checks certificates. It derives the
        /// badge from GetWeldingInfo and finally signals the command.
        /// </summary>
        private async Task GetWeldingBadge(string scanId)
        {
            _expiredWeldingCertificate = false;
            _refuseGoToWelding = false;

            // If the user is null or invalid -> he can't weld !
            var user = UiService.GetProperty<User>("UserProperty");

            var getUserTask = _userService.GetUserAsync(user.UserId);

            // Check if the scan has already a weld
            var weldingTask = WeldingService.GetLastWelding(scanId);
            
            await Task.WhenAll(getUserTask, weldingTask);
            
            var currentUser = getUserTask.Result;

            _welding = weldingTask.Result;

         

            // Only the database lookup result is checked here; the stored UserProperty is used
            // directly above.
            if (currentUser == null)
            {
                _refuseGoToWelding = true;
            }

            // User has certificates expired or user has no certificate ?            
            var certificates = await _userService.GetCurrentCertificatesAsync(user.UserId);

            // A null or empty certificate list leaves the flag false. A single expired certificate
            // among several is enough to set it.
            if (certificates != null)
            {
                foreach (var certificate in certificates)
                {
                    if (certificate.Expired)
                    {
                        _expiredWeldingCertificate = true;
                    }
                }
            }

            // Set Welding Badge
            var tuple = GetWeldingInfo();
            
            // The helpers return (text, background, status), which is reordered here into
            // SetBadge's (status, text, background).
            SetBadge(FlowKey.Welding, tuple.Item3, tuple.Item1, tuple.Item2);

            // The command was built without a predicate, so it stays executable. The blocking
            // decision is made inside GotoWeldingCommandHandler.
            GotoWeldingCommand.ChangeCanExecute();
        }

        private async Task GetNdtDataBadge(string scanId)
        {
            // The count sets only the status; the number itself is not displayed.
            var countNdtData = await _genericDataService.GetCountNonNullGenericDataAsync(scanId, GenericType.NdtData).ConfigureAwait(false);
            SetBadge(FlowKey.Ndt, countNdtData);
        }

        /// <summary>
        /// Adds geolocation generic data and the scan's own geolocation count. A faulted query
        /// leaves the total at 0, the same as in GetJobDataBadge.
        /// </summary>
        private async Task GetGeolocationBadge(string scanId)
        {
            var countGeo = 0;
            await Task.WhenAll(_genericDataService.GetCountNonNullGenericDataAsync(scanId, GenericType.Geolocation),
                               _scanService.GetGeolocationCountAsync(scanId))
                               .ContinueWith(t =>
                               {
                                   if (t.Status == TaskStatus.RanToCompletion && t.Result.Any())
                                   {
                                       foreach (var count in t.Result)
                                       {
                                           countGeo += count;
                                       }
                                   }
                               }).ConfigureAwait(false);

            SetBadge(FlowKey.GeoPosition, countGeo);
        }

        /// <summary>
        /// Pictures and quality are queried one after the other, and only when the QualityCheck
        /// permission is granted. Without the permission the badge is cleared.
        /// </summary>
        private async Task GetQualityCheckBadge(string scanId)
        {
            if (AcceptGoToQC)
            {
                var picture = await _qualityCheckService.GetPicture(scanId);
                var quality = await _qualityCheckService.GetQuality(scanId);

                var tuple = GetQualityCheckInfo(quality, picture.ToList());

                SetBadge(FlowKey.QualityCheck, tuple.Item3, tuple.Item1, tuple.Item2);
            }
            else
            {
                SetBadge(FlowKey.QualityCheck, WorkButtonStatus.None, null, null);
            }
        }

        /// <summary>
        /// Unlike the count-only badges, this one shows the document count as its text.
        /// </summary>
        private async Task GetAssetBadge(string scanId)
        {
            var count = await _scanService.GetAssetDocumentCountAsync(scanId).ConfigureAwait(false);

            var tuple = GetAssetDocumentInfo(count);

            SetBadge(FlowKey.AssetDocument, tuple.Item3, tuple.Item1, tuple.Item2);
        }

        private async Task GetNotificationBadge(string scanId)
        {
            var callback = await _notificationService.GetNotification(scanId).ConfigureAwait(false);

            var tuple    = GetNotificationInfo(callback);

            SetBadge(FlowKey.Notification, tuple.Item3, tuple.Item1, tuple.Item2);
        }

        private async Task GetTorqueBadge(string scanId)
        {
            var torque = await _torqueService.GetTorqueAsync(scanId).ConfigureAwait(false);

            var tuple = GetTorqueInfo(torque);

            SetBadge(FlowKey.Torque, tuple.Item3, tuple.Item1, tuple.Item2);
        }
        #endregion

        #region Commands handler

        private Task GotoJobDataCommandHandler()
        {
            return NavigationService.NavigateAsync<JobDataViewModel>();
        }

        /// <summary>
        /// A refused user gets an alert and no navigation. An expired certificate shows a warning
        /// and still continues to the welding screen chosen by GetNavigationTask.
        /// </summary>
        private Task GotoWeldingCommandHandler()
        {
            if (_refuseGoToWelding)
            {
                return UiService.OkAlert(AppResources.caution, AppResources.disabled_feature);
            }

            if (_expiredWeldingCertificate)
            {
                UiService.OkAlert(AppResources.caution, AppResources.certificate_expired_generic);
            }

            return GetNavigationTask();
        }

        private Task GotoGeoPositionCommandHandler()
        {
            return NavigationService.NavigateAsync<GeoPositionViewModel>();
        }

        /// <summary>
        /// The permission is rechecked here because the command itself is always executable.
        /// </summary>
        private Task GotoQualityCheckCommandHandler()
        {
            if (AcceptGoToQC)
            {
                return NavigationService.NavigateAsync<QualityCheckViewModel>();
            }

            return UiService.OkAlert(AppResources.caution, AppResources.disabled_feature);
        }

        private Task GotoCommentsCommandHandler()
        {
            return NavigationService.NavigateAsync<NotificationViewModel>();
        }

        private Task GotoProductInfoCommandHandler()
        {
            return NavigationService.NavigateAsync<ProductInfoViewModel>();
        }

        private Task GotoNDTCommandHandler()
        {
            return NavigationService.NavigateAsync<NDTViewModel>();
        }

        /// <summary>
        /// Without the Torque permission this only shows an alert. Otherwise it opens the history
        /// screen if the asset is already torqued, or the manual entry screen if not.
        /// </summary>
        private async Task GotoNMCommandHandler()
        {
            if (!AcceptGoToTorque)
            {
                await UiService.OkAlert(AppResources.caution, AppResources.disabled_feature);
            }
            else
            { 
                // This static flag is reset before either torque screen opens.
                ProductFilter.PreventTorqueTextchanged = false;
                if (await _torqueService.AssetIsTorquedAsync(ScanProperty.Id))
                {
                    await NavigationService.NavigateAsync<NMHistoryViewModel>();
                }
                else
                {
                    await NavigationService.NavigateAsync<NMManualTorqueViewModel>();
                }
            }          
        }

        private Task GoToAssetDocsCommandHandler()
        {
            return NavigationService.NavigateAsync<AssetDocViewModel>();
        }

        /// <summary>
        /// The ABD permission is checked here, and the disabled-feature alert is shown when it is
        /// missing.
        /// </summary>
        private Task GoToABDCommandHandler()
        {
            if (AcceptGoToABD)
            {
                return NavigationService.NavigateAsync<ABDViewModel>();
            }

            return UiService.OkAlert(AppResources.caution, AppResources.disabled_feature);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Weld statuses that are still executing resume their matching in-progress screen. Any
        /// other status, or no weld at all (null), opens WeldingViewModel. For example,
        /// ManualExecuted goes to WeldingViewModel.
        /// </summary>
        private Task GetNavigationTask()
        {
            switch (_welding?.Status)
            {
                case WeldingStatus.AutomaticExecuting:
                    return NavigationService.NavigateAsync<WeldingAutoInProgressViewModel>();

                case WeldingStatus.ButtFusionExecuting:
                    return NavigationService.NavigateAsync<WeldingButtFusionInProgressViewModel>();

                case WeldingStatus.ManualExecuting:
                    return NavigationService.NavigateAsync<WeldingManualInProgessViewModel>();

                default:
                    return NavigationService.NavigateAsync<WeldingViewModel>();
            }
        }

        /// <summary>
        /// Builds all eight candidate buttons, then keeps only those whose key appears in the flow
        /// sequence, in sequence order. For example, a sequence of Welding then JobData yields
        /// exactly those two buttons, and badges for the other keys are then dropped by SetBadge.
        /// </summary>
        private async Task InitWorkViewButtonBindings()
        {
            // Get flow elements from DB
            var flowSequenceElements = await _flowSequenceService.GetAll();

            // Create all possible values
            var possibleButtons = new List<WorkViewButtonBinding>
            {
                new WorkViewButtonBinding(FlowKey.JobData)
                {
                    // Text comes from localized resources. ImageName is a fixed name for every
                    // button except the asset document button, which reads its name from an
                    // application resource.
                    Text = AppResources.help_job_data_title,
                    OnClickCommand = GotoJobDataCommand,
                    ImageName = "job_data"
                },
                new WorkViewButtonBinding(FlowKey.QualityCheck)
                {
                    Text = AppResources.tv_picturesTitle,
                    OnClickCommand = GotoQualityCheckCommand,
                    ImageName = "picture_ok"
                },
                new WorkViewButtonBinding(FlowKey.Welding)
                {
                    Text = AppResources.tv_weldingTitle,
                    OnClickCommand = GotoWeldingCommand,
                    ImageName = "welding"
                },
                new WorkViewButtonBinding(FlowKey.GeoPosition)
                {
                    Text = AppResources.tv_geoPositionTitle,
                    OnClickCommand = GotoGeoPositionCommand,
                    ImageName = "geo_position"
                },
                new WorkViewButtonBinding(FlowKey.Notification)
                {
                    Text = AppResources.tv_commentTitle,
                    OnClickCommand = GotoCommentsCommand,
                    ImageName = "job_comment"
                },
                new WorkViewButtonBinding(FlowKey.Torque)
                {
                    Text = AppResources.torque_meter,
                    OnClickCommand = GotoNMCommand,
                    ImageName = "torque_wrench"
                },
                new WorkViewButtonBinding(FlowKey.AssetDocument)
                {
                    Text = AppResources.tv_asssetDocs,
                    OnClickCommand = GoToAssetDocsCommand,
                    ImageName = (string)Application.Current.Resources["ProductList"]
                },
                new WorkViewButtonBinding(FlowKey.Ndt)
                {
                    Text = AppResources.tv_ndtTitle,
                    OnClickCommand = GotoNDTCommand,
                    ImageName = "ndt"
                }
            };

            // Clear
            WorkViewButtonBindings.Clear();

            //Add the existing ones.
            foreach (var flow in flowSequenceElements)
            {
                // Flow keys with no candidate are skipped. A key listed twice would add the same
                // binding instance twice.
                var workViewButtonType = possibleButtons.FirstOrDefault(x => x.ButtonType == flow.FlowKey);

                if (workViewButtonType != null)
                {
                    WorkViewButtonBindings.Add(workViewButtonType);
                }
            }
        }

        /// <summary>
        /// Zero or fewer documents gives no badge; otherwise the count becomes the text. For
        /// example, 4 gives ("4", null, Completed).
        /// </summary>
        private static (string, Color?, WorkButtonStatus) GetAssetDocumentInfo(int documentCount)
        {
            if (documentCount <= 0)
            {
                return (null, null, WorkButtonStatus.None);
            }

            return ($"{documentCount}", null, WorkButtonStatus.Completed);
        }

        /// <summary>
        /// A missing torque or a missing measurement list counts as zero and gives None. For
        /// example, 5 measurements give the text "completed : 5" with Completed status.
        /// </summary>
        private static (string, Color?, WorkButtonStatus) GetTorqueInfo(Torque torque)
        {
            int count;
            // The empty property pattern matches only when the nullable count has a value and
            // binds it to measurementCount.
            if (torque?.Measurements?.Count is { } measurementCount)
            {
                count = measurementCount;
            }
            else
            {
                count = 0;
            }

            if (torque is null || count <= 0)
            {
                return (null, null, WorkButtonStatus.None);
            }

            return ($"{AppResources.completed} : {count}", null, WorkButtonStatus.Completed);
        }

        /// <summary>
        /// Without pictures the result is always None with empty text, even when a quality record
        /// exists. With pictures but no quality, the count text is shown as Completed. With both,
        /// the quality status replaces the text: for example, 2 pictures and Approved give the
        /// approved text on the success colour.
        /// </summary>
        private (string, Color?, WorkButtonStatus) GetQualityCheckInfo(Quality quality, List<Picture> pictures)
        {
            var text = "";

            var hasPictures = pictures?.Count > 0;

            if (hasPictures)
            {
                text = AppResources.completed + " : " + pictures.Count;
            }

            if (quality is null || !hasPictures)
            {
                return (text, null, hasPictures ? WorkButtonStatus.Completed : WorkButtonStatus.None);
            }

            switch (quality.Status)
            {
                case QualityCheckStatus.Rejected:
                    return (AppResources.quality_check_not_approved, FailedColor, WorkButtonStatus.SpecialStatus);

                case QualityCheckStatus.Approved:
                    return (AppResources.quality_check_approved, SuccessGreenColor, WorkButtonStatus.SpecialStatus);

                case QualityCheckStatus.Updated:
                    return (AppResources.quality_check_updated, InProgressColor, WorkButtonStatus.SpecialStatus);
            }

            // Any quality status other than the three above keeps the picture count text as
            // Completed.
            return (text, null, WorkButtonStatus.Completed);
        }

        /// <summary>
        /// Null gives no badge, and InProgress gives a special in-progress badge. Closed and every
        /// other status give a plain Completed badge.
        /// </summary>
        private (string, Color?, WorkButtonStatus) GetNotificationInfo(Notification notification)
        {
            if (notification is null)
            {
                return (null, null, WorkButtonStatus.None);
            }

            switch (notification.Status)
            {
                case NotificationStatus.Closed:
                    return (null, null, WorkButtonStatus.Completed);

                case NotificationStatus.InProgress:
                    return (AppResources.quality_check_updated, InProgressColor, WorkButtonStatus.SpecialStatus);
            }

            return (null, null, WorkButtonStatus.Completed);
        }

        /// <summary>
        /// Any one of the three conditions gives no badge, so a refused or expired user sees
        /// nothing even when a weld exists. Statuses not listed below, ManualExecuting among them,
        /// also fall through to None.
        /// </summary>
        private (string, Color?, WorkButtonStatus) GetWeldingInfo()
        {
            if (_welding is null || _refuseGoToWelding || _expiredWeldingCertificate)
            {
                return (null, null, WorkButtonStatus.None);
            }

            switch (_welding.Status)
            {
                case WeldingStatus.AutomaticCanceled:
                case WeldingStatus.ButtFusionCanceled:
                case WeldingStatus.ManualCanceled:
                    return ("Canceled", null, WorkButtonStatus.Completed);
                case WeldingStatus.ButtFusionExecuting:
                case WeldingStatus.AutomaticExecuting:
                    return (AppResources.welding_status_in_progress, InProgressColor, WorkButtonStatus.SpecialStatus);

                case WeldingStatus.ManualExecuted:
                case WeldingStatus.AutomaticExecuted:
                case WeldingStatus.ButtFusionExecuted:
                    return (AppResources.executed, null, WorkButtonStatus.Completed);

                case WeldingStatus.ManualReported:
                case WeldingStatus.AutomaticReported:
                case WeldingStatus.ButtFusionReported:
                    return (AppResources.done, null, WorkButtonStatus.Completed);

            }

            return (null, null, WorkButtonStatus.None);
        }

        #endregion
    }
}
