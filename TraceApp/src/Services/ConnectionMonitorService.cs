using System;
using System.Threading.Tasks;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Services.Interfaces;

namespace TraceApp.Services
{
    public class ConnectionMonitorService : IConnectionMonitorService
    {
        private readonly ILoggerService logger;
        private readonly IRestHttpRequest rest;

        /// <summary>
        /// Fired on change de l'etata da la connection
        /// </summary>
        public event EventHandler<bool> ConnectionHandler;

        /// <summary>
        /// Fired on change de l'etata de réseau
        /// </summary>
        public event EventHandler<bool> ReseauPresentHandler;

        /// <summary>
        /// Fired on change de l'etata de la connection la WebApi
        /// </summary>
        public event EventHandler<bool> WebApiHandler;

        /// <summary>
        /// Fired on change de l'etata de la verison de la webApi
        /// </summary>
        public event EventHandler<bool> WebApiVersionValidHandler;

        public ConnectionMonitorService(ILoggerService l, IRestHttpRequest r)
        {
            logger = l;
            rest = r;
        }

        /// <summary>
        /// True only when the endpoint answers with a non-empty Api field. Any exception is logged
        /// as critical and gives false.
        /// </summary>
        public async Task<bool> ValidateServerVersion()
        {
            var serverVersion = false;
            try
            {
                var version = await rest.SetServiceBaseUri(new Uri(Constant.OAuth.host))
                    .SetOperationUri("/api/v1")
                    .AddHeader("Accept", "application/json")
                    .GetAsync<VersionModel>()
                    .ConfigureAwait(false);

                // A null response, or an empty Api value, counts as a failed check.
                if (!string.IsNullOrEmpty(version?.Api)) serverVersion = true;
            }
            catch (Exception e)
            {
                logger.Trace(LoggerLevel.Critical, "Validate serveur connection error: " + e.Message);
                serverVersion = false;
            }

            return serverVersion;
        }

        private class VersionModel
        {
            public string Api { get; set; }
        }
    }
}
