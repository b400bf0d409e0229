using System.Threading.Tasks;
using TraceApp.Model.RestModel;

namespace TraceApp.Business
{
    /// <summary>
    /// Worksharing service interface
    /// </summary>
    public interface IWorksharingService
    {
        /// <summary>
        /// Delete all data after sync
        /// </summary>
        /// <returns></returns>
        Task DeleteDataAfterSync();

        /// <summary>
        /// Fetches the filter options the server offers for choosing assets.
        /// </summary>
        Task<ServerFilterInfo> GetFilteringDataFromServer();
        /// <summary>
        /// Returns the assets that match the given filter criteria.
        /// </summary>
        Task<AssetFilterResponseData> FetchAssets(AssetFilterParameters filterCriteria);
        /// <summary>
        /// Fetches full data for the chosen assets.
        /// </summary>
        Task FetchDetailedAssets(FetchDetailedAssetParameter assetsToFetch);
    }
}
