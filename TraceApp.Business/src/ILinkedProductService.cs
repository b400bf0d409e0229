using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    /// <summary>
    /// Interface of linked product service.
    /// </summary>
    public interface ILinkedProductService
    {
        /// <summary>
        /// Gets the count from scan identifier asynchronous.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        /// <returns></returns>
        Task<int> GetCountFromScanIdAsync(string scanId);

        /// <summary>
        /// Gets the link product from scan identifier asynchronous.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        /// <returns></returns>
        Task<IEnumerable<LinkedProduct>> GetLinkProductFromScanIdAsync(string scanId);

        /// <summary>
        /// Updates the product asynchronous.
        /// </summary>
        /// <param name="linkedProductList">The linked product list.</param>
        /// <returns></returns>
        Task UpdateProductAsync(IEnumerable<LinkedProduct> linkedProductList);

        /// <summary>
        /// Adds the product list asynchronous.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task AddProductListAsync(LinkedProduct value);
    }
}
