/*
 * Runs an ABD search from a request passed in navigation and lets the user pick results to take
 * back. OnNavigatedTo reads the "SearchAbd" request and calls the ABD service with a fresh
 * cancellation source. On the main thread it wraps each returned data object in an ABDItem,
 * records the pair in _abds and adds the item to Results. Selection changes on items, and changes
 * to Results, refresh the no-data and AnyAbdSelected bindings. AddCommand sends the selected pairs
 * back under "AddAbdItems", and OnNavigatedFrom detaches the handlers and cancels a search still
 * running.
 */
namespace TraceApp.ViewModels
{
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Windows.Input;
    using Business;
    using DAL;
    using DtoConverters;
    using Extensions;
    using BRIRETO.TT.ABD.Common.DTO.Data;
    using Model;
    using Model.RestModel;
    using Services.Interfaces;
    using UserControl;
    using Utils;
    using Xamarin.Forms;

    public class ABDSearchResultViewModel : Abstract.ViewModelWithFooter
    {
        private readonly IABDService _abdService;
        
        /// <summary>
        /// Maps each returned data object to the item shown for it, so AddAbds can return the
        /// original data together with its selected item.
        /// </summary>
        private readonly
            System.Collections.Generic.Dictionary<BRIRETO.TT.ABD.Common.DTO.Data.Data, Model.ABDItem>
            _abds = new System.Collections.Generic.Dictionary<BRIRETO.TT.ABD.Common.DTO.Data.Data, Model.ABDItem>();

        /// <summary>
        /// Holds a value only while SearchAbds is awaited, so OnNavigatedFrom can cancel a search
        /// in flight.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        private CustomObservableCollections<ABDItem> _results = new CustomObservableCollections<ABDItem>();

        /// <summary>
        /// Example: with no results and a finished search without error, this is true and
        /// ShowNoData is true too; with an error, ShowNoData is false and only this one is true.
        /// </summary>
        public bool ShowNoDataOrLoading => Results.Count <= 0 || IsSearching || HasSearchError;
        public bool ShowNoData => Results.Count <= 0 && !IsSearching && !HasSearchError;

        public CustomObservableCollections<ABDItem> Results
        {
            get => _results;
            set
            {
                if (Equals(Results, value))
                {
                    return;
                }

                _results = value;
                OnPropertyChanged(nameof(ShowNoDataOrLoading));
                OnPropertyChanged(nameof(ShowNoData));
                OnPropertyChanged(nameof(AnyAbdSelected));
                OnPropertyChanged();
            }
        }

        private ICommand _goBackCommand;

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

        private ICommand _addCommand;

        public ICommand AddCommand {
            get => _addCommand;
            set
            {
                if (Equals(_addCommand, value))
                {
                    return;
                }

                _addCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true so the loading state is shown before the search has started.
        /// </summary>
        private bool _isSearching = true;

        public bool IsSearching
        {
            get => _isSearching;
            set
            {
                if (_isSearching == value)
                {
                    return;
                }

                _isSearching = value;
                OnPropertyChanged(nameof(ShowNoDataOrLoading));
                OnPropertyChanged(nameof(ShowNoData));
                OnPropertyChanged();
            }
        }

        private bool _hasSearchError;

        public bool HasSearchError
        {
            get => _hasSearchError;
            set
            {
                if (_hasSearchError == value)
                {
                    return;
                }

                _hasSearchError = value;
                OnPropertyChanged(nameof(ShowNoDataOrLoading));
                OnPropertyChanged(nameof(ShowNoData));
                OnPropertyChanged();
            }
        }

      

        public bool AnyAbdSelected {
            get
            {
                // True when at least one result is selected; false for an empty list.
                return Results.Any(x => x.IsSelected);
            }
        }

        public ABDSearchResultViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService, IABDService abdService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            _abdService = abdService;
            GoBackCommand = new Command(GoBack);
            AddCommand = new Command(AddAbds);
        }

        private void AbdsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateBindings();
        }

