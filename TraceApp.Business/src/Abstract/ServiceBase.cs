using System;
using System.Threading.Tasks;
using TraceApp.DAL;
using TraceApp.Model;

namespace TraceApp.Business.Abstract
{
    /// <summary>
    /// Abstract class for services. It contains the baseurl of the API.
    /// </summary>
    public abstract class ServiceBase
    {
        /// <summary>
        /// The login service
        /// </summary>
        protected readonly ILoginService _loginService;
        /// <summary>
        /// The logger service
        /// </summary>
        protected readonly ILoggerService _loggerService;
        /// <summary>
        /// The network service
        /// </summary>
        protected readonly INetworkService _networkService;
        /// <summary>
        /// The URI provider
        /// </summary>
        protected IUriProvider _provider;

        /// <summary>
        /// Login service accessor
        /// </summary>
        /// <value>
        /// The login service.
        /// </value>
        protected ILoginService LoginService => _loginService;

        /// <summary>
        /// Logger service accessor
        /// </summary>
        /// <value>
        /// The logger service.
        /// </value>
        protected ILoggerService LoggerService => _loggerService;

        /// <summary>
        /// Network service accessor
        /// </summary>
        /// <value>
        /// The network service.
        /// </value>
        protected INetworkService NetworkService => _networkService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBase"/> class.
        /// </summary>
        /// <param name="loginService">The login service.</param>
        /// <param name="loggerService">The logger service.</param>
        /// <param name="networkService">The network service.</param>
        /// <exception cref="ArgumentNullException">loginService</exception>
        public ServiceBase(ILoginService loginService, ILoggerService loggerService, INetworkService networkService)
        {
            // All three dependencies are required. A null argument throws at construction instead
            // of at first use.
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _loggerService = loggerService ?? throw new ArgumentNullException(nameof(loggerService));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
        }

        /// <summary>
        /// Retries the on unauthorized exception.
        /// </summary>
        /// <param name="taskAction">The task action.</param>
        /// <returns></returns>
        public async Task RetryOnUnauthorizedException(Func<Task> taskAction)
        {
            // Retries only once, and only for UnauthorizedException. Any other exception passes
            // through with no token refresh.
            try
            {
                await taskAction().ConfigureAwait(false);
            }
            catch (UnauthorizedException ex)
            {
                _loggerService.TraceException(ex);
                // The bool result of the refresh is ignored, and the action runs again even if the
                // refresh failed. A second UnauthorizedException then reaches the caller.
                await _loginService.RefreshTokenAsync().ConfigureAwait(false);
                // The action is called a second time, so it must be safe to run twice. A delegate
                // that already performed part of its work will do that part again.
                await taskAction().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Retries the on unauthorized exception.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="taskAction">The task action.</param>
        /// <returns></returns>
        public async Task<T> RetryOnUnauthorizedException<T>(Func<Task<T>> taskAction)
        {
            try
            {
                // ConfigureAwait(false) lets the continuation run off the UI thread, so callers
                // must not touch UI state after awaiting this.
                return await taskAction().ConfigureAwait(false);
            }
            catch (UnauthorizedException ex)
            {
                _loggerService.TraceException(ex);
                await _loginService.RefreshTokenAsync().ConfigureAwait(false);
                // Same single retry as the non-generic overload. The value from the second attempt
                // is returned, and the token refresh runs before it.
                return await taskAction().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Determines whether this instance is connected to the network.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <exception cref="NoNetWorkException"></exception>
        public void CheckConnectivity(string errorMessage)
        {
            // Checks the network before any server call, so callers fail fast with
            // NoNetWorkException instead of waiting for an HTTP timeout.
            if (!_networkService.IsConnected())
            {
                _loggerService.TraceError(errorMessage);
                throw new NoNetWorkException();
            }
        }

        /// <summary>
        /// Unity calls this after construction. Until it runs, _provider is null.
        /// </summary>
        [Microsoft.Practices.Unity.InjectionMethod]
        public void SetUrlProvider(IUriProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Throws NullReferenceException if the Unity injection method has not been called.
        /// </summary>
        protected Uri GetUri()
        {
            return _provider.GetUri();
        }
    }
}
