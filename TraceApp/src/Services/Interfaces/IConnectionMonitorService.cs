using System.Threading.Tasks;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// Tells whether the tracking server answers with its API version.
    /// </summary>
    public interface IConnectionMonitorService
    {
        Task<bool> ValidateServerVersion();
    }
}
