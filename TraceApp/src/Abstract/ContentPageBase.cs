using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using TraceApp.Utils;
using Xamarin.Forms;

namespace TraceApp.Abstract
{
    /// <summary>
    /// Base of the app's pages. It creates the page's view model from the container (the type a
    /// TypedContentPageBase names, else the one ViewModelNameResolver pairs with the page) and
    /// binds the page to it. Shell hands over the query NavigationService built; on appearing, the
    /// page reads back the parameters stored under its id (or, when coming back, those of
    /// GoBackAsync) and drives OnNavigatingTo, ModelInitialized (first time) and OnNavigatedTo;
    /// every appearance ends with OnAppearingDone. Disappearing calls OnNavigatedFrom.
    /// </summary>
    public class ContentPageBase : ContentPage, IQueryAttributable
    {
        public static readonly BindableProperty FlowContentProperty =
            BindableProperty.Create(nameof(FlowContent), typeof(View), typeof(ContentPageBase), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ContentPageBase)bindable).Content = (View)newValue);

        private string _navigationParameterId;
        private bool _navigatedBack;
        private bool _navigatedTo;
        private bool _parametersTaken;

        public ContentPageBase()
        {
            var container = App.CurrentApp?.Container;
            if (container == null)
            {
                return;
            }

            FlowModel = container.Resolve<IFlowModel>(typeof(IFlowModel));
            var modelType = ModelType ?? container.Resolve<IViewModelNameResolver>()?.ModelNameFromView(GetType());
            if (modelType != null)
            {
                Model = (ViewModelBase)container.Resolve(modelType);
                Model.PropertyChanged += ModelOnPropertyChanged;
                BindingContext = Model;
            }
        }

        /// <summary>
        /// Raised with the view model as sender once the page has appeared and its view model has
        /// been told about the navigation.
        /// </summary>
        public event EventHandler OnPageAppearingDone;

        public ViewModelBase Model { get; }

        /// <summary>
        /// The page's content in a guided flow; it becomes the page's Content.
        /// </summary>
        public View FlowContent
        {
            get => (View)GetValue(FlowContentProperty);
            set => SetValue(FlowContentProperty, value);
        }

        protected IFlowModel FlowModel { get; }

        /// <summary>
        /// The view model type of the page, when the page names it.
        /// </summary>
        protected virtual Type ModelType => null;

        public void ApplyQueryAttributes(IDictionary<string, string> query)
        {
            if (query.TryGetValue(NavigationService.NAVIGATION_ID, out var id))
            {
                _navigationParameterId = id;
            }

            if (query.TryGetValue(NavigationService.NAVIGATED_BACK, out var back) && bool.TryParse(back, out var isBack))
            {
                _navigatedBack = isBack;
            }
        }

        /// <summary>
        /// Called once, after the view model received its first navigation.
        /// </summary>
        public virtual void ModelInitialized()
        {
        }

        public virtual void IsVisibleChanged(bool isVisible)
        {
        }

        protected virtual void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                var parameters = TakeParameters();
                if (Model != null && parameters != null)
                {
                    await Model.OnNavigatingTo(parameters);
                    if (!_navigatedTo)
                    {
                        _navigatedTo = true;
                        ModelInitialized();
                    }

                    await Model.OnNavigatedTo(parameters);
                }

                IsVisibleChanged(true);
                await OnAppearingDone();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            IsVisibleChanged(false);
            try
            {
                if (Model != null)
                {
                    await Model.OnNavigatedFrom(new NavigationParameters());
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        protected virtual Task OnAppearingDone()
        {
            OnPageAppearingDone?.Invoke(Model, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The device's back returns as the pages' own back commands do, through GoBackAsync, so
        /// the page below hears of the return (OnNavigatingTo with NavigationMode.Back).
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if ((Model?.OnBackButtonPressed() ?? false) || base.OnBackButtonPressed())
            {
                return true;
            }
            if (Model == null || Navigation.NavigationStack.Count < 2)
            {
                return false;
            }
            App.CurrentApp.Container.Resolve<INavigationService>().GoBackAsync();
            return true;
        }

        /// <summary>
        /// The first appearance reads the parameters stored under the page's id (a New
        /// navigation); a return through GoBackAsync reads the back parameters. Other appearances
        /// (the root page shown again, a dialog closed) bring no navigation: null.
        /// </summary>
        private NavigationParameters TakeParameters()
        {
            if (_navigatedBack)
            {
                _navigatedBack = false;
                var back = NavigationService.GetBackParameters();
                NavigationService.DestroyParameters(NavigationService.NAVIGATED_BACK);
                return back;
            }

            // Taken once: an appearing while the first one's navigation runs (EntryPointView calls
            // OnAppearing from its constructor too) gets none.
            if (_navigatedTo || _parametersTaken)
            {
                return null;
            }

            _parametersTaken = true;

            var parameters = NavigationService.GetParameters(_navigationParameterId);
            NavigationService.DestroyParameters(_navigationParameterId);
            return parameters;
        }
    }
}
