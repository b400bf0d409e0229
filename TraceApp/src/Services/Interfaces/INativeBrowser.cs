using System.Threading.Tasks;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// Opens a page in the system browser and gives back the link the page ends on (the sign-in
    /// redirect).
    /// </summary>
    public interface INativeBrowser
    {
        Task<string> LaunchBrowserAsync(string url);
    }
}
