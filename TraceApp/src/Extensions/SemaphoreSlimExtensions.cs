/*
 * Serializes synchronous work behind a SemaphoreSlim, which is awaited without blocking the
 * caller's thread.
 */
using System.Threading;
using System.Threading.Tasks;

namespace System.Extensions
{
    /// <summary>
    /// Runs an action while holding a semaphore.
    /// </summary>
    public static class SemaphoreSlimExtensions
    {
        public static async Task Do(this SemaphoreSlim semaphore, Action action)
        {
            await semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                action();
            }
            finally
            {
                // Released in finally so a throwing action still frees the slot; the exception
                // then reaches the awaiting caller.
                semaphore.Release();
            }
        }
    }
}
