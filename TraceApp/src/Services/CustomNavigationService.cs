/*
 * Navigation helper whose two history methods have empty bodies and whose back check answers true
 * whatever navigation service it receives.
 */
using Xamarin.Essentials;
using TraceApp.Utils;

namespace TraceApp.Services
{
    public class CustomNavigationService
    {
        /// <summary>
        /// Its body is empty, so a call changes nothing, whatever the type argument.
        /// </summary>
        public void RemoveViewModelHistory<TViewModel>(INavigationService currentNavigationService)
        {
            
        }

        public void ClearHistory(INavigationService currentNavigationService)
        {
        }

        /// <summary>
        /// Reports true for any argument, including null.
        /// </summary>
        public bool CanGoBack(INavigationService currentNavigationService)
        {
            return true;
        }
    }
}
