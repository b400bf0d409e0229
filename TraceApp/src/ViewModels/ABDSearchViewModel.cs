/*
 * Backs the ABD search form: it loads the construction sites, jobs and current installer once, and
 * the search command passes the AbdRequest to the results page under "SearchAbd". When the results
 * page returns with "AddAbdItems", this page hands the same parameters straight back to the page
 * before it, so the selection passes through.
 */
namespace TraceApp.ViewModels
{
    using System.Collections.Generic;
    using System.Windows.Input;
    using Business;
    using DAL;
    using Model;
    using Model.RestModel;
    using Model.SQLTableModel;
    using Services.Interfaces;
    using UserControl;
    using Utils;
    using Xamarin.Forms;

    public class ABDSearchViewModel : Abstract.ViewModelWithFooter
    {
        private CustomObservableCollections<JobModel> _jobs = new CustomObservableCollections<JobModel>();

        public CustomObservableCollections<JobModel> Jobs
        {
            get => _jobs;
            set
            {
                if (Equals(Jobs, value))
                {
                    return;
                }

                _jobs = value;
                OnPropertyChanged();
            }
        }

        private CustomObservableCollections<Installer> _installers = new CustomObservableCollections<Installer>();

        public CustomObservableCollections<Installer> Installers
        {
            get => _installers;
            set
            {
                if (Equals(Installers, value))
                {
                    return;
                }

                _installers = value;
                OnPropertyChanged();
            }
        }

        private CustomObservableCollections<ConstructionSite> _constructionSites = new CustomObservableCollections<ConstructionSite>();

        public CustomObservableCollections<ConstructionSite> ConstructionSites
        {
            get => _constructionSites;
            set
            {
                if (Equals(ConstructionSites, value))
                {
                    return;
                }

                _constructionSites = value;
                OnPropertyChanged();
            }
        }

        private ICommand

            _goBackCommand;

        public ICommand GoBackCommand
        {
            get => _goBackCommand;
            set
            {
                if (Equals(_goBackCommand, value))
                {
                    return;
                }

                _goBackCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _searchCommand;
        /// <summary>
        /// Set after the first successful Load so later returns to this page do not add the lists
        /// again.
        /// </summary>
        private bool _viewLoaded;
        /// <summary>
        /// Created once with the view model; Search passes this same instance, not a copy.
        /// </summary>
        private AbdRequest _searchRequest = new AbdRequest();
        private readonly ILoginService _loginService;
        private readonly IConstructionSiteService _constructionSiteService;

        public ICommand SearchCommand
        {
            get => _searchCommand;
            set
            {
                if (Equals(_searchCommand, value))
                {
                    return;
                }

                _searchCommand = value;
                OnPropertyChanged();
            }
        }

        public AbdRequest SearchRequest
        {
            get => _searchRequest;
            set
            {
                if (Equals(_searchRequest, value))
                {
                    return;
                }

                _searchRequest = value;
                OnPropertyChanged();
            }
        }

        public ABDSearchViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService, ILoginService loginService, IConstructionSiteService constructionSiteService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            _constructionSiteService = constructionSiteService;
            _loginService = loginService;
            GoBackCommand = new Command(GoBack);
            SearchCommand = new Command(Search);
        }

        public override async System.Threading.Tasks.Task OnNavigatedTo(NavigationParameters parameters)
        {
            await base.OnNavigatedTo(parameters);
            // Returning from the results page with a selection: forward it one step further back
            // without reloading.
            if (parameters.ContainsKey("AddAbdItems"))
            {
                await NavigationService.GoBackAsync(parameters);
            }
            else
            {
                // If Load throws, the flag stays false and the next arrival tries again.
                if (_viewLoaded == false)
                {
                    await Load();
                    _viewLoaded = true;
                }
            }
        }

        private async System.Threading.Tasks.Task Load()
        {
            // The three lookups run one after another, not in parallel.
            SelectedLoginData

                login = await _loginService.GetSelectedLoginDataAsync();
            var constructionSites = await _constructionSiteService.GetAllConstructionSites();
            var jobs = await _constructionSiteService.GetAllJobsAsync();

            // The collections are filled in a posted main-thread action that is not awaited, so
            // they may still be empty when Load returns and _viewLoaded is set.
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                Jobs.AddRange(jobs);
                ConstructionSites.AddRange(constructionSites);
                // Only the logged-in installer is offered in the installer list.
                Installers.Add(login.Installer);
            });
        }

        private void Search()
        {
            // The key "SearchAbd" has to match the one ABDSearchResultViewModel reads in its
            // OnNavigatedTo.
            var parameters = new NavigationParameters
            {
                {"SearchAbd", SearchRequest}
            };
            // The navigation call is not awaited, so the command returns before the results page
            // opens.
            NavigationService.NavigateAsync<ABDSearchResultViewModel>(parameters);
        }

        private void GoBack()
        {
            NavigationService.GoBackAsync();
        }
    }
}
