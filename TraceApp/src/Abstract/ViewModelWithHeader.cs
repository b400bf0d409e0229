/*
 * Holds the header values of a page: the signed-in user, the installer and customer names, and the
 * last sync time, along with the display values derived from them. Each setter raises
 * PropertyChanged only when its value changes, and it also raises the change for every property
 * derived from that value. OnNavigatingTo reloads all of these after the base navigation: the user
 * and the sync date come from UiService properties, and the names come from the setting service's
 * header information. A failure is logged rather than thrown, so the navigation goes on.
 * OnHeaderClicked opens the InstallerPageViewModel page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Helpers;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;

namespace TraceApp.Abstract
{
    /// <summary>
    /// View model of a page with the app header: the signed-in user, the installer and customer of
    /// the selected licence and the last sync. They are read again on each navigation to the page;
    /// tapping the header opens the user's page.
    /// </summary>
    public abstract class ViewModelWithHeader : ViewModelBase
    {
        protected readonly ISettingService _settingService;

        private User _userProperty;
        private string _installerName;
        private string _customerName;
        private DateTime? _lastSync;

        public ViewModelWithHeader(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
                                   IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService) :
                                   base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            _settingService = settingService ?? throw new ArgumentNullException(nameof(settingService));
            // The command is created once per view model; each tap starts a new navigation.
            OnHeaderClicked = new Command(async () => await NavigationService.NavigateAsync<InstallerPageViewModel>());
        }

        public ICommand OnHeaderClicked { get; }

        /// <summary>
        /// The signed-in user, kept under the UI property of the same name.
        /// </summary>
        public User UserProperty
        {
            get => _userProperty;
            set
            {
                // Equals(object, object) uses reference equality unless User overrides Equals, so
                // a new User instance with the same data still notifies.
                if (Equals(_userProperty, value)) return;
                _userProperty = value;
                OnPropertyChanged(nameof(UserProperty));
                // UserName is read from UserProperty, so its binding must be refreshed too.
                OnPropertyChanged(nameof(UserName));
            }
        }

        public string UserName => UserProperty?.Name;

        public string InstallerName
        {
            get => _installerName;
            set
            {
                // The comparison is ordinal, so a change in case alone (for example "acme" to
                // "Acme") still notifies.
                if (string.Equals(_installerName, value, StringComparison.Ordinal)) return;
                _installerName = value;
                OnPropertyChanged(nameof(InstallerName));
            }
        }

        public string CustomerName
        {
            get => _customerName;
            set
            {
                if (string.Equals(_customerName, value, StringComparison.Ordinal)) return;
                _customerName = value;
                OnPropertyChanged(nameof(CustomerName));
            }
        }

        public DateTime? LastSync
        {
            get => _lastSync;
            set
            {
                // Both null counts as equal; two DateTime values are equal when their ticks match,
                // whatever their Kind.
                if (Equals(_lastSync, value)) return;
                _lastSync = value;
                OnPropertyChanged(nameof(LastSync));
                // LastSyncIsVisible, LastDateSynch and LastTimeSynch all derive from LastSync, so
                // each is raised here.
                OnPropertyChanged(nameof(LastSyncIsVisible));
                OnPropertyChanged(nameof(LastDateSynch));
                OnPropertyChanged(nameof(LastTimeSynch));
            }
        }

        public bool LastSyncIsVisible => LastSync.HasValue;

        /// <summary>
        /// The short date pattern ("d") of the current culture is applied after conversion to local
        /// time: a UTC value of 22:30 shows the next day's date in a UTC+2 zone. The result is null
        /// when there has been no sync.
        /// </summary>
        public string LastDateSynch => LastSync?.ToLocalTime().ToString("d");

        /// <summary>
        /// The short time pattern ("t") of the current culture, taken from the same local time.
        /// </summary>
        public string LastTimeSynch => LastSync?.ToLocalTime().ToString("t");

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            try
            {
                // The user is stored under the UI property key "UserProperty".
                UserProperty = UiService.GetProperty<User>(nameof(UserProperty));
                LastSync = UiService.GetProperty<DateTime?>(UiProperty.SyncDate);
                // A null header result leaves both names null, which clears them in the header.
                var header = await _settingService.GetHeaderInformationAsync();
                InstallerName = header?.InstallerName;
                CustomerName = header?.CustomerName;
            }
            catch (Exception e)
            {
                // Values already set before the failure are kept.
                LoggerService.TraceException(e);
            }
        }
    }
}
