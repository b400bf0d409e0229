using System.Collections.Generic;
using System.Threading.Tasks;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// Links to the welding app: launches it and exchanges files with it.
    /// </summary>
    public interface IAppLinkService
    {
        Task<bool> NavigateAsync(params KeyValuePair<string, string>[] param);

        Task ShareFileAsync(string fileName, string content);

        Task<string> ReadFileAsync(string fileName);

        string FormatFileNameIntentReceived(string filename);
    }
}
