/*
 * Backs the settings page: it lists the languages of the Lang enum, applies a newly chosen
 * language, and offers help, a full reset and logout. OnNavigatingTo fills the language list on a
 * New navigation and selects the entry matching the stored "CurrentLang" property. Only then does
 * it attach SettingViewModel_PropertyChanged, so setting the initial selection does not change the
 * language. The handler is detached at the start of OnNavigatingTo and again in OnNavigatedFrom,
 * so it is never attached twice. A later change of SelectedLanguage updates the culture, saves it
 * and navigates to this view model again.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TinyMessenger;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Messages;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    public class SettingViewModel : ViewModelWithFooter
    {
        #region Protected Fields
        protected readonly IAccountStoreService _accountStoreService;
        protected readonly IInitializationService _initializationService;

        protected readonly ILanguageService _languageService;
        protected readonly IUploadService _uploadService;
        protected readonly IScanService _scanService;
        protected readonly IPicturesService _picturesService;
        protected readonly IConnectionMonitorService _monitorService;
        protected readonly ILoginService _loginService;
        protected readonly ILocalize _localize;
        #endregion

        #region Private fields

        private ObservableCollection<LanguageModel>? _languageSource;
        private LanguageModel? _selectedLanguage;
        /// <summary>
        /// Used only to publish a LanguageChangedMessage when the selected language changes.
        /// </summary>
        private ITinyMessengerHub _messenger;
        #endregion

        #region Binding property
        public ObservableCollection<LanguageModel>? LanguageSource
        {
            get => _languageSource;
            private set
            {
                if (Equals(LanguageSource, value)) return;
                _languageSource = value;
                OnPropertyChanged(nameof(LanguageSource));
            }
        }

        public LanguageModel? SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                if (Equals(_selectedLanguage, value)) return;
                _selectedLanguage = value;
                OnPropertyChanged(nameof(SelectedLanguage));
            }
        }

        /// <summary>
        /// Names the LanguageModel member used as each entry's display text. Because this is a
        /// plain string, renaming that member means changing this value too.
        /// </summary>
        public string LanguageSourceDisplayMember => "DisplayName";
        /// <summary>
        /// Prefixes a fixed label to the app version reported by Xamarin.Essentials
        /// VersionTracking.
        /// </summary>
        public string CurrentVersion => $"CONNECT Conrivo v{VersionTracking.CurrentVersion}";


        #endregion

        #region  Command
        private Command? _helpCommand;
        public Command? HelpCommand
        {
            get => _helpCommand;
            private set
            {
                if (Equals(_helpCommand, value)) return;
                _helpCommand = value;
                OnPropertyChanged(nameof(HelpCommand));
            }
        }

        private Command? _resetCommand;
        public Command? ResetCommand
        {
            get => _resetCommand;
            private set
            {
                if (Equals(_resetCommand, value)) return;
                _resetCommand = value;
                OnPropertyChanged(nameof(ResetCommand));
            }
        }

        private Command? _logoutCommand;
        public Command? LogoutCommand
        {
            get => _logoutCommand;
            private set
            {
                if (Equals(_logoutCommand, value)) return;
                _logoutCommand = value;
                OnPropertyChanged(nameof(LogoutCommand));
            }
        }
        #endregion

        #region constructor
        public SettingViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, 
            ICommonService commonService,ISettingService settingService,
            IAccountStoreService accountStoreService, IInitializationService initializationService,
            IUploadService uploadService, IScanService scanService, IPicturesService picturesService, 
             ITinyMessengerHub messenger, ILanguageService languageService, IConnectionMonitorService monitorService,
             ILoginService loginService, ILocalize localize)
            : base(uiService, navigationService, loggerService,weldingService, productService, commonService,settingService)
        {
            _messenger = messenger;
            _accountStoreService = accountStoreService??throw new ArgumentNullException(nameof(accountStoreService));
            _initializationService = initializationService??throw new ArgumentNullException(nameof(initializationService));
            _languageService = languageService??throw new ArgumentNullException(nameof(languageService));
            _uploadService = uploadService ?? throw new ArgumentNullException(nameof(uploadService));
            _scanService = scanService??throw new ArgumentNullException(nameof(scanService));
            _picturesService = picturesService??throw new ArgumentNullException(nameof(picturesService));
            _monitorService = monitorService??throw new ArgumentNullException(nameof(monitorService));
            _loginService = loginService??throw new ArgumentNullException(nameof(loginService));
            _localize = localize ?? throw new ArgumentNullException(nameof(localize));
            LanguageSource = new ObservableCollection<LanguageModel>();

            // Command takes a void action, so each async handler is wrapped in an async lambda
            // that nothing awaits.
            HelpCommand = new Command(async () => await HelpCommandHandler());
            ResetCommand = new Command(async () => await ResetCommandHandler());
            LogoutCommand = new Command(async () => await LogoutCommandHandler());
        }
        #endregion

        #region Overrides

        

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {

            await base.OnNavigatingTo(parameters);

            // Detaching first keeps the handler from being attached twice when this method runs
            // again. It also stops the selection assignment below from triggering a language
            // change.
            PropertyChanged -= SettingViewModel_PropertyChanged;

            if (parameters?.NavigationMode == NavigationMode.New)
            {

                // Builds one entry per Lang value, using the enum's description as the display
                // name and the value itself as LanguageEnum.
                var langsDic =
                    AttributeHelper.EnumToList<Lang>().Select(x => new LanguageModel
                        (displayName: AttributeHelper.GetEnumDescription(x), 
                        languageEnum: x));
                foreach (var lang in langsDic)
                {
                    LanguageSource.Add(lang);
                }

            }

            // Reads the language that SettingViewModel_PropertyChanged saves under the same
            // "CurrentLang" key.
            Lang currentlang = UiService.GetProperty<Lang>("CurrentLang");
            // Single needs exactly one entry whose LanguageEnum equals the stored language and
            // throws if none or several match. Later non-New entries reuse the list built on the
            // New one.
            SelectedLanguage = LanguageSource?.Single(x => x.LanguageEnum == currentlang);

            PropertyChanged += SettingViewModel_PropertyChanged;
        }

        public override Task OnNavigatedTo(NavigationParameters parameters)
        {
            // The navigation history is cleared only on a New navigation, before the base handling
            // runs.
            if (parameters?.NavigationMode == NavigationMode.New)
            {
                NavigationService.ClearHistory();
            }

            return base.OnNavigatedTo(parameters);

           
        }
        public override async Task OnNavigatedFrom(NavigationParameters parameters)
        {
            await base.OnNavigatedFrom(parameters);

            PropertyChanged -= SettingViewModel_PropertyChanged;

        }

        #endregion

        #region handler commands


        /// <summary>
        /// The server-side logout runs only when the server version validates. Deleting
        /// credentials, invalidating the login data and returning to the entry point happen either
        /// way.
        /// </summary>
        private async Task LogoutCommandHandler()
        {
            if (await _monitorService.ValidateServerVersion())
            {
                var auth = new Authenticator();
                await auth.ProcessLogout();
            }

            await _accountStoreService.DeleteCredentialAsync();

            await _loginService.InvalidateSelectedLoginDataAsync();
            await _navigationService.NavigateAsync<EntryPointViewModel>(null, null, true);
        }



        async Task HelpCommandHandler()
        {
            await NavigationService.NavigateAsync<HelpSettingViewModel>(null, null, true);
        }
        /// <summary>
        /// Asks for confirmation first, and declining leaves everything unchanged.
        /// </summary>
        async Task ResetCommandHandler()
        {
            if (await UiService.YesNoAlert(AppResources.caution, AppResources.are_you_sure))
            {
                await _accountStoreService.DeleteCredentialAsync();

                // Credentials are deleted first. Then tables, pictures and stored properties are
                // cleared concurrently, the language is handled only after all three finish, and
                // navigation comes last.
                await Task.WhenAll(_initializationService.DeleteAllTable(), _uploadService.DeleteAllPictures()
                   , UiService.ClearProperties());
               _languageService.ManageLanguage();
                await NavigationService.NavigateAsync<EntryPointViewModel>(null, null, true);
            }
        }
        #endregion

        #region Setting navigation override
        /// <summary>
        /// Overrides the base class's answer with a constant false for the settings page.
        /// </summary>
        protected override bool CanSettingNavigated()
        {
            return false;
        }
        #endregion

        #region event from binding attr

        /// <summary>
        /// This is async void because it is an event handler. It reacts only when SelectedLanguage
        /// changes to a non-null value.
        /// </summary>
        private async void SettingViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedLanguage) && SelectedLanguage!=null)
            {
                // The enum member's name is used as the culture name, so every Lang member name
                // must be one CultureInfo accepts or this constructor throws.
                var cult = new CultureInfo(SelectedLanguage.LanguageEnum.ToString());

                _localize.SetLocale(cult);
                // Both the platform locale and the resource culture are set before the message is
                // published, so subscribers see the new culture.
                AppResources.Culture = cult;
               // The publish is not awaited, so saving the property below does not wait for
               // subscribers.
               _messenger.PublishAsync(new LanguageChangedMessage(this));

                // Saved under "CurrentLang", the key OnNavigatingTo reads to preselect the
                // language.
                await UiService.SavePropertyAsync("CurrentLang", SelectedLanguage.LanguageEnum);


                // Navigates to this same view model type again, after the culture has been
                // switched.
                await NavigationService.NavigateAsync<SettingViewModel>(null, null, false);
            }

        }
        #endregion
    }
}
