using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model;

namespace TraceApp.Business
{
    /// <summary>
    /// Stores free-form values keyed by scan id and GenericType.
    /// </summary>
    public interface IGenericDataService
    {
        /// <summary>
        /// Adds the generic data asynchronous.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="scanId">The scan identifier.</param>
        /// <param name="genericType">Type of the generic.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task AddGenericDataAsync(int? userId, string deviceId, string scanId, GenericType genericType, string value);

        /// <summary>
        /// Gets all generic data asynchronous.
        /// </summary>
        /// <param name="genericType">Type of the generic.</param>
        /// <returns></returns>
        Task<IEnumerable<string>> GetAllGenericDataAsync(GenericType genericType);

        /// <summary>
        /// Deletes the generic data asynchronous.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="scanId">The scan identifier.</param>
        /// <param name="genericType">Type of the generic.</param>
        /// <returns></returns>
        Task DeleteGenericDataAsync(int? userId, string deviceId, string scanId, GenericType genericType);

        /// <summary>
        /// Gets the generic data asynchronous.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        /// <param name="genericType">Type of the generic.</param>
        /// <returns></returns>
        Task<string> GetGenericDataAsync(string scanId, GenericType genericType);

        /// <summary>
        /// Gets the count non null generic data asynchronous.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="genericType">Type of the generic.</param>
        /// <returns></returns>
        Task<int> GetCountNonNullGenericDataAsync(string id, GenericType genericType);
    }
}
