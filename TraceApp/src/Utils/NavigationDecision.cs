/*
 * Collects an ordered list of candidate targets, each with an optional condition and parameters,
 * starting with BeginWith and extended by chained Or calls. Navigate then goes to the first
 * candidate whose condition is null or returns true, and only to that one. If no condition holds,
 * nothing happens.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Abstract;

namespace TraceApp.Utils
{
    public class NavigationDecision
    {
        /// <summary>
        /// Static, so each BeginWith call replaces the service for every existing instance, and
        /// Navigate uses whichever service was set last.
        /// </summary>
        private static INavigationService _navigationService;
        private List<(Func<bool>, Type, NavigationParameters)> _viewModels = new List<(Func<bool>, Type, NavigationParameters)>();

        private NavigationDecision(Func<bool> condition, Type type, NavigationParameters navigationParameters)
        {
            Add(condition, type, navigationParameters);
        }

        public async Task Navigate()
        {
            foreach ((Func<bool> func, Type modelType, NavigationParameters navigationParameters) navigation in _viewModels)
            {
                // A null condition counts as true, so an Or without a condition acts as a fallback
                // and hides any later candidate; for example, BeginWith<A>(() => false).Or<B>()
                // navigates to B.
                if (navigation.func == null || navigation.func())
                {
                    // The target type's short Name is the route name given to the service; the
                    // break stops evaluation of later conditions.
                    await _navigationService.NavigateAsync(navigation.modelType.Name, navigation.navigationParameters, null, true);
                    break;
                }
            }
        }

        private NavigationDecision Add(Func<bool> condition, Type type, NavigationParameters navigationParameters = null)
        {
            _viewModels.Add((condition, type, navigationParameters));
            return this;
        }
        
        public static NavigationDecision BeginWith<T>(INavigationService navigationService, Func<bool> condition, NavigationParameters navigationParameters = null) where T : ViewModelBase
        {
            return BeginWith(navigationService, condition, typeof(T), navigationParameters);
        }
        
        public static NavigationDecision BeginWith(INavigationService navigationService, Func<bool> condition, Type modelType, NavigationParameters navigationParameters = null)
        {
            _navigationService = navigationService;
            return new NavigationDecision(condition, modelType, navigationParameters);
        }
        
        public NavigationDecision Or<T>(Func<bool> condition = null, NavigationParameters navigationParameters = null) where T : ViewModelBase
        {
            return Or(typeof(T), condition, navigationParameters);
        }

        public NavigationDecision Or(Type modelType, Func<bool> condition = null, NavigationParameters navigationParameters = null)
        {
            Add(condition, modelType, navigationParameters);
            return this;
        }
    }
}
