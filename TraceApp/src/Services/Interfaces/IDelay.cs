using System.Threading.Tasks;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// A wait the view models await, kept behind an interface so it can be shortened.
    /// </summary>
    public interface IDelay
    {
        Task WaitAsync(int millisecond);
    }
}
