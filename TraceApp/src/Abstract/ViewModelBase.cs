using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TraceApp.Annotations;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.ViewModels;

namespace TraceApp.Abstract
{
    /// <summary>
    /// The Base ViewModel
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        #region Attributes
        /// <summary>
        /// Allow to manage services to access controllers
        /// </summary>
        private readonly IUiService _uiService;
        /// <summary>
        /// Allow to exchange attributes values between view models
        /// </summary>
        protected readonly INavigationService _navigationService;
        /// <summary>
        /// Service to show on application logs
        /// </summary>
        private readonly ILoggerService _loggerService;
        /// <summary>
        /// Service to handle SQLite tables for welding module
        /// </summary>
        private readonly IWeldingService _weldingService;
        /// <summary>
        /// Service to handle SQLite tables about product and scan
        /// </summary>
        private readonly IProductService _productService;
        /// <summary>
        /// Service for general requests on database
        /// </summary>
        private readonly ICommonService _commonService;
        #endregion

        #region Properties
        /// <summary>
        /// IUiService property access
        /// </summary>
        protected IUiService UiService => _uiService;

        /// <summary>
        /// INavigationService property access
        /// </summary>
        protected INavigationService NavigationService => _navigationService;

        /// <summary>
        /// ILoggerService property access
        /// </summary>
        protected ILoggerService LoggerService => _loggerService;

        /// <summary>
        /// IWeldingService property access
        /// </summary>
        protected IWeldingService WeldingService => _weldingService;

        /// <summary>
        /// ICommonService property access
        /// </summary>
        protected ICommonService CommonService => _commonService;

        /// <summary>
        /// IProductService property access
        /// </summary>
        protected IProductService ProductService => _productService;

        /// <summary>
        /// Help for manipulation current scan (use by nested view model)
        /// </summary>
        private ScanProperty _scanProperty;

        protected ScanProperty ScanProperty
        {
            get => _scanProperty;
            set
            {
                if (Equals(_scanProperty, value)) return;

                _scanProperty = value;
                OnPropertyChanged(nameof(ScanProperty));
            }
        }

        /// <summary>
        /// Allow to set activity indicator visibility
        /// </summary>
        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;