        private void UpdateBindings()
        {
            OnPropertyChanged(nameof(ShowNoDataOrLoading));
            OnPropertyChanged(nameof(ShowNoData));
            OnPropertyChanged(nameof(AnyAbdSelected));
        }

        public override async System.Threading.Tasks.Task OnNavigatedFrom(NavigationParameters parameters)
        {
            await base.OnNavigatedFrom(parameters);
            try
            {
                // Undoes the subscriptions made in OnNavigatedTo, including each item's
                // PropertyChanged hook, then cancels and drops any running search.
                Results.CollectionChanged -= AbdsOnCollectionChanged;
                foreach (var abdItem in Results)
                {
                    abdItem.PropertyChanged -= AbdItemOnPropertyChanged;
                }
                
                _cancellationToken?.Cancel();
                _cancellationToken?.Dispose();
                _cancellationToken = null;
            }
            catch (OperationCanceledException)
            {
                // Task were just canceled to safely close the app. 
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public override async System.Threading.Tasks.Task OnNavigatedTo(NavigationParameters parameters)
        {
            await base.OnNavigatedTo(parameters);
            try
            {
                // Subscribed on every arrival, matched by the removal in OnNavigatedFrom.
                Results.CollectionChanged += AbdsOnCollectionChanged;
                if (parameters.TryGetValueAs<string, object, AbdRequest>("SearchAbd", out var searchRequest))
                {
                    IsSearching = true;
                    _cancellationToken = new CancellationTokenSource();
                    // If the cancellation surfaces as OperationCanceledException, the method
                    // returns quietly and the finally block still sets IsSearching to false.
                    var abds = await _abdService.SearchAbds(searchRequest, _cancellationToken.Token);
                    _cancellationToken = null;
                    // A null result ends the search with no items and no error, so ShowNoData
                    // becomes true.
                    if (abds == null)
                    {
                        return;
                    }

                    // Each item gets OnItemClick as its click action, and its PropertyChanged is
                    // hooked so selection changes refresh the bindings.
                    await UiService.InvokeOnMainThreadAsync(() =>
                    {
                        foreach (var abd in abds)
                        {
                            var abdItem = AbdItemConverter.ConvertModelToABDItem(abd, OnItemClick);
                            // Dictionary.Add throws on a key that is already present; that
                            // exception reaches the general catch, which logs it and sets
                            // HasSearchError.
                            _abds.Add(abd, abdItem);
                            abdItem.PropertyChanged += AbdItemOnPropertyChanged;
                            Results.Add(abdItem);
                        }
                    });
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception e)
            {
                LoggerService.TraceException(e);
                // Any other failure is logged and shown as a search error rather than as an empty
                // result.
                HasSearchError = true;
            }
            finally
            {
                _cancellationToken = null;
                IsSearching = false;
            }
        }

        private void AbdItemOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the selection flag matters here; other item property changes are ignored.
            if (e.PropertyName == nameof(ABDItem.IsSelected))
            {
                UpdateBindings();
            }
        }

        private void OnItemClick(ABDItemClickType clickType, ABDItem abdItem, object arg3)
        {
            // A click of any kind just toggles the selection; the click type and the third
            // argument are not used.
            abdItem.IsSelected = !abdItem.IsSelected;
        }

        private async void AddAbds()
        {
            // Copies only the selected pairs into a new dictionary; if none are selected, nothing
            // happens.
            var abds =_abds.Where(x => x.Value.IsSelected).ToDictionary(x => x.Key, x => x.Value);
            if (abds.Any())
            {
                // The selected pairs go back under the "AddAbdItems" key, which ABDSearchViewModel
                // passes on when it receives them.
                await NavigationService.GoBackAsync(new NavigationParameters
                {
                    { "AddAbdItems", abds }
                }, null, true, 2);
            }
        }

        private void GoBack()
        {
            NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Lets the view force a refresh of the selection-dependent bindings.
        /// </summary>
        public void CheckBoxChanged()
        {
            UpdateBindings();
        }
    }
}
