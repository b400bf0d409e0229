/*
 * Declares one asynchronous call that opens the app's settings.
 */
using System.Threading.Tasks;

namespace TraceApp.Utils
{
    public interface IAppLauncher
    {
        Task OpenAppSettings();
    }
}
