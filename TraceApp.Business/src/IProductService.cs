using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    /// <summary>
    /// Product catalogue sync: products, product refs and other products, fetched in pages with a
    /// "since" date, plus traceability and virtual QR data per scan.
    /// </summary>
    public interface IProductService
    {
        /// <summary>
        /// The count is used to size the paged fetches. A null since counts everything.
        /// </summary>
        Task<int> GetProductCountAsync(DateTime? since);

        /// <summary>
        /// A null limit passes no page size.
        /// </summary>
        Task GetAndSaveProductAsync(int offset, int? limit, DateTime? since);

        Task DeleteAllProductAsync();

        /// <summary>
        /// Looks up the product by article reference in the given language.
        /// </summary>
        Task<TraceApp.Model.GFProduct> GetGFProductByArticleRefAsync(string articleRef, Lang lang);

        /// <summary>
        /// Maps an EAN to its article reference.
        /// </summary>
        Task<string> GeArticleRefByEANAsync(string ean);

        /// <summary>
        /// Gets the product by article reference or ean asynchronous.
        /// </summary>
        /// <typeparam name="T">Generic Type</typeparam>
        /// <param name="articleRef">article reference.</param>
        /// <param name="ean">ean code</param>
        /// <returns></returns>
        Task<T> GetProductByArticleRefOrEANAsync<T>(string articleRef, string ean, Lang lang) where T : TraceApp.Model.ProductBase;

        /// <summary>
        /// Total number of locally stored products.
        /// </summary>
        Task<int> GetTotalProductAsync();

        /// <summary>
        /// The latest modification date serves as the "since" point for the next incremental fetch.
        /// </summary>
        Task<DateTime> GetTheLastModifiedGFProductDateAsync();

        Task<DateTime> GetTheLastModifiedOtherProductDateAsync();

        Task<DateTime> GetTheLastModifiedGFProductRefDateAsync();

        /// <summary>
        /// Determines whether the BRIRETO Product matches the provided id or EAN code.
        /// </summary>
        /// <param name="artRef">Article Reference.</param>
        /// <param name="EAN">The EAN code.</param>
        /// <returns>Returns true if the product matches the article reference or the ean code, otherwise false.</returns>
        Task<bool> CheckGFProductAsync(string artRef, string EAN);

        /// <summary>
        /// Determines whether the Other (non BRIRETO Product) matches the provided id or EAN code.
        /// </summary>
        /// <param name="artRef">The ArtRef.</param>
        /// <param name="EAN">The EAN code</param>
        /// <returns></returns>
        Task<bool> CheckOtherProductAsync(string artRef, string EAN);

        /// <summary>
        /// Fetches one product that is not yet stored locally, identified by article reference or
        /// EAN.
        /// </summary>
        Task GetMissingGFProductAsync(string artRef, string EAN, DateTime? since);

        /// <summary>
        /// Determines whether the GFProductRef matches the provided id or EAN code.
        /// </summary>
        /// <param name="artRef">Article Reference.</param>
        /// <param name="EAN">The EAN code.</param>
        /// <returns>Returns true if the GFProductRef matches the article reference or the ean code, otherwise false.</returns>        
        Task<bool> CheckGFProductRefAsync(string artRef, string EAN);

        /// <summary>
        /// Paged fetch for non-BRIRETO products, with the same parameters as the BRIRETO fetch.
        /// </summary>
        Task GetAndSaveOtherProductAsync(int offset, int? limit, DateTime? since);

        /// <summary>
        /// Number of product refs, optionally only those modified since the given date.
        /// </summary>
        Task<int> GetProductRefCountAsync(DateTime? since);

        /// <summary>
        /// Paged fetch of product refs, mirroring the product fetch.
        /// </summary>
        Task GetAndSaveProductRefAsync(int offset, int? limit, DateTime? since);

        /// <summary>
        /// Bulk insert of already fetched product refs.
        /// </summary>
        Task InsertProductRefAsync(IEnumerable<GfProductRef> products);

        /// <summary>
        /// The fully qualified type here is the SQL table model, not TraceApp.Model.GFProduct.
        /// </summary>
        Task InsertProductAsync(IEnumerable<TraceApp.Model.SQLTableModel.GFProduct> products);

        /// <summary>
        /// Clears every stored product ref.
        /// </summary>
        Task DeleteAllProductRefAsync();

        /// <summary>
        /// Total number of locally stored product refs.
        /// </summary>
        Task<int> GetTotalProductRefAsync();

        /// <summary>
        /// Gets the other product identifier count asynchronous.
        /// </summary>
        /// <param name="since">The since.</param>
        /// <returns></returns>
        Task<int> GetOtherProductCountAsync(DateTime? since);

        /// <summary>
        /// Deletes all other product reference asynchronous.
        /// </summary>
        /// <returns></returns>
        Task DeleteAllOtherProductRefAsync();

        /// <summary>
        /// Gets the total other product identifier asynchronous.
        /// </summary>
        /// <returns></returns>
        Task<int> GetTotalOtherProductAsync();

        /// <summary>
        /// Adds the traceability asynchronous.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="scanId">The identifier.</param>
        /// <param name="traceability">The traceability.</param>
        /// <returns></returns>
        Task AddTraceabilityAsync(int? userId, string deviceId, string scanId, TraceabilityModel traceability);

        /// <summary>
        /// Gets the traceability by scanId.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        Task<Traceability> GetTraceability(string id);

        /// <summary>
        /// Adds the virtual qr asynchronous.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="scanId">The identifier.</param>
        /// <param name="manufacturer">Type of the manufacturer.</param>
        /// <param name="articleRef">The article reference.</param>
        /// <param name="ean">The ean.</param>
        /// <param name="traceability">The traceability.</param>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        Task AddVirtualQRAsync(int? userId, string deviceId, string scanId, ManufacturerType manufacturer, string articleRef, string ean, string traceability, string description);

        /// <summary>
        /// Gets the virual qr code by scanId.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        Task<VirtualQR> GetVirualQrCode(string id);

        /// <summary>
        /// The since parameter defaults to null.
        /// </summary>
        Task GetNonStandardGFProductAsync(DateTime? since = null);

        /// <summary>
        /// Get the Real Scan Id from a temporay Scan Id.
        /// </summary>
        /// <param name="scanId">Temp Scan Id.</param>
        /// <returns>Return the Scan Id attached to the VQR</returns>
        Task<string> GetRealScanIdForVQRAsync(string scanId);

        /// <summary>
        /// Get the possible ScanId from a temporay Scan Id.
        /// </summary>
        /// <param name="scanId">Temp Scan Id.</param>
        /// <returns>Return the Scan Id attached to the VQR</returns>
        Task<string> GetScanIdFromTempIdAsync(string scanId);
    }
}
