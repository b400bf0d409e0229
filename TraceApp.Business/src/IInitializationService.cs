using System.Threading.Tasks;

namespace TraceApp.Business
{
    /// <summary>
    /// Schema and data lifecycle of the local database.
    /// </summary>
    public interface IInitializationService
    {
        /// <summary>
        /// Creates all table asynchronous.
        /// </summary>
        /// <returns></returns>
        Task CreateAllTable();

        /// <summary>
        /// Deletes all table asynchronous.
        /// </summary>
        /// <returns></returns>
        Task DeleteAllTable();

        /// <summary>
        /// Deletes all data asynchronous.
        /// </summary>
        /// <returns></returns>
        Task DeleteAllData();

        /// <summary>
        /// Deletes the license data asynchronous.
        /// </summary>
        /// <returns></returns>
        Task DeleteLicenseData();
    }
}
