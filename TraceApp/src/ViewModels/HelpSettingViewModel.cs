/*
 * Backs a help page with three commands: two navigate to the QC list and icon-description pages,
 * and one opens the help documents in a browser at a URL built from the selected login region.
 */
using System;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    /// <summary>
    /// Adds the login service to the footer base; it is used only to find the region's tracking
    /// URL.
    /// </summary>
    public class HelpSettingViewModel : ViewModelWithFooter
    {
        public HelpSettingViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService, ILoginService loginService)
          : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            // A null login service fails construction at once.
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            // Async handlers are wrapped in lambdas because Command takes a synchronous delegate,
            // so each command returns at its handler's first await.
            OpenHelpDocumentsCommand = new Command(async () => await this.OpenHelpDocumentsCommandHandler());
            GotoQAListCommand = new Command(async () => await GoToQA());
            GotoIconDescriptionCommand = new Command(async () => await GoToIconDescription());
        }
        protected readonly ILoginService _loginService;

        private Command gotoQAListCommand;
        private Command gotoIconDescriptionCommand;
        private Command openHelpDocumentsCommand;

        #region PublicMethods

        /// <summary>
        /// The setters raise PropertyChanged only on a real change. They are private, so the
        /// commands are assigned once, in the constructor.
        /// </summary>
        public Command GotoQAListCommand
        {
            get => gotoQAListCommand;
            private set
            {
                if (Equals(gotoQAListCommand, value))
                    return;

                gotoQAListCommand = value;
                OnPropertyChanged(nameof(GotoQAListCommand));
            }
        }

        public Command GotoIconDescriptionCommand
        {
            get => gotoIconDescriptionCommand;
            private set
            {
                if (Equals(gotoIconDescriptionCommand, value))
                    return;

                gotoIconDescriptionCommand = value;
                OnPropertyChanged(nameof(GotoIconDescriptionCommand));
            }
        }

        public Command OpenHelpDocumentsCommand
        {
            get => openHelpDocumentsCommand;
            private set
            {
                if (Equals(openHelpDocumentsCommand, value))
                    return;

                openHelpDocumentsCommand = value;
                OnPropertyChanged(nameof(OpenHelpDocumentsCommand));
            }
        }
        #endregion

        private async Task GoToQA()
        {
            await this.NavigationService.NavigateAsync<QCListViewModel>();
        }
        
        private async Task GoToIconDescription()
        {
            await this.NavigationService.NavigateAsync<HelpViewModel>();
        }
        private async Task OpenHelpDocumentsCommandHandler()
        {
            // Reads the stored login data for the chosen region; its Region.tracking_url is the
            // base of the help link.
            var region =await _loginService.GetSelectedLoginDataAsync();
            // The two parts are joined as plain strings with no separator added, so any slash
            // between them must already be in one of the values.
            var url = region.Region.tracking_url + Constant.HELP_PATH;
            // SystemPreferred lets the platform choose an in-app browser view where one is
            // available.
            await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }
    }
}
