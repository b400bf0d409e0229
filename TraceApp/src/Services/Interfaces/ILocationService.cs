using System.Threading;
using System.Threading.Tasks;
using TraceApp.Model;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// The phone's own GPS.
    /// </summary>
    public interface ILocationService
    {
        Task<Position> GetPositionAsync(CancellationToken token);
    }
}
