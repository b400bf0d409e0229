using System.Threading.Tasks;
using TraceApp.Model;

namespace TraceApp.Business
{
    /// <summary>
    /// Setting service interface
    /// </summary>
    public interface ISettingService
    {
        /// <summary>
        /// Get permissions
        /// </summary>
        /// <returns></returns>
        Task<PermissionDataModel> GetPermissionsAsync();

        /// <summary>
        /// Get header information
        /// </summary>
        /// <returns></returns>
        Task<HeaderDataModel> GetHeaderInformationAsync();
    }
}
