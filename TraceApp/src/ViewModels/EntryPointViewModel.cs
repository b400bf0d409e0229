/*
 * Drives the login entry page: it authenticates, lets the user pick a region, licence and
 * installer, and stores that choice before moving on to DownloadWaiterViewModel. On a new
 * navigation it creates the tables and initialises the local database, then tries BypassLogin,
 * which needs a stored valid selection, a stored credential and a successful token refresh. A
 * manual login gets a credential from Authenticator, saves it and loads LoginData. The three
 * selection properties cascade: choosing a region filters the licences, and choosing a licence
 * filters the installers, each defaulting to its first item. NextCommandhandler checks the
 * selection, clears licence data when the region or licence has changed, then saves the selection
 * and navigates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.Model.Models;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Utils;
using Xamarin.Forms;
using SkiaSharp;
using TraceApp.Abstract;
using TraceApp.Business.Services;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using Region = TraceApp.Model.SQLTableModel.Region;


namespace TraceApp.ViewModels
{
    public class EntryPointViewModel : ViewModelBase
    {
        #region -- Private Members/Properties --

        #region ---- Services ----

        /// <summary>
        /// Created in the constructor rather than injected; DoLogin gets its credential from it and
        /// DoLogout uses it for the server-side logout.
        /// </summary>
        private readonly Authenticator Authenticator;

        #endregion

        #region ---- Commands ----
        private Command _loginCommand;
        private Command _guessLoginCommand;
        private Command _logoutCommand;

        private Command _nextCommand;
        #endregion

        #region ---- Fields ----

        /// <summary>
        /// Turned on only after a login whose data does not hold exactly one region, one licence
        /// and one installer; DoLogout turns it off again.
        /// </summary>
        private bool _enableSelectionPanel;
        private bool _enableLoginButton;
        /// <summary>
        /// Source that the region and licence setters filter against; ClearLoginInformations sets
        /// it back to null.
        /// </summary>
        private LoginData _LoginData;

        private Region _selectedRegion;
        private List<Region> _regionsItems;

        private Licence _selectedLicence;
        private List<Licence> _licencesItems;

        private Installer _selectedInstaller;
        private List<Installer> _installersItems;

        private bool _openAbdAfter;
        #endregion

        #endregion

        #region -- Public Properties --

        public Command LoginCommand
        {
            get => _loginCommand;
            private set
            {
                if (Equals(_loginCommand, value)) return;
                _loginCommand = value;
                OnPropertyChanged();
            }
        }
        public Command GuessLoginCommand
        {
            get => _guessLoginCommand;
            private set
            {
                if (Equals(_guessLoginCommand, value)) return;
                _guessLoginCommand = value;
                OnPropertyChanged();
            }
        }

        public Command LogoutCommand
        {
            get => _logoutCommand;
            private set
            {
                if (Equals(_logoutCommand, value)) return;
                _logoutCommand = value;
                OnPropertyChanged();
            }
        }
        public Command NextCommand
        {
            get => _nextCommand;
            private set
            {
                if (Equals(_nextCommand, value)) return;
                _nextCommand = value;
                OnPropertyChanged();
            }
        }

        public bool EnableSelectionPanel
        {
            get => _enableSelectionPanel;
            set
            {
                if (_enableSelectionPanel == value)
                    return;

                _enableSelectionPanel = value;
                OnPropertyChanged();
            }
        }
        public bool EnableLoginButton
        {
            get => _enableLoginButton;
            set
            {
                if (_enableLoginButton == value)
                    return;

                _enableLoginButton = value;
                OnPropertyChanged();
            }
        }

        public LoginData LoginData
        {
            get => _LoginData;
            set
            {
                if (Equals(_LoginData, value))
                    return;

                _LoginData = value;
                OnPropertyChanged();
            }
        }
         /// <summary>
        /// SelectedRegion changed
        /// </summary>
        public Region SelectedRegion
        {
            get => _selectedRegion;
            set
            {
                if (Equals(_selectedRegion, value))
                    return;

                _selectedRegion = value;
                if (_selectedRegion != null)
                {
                    // Needs LoginData to be set whenever a non-null region is assigned. Example:
                    // region id 3, with licences A (region_id 3) and B (region_id 5), gives
                    // LicencesItems [A]. SelectedLicence then becomes A, which in turn filters the
                    // installers by A.id.
                    LicencesItems = LoginData.licences.Where(x => x.region_id == _selectedRegion.id).ToList();
                }
                else
                {
                    // A null region empties the licences, and the null licence that follows
                    // empties the installers; ClearLoginInformations depends on this chain.
                    LicencesItems = new List<Licence>();
                }
                SelectedLicence = LicencesItems.FirstOrDefault();
               
                // Raised after the cascade, so listeners see the licence and installer lists
                // already matching the new region.
                OnPropertyChanged();
            }
        }
        public List<Region> RegionsItems
        {
            get => _regionsItems;
            set
            {
                // List<T> keeps reference equality, so assigning a new list with the same contents
                // still raises the notification.
                if (Equals(RegionsItems, value))
                    return;

                _regionsItems = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// SelectedLicence changed
        /// </summary>
        public Licence SelectedLicence
        {
            get => _selectedLicence;
            set
            {
                if (Equals(_selectedLicence, value))
                    return;

                _selectedLicence = value;
                if (_selectedLicence != null)
                {
                    InstallersItems = LoginData.installers.Where(x => x.licence_id == _selectedLicence.id).ToList();
                }
                else
                {
                    InstallersItems = new List<Installer>();
                }
                SelectedInstaller = InstallersItems.FirstOrDefault();
                OnPropertyChanged();                
            }
        }
        public List<Licence> LicencesItems
        {
            get => _licencesItems;
            set
            {
                if (Equals(LicencesItems, value))
                    return;

                _licencesItems = value;
                OnPropertyChanged();
            }
        }
        public Installer SelectedInstaller
        {
            get => _selectedInstaller;
            set
            {
                if (Equals(_selectedInstaller, value))
                    return;

                _selectedInstaller = value;
                OnPropertyChanged();
            }
        }
        public List<Installer> InstallersItems
        {
            get => _installersItems;
            set
            {
                if (Equals(InstallersItems, value))
                    return;

                _installersItems = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Name of the item property to show for each list entry; all three lists use "name".
        /// </summary>
        public string LicenseItemDisplayMember => "name";
        public string InstallerItemDisplayMember => "name";
        public string RegionItemDisplayMember => "name";

        /// <summary>
        /// Sent as the "ABD_ADDED" navigation parameter when BypassLogin skips the login page.
        /// </summary>
        public bool OpenAbdAfter
        {
            get => _openAbdAfter;
            set
            {
                if (_openAbdAfter == value)
                    return;

                _openAbdAfter = value;
                OnPropertyChanged();
            }
        }


        #region -- Services --

        protected readonly IAccountStoreService _accountStoreService;
        protected readonly ILoginService _loginService;
        protected readonly IConnectionMonitorService _monitorService;
        protected readonly IInitializationService _initializationService;
        protected readonly IUploadService _uploadService;
        private readonly ILocalDataBase _localDataBase;

        #endregion
        #endregion // -- Public Properties --

        #region ---- Constructor ----
        /// <summary>
        /// Set only by DoLogin; OnNavigatingTo checks it after its delay to decide whether to
        /// re-enable the login button.
        /// </summary>
        Credential _credential;
        /// <summary>
        /// Holds the pending authentication task while DoLogin awaits it.
        /// </summary>
        Task<Credential> _test;
        public EntryPointViewModel(ILoginService loginService, IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, IAccountStoreService accountStoreService, IConnectionMonitorService monitorService, IInitializationService initializationService, ILocalDataBase localDataBase, IUploadService uploadService)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            _localDataBase = localDataBase;
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
            _monitorService = monitorService ?? throw new ArgumentNullException(nameof(monitorService));
            _initializationService = initializationService ?? throw new ArgumentNullException(nameof(initializationService));
            _uploadService = uploadService ?? throw new ArgumentNullException(nameof(uploadService));

            // Goes to SyncViewModel without authenticating.
            GuessLoginCommand = new Command(GuessLoginClicked);
            Authenticator = new Authenticator();
            LoginCommand = new Command(async () => await DoLogin());
            LogoutCommand = new Command(async () => await DoLogout());
            NextCommand = new Command(async () => await NextCommandhandler());

            // Starts the lists empty rather than null, so bindings have a source before any login.
            RegionsItems = new List<Region>();
            LicencesItems = new List<Licence>();
            InstallersItems = new List<Installer>();
        }

        #endregion

        private void GuessLoginClicked(object obj)
        {
            // The navigation task is discarded and not awaited, so this handler returns at once
            // and does not observe its exceptions.
            _ = NavigationService.NavigateAsync<SyncViewModel>();

        }
        #region ---- Overrides ----
        public async override Task OnNavigatedTo(NavigationParameters parameters)
        {
            await base.OnNavigatedTo(parameters);
            // Runs each time the page is shown, after the base handling.
            NavigationService.ClearHistory();
        }

        public async override Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            // Setup runs only for a New navigation. The tables are created before the local
            // database is initialised, and the login button stays disabled while this runs.
            if (parameters.NavigationMode == NavigationMode.New)
            {
                await _initializationService.CreateAllTable();
                EnableSelectionPanel = false;
                EnableLoginButton = false;
                await _localDataBase.Init();
                // When it returns true the page has already navigated away, so the button is left
                // disabled.
                if (!await BypassLogin())
                {
                    EnableLoginButton = true;
                }
            }

            // After one second the button is enabled whenever DoLogin has not produced a
            // credential. BypassLogin never sets _credential, so this also happens after a
            // successful bypass.
            await Task.Delay(1000);
            if (_credential is null)
            {
                EnableLoginButton = true;
            }
        }

        #endregion

        #region ---- Methods ----
        public async Task DoLogin()
        {
            try
            {
                // Disabling the button first prevents a second login from starting while this one
                // runs. Resetting _credential means a failed attempt leaves it null.
                EnableLoginButton = false;
                _credential = null;

                try
                {
                    _test = Authenticator.ProcessLogin(false);
                    _credential = await _test;
                }
                catch (System.Exception e)
                {
                    // An exception from the authenticator is only written to the console and is
                    // then handled as a missing credential, which re-enables the button.
                    Console.WriteLine(e);

                }

                if (_credential == null)
                {
                    EnableLoginButton = true;
                }

                else
                {
                    EnableLoginButton = false;
                    // Resumes on the captured context, so the bound properties below are set on
                    // the UI thread.
                    await _accountStoreService.SaveCredentialAsync(_credential);

                    await FetchLoginInformations();
                    // Example: 1 region and 2 licences shows the selection panel; 1, 1 and 1 goes
                    // straight on with the first items that FetchLoginInformations chose.
                    if ((LoginData.regions.Count() != 1) || (LoginData.licences.Count() != 1) || (LoginData.installers.Count() != 1))
                    {
                        EnableSelectionPanel = true;
                    }
                    else
                    {
                        await NextCommandhandler();
                    }

                }
            }
            catch (System.Exception e)
            {
                // Failures in saving the credential, fetching data or continuing are caught here,
                // and the user can try to log in again.
                Console.WriteLine(e);
                EnableLoginButton = true;
            }
        }

        public async Task DoLogout()
        {
            // Hidden first, so the selection panel is gone even if the later steps throw.
            EnableSelectionPanel = false;

            try
            {
                // The server logout is attempted only when the version check succeeds. A
                // TaskCanceledException is swallowed so the local cleanup still runs; any other
                // exception leaves this method before the cleanup.
                bool IsAvailable = await _monitorService.ValidateServerVersion();
                if (IsAvailable)
                {
                    await Authenticator.ProcessLogout();
                }
            }
            catch (TaskCanceledException)
            {
            }

            // Empties LoginData and the selection chain before the stored credential is deleted.
            ClearLoginInformations();
            await _accountStoreService.DeleteCredentialAsync();
            EnableLoginButton = true;
        }

        public async Task<bool> BypassLogin()
        {
            // Returns false when any of these holds: no stored selection, a selection that is not
            // valid, no stored credential, or a failed token refresh. Returns true only after
            // navigating.
            SelectedLoginData loginData = await _loginService.GetSelectedLoginDataAsync();
            bool credentialAvailable = await _accountStoreService.CheckCredentialAvailableAsync();

            if (loginData == null || !loginData.IsValid || !credentialAvailable)
            {
                return false;
            }

            if (!await _loginService.RefreshTokenAsync())
            {
                return false;
            }

            // Go to next page
            var parameters = new NavigationParameters { { "ABD_ADDED", OpenAbdAfter } };
            // No selection is saved here; the stored selection from an earlier NextCommandhandler
            // is reused.
            await NavigationService.NavigateAsync<DownloadWaiterViewModel>(parameters);

            return true;
        }
        public async Task NextCommandhandler()
        {
            // The alerts are queued to the main thread and not awaited, so the method goes on
            // without waiting for them. The credential check only decides whether alerts appear;
            // saving below depends only on the three selections.
            UiService.BeginInvokeOnMainThread(async () =>
            {
                if (!await _accountStoreService.CheckCredentialAvailableAsync())
                {
                    return;
                }


                if (SelectedRegion == null)
                {
                    await UiService.OkAlert(AppResources.caution, $"{AppResources.please_select} {AppResources.region_login}");
                    return;
                }

                if (SelectedLicence == null)
                {
                    await UiService.OkAlert(AppResources.caution, $"{AppResources.please_select} {AppResources.licence}");
                    return;
                }

                if (SelectedInstaller == null)
                {
                    await UiService.OkAlert(AppResources.caution, $"{AppResources.please_select} {AppResources.installer}");
                }
            });

            // The same null checks are repeated here because the queued lambda cannot stop this
            // method.
            if (SelectedRegion == null || SelectedLicence == null || SelectedInstaller == null)
            {
                return;
            }

            SelectedLoginData selectedLoginData = new SelectedLoginData()
            {
                Region = SelectedRegion,
                RegionId = SelectedRegion.id,
                Installer = SelectedInstaller,
                InstallerId = SelectedInstaller.id,
                Licence = SelectedLicence,
                LicenceId = SelectedLicence.id
            };

            // Must run before the save, because it compares the new choice against the selection
            // stored earlier.
            await ClearLastLicenceDataIfNeeded(selectedLoginData);

            await _loginService.SaveSelectedLoginDataAsync(selectedLoginData);
            // Stored with the value true after the selection is saved.
            await UiService.SavePropertyAsync("BypassLogin", true);

            await NavigationService.NavigateAsync<DownloadWaiterViewModel>();

        }
        #endregion

        #region ---- Private helpers ----

        private async Task FetchLoginInformations()
        {
        // LoginData must be assigned before SelectedRegion, because the region setter reads
        // LoginData.licences. Setting the first region cascades to the first licence and the first
        // installer.
        LoginData logindata = await _loginService.GetLoginData();
            LoginData = logindata;
            RegionsItems = LoginData.regions;
            SelectedRegion = RegionsItems.FirstOrDefault();
        }

        private void ClearLoginInformations()
        {
            LoginData = null;
            // If SelectedRegion was already null the setter returns early, and the licence and
            // installer lists keep their contents.
            SelectedRegion = null;
        }

        private async Task ClearLastLicenceDataIfNeeded(SelectedLoginData selectedLoginData)
        {
            SelectedLoginData lastLoginData = await _loginService.GetSelectedLoginDataAsync();

            // No last login data, don't clear licence data
            if (lastLoginData == null)
            {
                // With no earlier stored selection, there is nothing to compare and nothing is
                // cleared.
                return;
            }

            // Region OR licence change, database need reimport
            if (lastLoginData.RegionId != selectedLoginData.RegionId
                || lastLoginData.LicenceId != selectedLoginData.LicenceId)
            {
                // Read before ClearProperties and written back afterwards, so the preload flag
                // survives the clear.
                bool has_complete_database_preload = UiService.GetProperty("DatabasePreloadCompleted", false);
                await _initializationService.DeleteLicenseData();
                await _uploadService.DeleteAllPictures();
                await UiService.ClearProperties();
                await UiService.SavePropertyAsync("DatabasePreloadCompleted", has_complete_database_preload);
            }
        }

        #endregion
    }
}