            set
            {
                if (_isLoading == value) return;
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
        #endregion

        #region View Model Constructor
        /// <summary>
        /// ViewModelBase constructor (integrate all service)
        /// </summary>
        /// <param name="uiService">Manage services to access controllers</param>
        /// <param name="navigationService">Exchange attributes values between view models</param>
        /// <param name="loggerService">Show on application logs</param>
        /// <param name="weldingService">Service to handle SQLite tables for welding module</param>
        /// <param name="productService">Service to handle SQLite tables about product and scan</param>
        /// <param name="commonService">Service for general requests on database</param>
        public ViewModelBase(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
                             IWeldingService weldingService, IProductService productService, ICommonService commonService)
        {
            // Every service is required. A null argument fails immediately here rather than at its
            // first use.
            _uiService = uiService ?? throw new ArgumentNullException(nameof(uiService));
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            _loggerService = loggerService ?? throw new ArgumentNullException(nameof(loggerService));
            _weldingService = weldingService ?? throw new ArgumentNullException(nameof(weldingService));
            _productService = productService ?? throw new ArgumentNullException(nameof(productService));
            _commonService = commonService ?? throw new ArgumentNullException(nameof(commonService));
        }
        #endregion

        #region Life-cycle methods
        /// <summary>
        /// Invoked when the Page is navigating from the one to another.
        /// Live-cycle method, invoke before any analyze from main activity.
        /// Occur before "OnNavigatingFrom", "Construcor", "OnNavigatedTo" and "OnNavigatingTo" method from other ViewModel.
        /// </summary>
        /// <param name="parameters"></param>
        public virtual Task OnNavigatedFrom(NavigationParameters parameters)
        {
            return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// Invoked when the Page has been navigated to.
        /// Live-cycle method, invoke after analyze from main activity.
        /// Occur before "OnNavigatedFrom", "Constructor", "OnNavigatingTo" and "OnNavigatingFrom" method from other ViewModel.
        /// Occur after "OnNavigatingTo" method, before OnNavigatingFrom method.
        /// </summary>
        /// <param name="parameters"></param>
        public virtual Task OnNavigatedTo(NavigationParameters parameters)
        {
            return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// Invoked when the Page is being navigated to.
        /// Live-cycle method, invoke after "OnNavigatedFrom", before main activity.
        /// Occur after "OnNavigatedFrom", before "Constructor", "OnNavigatedTo" and "OnNavigatingFrom" method from other ViewModel.
        /// Occur before "OnNavigatedTo" method.
        /// </summary>
        /// <param name="parameters"></param>
        public virtual Task OnNavigatingTo(NavigationParameters parameters)
        {
            // Each page reloads the current scan from shared UI state on every navigation. A null
            // value means no scan is in progress.
            ScanProperty = UiService.GetProperty<ScanProperty>("ScanProperty");

            return Task.FromResult<bool>(true);
        }

        protected virtual async Task ManageUnauthorizedException()
        {
            // When the "OFFLine" flag is set, an unauthorized response is left alone and no
            // navigation to the download page happens.
            if (!UiService.GetProperty<bool>("OFFLine"))
            {
                await NavigationService.NavigateAsync<DownloadWaiterViewModel>();
            }
        }
        #endregion

        #region Other Methods
        /// <summary>
        /// Invoked when the Page back button is pressed.
        /// Returning true will Cancel the backward Navigation
        /// </summary>
        public virtual bool OnBackButtonPressed()
        {
            // While loading is in progress, the back button is blocked.
            return IsLoading;
        }
        #endregion

        #region Extend Methods
        /// <summary>
        /// Handle the URL the application was opened with, if any
        /// </summary>
        /// <returns>Async task</returns>
        public async Task HandleAppUrl()
        {
            // App.url holds the link that opened the app. It is cleared after parsing so the same
            // link is never handled twice.
            if (string.IsNullOrEmpty(App.url))
                return;
            this.LoggerService.TraceDebug("Url call received: {0}", App.url);

            IsLoading = true;
            var queries = GetParams(App.url);
            App.url = string.Empty;

            // Only links carrying an "output" query parameter lead anywhere. Any other link is
            // parsed and then dropped.
            if (queries.Any() && queries.ContainsKey("output"))
            {
                await HandleABDParams(queries);
            }

            // This is not inside a finally block. If HandleABDParams throws, IsLoading stays true
            // and the back button remains blocked.
            IsLoading = false;
        }

        /// <summary>
        /// Navigate to wanted Page (ABD page or/or login page)
        /// Should be always used to navigate.
        /// </summary>
        /// <typeparam name="TViewModel">Page will use its ViewModel</typeparam>
        /// <param name="parameters"></param>
        /// <param name="useModalNavigation"></param>
        /// <param name="animated"></param>
        /// <returns></returns>
        private Task NavigateAsync<TViewModel>(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) where TViewModel : ViewModelBase
        {
            // If login bypass is off, every target is redirected to the entry point. Without a
            // current scan, every target except ABD goes to welcome.
            var isABD = (typeof(TViewModel) == typeof(ABDViewModel));
            if (!UiService.GetProperty<bool>("BypassLogin"))
            {
                return this.NavigationService.NavigateAsync<EntryPointViewModel>(parameters, useModalNavigation, animated);
            }
            else if (ScanProperty == null && !isABD)
            {
                return this.NavigationService.NavigateAsync<WelcomeViewModel>(parameters, useModalNavigation, animated);
            }

            return NavigationService.NavigateAsync<TViewModel>(parameters, useModalNavigation, animated);
        }

        /// <summary>
        /// Extract all query params
        /// </summary>
        /// <param name="uri">url containing query</param>
        /// <returns>Key, value pairs</returns>
        private System.Collections.Generic.Dictionary<string, string> GetParams(string uri)
        {
            // The pattern captures key=value pairs that follow ? or &. Pairs without "=" are
            // skipped, and a value stops at & or #. For example, "?output=a%20b&x=1" gives
            // {output:"a b", x:"1"}. A duplicate key makes ToDictionary throw.
            return System.Text.RegularExpressions.Regex.Matches(uri, "[\\?&](([^&=]+)=([^&=#]*))", System.Text.RegularExpressions.RegexOptions.None)
            .Cast<System.Text.RegularExpressions.Match>()
            .ToDictionary(
                m => System.Uri.UnescapeDataString(m.Groups[2].Value),
                m => System.Uri.UnescapeDataString(m.Groups[3].Value)
            );
        }

        /// <summary>
        /// Navigate to ABD page, adding param output.
        /// </summary>
        /// <param name="param">input params from request</param>
        /// <returns></returns>
        private async Task HandleABDParams(System.Collections.Generic.Dictionary<string, string> param)
        {
            //Open ABD ViewModel
            var navParams = new NavigationParameters
            {
                { "AbdOutput", param["output"] }
            };

            await NavigateAsync<ABDViewModel>(navParams);
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Is property notifier
        /// </summary>
        /// <param name="propertyName">Property where a change occur</param>
        [NotifyPropertyChangedInvocator]
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Notification is routed through the interceptor, which decides how and where the
            // event is actually raised.
            PropertyChangedNotificationInterceptor.Intercept(this, () =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }, propertyName);
        }
        #endregion
    }
}
