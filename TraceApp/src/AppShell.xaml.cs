/*
 * Defines the application shell and the commands behind its flyout menu. The constructor keeps the
 * given navigation parameters, resolves the navigation service from the app container, creates
 * every command, then loads the XAML and shows the installed version. Most menu commands close the
 * flyout and pass a view model type to the shared navigation service without awaiting it,
 * sometimes with a flag or the home product list. When a WelcomeView is added as a child, its
 * appearing event is hooked so the stored parameters reach WelcomeViewModel and are then cleared.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.Views;
using TraceApp.Business;
using TraceApp.Utils;
using TraceApp.ViewModels;
using TraceApp.Services.Interfaces;
using TraceApp.Model.SQLTableModel;
namespace TraceApp
{
    /// <summary>
    /// app shell
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Parameters handed to the constructor, possibly null. They are passed on each time a
        /// WelcomeView finishes appearing and are cleared after the first pass, so later
        /// appearances get an empty set.
        /// </summary>
        private NavigationParameters        _navigationParameters;
        private User                        _user;
        private ICommand                    _newScanCommand;
        private ICommand                    _syncCommand;
        private ICommand                    _homeCommand;
        private ICommand                    _abdCommand;
        private ICommand                    _settingCommand;
        private ICommand                    _logoutCommand;
        private ICommand                    _userInfoCommand;
        private string                      _versionNumber;
        private ICommand                    _openMenuCommand;

        /// <summary>
        /// User
        /// </summary>
        public User User
        {
            get => _user;
            set
            {
                // Each setter in this class returns early on an equal value, so bindings are
                // notified only on a real change.
                if (Equals(_user, value)) return;
                _user = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// NewScanCommand
        /// </summary>
        public ICommand NewScanCommand
        {
            get => _newScanCommand;
            set
            {
                if (Equals(_newScanCommand, value)) return;
                _newScanCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// SyncCommand
        /// </summary>
        public ICommand SyncCommand
        {
            get => _syncCommand;
            set
            {
                if (Equals(_syncCommand, value)) return;
                _syncCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Home command
        /// </summary>
        public ICommand HomeCommand
        {
            get => _homeCommand;
            set
            {
                if (Equals(_homeCommand, value)) return;
                _homeCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Abd Command
        /// </summary>
        public ICommand AbdCommand
        {
            get => _abdCommand;
            set
            {
                if (Equals(_abdCommand, value)) return;
                _abdCommand = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Setting Command
        /// </summary>
        public ICommand SettingCommand
        {
            get => _settingCommand;
            set
            {
                if (Equals(_settingCommand, value)) return;
                _settingCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Logout command
        /// </summary>
        public ICommand LogoutCommand
        {
            get => _logoutCommand;
            set
            {
                if (Equals(_logoutCommand, value)) return;
                _logoutCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// userInfoCommand
        /// </summary>
        public ICommand UserInfoCommand
        {
            get => _userInfoCommand;
            set
            {
                if (Equals(_userInfoCommand, value)) return;
                _userInfoCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// VersionNumber
        /// </summary>
        public string VersionNumber
        {
            get => _versionNumber;
            set
            {
                if (string.Equals(_versionNumber, value, StringComparison.Ordinal)) return;
                _versionNumber = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// OpenMenuCommand
        /// </summary>
        public ICommand OpenMenuCommand
        {
            get => _openMenuCommand;
            set
            {
                if (Equals(_openMenuCommand, value)) return;
                _openMenuCommand = value;
                OnPropertyChanged();
            }
        }

        public AppShell(NavigationParameters navigationParameters = null)
        {
            _navigationParameters = navigationParameters;

            // Resolved once here and reused by NavigateTo, while OnLogout and OnUserInfoClick
            // resolve their own instances from the same container.
            _navigationService = App.CurrentApp.Container.Resolve<INavigationService>();
            // The commands are created before InitializeComponent, so they already hold values
            // when the XAML is built and its bindings first read them.
            NewScanCommand     = new Command(OnNewScanClick);
            HomeCommand        = new Command(OnHomeClick);
            AbdCommand         = new Command(OnAbdClick);
            SettingCommand     = new Command(OnSettingClick);
            SyncCommand        = new Command(SyncClick);
            LogoutCommand      = new Command(OnLogout);
            UserInfoCommand    = new Command(OnUserInfoClick);
            OpenMenuCommand    = new Command(OpenMenu);

            InitializeComponent();
            Init();
        }

        private void OpenMenu(object obj)
        {
            Current.FlyoutIsPresented = true;
        }

        /// <summary>
        /// This is async void, so the caller cannot await it and every failure is caught below and
        /// only written to the console. The server-side logout runs only when ValidateServerVersion
        /// returns true, but the stored credentials and selected login data are cleared either way.
        /// An exception skips the remaining steps, so a failing DeleteCredentialAsync, for example,
        /// leaves the user on the current page.
        /// </summary>
        private async void OnLogout(object obj)
        {
            try
            {
                Current.FlyoutIsPresented = false;
                IConnectionMonitorService connectionMonitor = App.CurrentApp.Container.Resolve<IConnectionMonitorService>();
                IAccountStoreService      accountStoreService     = App.CurrentApp.Container.Resolve<IAccountStoreService>();
                ILoginService             loginService            = App.CurrentApp.Container.Resolve<ILoginService>();
                INavigationService        navigationService       = App.CurrentApp.Container.Resolve<INavigationService>();

                if (await connectionMonitor.ValidateServerVersion())
                {
                    Authenticator authenticator = new Authenticator();
                    await authenticator.ProcessLogout();
                }
                await accountStoreService.DeleteCredentialAsync();
                await loginService.InvalidateSelectedLoginDataAsync();

                await navigationService.GoBackToLoginPage();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Resolves the navigation service again instead of using _navigationService, and does not
        /// await the navigation, so the method returns as soon as it is dispatched.
        /// </summary>
        private void OnUserInfoClick(object obj)
        {
            Current.FlyoutIsPresented = false;
            INavigationService navigationService = App.CurrentApp.Container.Resolve<INavigationService>();
            navigationService.NavigateAsync<InstallerPageViewModel>();
        }

        /// <summary>
        /// Looks for a WelcomeView first in the shell's navigation stack, then as the page of the
        /// current shell content, reached through item, section and content. The view model's
        /// product list goes to the sync page under the PRODUCTS key. If neither lookup finds a
        /// WelcomeView, the click does nothing.
        /// </summary>
        private void SyncClick(object obj)
        {
            WelcomeView              welcomeView       = Current.Navigation.NavigationStack.FirstOrDefault(x => x is WelcomeView) as WelcomeView;
            IShellContentController  contentController = CurrentItem.CurrentItem.CurrentItem;

            if (welcomeView == null)
            {
                welcomeView = contentController.Page as WelcomeView;
            }

            if (welcomeView != null)
            {
                NavigateTo<SyncViewModel>(new NavigationParameters("PRODUCTS", welcomeView.Model.ProductList));
            }
        }

        private void OnSettingClick(object obj)
        {
            NavigateTo<SettingViewModel>(new NavigationParameters("OPEN_SETTING", true));
        }

        private void OnAbdClick(object obj)
        {
            // The ABD entry reuses the welcome view model and signals it through the OPEN_ABD
            // flag, while Home navigates to the same model without parameters.
            NavigateTo<WelcomeViewModel>(new NavigationParameters("OPEN_ABD", true));
        }

        private void OnHomeClick(object obj)
        {
            NavigateTo<WelcomeViewModel>();
        }

        private void OnNewScanClick(object obj)
        {
            NavigateTo<NewScanAllViewModel>();
        }

        /// <summary>
        /// Closes the flyout first, then starts navigation without awaiting it. The extension maps
        /// the type name of T to the route and runs on the main thread, and a null parameter set is
        /// passed through unchanged.
        /// </summary>
        private void NavigateTo<T>(NavigationParameters navigationParameters = null)
        {
            Current.FlyoutIsPresented = false;
            _navigationService.NavigateAsync<T>(navigationParameters);
        }

        /// <summary>
        /// Reads the installed version through ILatestVersionService and shows it as "V. " plus the
        /// number, so 2.3.1 becomes "V. 2.3.1". A failure is only logged and leaves VersionNumber
        /// unset.
        /// </summary>
        private void Init()
        {
            try
            {
                ILatestVersionService appCenterService = App.CurrentApp.Container.Resolve<ILatestVersionService>();
                string                installedVersion = appCenterService.InstalledVersionNumber;
                VersionNumber = $"V. {installedVersion}";
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        #region Event-Handlers

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription even when the same
        /// WelcomeView instance is added again. Other children are ignored.
        /// </summary>
        private void Element_OnChildAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is WelcomeView entryPointView)
            {
                entryPointView.OnPageAppearingDone -= EntryPointViewOnAppearing;
                entryPointView.OnPageAppearingDone += EntryPointViewOnAppearing;
            }
        }

        /// <summary>
        /// Acts only when the event sender is a WelcomeViewModel. DefaultNavigationDone is awaited
        /// with the stored parameters before they are cleared, and the null-conditional covers a
        /// shell built without parameters.
        /// </summary>
        private async void EntryPointViewOnAppearing(object sender, EventArgs e)
        {
            if (sender is WelcomeViewModel model)
            {
                await model.DefaultNavigationDone(_navigationParameters);
                _navigationParameters?.Clear();
            }
        }

        #endregion
    }
}
