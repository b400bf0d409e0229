/*
 * Navigates with Xamarin.Forms Shell and passes data through a static dictionary rather than the
 * route. A forward navigation stores its parameters under a new GUID and puts only that id and the
 * target name in the query, so a page can read them with GetParameters and remove them with
 * DestroyParameters. A back navigation stores its parameters under the fixed NAVIGATED_BACK key,
 * read by GetBackParameters. The other methods prune the Shell navigation stack by view-model
 * type, by flow sequence, or everything between root and current page, resolving page types
 * through the name resolver and the flow linker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;
using TraceApp.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TraceApp.Utils
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Shared by all instances; entries stay until DestroyParameters removes them, and the
        /// NAVIGATED_BACK entry is overwritten by each GoBackAsync.
        /// </summary>
        public static Dictionary<string, NavigationParameters> Parameters { get; } = new Dictionary<string, NavigationParameters>();

        private readonly IViewModelNameResolver _viewModelNameResolver;
        private IFlowPageModelLinker _flowPageModelLinker;
        public const string NAVIGATION_TYPE_NAME = "NavigationTypeName";
        public const string NAVIGATION_ID = "NavigationParameterId";
        public const string NAVIGATED_BACK = "NavigatedBack";

        public NavigationService(IViewModelNameResolver viewModelNameResolver, IFlowPageModelLinker flowPageModelLinker)
        {
            _flowPageModelLinker = flowPageModelLinker;
            _viewModelNameResolver = viewModelNameResolver;
        }
        
        public static NavigationParameters GetBackParameters()
        {
            var defaultParameters = new NavigationParameters {NavigationMode = NavigationMode.Back};

            Parameters.TryGetValue(NAVIGATED_BACK, out var navigationParameters);
            return navigationParameters ?? defaultParameters;
        }

        /// <summary>
        /// The argument is used only as a dictionary key, either a navigation id or NAVIGATED_BACK;
        /// a null or empty key, or one not stored, yields a new empty set in New mode.
        /// </summary>
        public static NavigationParameters GetParameters(string modelType)
        {
            var defaultParameters = new NavigationParameters {NavigationMode = NavigationMode.New};

            if (!string.IsNullOrEmpty(modelType))
            {
                if (!Parameters.TryGetValue(modelType, out var navigationParameters))
                {
                    return defaultParameters;
                }

                return navigationParameters;
            }

            return defaultParameters;
        }
        
        public void RemoveViewModelHistory<TViewModel>() where TViewModel : ViewModelBase
        {
            RemoveViewModelHistory(typeof(TViewModel));
        }

        public void RemoveViewModelHistory(params Type[] models)
        {
            foreach (Type model in models)
            {
                RemoveViewModelHistory(model);
            }
        }
        
        public void RemoveViewModelHistory(Type type)
        {
            try
            {
                // A copy of the stack is taken so that RemovePage inside the loop does not change
                // the collection being enumerated.
                var navigationStack = Shell.Current.Navigation.NavigationStack.ToList();
                var lastNavPage = navigationStack.LastOrDefault();
                
                Type pageType = _viewModelNameResolver.ViewNameFromModel(type);

                var all = navigationStack.Where(navPage => navPage?.GetType() == pageType).ToList();

                if (all.Any())
                {
                    foreach (Page navigationPage in all)
                    {
                        // The top page is kept even when it has the given type, since it is the
                        // page on screen.
                        if (navigationPage != lastNavPage)
                        {
                            Shell.Current.Navigation.RemovePage(navigationPage);
                        }
                        else
                        {
                            Console.WriteLine("Ignore last page.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing Shell.Current, is only written to the console
                // and never reaches the caller.
                Console.WriteLine(e);
            }
        }

        public void CleanUpNavigationFromSequenceFlow(List<FlowSequence> flowSequences, ContentPageBase currentPage)
        {
            try
            {
                // Only ContentPageBase pages are considered; the ToList copy allows removal while
                // looping.
                var pages = Shell.Current.Navigation.NavigationStack.Where(x => x is ContentPageBase).ToList();

                // FindIndex gives -1 when no step is current, so any page whose flow appears in
                // the list then counts as later.
                var currentStepSequenceIndex = flowSequences.FindIndex(x => x.IsCurrentStep);

                var flowSequenceInfo = _flowPageModelLinker.GetFlowSequenceInfo(currentPage.Model.GetType());
                
                var checkResult  = new List<FlowSequenceInfoAttribute>();

                if (flowSequenceInfo != null)
                {
                    // When the current page belongs to a flow, the non-entry steps of every other
                    // flow are collected, and pages of those types are removed below.
                    checkResult = _flowPageModelLinker.GetSubsequentFlowSequenceInfo();
                    checkResult.RemoveAll(x => x.FlowKey == flowSequenceInfo.FlowKey);
                }

                for (int i = 0; i < pages.Count; i++)
                {
                    ContentPageBase page = (ContentPageBase) pages[i];
                    
                    // A model type that is not marked gives FlowKey.None, and its index is -1
                    // unless the list contains None.
                    var flowKey = _flowPageModelLinker.FindFlowKeyByModelType(page.Model.GetType());

                    var modelFlowIndex = flowSequences.FindIndex(x => x.FlowKey == flowKey);

                    if (checkResult.Any(x => x.PageType == page.GetType()))
                    {
                        Shell.Current.Navigation.RemovePage(page);
                        continue;
                    }
                    
                    // Removes other instances of the current page's own type, keeping the current
                    // one.
                    if (currentPage != page &&  currentPage.GetType() == page.GetType())
                    {
                        Shell.Current.Navigation.RemovePage(page);
                        continue;
                    }
                    
                    
                    // Removes pages of flows listed after the current step; for example, with
                    // flows [A, B current, C], index 1 is current, a C page (index 2) is removed
                    // and an A page is kept.
                    if (modelFlowIndex >= 0 && modelFlowIndex > currentStepSequenceIndex)
                    {
                        Shell.Current.Navigation.RemovePage(page);
                    }

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public void RecreateRootPage()
        {
            // Replacing the main page with a new AppShell drops the whole page hierarchy; it is
            // posted to the main thread so callers on any thread can use it.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                App.CurrentApp.MainPage = new AppShell();
            });
        }

        private static bool HasNothingToRemove(List<Page> navigationStack)
        {
            return navigationStack.Count <= 1;
        }
        
        /// <summary>
        /// Keeps the first (root) and last (current) pages and any ContentPageBase whose model type
        /// is listed; every other page is removed. An empty list ignores nothing.
        /// </summary>
        public void ClearHistory(params Type[] modelsToIgnores)
        {
            var navigationStack = Shell.Current.Navigation.NavigationStack.ToList();
            var welcomeView = navigationStack.FirstOrDefault();
            var current = navigationStack.LastOrDefault();
            foreach (Page navigationPage in navigationStack)
            {
                if (navigationPage != welcomeView && navigationPage != current)
                {
                    if (navigationPage is ContentPageBase basePage && modelsToIgnores.Any(x => x == basePage.Model.GetType()))
                    {
                        continue;
                    }

                    Shell.Current.Navigation.RemovePage(navigationPage);
                }
            }
        }

        public async Task<bool> GoBackAsync(NavigationParameters parameters = null, bool? useModalNavigation = null,
            bool animated = true, int numberOfPageToSkip = 1)
        { 
            if (parameters == null)
            {
                parameters = new NavigationParameters();
            }
            // The mode is forced to Back even on passed-in parameters, which are stored under the
            // fixed key so the page shown after popping can read them through GetBackParameters.
            parameters.NavigationMode = NavigationMode.Back;
            
            Parameters[NAVIGATED_BACK] = parameters;

            var pagesToPop = new System.Text.StringBuilder();

            // One ".." per page to pop, so a value of 3 builds "../../.." and any value of 1 or
            // less pops a single page; the query then carries NavigatedBack=True.
            pagesToPop.Append("..");

            if (numberOfPageToSkip > 1)
            {
                for (int i = 1; i < numberOfPageToSkip; i++)
                {
                    pagesToPop.Append("/..");
                }
            }

            var response = $"{pagesToPop.ToString()}?{NAVIGATED_BACK}={true.ToString()}";
            await Shell.Current.GoToAsync(new ShellNavigationState(response));
            // Always true once the Shell navigation completes; failures surface as exceptions
            // instead.
            return true;
        }

        public async Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            try
            {
                // A substring test, so any name containing WelcomeView matches; without a Shell
                // yet, a new AppShell is created with the parameters, and nothing is stored or
                // routed.
                if (name.Contains(nameof(WelcomeView)) && !(App.CurrentApp.MainPage is AppShell))
                {
                    App.CurrentApp.MainPage = new AppShell(parameters);
                    return;
                }
                
                // A fresh GUID per call keeps repeated navigations to the same page from
                // overwriting each other's parameters.
                var parameterId = Guid.NewGuid().ToString();
                
                if (parameters == null)
                {
                    parameters = new NavigationParameters();
                }
                parameters.NavigationMode = NavigationMode.New;

                Parameters[parameterId] = parameters;

                // For the name WorkView this gives
                // "WorkView?NavigationTypeName=WorkView&NavigationParameterId=" followed by the
                // GUID.
                var nav =
                    $"{name}?{NAVIGATION_TYPE_NAME}={name}&{NAVIGATION_ID}={parameterId}";

                if (App.CurrentApp.MainPage is AppShell && name.Contains(nameof(WelcomeView)))
                {
                    // With a Shell already shown, WelcomeView is reached by popping to root and
                    // handing the parameters directly to NavigatedToRoot instead of pushing a
                    // route.
                    await Shell.Current.Navigation.PopToRootAsync();
                    var currentPage = (App.CurrentApp.MainPage as AppShell)?.CurrentPage;
                    var welcomeView = currentPage as WelcomeView;
                    welcomeView?.NavigatedToRoot(parameters);
                    return;
                }

                await Shell.Current.GoToAsync(new ShellNavigationState(nav));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Unlike the stack-pruning methods, failures here are logged and then rethrown to
                // the caller.
                throw;
            }
        }
        
        public Task GoBackToLoginPage()
        {
            App.CurrentApp.MainPage = new ShellWelcome();
            return Task.CompletedTask;
        }
        
        public static void DestroyParameters(string navigationParameterId)
        {
            // A null or empty id and an id not stored are both ignored.
            if (string.IsNullOrEmpty(navigationParameterId))
            {
                return;
            }
            
            if (Parameters.ContainsKey(navigationParameterId))
            {
                Parameters.Remove(navigationParameterId);
            }
        }
    }
}
