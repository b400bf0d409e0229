using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    /// <summary>
    /// GPS readings stored per scan and per measurement type.
    /// </summary>
    public interface IGeoLocationService
    {
        /// <summary>
        /// Gets the geolocation asynchronous.
        /// </summary>
        /// <param name="scanId">The identifier.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        Task<Geolocation> GetGeolocationAsync(string scanId, GpsMeasurementType type);

        /// <summary>
        /// Adds the geolocation asynchronous.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="scanId">The identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="altitude">The altitude.</param>
        /// <param name="accuracy">The accuracy.</param>
        /// <param name="altitudeAccuracy">The altitude accuracy.</param>
        /// <returns></returns>
        Task AddGeolocationAsync(int? userId, string deviceId, string scanId, GpsMeasurementType type, double? longitude, double? latitude, double? altitude, double? accuracy, double? altitudeAccuracy);

        /// <summary>
        /// Gets all geolocation asynchronous.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="limit">The limit.</param>
        /// <returns></returns>
        Task<IEnumerable<Geolocation>> GetAllGeolocationAsync(int offset, int limit);

        /// <summary>
        /// The bool reports the outcome of the delete for that scan id.
        /// </summary>
        Task<bool> DeleteGeolocationAsync(string scanId);

        /// <summary>
        /// This overload takes no measurement type, unlike the one above.
        /// </summary>
        Task<Geolocation> GetGeolocationAsync(string scanId);
    }
}
