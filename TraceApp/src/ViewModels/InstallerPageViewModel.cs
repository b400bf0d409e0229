/*
 * Presents the signed-in user's login and current certificates, plus a command to go back. On a
 * New navigation, OnNavigatingTo reads the User stored under "UserProperty" through UiService and
 * copies its Login. It then awaits RetrieveOperator, which asks the user service for that user's
 * current certificates and publishes them as a list. The constructor validates the extra services
 * and builds BackCommand, while the inherited services go straight to ViewModelWithFooter.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    public class InstallerPageViewModel : ViewModelWithFooter
    {
        #region Fields
        
        /// <summary>
        /// Refreshed on every navigation to this page, before the base call; RetrieveOperator reads
        /// its UserId, so it must be set before that method runs.
        /// </summary>
        User _userProperty;

        #endregion

        #region Services

        protected readonly IScanService _scanService;
        protected readonly IUserService _userService;
        protected readonly IGenericDataService _genericDataService;
        protected readonly IGeoLocationService _geoLocationService;
        protected readonly IQualityCheckService _qualityCheckService;
        protected readonly IPicturesService _picturesService;
        protected readonly INotificationService _notificationService;

        #endregion

        #region Properties

        private Command _backCommand;

        /// <summary>
        /// Gets the command to navigate back to the previous page.
        /// </summary>
        public Command BackCommand
        {
            get => _backCommand;
            private set
            {
                // Reference comparison, so reassigning the same Command instance raises no
                // notification.
                if (Equals(_backCommand, value)) { return; }
                _backCommand = value;
                OnPropertyChanged("BackCommand");
            }
        }


        private string _login;

        public string Login
        {
            get => _login;
            set
            {
                // string.Equals on two strings compares ordinally and treats two nulls as equal,
                // so only a real change raises PropertyChanged.
                if (string.Equals(_login, value)) { return; }
                _login = value;
                OnPropertyChanged(nameof(Login));
            }
        }


        private string _supervisorEmail;

        public string SupervisorEmail
        {
            get => _supervisorEmail;
            set
            {
                if (string.Equals(_supervisorEmail, value)) { return; }
                _supervisorEmail = value;
                OnPropertyChanged(nameof(SupervisorEmail));
            }
        }


        private List<Certificate> _certificates;

        /// <summary>
        /// Current certificates of the user.
        /// </summary>
        public List<Certificate> Certificates
        {
            get => _certificates;
            set
            {
                // List<T> raises no change events of its own, so the page learns of new
                // certificates only through this property. Because the comparison is by reference,
                // each fresh list from RetrieveOperator always notifies.
                if (Equals(Certificates, value)) { return; }
                _certificates = value;
                OnPropertyChanged("Certificates");

            }
        }


        #endregion

        #region Constructor

        public InstallerPageViewModel(
            IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            ISettingService settingService,
            IScanService scanService,
            IUserService userService,
            IQualityCheckService qualityCheckService,
            IGenericDataService genericDataService,
            IPicturesService picturesService,
            INotificationService notificationService,
            IGeoLocationService geoLocationService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            // Each extra service is required: a null argument throws ArgumentNullException naming
            // that parameter, before any property is set.
            _scanService = scanService ?? throw new System.ArgumentNullException(nameof(scanService));
            _userService = userService ?? throw new System.ArgumentNullException(nameof(userService));
            _genericDataService = genericDataService ?? throw new System.ArgumentNullException(nameof(genericDataService));
            _geoLocationService = geoLocationService ?? throw new System.ArgumentNullException(nameof(geoLocationService));
            _qualityCheckService = qualityCheckService ?? throw new System.ArgumentNullException(nameof(qualityCheckService));
            _picturesService = picturesService ?? throw new System.ArgumentNullException(nameof(picturesService));
            _notificationService = notificationService ?? throw new System.ArgumentNullException(nameof(notificationService));

            // Login holds the text "login" until a New navigation copies the stored user's login
            // over it.
            Login = "login";

            #region Properties initialization

            // The lambda captures the navigationService parameter itself and navigates back with
            // animation each time the command executes.
            BackCommand = new Command(async () =>
            {
                await navigationService.GoBackAsync(animated: true);
            });
            #endregion

        }




        #endregion

        #region Init and dispose

        public override async System.Threading.Tasks.Task OnNavigatingTo(NavigationParameters parameters)
        {
            // Read on every navigation, not only New ones, and before the base call, so
            // _userProperty reflects whatever User is stored at that moment.
            _userProperty = UiService.GetProperty<User>("UserProperty");
            await base.OnNavigatingTo(parameters);

            if (parameters?.NavigationMode == NavigationMode.New)
            {
                // The login is set and notified before the certificate request is awaited, so it
                // can appear while that request is still pending.
                Login = _userProperty.Login;
                await RetrieveOperator();
            }
        }

        #endregion


        #region API


        private async System.Threading.Tasks.Task RetrieveOperator()
        {
            // Awaits the service for the stored user's UserId and copies the result into a new
            // List with ToList; any exception from the service propagates out through
            // OnNavigatingTo.
            Certificates = (await _userService.GetCurrentCertificatesAsync(_userProperty.UserId)).ToList();
        }

        #endregion

    }
}
