/*
 * Exposes Task.Delay through IDelay, returning the delay task for the given milliseconds.
 */
using System.Threading.Tasks;
using TraceApp.Services.Interfaces;

namespace TraceApp.Services
{
    public class Delay : IDelay
    {
        public Task WaitAsync(int millisecond)
        {
            return Task.Delay(millisecond);
        }
    }
}
