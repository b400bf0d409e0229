/*
 * Shows an action sheet with a single map action plus cancel. Choosing map opens the geo-position
 * finder with the given position under the FindModuleABD key.
 */
using System.Threading.Tasks;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.ViewModels;
namespace TraceApp.ViewShared
{
    /// <summary>
    /// MapAssetDisplayActionHelper
    /// </summary>
    public static class MapAssetDisplayActionHelper
    {
        public static async Task ShowActionSheet(IUiService uiService, INavigationService navigationService, Position position)
        {
            string actionMap = AppResources.map;
            string result    = await uiService.DisplayActionSheet(AppResources.action, AppResources.cancel, null, actionMap);
            // Any other result, such as the cancel label, does nothing, and the navigation is
            // started without being awaited.
            if (result == actionMap)
            {
                NavigationParameters navigationParameters = new NavigationParameters { { "FindModuleABD", position } };
                navigationService.NavigateAsync<FindGeoPositionViewModel>(navigationParameters);
            }
        }
    }
}
