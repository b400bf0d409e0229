using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    /// <summary>
    /// User service interface
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Check if the user is into the database
        /// </summary>
        /// <param name="login"></param>
        /// <returns></returns>
        Task<User> CheckUserAsync(string login, bool connected);

        /// <summary>
        /// Get list user
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<User>> GetUserListAsync();

        /// <summary>
        /// Get current user
        /// </summary>
        /// <returns></returns>
        Task<User> GetAndSaveUserAsync();

        /// <summary>
        /// Fetches certificates from the server and saves them locally.
        /// </summary>
        Task GetAndSaveCertificatesAsync();

        /// <summary>
        /// Returns the current user.
        /// </summary>
        Task<User> GetCurrentUserAsync();
        /// <summary>
        /// Returns the user with the given id.
        /// </summary>
        Task<User> GetUserAsync(int userId);
        /// <summary>
        /// Returns the certificates held by the user with the given id.
        /// </summary>
        Task<IEnumerable<Certificate>> GetCurrentCertificatesAsync(int id);
    }
}
