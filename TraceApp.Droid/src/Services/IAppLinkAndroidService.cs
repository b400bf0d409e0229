/*
 * Declares one Android service call that takes a dictionary of string arguments and asynchronously
 * returns a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TraceApp.Droid.Services
{
    public interface IAppLinkAndroidService
    {
        Task<string> RestoreFileFromNavigation(Dictionary<string, string> arguments);

    }
}
