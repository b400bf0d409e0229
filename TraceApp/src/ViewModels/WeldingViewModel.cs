/*
 * Drives the welding page for the scanned product. On each navigation it reloads the product's
 * welding records into WeldingList, newest first, decides whether automatic welding may start, and
 * then sets the certificate badge images. Whether a CNC or auto welding is already running is kept
 * in _weldingIsInprogres. Both the electrofusion command and the auto-setup command read it and
 * show a caution alert instead of navigating. The auto-setup command can run only while IsLoading
 * is false, and the OnPropertyChanged override re-checks that whenever IsLoading changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;
using Connection = TraceApp.Model.SQLTableModel.Connection;

namespace TraceApp.ViewModels
{
    public class WeldingViewModel : ViewModelWelding
    {
        private bool _isListEmpty;
        /// <summary>
        /// Set by OnNavigatingTo to whether a CNC or auto welding is running; it stays false until
        /// the first navigation has checked.
        /// </summary>
        private bool _weldingIsInprogres;
        public bool IsListEmpty
        {
            get { return _isListEmpty; }
            set
            {
                if (_isListEmpty == value)
                    return;
                _isListEmpty = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true in the constructor and is recomputed on every OnNavigatingTo; when false,
        /// the auto-setup command shows an alert instead of navigating.
        /// </summary>
        private bool weldingAutoAuthorized;

        public bool WeldingAutoAuthorized
        {
            get { return weldingAutoAuthorized; }
            set
            {
                if (weldingAutoAuthorized == value)
                    return;
                weldingAutoAuthorized = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the image name of the auto badge; it is null until SetCertificatesBadges runs.
        /// </summary>
        private string weldingAutoBadge;

        public string WeldingAutoBadge
        {
            get { return weldingAutoBadge; }
            set
            {
                if (string.Equals(weldingAutoBadge, value, StringComparison.Ordinal))
                    return;
                weldingAutoBadge = value;
                OnPropertyChanged();
            }
        }

        private string weldingButtFusionBadge;

        public string WeldingButtFusionBadge
        {
            get { return weldingButtFusionBadge; }
            set
            {
                if (string.Equals(weldingButtFusionBadge, value, StringComparison.Ordinal))
                    return;
                weldingButtFusionBadge = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<WeldingItem> _weldingList;
        public ObservableCollection<WeldingItem> WeldingList
        {
            get { return _weldingList; }
            private set
            {
                if (Equals(_weldingList, value)) return;
                _weldingList = value;
                OnPropertyChanged();
            }
        }

        private Command _gotoWeldingManualSetupCommand;
        public Command GotoWeldingManualSetupCommand
        {
            get { return _gotoWeldingManualSetupCommand; }
            private set
            {
                if (Equals(_gotoWeldingManualSetupCommand, value)) return;
                _gotoWeldingManualSetupCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _gotoWeldingAutoSetupCommand;
        public Command GotoWeldingAutoSetupCommand
        {
            get { return _gotoWeldingAutoSetupCommand; }
            private set
            {
                if (Equals(_gotoWeldingAutoSetupCommand, value)) return;
                _gotoWeldingAutoSetupCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _gotoElectrofusionCommand;
        public Command GotoElectrofusionCommand
        {
            get { return _gotoElectrofusionCommand; }
            private set
            {
                if (Equals(_gotoElectrofusionCommand, value)) return;
                _gotoElectrofusionCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Copied from the permissions only when GetAutoNoGfAuthorized runs, so it keeps its
        /// earlier value (false at first) when the authorization check short-circuits before that
        /// call.
        /// </summary>
        public bool MscanNoGfPermission;

        /// <summary>
        /// Only the auto-setup command gets a CanExecute predicate, so the manual and electrofusion
        /// commands can always execute.
        /// </summary>
        public WeldingViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService, IScanService scanService, IDecoderFactory decoderFactory, IPicturesService picturesService, IProductImageService productImageService, IUserService userService, IAppLinkService appLinkService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService, userService, appLinkService)
        {
            WeldingList = new ObservableCollection<WeldingItem>();
            GotoWeldingManualSetupCommand = new Command(async () => await GotoWeldingManualSetupCommandHandler());
            GotoElectrofusionCommand = new Command(async () => await GotoElectrofusionCommandHandler());
            GotoWeldingAutoSetupCommand = new Command(async () => await GotoWeldingAutoSetupCommandHandler(), CanNavigateToAutoSetup);
            WeldingAutoAuthorized = true;
            WeldingButtFusionBadge = null;
            WeldingAutoBadge = null;
        }

        /// <summary>
        /// Every property change passes through here; a change to IsLoading re-evaluates
        /// CanNavigateToAutoSetup, so a bound button is enabled or disabled without any other
        /// notification.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (string.Equals(propertyName, "IsLoading"))
            {
                GotoWeldingAutoSetupCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Refuses to open the butt-fusion page while another welding is flagged as running.
        /// </summary>
        private Task GotoElectrofusionCommandHandler()
        {
            if (_weldingIsInprogres)
            {
                return UiService.OkAlert(AppResources.caution, AppResources.welding_in_progress_on_another_product);
            }

            return NavigationService.NavigateAsync<WeldingButtFusionViewModel>();
        }

        /// <summary>
        /// IsLoading is set first so that the auto-setup command is disabled for the whole reload.
        /// </summary>
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            IsLoading = true;
            await base.OnNavigatingTo(parameters);

            // Items are appended below, so the list is cleared first to avoid duplicates when the
            // page is navigated to again.
            WeldingList.Clear();
            NavigationService.ClearHistory(typeof(WorkViewModel));

            // The continuations after this point resume on the captured context, so the collection
            // and property updates below run on the UI thread.
            IEnumerable<Connection> weldings = await WeldingService.GetWeldindListAsync(ScanProperty.Id);

            // The auto check is awaited only when no CNC welding is running; either check
            // returning true marks a welding as in progress.
            bool weldingIsInprogres = await WeldingService.CheckWeldingCNCInprogessAsync();

            if (!weldingIsInprogres)
            {
                weldingIsInprogres = await WeldingService.CheckWeldingAutoInprogessAsync();
            }

            _weldingIsInprogres = weldingIsInprogres;

            // The authorization that follows short-circuits: with a welding running it is false
            // without fetching any permissions, and GetAutoNoGfAuthorized is awaited only when the
            // manufacturer type does not match the first value tested.
            IsListEmpty = !weldings.Any();
            //Check if onther welding is inprogress, or if the product is not opel and mscan without gf permission
            WeldingAutoAuthorized = weldingIsInprogres == false && (ProductManufacturerType == ManufacturerType.OPEL || await GetAutoNoGfAuthorized());

            if (!IsListEmpty)
            {
                // Records are listed by descending Date, and user names are looked up one record
                // at a time. A record without a UserId shows an empty name.
                foreach (var weldingItem in weldings.OrderByDescending(x => x.Date))
                {
                    string username = weldingItem.UserId.HasValue ? await GetUserName(weldingItem.UserId.Value) : string.Empty;

                    WeldingList.Add(new WeldingItem
                    {
                        CreatedDate = weldingItem.Created,
                        FusionNumber = weldingItem.FusionNumber,
                        Satus = weldingItem.Status,
                        SerialNumber = weldingItem.SerialNumber,
                        UserName = username
                    });
                }
            }

            // IsLoading is cleared before the badges load, so the auto-setup command becomes
            // executable while certificates are still being fetched.
            IsLoading = false;

            await SetCertificatesBadges();
        }

        private bool CanNavigateToAutoSetup()
        {
            return (!IsLoading);
        }

        private Task GotoWeldingManualSetupCommandHandler()
        {
            return NavigationService.NavigateAsync<WeldingManualSetupViewModel>();
        }

        /// <summary>
        /// An authorized product navigates. Otherwise a running welding gets the in-progress alert,
        /// and only then comes the MSCAN alert. Example: no welding running and
        /// GetAutoNoGfAuthorized returning false give the MSCAN-not-supported alert.
        /// </summary>
        private Task GotoWeldingAutoSetupCommandHandler()
        {
            if (WeldingAutoAuthorized)
                return NavigationService.NavigateAsync<WeldingAutoSetupViewModel>();
            if (_weldingIsInprogres)
                return UiService.OkAlert(AppResources.caution, AppResources.welding_in_progress_on_another_product);
            return UiService.OkAlert(AppResources.caution, AppResources.welding_mscan_is_not_supported);
        }

        /// <summary>
        /// If the product is not Opel then we only authorized MSCAN without gas valve if permission
        /// </summary>
        /// <returns></returns>
        private async Task<bool> GetAutoNoGfAuthorized()
        {
            // Permissions are fetched on each call. Example: ProductManufacturerType Other with
            // MscanNoGf false returns false, while any other manufacturer type returns true
            // whatever the permission.
            var permission = await _settingService.GetPermissionsAsync();
            MscanNoGfPermission = permission.MscanNoGf;

            // The app maker's products are authorized; another maker's product (a virtual label of
            // type Other) only when the licence allows MscanNoGf.
            return await Task.FromResult(ProductManufacturerType != ManufacturerType.Other || MscanNoGfPermission);
        }

        /// <summary>
        /// Both badges start as the exclamation image, and any non-expired certificate of the
        /// matching type switches its badge to the ok image. Types other than "electro" and "butt"
        /// are ignored, and a null list leaves both badges as exclamation. Example: an expired
        /// "electro" certificate and a valid "butt" certificate give an exclamation auto badge and
        /// an ok butt-fusion badge.
        /// </summary>
        private async Task SetCertificatesBadges()
        {
            WeldingAutoBadge = "TraceApp.Assets.pastille_exclamation_mark.png";
            WeldingButtFusionBadge = "TraceApp.Assets.pastille_exclamation_mark.png";

            // The user stored under "UserProperty" decides whose certificates are fetched.
            var user = UiService.GetProperty<User>("UserProperty");
            
            var certList = await _userService.GetCurrentCertificatesAsync(user.UserId);

            if (certList != null)
            {
                foreach (var item in certList)
                {
                    if (item.Type == "electro")
                    {
                        if (!item.Expired)
                        {
                            WeldingAutoBadge = "TraceApp.Assets.pastille_ok.png";
                        }
                    }
                    else if (item.Type == "butt")
                    {
                        if (!item.Expired)
                        {
                            WeldingButtFusionBadge = "TraceApp.Assets.pastille_ok.png";
                        }
                    }
                }
            }
        }
    }
}
