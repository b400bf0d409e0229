using System.Threading.Tasks;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// The installed app version against the one the store offers.
    /// </summary>
    public interface ILatestVersionService
    {
        string InstalledVersionNumber { get; }

        Task<string> GetLatestVersionNumber();

        Task<bool> IsUsingLatestVersion();

        Task OpenAppInStore();
    }
}
