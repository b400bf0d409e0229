using System.Threading.Tasks;
using TraceApp.Model.Models;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    /// <summary>
    /// Token refresh is what ServiceBase runs before its single retry.
    /// </summary>
    public interface ILoginService
    {
        /// <summary>
        /// Gets the login data asynchronous.
        /// </summary>
        /// <returns></returns>
        Task<LoginData> GetLoginData();

        /// <summary>
        /// Refreshes the token.
        /// </summary>
        /// <returns></returns>
        Task<bool> RefreshTokenAsync();

        /// <summary>
        /// Saves the selected login data asynchronous.
        /// </summary>
        /// <param name="selectedLoginData">The selected login data.</param>
        /// <returns></returns>
        Task SaveSelectedLoginDataAsync(SelectedLoginData selectedLoginData);

        /// <summary>
        /// Gets the selected login data asynchronous.
        /// </summary>
        /// <returns></returns>
        Task<SelectedLoginData> GetSelectedLoginDataAsync();

        /// <summary>
        /// Invalidates the selected login data asynchronous.
        /// </summary>
        /// <returns></returns>
        Task InvalidateSelectedLoginDataAsync();
    }
}
