// Stand-in for EnterpriseLibrary.TransientFaultHandling (not served here): a retry policy that runs an
// async action again, up to retryCount more times, while the strategy calls the failure transient.
using System;
using System.Threading.Tasks;

namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    public interface ITransientErrorDetectionStrategy
    {
        bool IsTransient(Exception ex);
    }

    public class RetryPolicy
    {
        private readonly ITransientErrorDetectionStrategy _strategy;
        private readonly int _retryCount;

        public RetryPolicy(ITransientErrorDetectionStrategy errorDetectionStrategy, int retryCount)
        {
            _strategy = errorDetectionStrategy ?? throw new ArgumentNullException(nameof(errorDetectionStrategy));
            _retryCount = retryCount;
        }

        public async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> taskFunc)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return await taskFunc().ConfigureAwait(false);
                }
                catch (Exception ex) when (attempt < _retryCount && _strategy.IsTransient(ex))
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100 * (attempt + 1))).ConfigureAwait(false);
                }
            }
        }
    }
}
