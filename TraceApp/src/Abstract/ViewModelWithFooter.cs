using System;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;

namespace TraceApp.Abstract
{
    /// <summary>
    /// View model with control for each view with a footer header
    /// </summary>
    public abstract class ViewModelWithFooter : ViewModelWithHeader
    {
        #region Attributes
        /// <summary>
        /// Boolean to disable all possible action on footer header (true or false)
        /// </summary>
        private bool _disableAllCommand;

        /// <summary>
        /// Boolean to disable only work action button (true or false)
        /// </summary>
        private bool _disableWorkCommand;
        #endregion

        #region Properties
        /// <summary>
        /// DisableAllCommand property access
        /// </summary>
        public bool DisableAllCommand
        {
            get { return _disableAllCommand; }
            set
            {
                if (_disableAllCommand == value) return;
                _disableAllCommand = value;
                OnPropertyChanged(nameof(DisableAllCommand));
            }
        }

        /// <summary>
        /// DisableWorkCommand property access
        /// </summary>
        public bool DisableWorkCommand
        {
            get { return _disableWorkCommand; }
            set
            {
                if (_disableWorkCommand == value) return;
                _disableWorkCommand = value;
                OnPropertyChanged(nameof(DisableWorkCommand));
            }
        }

        /// <summary>
        /// Go to work page, footer header command button
        /// </summary>
        private Command _goToWorkCommand;

        public Command GoToWorkCommand
        {
            get { return _goToWorkCommand; }
            private set
            {
                if (Equals(_goToWorkCommand, value)) return;
                _goToWorkCommand = value;
                OnPropertyChanged(nameof(GoToWorkCommand));
            }
        }

        /// <summary>
        /// Go to welcome page, footer header command button
        /// </summary>
        private Command _goToWelcomeCommand;

        public Command GoToWelcomeCommand
        {
            get { return _goToWelcomeCommand; }
            private set
            {
                if (Equals(_goToWelcomeCommand, value)) return;
                _goToWelcomeCommand = value;
                OnPropertyChanged(nameof(GoToWelcomeCommand));
            }
        }

        /// <summary>
        /// Go to new scan page, footer header command button
        /// </summary>
        private Command _goToNewScanCommand;

        public Command GoToNewScanCommand
        {
            get { return _goToNewScanCommand; }
            private set
            {
                if (Equals(_goToNewScanCommand, value)) return;
                _goToNewScanCommand = value;
                OnPropertyChanged(nameof(GoToNewScanCommand));
            }
        }

        /// <summary>
        /// Go to setting page, footer header command button
        /// </summary>
        private Command _goToSettingCommand;

        public Command GoToSettingCommand
        {
            get { return _goToSettingCommand; }
            private set
            {
                if (Equals(_goToSettingCommand, value)) return;
                _goToSettingCommand = value;
                OnPropertyChanged(nameof(GoToSettingCommand));
            }
        }
        #endregion
        #region Constructors
        public ViewModelWithFooter(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
                                      IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService) :
                                      base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            // Each command carries a can-execute predicate. Those predicates are only re-evaluated
            // when RaiseCheckButtonEnabled runs.
            GoToWorkCommand = new Command(async () => await GoToWorkCommandHandler(), CanWorkNavigated);

            GoToWelcomeCommand = new Command(async () => await GoToWelcomeCommandHandler(), CanWelcomeNavigated);

            GoToNewScanCommand = new Command(async () => await GoToNewScanCommandHandler(), CanNewScanNavigated);

            GoToSettingCommand = new Command(async () => await GoToSettingCommandHandler(), CanSettingNavigated);
        }
        #endregion
        #region Lifecycle Methods
        /// <summary>
        /// Navigate to current page
        /// </summary>
        /// <param name="parameters">Parameters available from others view model</param>
        /// <returns>Asynchrone Task</returns>
        public override Task OnNavigatingTo(NavigationParameters parameters)
        {
            return base.OnNavigatingTo(parameters);
        }

        /// <summary>
        /// The base notification is sent first. Then only changes to the two disable flags refresh
        /// button states, because the predicates depend on them.
        /// </summary>
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Changes to ScanProperty do not trigger this refresh, even though CanWorkNavigated
            // reads the stored scan.
            if (propertyName == nameof(DisableAllCommand) || propertyName == nameof(DisableWorkCommand))
            {
                RaiseCheckButtonEnabled();
            }
        }

        public override async Task OnNavigatedTo(NavigationParameters parameters)
        {
            await base.OnNavigatedTo(parameters);

            // After arriving on a page, the buttons are refreshed because the shared scan state
            // may have changed while another page was active.
            RaiseCheckButtonEnabled();
        }
        #endregion
        #region Extend Methods
        /// <summary>
        /// During construction the commands may still be null, so a flag change raised before they
        /// are assigned would throw here.
        /// </summary>
        private void RaiseCheckButtonEnabled()
        {
            GoToWorkCommand.ChangeCanExecute();
            GoToWelcomeCommand.ChangeCanExecute();
            GoToNewScanCommand.ChangeCanExecute();
            GoToSettingCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Check if work page can be navigated
        /// </summary>
        /// <returns>Return if true or false the footer button action (work)</returns>
        protected virtual bool CanWorkNavigated() => (!DisableAllCommand && (!DisableWorkCommand) && (UiService.GetProperty<ScanProperty>("ScanProperty") != null));

        /// <summary>
        /// Check if synchronize page can be navigated
        /// </summary>
        /// <returns>Return if true or false the footer button action (sync)</returns>
        protected virtual bool CanSyncNavigated() => !DisableAllCommand;

        /// <summary>
        /// Check if setting page can be navigated
        /// </summary>
        /// <returns>Return if true or false the footer button action (setting)</returns>
        protected virtual bool CanSettingNavigated() => !DisableAllCommand;

        /// <summary>
        /// Check if new scan page can be navigated
        /// </summary>
        /// <returns>Return if true or false the footer button action (new scan)</returns>
        protected virtual bool CanNewScanNavigated() => !DisableAllCommand;

        /// <summary>
        /// Check if welcome page can be navigated
        /// </summary>
        /// <returns>Return if true or false the footer button action (welcome)</returns>
        protected virtual bool CanWelcomeNavigated() => !DisableAllCommand;
        /// <summary>
        /// Navigate to work page
        /// </summary>
        /// <returns>Asynchrone Task</returns>
        private Task GoToWorkCommandHandler()
        {
            return NavigationService.NavigateAsync<WorkViewModel>();
        }

        /// <summary>
        /// Navigate to welcome page
        /// </summary>
        /// <returns>Asynchrone Task</returns>
        private Task GoToWelcomeCommandHandler()
        {
            return NavigationService.NavigateAsync<WelcomeViewModel>();
        }

        /// <summary>
        /// Navigate to new scan page
        /// </summary>
        /// <returns>Asynchrone Task</returns>
        private Task GoToNewScanCommandHandler()
        {
            return NavigationService.NavigateAsync<NewScanAllViewModel>();
        }

        /// <summary>
        /// Navigate to setting page
        /// </summary>
        /// <returns>Asynchrone Task</returns>
        private Task GoToSettingCommandHandler()
        {
            return NavigationService.NavigateAsync<SettingViewModel>();
        }
        #endregion
    }
}
