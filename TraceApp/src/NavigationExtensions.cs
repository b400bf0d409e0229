using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using TraceApp.Views;
using TraceApp.Utils;
namespace TraceApp
{
    public static class NavigationExtensions
    {
        /// <summary>
        /// Maps a view model type to its view by replacing every "ViewModel" in the
        /// assembly-qualified name with "View", e.g. TraceApp.ViewModels.SyncViewModel becomes
        /// TraceApp.Views.SyncView. Falls back to NotAvailableView when no such type exists.
        /// </summary>
        private static Type FindView(Type viewModelType)
        {
            return Type.GetType(viewModelType.AssemblyQualifiedName.Replace("ViewModel", "View")) ?? typeof(NotAvailableView);
        }

        /// <summary>
        /// Pushes a new Page of type TView onto the application Navigation.
        /// </summary>
        /// <typeparam name="TViewModel">
        /// </typeparam>
        /// <param name="navigationService">
        /// </param>
        /// <param name="parameters">
        /// </param>
        /// <param name="useModalNavigation">
        /// </param>
        /// <param name="animated">
        /// </param>
        /// <param name="forceReload">
        /// Asks for the target to load its data again. Every navigation through NavigationService
        /// already gives the target page a new navigation (and the root page its NavigatedToRoot),
        /// so there is nothing more to do for it.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public static Task NavigateAsync<TViewModel>(this INavigationService navigationService, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true, bool forceReload = false)
        {
            // Only the view model's short type name is passed as the route. The call is marshalled
            // to the main thread so it can be made from any thread.
            return MainThread.InvokeOnMainThreadAsync(() => navigationService.NavigateAsync(typeof(TViewModel).Name, parameters, useModalNavigation, animated));
        }
    }
}
