/*
 * Reads and writes LinkedProduct rows through the SQLite service inherited from RepositoryBase.
 * Rows with a null Ref are ignored by the count and the listing, so the count matches the size of
 * the list for the same scan. Each write also calls UpdateScanLastUpdate, so the owning scan
 * records when it last changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TraceApp.Business.Abstract;
using TraceApp.DAL;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public class LinkedProductService : RepositoryBase, ILinkedProductService
    {
        public LinkedProductService(ILoginService loginService, ILoggerService loggerService, INetworkService networkService, ISQLiteService sqliteService) : base(loginService, loggerService, networkService, sqliteService)
        {
        }

        public async Task<int> GetCountFromScanIdAsync(string scanId)
        {
            return await SQLiteService.CountAsync<LinkedProduct>(x => x.ScanId == scanId && x.Ref != null);
        }

        public async Task<IEnumerable<LinkedProduct>> GetLinkProductFromScanIdAsync(string scanId)
        {
            return await SQLiteService.GetAsync<LinkedProduct>(x => x.ScanId == scanId && x.Ref != null);
        }


        /// <summary>
        /// The scan is stamped with the latest Date in the list and the ScanId of the first item,
        /// so every item is expected to belong to one scan; dates of 10:00 and 10:05 stamp 10:05.
        /// An empty list throws at this step after UpdateAsync has already run.
        /// </summary>
        public async Task UpdateProductAsync(IEnumerable<LinkedProduct> linkedProductList)
        {
            await SQLiteService.UpdateAsync(linkedProductList).ConfigureAwait(false);
            await UpdateScanLastUpdate(linkedProductList.Max(x => x.Date), linkedProductList.First().ScanId).ConfigureAwait(false);
        }

        public async Task AddProductListAsync(LinkedProduct linkedProduct)
        {
            await SQLiteService.InsertAsync(linkedProduct).ConfigureAwait(false);
            await UpdateScanLastUpdate(linkedProduct.Date, linkedProduct.ScanId).ConfigureAwait(false);
        }
    }
}
