/*
 * Downloads product catalogues from the remote tracking API into local SQLite tables, answers
 * local lookups by article reference or EAN, records traceability and virtual QR data for a scan,
 * and swaps temporary scan ids for ids issued by the server. The public download and count methods
 * call CheckConnectivity first and then run a private or public Process method inside the base
 * RetryOnUnauthorizedException wrapper. Each Process method reads the stored credential token and
 * the selected login data, builds a request on the region's tracking_url with the licence and
 * installer ids, and writes what it gets back through SQLiteService. Lookups go through a
 * dictionary keyed by the requested result type, which picks one of the private table readers. The
 * virtual QR methods share one rule: a row whose ScanId still equals its TempId has not yet had
 * its id replaced.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using TraceApp.DAL;
using static TraceApp.DAL.ApiCaller;
using TraceApp.Model;
using TraceApp.Model.RestModel;
using TraceApp.Model.SQLTableModel;
using GenericProduct = TraceApp.DAL.ApiCaller.ProductCaller;
using GFProduct = TraceApp.Model.SQLTableModel.GFProduct;
using GfProductRef = TraceApp.Model.SQLTableModel.GfProductRef;
using OtherProduct = TraceApp.Model.SQLTableModel.OtherProduct;
using ProductBase = TraceApp.Model.ProductBase;

namespace TraceApp.Business
{
    /// <summary>
    /// product service class
    /// </summary>
    /// <seealso cref="TraceApp.Business.IProductService" />
    /// <seealso cref="TraceApp.Business.Abstract.RepositoryBase" />
    public class ProductService : Abstract.RepositoryBase, IProductService
    {
        /// <summary>
        /// The rest HTTP request
        /// </summary>
        protected readonly IRestHttpRequest _restHttpRequest;

        /// <summary>
        /// The account store service
        /// </summary>
        protected readonly IAccountStoreService _accountStoreService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductService"/> class.
        /// </summary>
        /// <param name="loginService">The login service.</param>
        /// <param name="loggerService">The logger service.</param>
        /// <param name="accountStoreService">The account store service.</param>
        /// <param name="networkService">The network service.</param>
        /// <param name="restHttpRequest">The rest HTTP request.</param>
        /// <param name="sqliteService">The SQLite service.</param>
        /// <exception cref="System.ArgumentNullException">
        /// restHttpRequest
        /// or
        /// accountStoreService
        /// </exception>
        public ProductService(ILoginService loginService, ILoggerService loggerService, IAccountStoreService accountStoreService, INetworkService networkService, IRestHttpRequest restHttpRequest, ISQLiteService sqliteService) :
            base(loginService, loggerService, networkService, sqliteService)
        {
            // Only these two dependencies are null-checked here; the other four are handed to the
            // base constructor unchanged.
            this._restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
            this._accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
        }

        /// <summary>
        /// Gets the and save other product asynchronous.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="since">The since.</param>
        /// <exception cref="System.Exception">No Network</exception>
        public async Task GetAndSaveOtherProductAsync(int offset, int? limit, DateTime? since)
        {
            // The round-trip "o" format is used only to build the connectivity message, with
            // "Always" when since is null. The Process call below still receives the original
            // nullable value.
            var result = since != null ? since.Value.ToString("o") : "Always";
            // Connectivity is checked before any credential is read or any request is built, and
            // the message carries the page bounds so a failure can be traced back to its page.
            this.CheckConnectivity($"No Network when get missing other product with offset:{offset} and limit:{limit} from {result}");
            // Only the download itself runs inside the wrapper. The connectivity check above
            // happens once, outside it.
            await this.RetryOnUnauthorizedException(async () =>
            {
                await this.ProcessOtherProductAsync(offset, limit, since);
            });
        }

        /// <summary>
        /// Gets the and save product asynchronous.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="since">The since.</param>
        /// <exception cref="System.Exception">No Network</exception>
        public async Task GetAndSaveProductAsync(int offset, int? limit, DateTime? since)
        {
            // Same pattern as the other-product download. Here the page is mapped into GFProduct
            // rows and inserted.
            var result = since != null ? since.Value.ToString("o") : "Always";
            this.CheckConnectivity($"No Network when get product with offset:{offset} and limit:{limit} from {result}");
            await this.RetryOnUnauthorizedException(async () =>
            {
                await this.ProcessProductsAsync(offset, limit, since);
            });
        }

        /// <summary>
        /// Gets the and save product ref asynchronous.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="since">The since.</param>
        /// <exception cref="System.Exception">No Network</exception>
        public async Task GetAndSaveProductRefAsync(int offset, int? limit, DateTime? since)
        {
            // Same pattern again, for product references, whose rows get a single Modified value
            // taken from the response.
            var result = since != null ? since.Value.ToString("o") : "Always";
            this.CheckConnectivity($"No Network when get productref with offset:{offset} and limit:{limit} from {result}");
            await this.RetryOnUnauthorizedException(async () =>
            {
                await this.ProcessProductRefsAsync(offset, limit, since);
            });
        }

        /// <summary>
        /// Gets the gf product by article reference asynchronous.
        /// </summary>
        /// <param name="articleRef">The article reference.</param>
        /// <param name="lang">The language.</param>
        /// <returns>Task&lt;GFProduct&gt;.</returns>
        public async Task<Model.GFProduct> GetGFProductByArticleRefAsync(string articleRef, Lang lang)
        {
            // Passing an empty EAN makes GetGfProduct use its article-reference branch. If
            // articleRef is also null or empty, that reader throws ArgumentNullException.
            return await GetProductByArticleRefOrEANAsync<Model.GFProduct>(articleRef, string.Empty, lang);
        }

        /// <summary>
        /// Gets the article reference of the product with the given EAN asynchronous.
        /// </summary>
        /// <param name="ean">The ean.</param>
        /// <returns>The article reference, or null when no product has this EAN.</returns>
        public async Task<string> GeArticleRefByEANAsync(string ean)
        {
            // The default language only affects the Name field of a GF product, and Name is
            // discarded here because only ArticleRef is returned.
            Lang lang = default;
            ProductBase product;
            // The tables are probed in a fixed order: GF products, then product refs, then other
            // products. An EAN present in more than one table resolves from the first of these. An
            // empty ean makes the first check throw ArgumentNullException, because both of its
            // keys are then empty.
            if (await this.CheckGFProductAsync(string.Empty, ean))
            {
                product = await this.GetProductByArticleRefOrEANAsync<Model.GFProduct>(string.Empty, ean, lang);
            }
            else if (await this.CheckGFProductRefAsync(string.Empty, ean))
            {
                product = await this.GetProductByArticleRefOrEANAsync<ProductRef>(string.Empty, ean, lang);
            }
            else if (await this.CheckOtherProductAsync(string.Empty, ean))
            {
                product = await this.GetProductByArticleRefOrEANAsync<Model.OtherProduct>(string.Empty, ean, lang);
            }
            else
            {
                // No table holds the EAN, so the method returns null rather than throwing.
                return null;
            }
            // The null-conditional operator covers a reader returning null or a result that fails
            // the cast to the requested type.
            return product?.ArticleRef;
        }

        /// <summary>
        /// Gets the product by article reference or EAN asynchronous.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="articleRef">The article reference.</param>
        /// <param name="EAN">The ean.</param>
        /// <param name="lang">The language.</param>
        /// <returns>Task&lt;T&gt;.</returns>
        public async Task<T> GetProductByArticleRefOrEANAsync<T>(string articleRef, string EAN, Lang lang) where T : ProductBase
        {
            // The map is built on every call and matches the exact requested type; ProductBase is
            // served by the GF product reader. A type missing from the map makes the indexer below
            // throw KeyNotFoundException, and a subclass is not matched through its base entry.
            var productActions = new Dictionary<Type, Func<string, string, Lang, Task<ProductBase>>>
            {
                { typeof(ProductBase), GetGfProductbase },
                { typeof(Model.GFProduct), GetGfProduct },
                { typeof(ProductRef), GetGfProductRef },
                { typeof(Model.OtherProduct), GetGfOtherProduct },
            };

            // The reader returns ProductBase, and "as T" turns both a missing row and a result of
            // another type into null. For example, T = ProductBase receives the Model.GFProduct
            // built by GetGfProduct unchanged.
            var item = await productActions[typeof(T)](articleRef, EAN, lang).ConfigureAwait(false) as T;
            return item;
        }

        /// <summary>
        /// Gets the product count asynchronous.
        /// </summary>
        /// <param name="since">The since.</param>
        public async Task<int> GetProductCountAsync(DateTime? since)
        {
            // Unlike GetTotalProductAsync, which counts local rows, this asks the server how many
            // products changed since the given date.
            this.CheckConnectivity("No Network when get product Count");
            return await this.RetryOnUnauthorizedException(async () =>
            {
                return await this.ProcessProductCountAsync(since);
            });
        }

        /// <summary>
        /// Gets the product reference count asynchronous.
        /// </summary>
        /// <param name="since">The since.</param>
        public async Task<int> GetProductRefCountAsync(DateTime? since)
        {
            // Server-side count of product references, optionally limited to changes since the
            // given date.
            this.CheckConnectivity("No Network when get productRef Count");
            return await this.RetryOnUnauthorizedException(async () =>
            {
                return await this.ProcessProductRefCountAsync(since);
            });
        }

        /// <summary>
        /// Gets the other product count asynchronous.
        /// </summary>
        /// <param name="since">The since.</param>
        public async Task<int> GetOtherProductCountAsync(DateTime? since)
        {
            // Server-side count of other products, optionally limited to changes since the given
            // date.
            this.CheckConnectivity("No Network when get other product Count");
            return await this.RetryOnUnauthorizedException(async () =>
            {
                return await this.ProcessOtherProductCountAsync(since);
            });
        }

        /// <summary>
        /// Gets the get the last modified gf product date asynchronous.
        /// </summary>
        /// <returns>Task&lt;DateTime&gt;.</returns>
        public async Task<DateTime> GetTheLastModifiedGFProductDateAsync()
        {
            // The query selects the Modified column of GFProduct, filtered by the compiled
            // Standard expression, ordered by Modified descending and limited to one row. The
            // result is the newest modification date among rows that match that filter.
            StringBuilder query = new StringBuilder();
            query.Append(SQL.Select).Append(SQL.GetSQLColumnName<GFProduct>(x => x.Modified)).Append(SQL.From).Append("GFProduct").Append(SQL.Where).Append(SQL.CompileExpr<GFProduct>(x => x.Standard)).Append(SQL.Order).Append(SQL.GetSQLColumnName<GFProduct>(x => x.Modified)).Append(SQL.Desc).Append(SQL.Limit).Append("1");

            return await this.SQLiteService.ExecuteScalarAsync<DateTime>(query.ToString());
        }

        /// <summary>
        /// Gets the get the last modified gf product ref date asynchronous.
        /// </summary>
        /// <returns>Task&lt;DateTime&gt;.</returns>
        public async Task<DateTime> GetTheLastModifiedGFProductRefDateAsync()
        {
            StringBuilder query = new StringBuilder();
            // Same shape as the GF product query but with no Standard filter, so every product ref
            // row is considered. Every row from one download shares the Modified value of its
            // response.
            query.Append(SQL.Select).Append(SQL.GetSQLColumnName<GfProductRef>(x => x.Modified)).Append(SQL.From).Append("GfProductRef").Append(SQL.Order).Append(SQL.GetSQLColumnName<GfProductRef>(x => x.Modified)).Append(SQL.Desc).Append(SQL.Limit).Append("1");

            return await this.SQLiteService.ExecuteScalarAsync<DateTime>(query.ToString());
        }

        /// <summary>
        /// Gets the get the last modified other product date asynchronous.
        /// </summary>
        /// <returns>Task&lt;DateTime&gt;.</returns>
        public async Task<DateTime> GetTheLastModifiedOtherProductDateAsync()
        {
            StringBuilder query = new StringBuilder();
            // Newest Modified value over all OtherProduct rows, again with no filter.
            query.Append(SQL.Select).Append(SQL.GetSQLColumnName<OtherProduct>(x => x.Modified)).Append(SQL.From).Append("OtherProduct").Append(SQL.Order).Append(SQL.GetSQLColumnName<OtherProduct>(x => x.Modified)).Append(SQL.Desc).Append(SQL.Limit).Append("1");

            return await this.SQLiteService.ExecuteScalarAsync<DateTime>(query.ToString());
        }

        /// <summary>
        /// Gets the get total product asynchronous.
        /// </summary>
        public async Task<int> GetTotalProductAsync()
        {
            // Counts rows in the local GFProduct table only; no request is made.
            return await this.SQLiteService.CountAsync<GFProduct>();
        }

        /// <summary>
        /// Gets the get total product ref asynchronous.
        /// </summary>
        /// <returns>Task&lt;System.Int32&gt;.</returns>
        public async Task<int> GetTotalProductRefAsync()
        {
            // Counts rows in the local GfProductRef table only.
            return await this.SQLiteService.CountAsync<GfProductRef>();
        }

        /// <summary>
        /// Gets the get total other product asynchronous.
        /// </summary>
        /// <returns>Task&lt;System.Int32&gt;.</returns>
        public async Task<int> GetTotalOtherProductAsync()
        {
            // Counts rows in the local OtherProduct table only.
            return await this.SQLiteService.CountAsync<OtherProduct>();
        }

        /// <summary>
        /// Gets the get missing gf product asynchronous.
        /// </summary>
        public async Task GetMissingGFProductAsync(string artRef, string EAN, DateTime? since)
        {
            // Same connectivity and wrapper pattern as the paged downloads, but for a single
            // product chosen by article reference or EAN.
            var result = since != null ? since.Value.ToString("o") : "Always";
            this.CheckConnectivity($"No Network when get missing Gfproduct with artRef:{artRef} and EAN:{EAN} from {result}");
            await this.RetryOnUnauthorizedException(async () =>
            {
                await this.ProcessMissingGFProductAsync(artRef, EAN, since);
            });
        }

        /// <summary>
        /// Deletes all product asynchronous.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task DeleteAllProductAsync()
        {
            // Clears the whole local GFProduct table in one call.
            await base.SQLiteService.DeleteAllAsync<GFProduct>();
        }

        /// <summary>
        /// Deletes all product ref asynchronous.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task DeleteAllProductRefAsync()
        {
            // Clears the whole local GfProductRef table.
            await base.SQLiteService.DeleteAllAsync<GfProductRef>();
        }

        /// <summary>
        /// Deletes all other product ref asynchronous.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task DeleteAllOtherProductRefAsync()
        {
            // Clears the OtherProduct table, despite the "ProductRef" in the method name.
            await base.SQLiteService.DeleteAllAsync<OtherProduct>();
        }

        /// <summary>
        /// Checks the gf product asynchronous.
        /// </summary>
        public async Task<bool> CheckGFProductAsync(string artRef, string EAN)
        {
            // A non-empty artRef takes precedence, and EAN is only used when artRef is null or
            // empty. If both are empty, ArgumentNullException is thrown with the message as its
            // parameter name. The result is true when at least one row matches, so duplicates also
            // give true.
            int count = 0;
            if (!string.IsNullOrEmpty(artRef))
            {
                count = await SQLiteService.CountAsync<GFProduct>(x => x.ArticleRef == artRef).ConfigureAwait(false);
            }
            else if (!string.IsNullOrEmpty(EAN))
            {
                count = await SQLiteService.CountAsync<GFProduct>(x => x.EAN == EAN).ConfigureAwait(false);
            }
            else
            {
                throw new ArgumentNullException("artRef or EAN should be filled");
            }
            return count != 0;
        }

        /// <summary>
        /// Checks the other product product asynchronous.
        /// </summary>
        public async Task<bool> CheckOtherProductAsync(string artRef, string EAN)
        {
            // Same precedence and empty-input rule as CheckGFProductAsync, applied to the
            // OtherProduct table.
            int count = 0;
            if (!string.IsNullOrEmpty(artRef))
            {
                count = await SQLiteService.CountAsync<OtherProduct>(x => x.ArticleRef == artRef).ConfigureAwait(false);
            }
            else if (!string.IsNullOrEmpty(EAN))
            {
                count = await SQLiteService.CountAsync<OtherProduct>(x => x.EAN == EAN).ConfigureAwait(false);
            }
            else
            {
                throw new ArgumentNullException("artRef or EAN should be filled");
            }
            return count != 0;
        }

        /// <summary>
        /// Checks the gf product ref asynchronous.
        /// </summary>
        public async Task<bool> CheckGFProductRefAsync(string artRef, string EAN)
        {
            // Same precedence and empty-input rule, applied to GfProductRef.
            int count = 0;
            if (!string.IsNullOrEmpty(artRef))
            {
                count = await SQLiteService.CountAsync<GfProductRef>(x => x.ArticleRef == artRef).ConfigureAwait(false);
            }
            else if (!string.IsNullOrEmpty(EAN))
            {
                count = await SQLiteService.CountAsync<GfProductRef>(x => x.EAN == EAN).ConfigureAwait(false);
            }
            else
            {
                throw new ArgumentNullException("artRef or EAN should be filled");
            }
            return count != 0;
        }

        /// <summary>
        /// Adds the traceability asynchronous.
        /// </summary>
        public async Task AddTraceabilityAsync(int? userId, string deviceId, string scanId, TraceabilityModel traceability)
        {
            // Existing rows for this scan decide below between insert and update. Nothing from
            // them is copied into the new object.
            var prevTraceApp = await SQLiteService.GetAsync<Traceability>(x => x.ScanId == scanId).ConfigureAwait(false);
            // A fresh object is built on every save: Date is set to the current UTC time and
            // Synced is reset to false, even when earlier data for the scan had been synced.
            var trace = new Traceability
            {
                DeviceId = deviceId,
                ScanId = scanId,
                TraceabilityCode = traceability.TraceabilityCode,
                BatchNumber = traceability.BatchNumber,
                Manufacturer = traceability.Manufacturer,
                Component = traceability.Component,
                SDR = traceability.SDR,
                Material = traceability.Material,
                Dimension = traceability.Dimension,
                UserId = userId,
                Date = DateTime.UtcNow,
                Synced = false
            };

            // No row for the scan means a first save and an insert. Otherwise the freshly built
            // object is written as an update, so the scan keeps a single traceability entry.
            if (prevTraceApp.Count() == 0)
            {
                await SQLiteService.InsertAsync(trace).ConfigureAwait(false);
            }
            else
            {
                await SQLiteService.UpdateAsync(trace).ConfigureAwait(false);
            }
            // The scan's last-update time is set to the same timestamp stored on the traceability
            // row.
            await this.UpdateScanLastUpdate(trace.Date, scanId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the traceability asynchronous.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public async Task<Traceability> GetTraceability(string id)
        {
            // Returns the first row for the scan id, or null when the scan has no traceability
            // data.
            var items = await SQLiteService.GetAsync<Traceability>(x => x.ScanId == id).ConfigureAwait(false);
            return items.FirstOrDefault();
        }

        /// <summary>
        /// Adds the virtual qr asynchronous.
        /// </summary>
        public async Task AddVirtualQRAsync(int? userId, string deviceId, string scanId, ManufacturerType manufacturer, string articleRef, string ean, string traceability, string description)
        {
            // Existing rows for the scan decide both insert versus update and which TempId the row
            // keeps.
            var prevVirtualQR = await SQLiteService.GetAsync<VirtualQR>(x => x.ScanId == scanId).ConfigureAwait(false);
            var virtualQR = new VirtualQR
            {
                DeviceId = deviceId,
                ArticleRef = articleRef,
                Description = description,
                Ean = ean,
                ScanId = scanId,
                Traceability = traceability,
                Type = manufacturer,
                UserId = userId,
                Date = DateTime.UtcNow,
                Synced = false
            };
            if (prevVirtualQR.Count() == 0)
            {
                // On first save TempId is set equal to ScanId. ProcessGetRealScanIdForVQRAsync
                // treats ScanId == TempId as "still holds a temporary id".
                virtualQR.TempId = scanId;
                await SQLiteService.InsertAsync(virtualQR).ConfigureAwait(false);
            }
            else
            {
                // On a later save the earlier TempId is carried over. After the scan id has been
                // replaced, TempId still holds the original id, so GetScanIdFromTempIdAsync can
                // map it to the new one.
                virtualQR.TempId = prevVirtualQR.First().TempId;
                await SQLiteService.UpdateAsync(virtualQR).ConfigureAwait(false);
            }
            // The scan's last-update time follows the virtual QR's Date.
            await this.UpdateScanLastUpdate(virtualQR.Date, scanId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the virual qr code.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public async Task<VirtualQR> GetVirualQrCode(string id)
        {
            // Returns the first virtual QR for the scan id, or null.
            var items = await SQLiteService.GetAsync<VirtualQR>(x => x.ScanId == id).ConfigureAwait(false);
            return items.FirstOrDefault();
        }

        /// <summary>
        /// Gets the missing non standard GF products asynchronous.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task GetNonStandardGFProductAsync(DateTime? since = null)
        {
            // The since argument defaults to null, which is passed on to the products endpoint as
            // is.
            this.CheckConnectivity("No Network when get non standardGF products");
            await this.RetryOnUnauthorizedException(async () =>
            {
                await this.ProcessGetNonStandardGFProductAsync(since);
            });
        }

        /// <summary>
        /// Processes the get non standard GF product asynchronous.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task ProcessGetNonStandardGFProductAsync(DateTime? since)
        {
            // Article references of GF-type virtual QRs that have no matching local GFProduct row.
            var missingProducts = await this.GetMissingNonStandardGfProduct().ConfigureAwait(false);
            // When nothing is missing, no credential is read and no request is sent.
            if (!missingProducts.Any())
            {
                return;
            }
            // The request body lists every missing article reference at once; duplicates from
            // several QRs for the same article are kept.
            var missingProductRequest = new MissingProductRequest
            {
                ArticleRefs = missingProducts,
            };
            // The credential token and the selected login data supply the authorization header,
            // the base URI and the licence and installer ids.
            var credential = await this._accountStoreService.GetCredential().ConfigureAwait(false);
            var selectedLoginData = await this.LoginService.GetSelectedLoginDataAsync();
            // POSTs to the products endpoint with offset 0 and no limit. The body narrows the
            // result to the listed references.
            var products = await this._restHttpRequest.CreateNewInstance()
                                                      .SetServiceBaseUri(new Uri(selectedLoginData.Region.tracking_url))
                                                      .SetOperationUri(GenericProduct.GetProducts(selectedLoginData.LicenceId.ToString(), selectedLoginData.InstallerId.ToString(), 0, null, since))
                                                      .AddHeader("Accept", "application/json")
                                                      .AddAuthorizationHeader(credential.TokenValue)
                                                      .SetBody(missingProductRequest)
                                                      .PostAsync<IEnumerable<GfProduct>>()
                                                      .ConfigureAwait(false);
            // The server's products are stored as GFProduct rows, like the other product downloads.
            await this.InsertProductAsync(products.Select(x => new GFProduct
            {
                ArticleRef = x.ArticleRef,
                Standard = x.Standard,
                NameEn = x.NameEn,
                NameFr = x.NameFr,
                NameIt = x.NameIt,
                NameDe = x.NameDe,
                Material = x.Material,
                Dimension = x.Dimension,
                Druck = x.Druck,
                SDR = x.SDR,
                PictureFilename = x.PictureFilename,
                Modified = x.Modified,
                EAN = x.EAN
            }).ToList()).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the real scan id for VQR asynchronous.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        public async Task<string> GetRealScanIdForVQRAsync(string scanId)
        {
            // Connectivity is checked before the wrapper, as in the download methods.
            this.CheckConnectivity("No Network when get real scan id VQR");
            return await this.RetryOnUnauthorizedException(async () =>
            {
                return await this.ProcessGetRealScanIdForVQRAsync(scanId);
            });
        }

        /// <summary>
        /// Processes the get real scan id for VQR asynchronous.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        public async Task<string> ProcessGetRealScanIdForVQRAsync(string scanId)
        {
            // The caller's id is returned unchanged when it is not among the virtual QRs that get
            // replaced.
            var resultscanId = scanId;
            // The predicate compares two columns of the same row, not the scanId argument, so it
            // loads every virtual QR whose id has not been replaced yet.
            var virtualQr = await this.SQLiteService.GetAsync<VirtualQR>(x => x.ScanId == x.TempId).ConfigureAwait(false);
            if (virtualQr.Any())
            {
                // One new id is requested per pending virtual QR, using the count of rows just
                // loaded.
                var credential = await this._accountStoreService.GetCredential();
                var selectedLoginData = await this.LoginService.GetSelectedLoginDataAsync();
                var newScanIds = await this._restHttpRequest.CreateNewInstance()
                                                            .SetServiceBaseUri(new Uri(selectedLoginData.Region.tracking_url))
                                                            .SetOperationUri(GenericProduct.GetNewScanId(selectedLoginData.LicenceId.ToString(), selectedLoginData.InstallerId.ToString(), virtualQr.Count()))
                                                            .AddHeader("Accept", "application/json")
                                                            .AddAuthorizationHeader(credential.TokenValue)
                                                            .GetAsync<IEnumerable<string>>()
                                                            .ConfigureAwait(false);
                // Both counts are kept so a short server answer can be detected after the loop.
                var oldScanIdCount = virtualQr.Count();
                var newScanIdCount = newScanIds.Count();
                // Ids are paired by position: the i-th returned id replaces the i-th pending row's
                // ScanId. The loop runs over the returned ids, so with 3 pending rows and 2 ids,
                // only the first two rows are renamed before the check below throws.
                for (int i = 0; i < newScanIdCount; i++)
                {
                    var newScanId = newScanIds.ElementAt(i);
                    var oldScanId = virtualQr.ElementAt(i).ScanId;
                    // The caller's scan id is among the replaced ones, so its new id becomes the
                    // result.
                    if (oldScanId == scanId)
                    {
                        resultscanId = newScanId;
                    }
                    // ScanId changes here while TempId stays, so this row no longer matches ScanId
                    // == TempId and is not picked up again.
                    await SQLiteService.UpdateFieldAsync<VirtualQR, string>(x => x.ScanId, newScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    await SQLiteService.UpdateFieldAsync<Traceability, string>(x => x.ScanId, newScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    await SQLiteService.UpdateFieldAsync<Scan, string>(x => x.ScanId, newScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    // For tables with a Pk, Pk is rewritten before ScanId. Both calls select rows
                    // by ScanId == oldScanId, so changing ScanId first would leave the Pk call
                    // with no rows to match.
                    await SQLiteService.ReplaceFieldAsync<LinkedProduct, string>(x => x.Pk, newScanId, oldScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    await SQLiteService.UpdateFieldAsync<LinkedProduct, string>(x => x.ScanId, newScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    // Generic data follows the same Pk-then-ScanId order and also rewrites the old
                    // id inside pin-location values.
                    await this.UpdateGenericData(newScanId, oldScanId).ConfigureAwait(false);
                    await SQLiteService.UpdateFieldAsync<Connection, string>(x => x.ScanId, newScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    await SQLiteService.ReplaceFieldAsync<Geolocation, string>(x => x.Pk, newScanId, oldScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    await SQLiteService.UpdateFieldAsync<Geolocation, string>(x => x.ScanId, newScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    await SQLiteService.ReplaceFieldAsync<Picture, string>(x => x.Pk, newScanId, oldScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    await SQLiteService.UpdateFieldAsync<Picture, string>(x => x.ScanId, newScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    await SQLiteService.ReplaceFieldAsync<Notification, string>(x => x.Pk, newScanId, oldScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    await SQLiteService.UpdateFieldAsync<Notification, string>(x => x.ScanId, newScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    await SQLiteService.ReplaceFieldAsync<AssetDocuments, string>(x => x.Pk, newScanId, oldScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    await SQLiteService.UpdateFieldAsync<AssetDocuments, string>(x => x.ScanId, newScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
                    // Picture files are looked up for indexes 1 to 5 and renamed to
                    // "{newScanId}_picture_{index}.jpg". FailIfExists makes a rename fail if a
                    // file with the new name already exists, which ends the whole method after the
                    // database updates for this id have been made.
                    for (int index = 1; index <= 5; index++)
                    {
                        var pictureFile = await this.GetPictureFile(oldScanId, index);
                        if (pictureFile != null)
                        {
                            await pictureFile.RenameAsync($"{newScanId}_picture_{index}.jpg", PCLStorage.NameCollisionOption.FailIfExists);
                        }
                    }
                    // The notification picture, if one exists, is renamed to
                    // "{newScanId}_notification.jpg".
                    var NotificationPictureFile = await this.GetNotificationPictureFile(oldScanId);
                    if (NotificationPictureFile != null)
                    {
                        await NotificationPictureFile.RenameAsync($"{newScanId}_notification.jpg", PCLStorage.NameCollisionOption.FailIfExists);
                    }
                    // The asset picture is renamed to "{newScanId}_assets.jpg". The file names
                    // embed the scan id, so they must follow the new id.
                    var ProductPictureFile = await this.GetProductPictureFile(oldScanId);
                    if (ProductPictureFile != null)
                    {
                        await ProductPictureFile.RenameAsync($"{newScanId}_assets.jpg", PCLStorage.NameCollisionOption.FailIfExists);
                    }
                }
                // With fewer ids than pending rows, the error is logged as "received/expected" and
                // thrown. The rows already renamed keep their new ids, and the result id is not
                // returned.
                if (newScanIdCount < oldScanIdCount)
                {
                    this.LoggerService.TraceError($"One or more ids were missing {newScanIdCount}/{oldScanIdCount}");
                    throw new InvalidOperationException();
                }
            }
            // Either the replacement found for the caller's id, or the id that was passed in.
            return resultscanId;
        }

        /// <summary>
        /// Gets the scan identifier from temp identifier asynchronous.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        public async Task<string> GetScanIdFromTempIdAsync(string scanId)
        {
            // TempId keeps the original id, so this maps a temporary id to the current ScanId both
            // before replacement (where both are equal) and after it. Empty string means no
            // virtual QR has that TempId.
            return (await SQLiteService.FindAsync<VirtualQR>(x => x.TempId == scanId)
                                        .ConfigureAwait(false))
                                        ?.ScanId
                                        ?? string.Empty;
        }

        /// <summary>
        /// The replace products
        /// </summary>
        /// <param name="products">The products.</param>
        public async Task InsertProductAsync(IEnumerable<GFProduct> products)
        {
            // An empty sequence skips the database call. The sequence may be a lazy projection, so
            // it is enumerated once for Any and again by the insert.
            if (products.Any())
            {
                await SQLiteService.InsertAsync(products).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The replace products ref
        /// </summary>
        /// <param name="products">The products ref.</param>
        public async Task InsertProductRefAsync(IEnumerable<GfProductRef> products)
        {
            // Same empty guard as InsertProductAsync, for product references; plain insert, no
            // existence check.
            if (products.Any())
            {
                await base.SQLiteService.InsertAsync(products);
            }
        }

        /// <summary>
        /// Processes the product counts asynchronous.
        /// </summary>
        /// <param name="since">The since.</param>
        private async Task<int> ProcessProductCountAsync(DateTime? since)
        {
            // Builds the count URI from the selected licence and installer ids plus the optional
            // since date.
            var selectedLoginData = await this.LoginService.GetSelectedLoginDataAsync();
            return await this.GetCount(GenericProduct.GetCount(selectedLoginData.LicenceId.ToString(), selectedLoginData.InstallerId.ToString(), since));
        }

        /// <summary>
        /// Processes the product ref counts asynchronous.
        /// </summary>
        /// <param name="since">The since.</param>
        private async Task<int> ProcessProductRefCountAsync(DateTime? since)
        {
            // Same as the product count, using the product-ref count endpoint.
            var selectedLoginData = await this.LoginService.GetSelectedLoginDataAsync();
            return await this.GetCount(GenericProduct.GetProductRefCount(selectedLoginData.LicenceId.ToString(), selectedLoginData.InstallerId.ToString(), since));
        }

        /// <summary>
        /// Processes the other product count asynchronous.
        /// </summary>
        /// <param name="since">The since.</param>
        private async Task<int> ProcessOtherProductCountAsync(DateTime? since)
        {
            // Same as the product count, using the other-product count endpoint.
            var selectedLoginData = await this.LoginService.GetSelectedLoginDataAsync();
            return await this.GetCount(GenericProduct.GetOtherProductCount(selectedLoginData.LicenceId.ToString(), selectedLoginData.InstallerId.ToString(), since));
        }

        /// <summary>
        /// Gets the product count.
        /// </summary>
        /// <returns></returns>
        private async Task<int> GetCount(string operationUri)
        {
            // Shared by the three count methods: a GET on the given operation URI with the stored
            // token, whose JSON body is read as a single int.
            var credential = await this._accountStoreService.GetCredential().ConfigureAwait(false);
            var selectedLoginData = await this.LoginService.GetSelectedLoginDataAsync();
            return await _restHttpRequest.CreateNewInstance()
                                         .SetServiceBaseUri(new Uri(selectedLoginData.Region.tracking_url))
                                         .SetOperationUri(operationUri)
                                         .AddHeader("Accept", "application/json")
                                         .AddAuthorizationHeader(credential.TokenValue)
                                         .GetAsync<int>()
                                         .ConfigureAwait(false);
        }

        /// <summary>
        /// Processes the products asynchronous.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="since">The since.</param>
        private async Task ProcessProductsAsync(int offset, int? limit, DateTime? since)
        {
            // Gets one page of GF products from the server, starting at offset; limit and since
            // are passed through, with null leaving them out.
            var credential = await this._accountStoreService.GetCredential().ConfigureAwait(false);
            var selectedLoginData = await this.LoginService.GetSelectedLoginDataAsync().ConfigureAwait(false);
            var responseItems = await this._restHttpRequest.CreateNewInstance().SetServiceBaseUri(new Uri(selectedLoginData.Region.tracking_url))
                                                      .SetOperationUri(GenericProduct.GetProducts(selectedLoginData.LicenceId.ToString(), selectedLoginData.InstallerId.ToString(), offset, limit, since))
                                                      .AddHeader("Accept", "application/json")
                                                      .AddAuthorizationHeader(credential.TokenValue)
                                                      .GetAsync<IEnumerable<GfProduct>>()
                                                      .ConfigureAwait(false);
            // An empty page writes nothing.
            if (!responseItems.Any())
            {
                return;
            }
            // Maps each REST product into a GFProduct row. Name, material, dimension and picture
            // fields are copied one to one, so any new column must be added here and in the other
            // two GF mappings.
            var products = responseItems.Select(x => new GFProduct
            {
                ArticleRef = x.ArticleRef,
                Standard = x.Standard,
                NameEn = x.NameEn,
                NameFr = x.NameFr,
                NameIt = x.NameIt,
                NameDe = x.NameDe,
                Material = x.Material,
                Dimension = x.Dimension,
                Druck = x.Druck,
                SDR = x.SDR,
                PictureFilename = x.PictureFilename,
                Modified = x.Modified,
                EAN = x.EAN
            });
            // Plain insert with no existence check, unlike ProcessMissingGFProductAsync, which
            // upserts by ArticleRef.
            await this.InsertProductAsync(products).ConfigureAwait(false);
        }

        /// <summary>
        /// Processes the product refs asynchronous.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="since">The since.</param>
        private async Task ProcessProductRefsAsync(int offset, int? limit, DateTime? since)
        {
            // Gets one page of product references. Here the response is a single object holding a
            // list, not a bare array.
            var credential = await this._accountStoreService.GetCredential().ConfigureAwait(false);
            var selectedLoginData = await this.LoginService.GetSelectedLoginDataAsync().ConfigureAwait(false);
            var products = await this._restHttpRequest.CreateNewInstance().SetServiceBaseUri(new Uri(selectedLoginData.Region.tracking_url))
                                                      .SetOperationUri(GenericProduct.GetProductRefs(selectedLoginData.LicenceId.ToString(), selectedLoginData.InstallerId.ToString(), offset, limit, since))
                                                      .AddHeader("Accept", "application/json")
                                                      .AddAuthorizationHeader(credential.TokenValue)
                                                      .GetAsync<Model.RestModel.GfProductRef>()
                                                      .ConfigureAwait(false);
            // A null response, a null list or an empty list all end without writing.
            if (products?.Products == null || !products.Products.Any())
            {
                return;
            }
            // Every row gets the Modified value of the whole response, not a per-item date, so one
            // page shares one timestamp.
            var modelWithModified = products.Products.Select(x => new GfProductRef
            {
                ArticleRef = x.ArticleRef,
                EAN = x.Ean,
                Modified = products.Modified
            });
            // The projection is lazy and is enumerated inside InsertProductRefAsync.
            await this.InsertProductRefAsync(modelWithModified).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets one page of other products and upserts each one by ArticleRef. The response is
        /// deserialized straight into the SQLite table type, so no mapping step is needed.
        /// </summary>
        private async Task ProcessOtherProductAsync(int offset, int? limit, DateTime? since)
        {
            var credential = await this._accountStoreService.GetCredential().ConfigureAwait(false);
            var selectedLoginData = await this.LoginService.GetSelectedLoginDataAsync();
            var products = await _restHttpRequest.CreateNewInstance()
                                                 .SetServiceBaseUri(new Uri(selectedLoginData.Region.tracking_url))
                                                 .SetOperationUri(GenericProduct.GetOtherProducts(selectedLoginData.LicenceId.ToString(), selectedLoginData.InstallerId.ToString(), offset, limit, since))
                                                 .AddHeader("Accept", "application/json")
                                                 .AddAuthorizationHeader(credential.TokenValue)
                                                 .GetAsync<IEnumerable<OtherProduct>>()
                                                 .ConfigureAwait(false);
            // Each row costs one existence query plus one write. An unknown ArticleRef is
            // inserted; an existing one is updated from the downloaded object.
            foreach (var pr in products)
            {
                if (!await SQLiteService.ExistAsync<OtherProduct>(x => x.ArticleRef == pr.ArticleRef))
                {
                    await SQLiteService.InsertAsync(pr).ConfigureAwait(false);
                }
                else
                {
                    await SQLiteService.UpdateAsync(pr).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Gets a single GF product by article reference or EAN from the products endpoint and
        /// upserts the result into GFProduct.
        /// </summary>
        private async Task ProcessMissingGFProductAsync(string artRef, string EAN, DateTime? since)
        {
            var credential = await this._accountStoreService.GetCredential().ConfigureAwait(false);
            var selectedLoginData = await this.LoginService.GetSelectedLoginDataAsync();
            var missingProductRequest = new MissingProductRequest();
            // A non-empty artRef wins, as in the check methods. Only one of the two request lists
            // is filled.
            if (!string.IsNullOrEmpty(artRef))
            {
                missingProductRequest.ArticleRefs = new List<string>(1) { artRef };
            }
            else if (!string.IsNullOrEmpty(EAN))
            {
                missingProductRequest.Eans = new List<string>(1) { EAN };
            }
            else
            {
                // Both keys empty throws before any request is sent.
                throw new ArgumentNullException("artRef or EAN should be filled");
            }
            // POST to the products endpoint with offset 0 and no limit; the body restricts the
            // result to the requested key.
            var products = await this._restHttpRequest.CreateNewInstance().SetServiceBaseUri(new Uri(selectedLoginData.Region.tracking_url))
                                                      .SetOperationUri(GenericProduct.GetProducts(selectedLoginData.LicenceId.ToString(), selectedLoginData.InstallerId.ToString(), 0, null, since))
                                                      .AddHeader("Accept", "application/json")
                                                      .AddAuthorizationHeader(credential.TokenValue)
                                                      .SetBody(missingProductRequest)
                                                      .PostAsync<IEnumerable<GfProduct>>()
                                                      .ConfigureAwait(false);
            foreach (var product in products)
            {
                // Same field mapping as the paged product download.
                var sqlModelProduct = new GFProduct()
                {
                    ArticleRef = product.ArticleRef,
                    Standard = product.Standard,
                    NameEn = product.NameEn,
                    NameFr = product.NameFr,
                    NameIt = product.NameIt,
                    NameDe = product.NameDe,
                    Material = product.Material,
                    Dimension = product.Dimension,
                    Druck = product.Druck,
                    SDR = product.SDR,
                    PictureFilename = product.PictureFilename,
                    Modified = product.Modified,
                    EAN = product.EAN
                };
                // Existence is tested by ArticleRef even when the request was made by EAN. A
                // product whose reference is already stored is updated, not duplicated.
                if (!await SQLiteService.ExistAsync<GFProduct>(x => x.ArticleRef == sqlModelProduct.ArticleRef))
                {
                    await SQLiteService.InsertAsync(sqlModelProduct).ConfigureAwait(false);
                }
                else
                {
                    await SQLiteService.UpdateAsync(sqlModelProduct).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Gets the gf product.
        /// </summary>
        /// <param name="articleRef">The article reference.</param>
        /// <param name="EAN">The ean.</param>
        /// <param name="lang">The language.</param>
        /// <returns>Task&lt;ProductBase&gt;.</returns>
        /// <exception cref="System.ArgumentNullException">articleRef or EAN should be filled</exception>
        private async Task<ProductBase> GetGfProduct(string articleRef, string EAN, Lang lang)
        {
            // Reads GF products from the local table only; no request is made.
            IEnumerable<GFProduct> localProducts;
            if (!string.IsNullOrEmpty(articleRef))
            {
                // Article reference takes precedence when both keys are given.
                localProducts = await SQLiteService.GetAsync<GFProduct>(x => x.ArticleRef == articleRef).ConfigureAwait(false);
            }
            else if (!string.IsNullOrEmpty(EAN))
            {
                localProducts = await SQLiteService.GetAsync<GFProduct>(x => x.EAN == EAN).ConfigureAwait(false);
            }
            else
            {
                // Both keys empty throws ArgumentNullException with the message as its parameter
                // name.
                throw new ArgumentNullException("articleRef or EAN should be filled");
            }
            if (localProducts.Any())
            {
                // Single throws InvalidOperationException when more than one row matches, for
                // example two GF products sharing one EAN.
                var localProduct = localProducts.Single();
                // Copies the fields shared by all languages; PictureFilename becomes ImageName,
                // and Name is filled in below.
                var product = new Model.GFProduct
                {
                    ArticleRef = localProduct.ArticleRef,
                    Dimension = localProduct.Dimension,
                    Druck = localProduct.Druck,
                    ImageName = localProduct.PictureFilename,
                    SDR = localProduct.SDR,
                    EAN = localProduct.EAN,
                    Material = localProduct.Material
                };
                // FR, EN and DE pick their own name column. Any other Lang value falls back to the
                // English name, so NameIt is never used here.
                switch (lang)
                {
                    case Lang.FR:
                        product.Name = localProduct.NameFr;
                        break;
                    case Lang.EN:
                        product.Name = localProduct.NameEn;
                        break;
                    case Lang.DE:
                        product.Name = localProduct.NameDe;
                        break;
                    default:
                        product.Name = localProduct.NameEn;
                        break;
                }
                return product;
            }
            // No matching row gives null, which the dispatcher turns into a null result.
            return null;
        }

        /// <summary>
        /// Reads other products from the local table; lang is not used because the result carries a
        /// Description rather than a localized name.
        /// </summary>
        private async Task<ProductBase> GetGfOtherProduct(string articleRef, string EAN, Lang lang)
        {
            var allLocalProducts = await SQLiteService.GetAllAsync<OtherProduct>();
            IEnumerable<OtherProduct> localProducts;
            // Same precedence and empty-input rule as the GF product reader.
            if (!string.IsNullOrEmpty(articleRef))
            {
                localProducts = await SQLiteService.GetAsync<OtherProduct>(x => x.ArticleRef == articleRef).ConfigureAwait(false);
            }
            else if (!string.IsNullOrEmpty(EAN))
            {
                localProducts = await SQLiteService.GetAsync<OtherProduct>(x => x.EAN == EAN).ConfigureAwait(false);
            }
            else
            {
                throw new ArgumentNullException("articleRef or EAN should be filled");
            }
            if (localProducts.Any())
            {
                // Several matches return the first row instead of throwing, so duplicate EANs are
                // tolerated here, unlike in the GF product and product-ref readers.
                if (localProducts.Count() > 1)
                {
                    var localProduct = localProducts.First();
                    return new Model.OtherProduct
                    {
                        ArticleRef = localProduct.ArticleRef,
                        EAN = localProduct.EAN,
                        ImageName = string.Empty,
                        Description = localProduct.Description,
                        Manufacturer = localProduct.Manufacturer
                    };
                }
                else
                {
                    // Exactly one match; the mapping is the same as in the branch above.
                    var localProduct = localProducts.Single();
                    return new Model.OtherProduct
                    {
                        ArticleRef = localProduct.ArticleRef,
                        EAN = localProduct.EAN,
                        ImageName = string.Empty,
                        Description = localProduct.Description,
                        Manufacturer = localProduct.Manufacturer
                    };
                }
            }
            // No match gives null.
            return null;
        }

        /// <summary>
        /// Gets the gf product ref.
        /// </summary>
        /// <param name="articleRef">The article reference.</param>
        /// <param name="EAN">The ean.</param>
        /// <param name="lang">The language.</param>
        /// <returns>Task&lt;ProductBase&gt;.</returns>
        /// <exception cref="System.ArgumentNullException">articleRef or EAN should be filled</exception>
        private async Task<ProductBase> GetGfProductRef(string articleRef, string EAN, Lang lang)
        {
            // Reads product references from the local table; lang is not used.
            IEnumerable<GfProductRef> localProducts;
            if (!string.IsNullOrEmpty(articleRef))
            {
                // Article reference takes precedence when both keys are given.
                localProducts = await SQLiteService.GetAsync<GfProductRef>(x => x.ArticleRef == articleRef).ConfigureAwait(false);
            }
            else if (!string.IsNullOrEmpty(EAN))
            {
                localProducts = await SQLiteService.GetAsync<GfProductRef>(x => x.EAN == EAN).ConfigureAwait(false);
            }
            else
            {
                // Both keys empty throws ArgumentNullException.
                throw new ArgumentNullException("articleRef or EAN should be filled");
            }

            if (localProducts.Any())
            {
                // Single throws when the key matches more than one product ref row.
                var localProduct = localProducts.Single();
                // The product ref table holds only the article reference and EAN, so ImageName and
                // Manufacturer are set to empty strings.
                var product = new ProductRef
                {
                    ArticleRef = localProduct.ArticleRef,
                    EAN = localProduct.EAN,
                    ImageName = string.Empty,
                    Manufacturer = string.Empty
                };
                return product;
            }
            // No match gives null.
            return null;
        }

        /// <summary>
        /// Gets the gf product.
        /// </summary>
        /// <param name="articleRef">The article reference.</param>
        /// <param name="EAN">The ean.</param>
        /// <param name="lang">The language.</param>
        /// <returns>Task&lt;ProductBase&gt;.</returns>
        /// <exception cref="System.ArgumentNullException">articleRef or EAN should be filled</exception>
        private async Task<ProductBase> GetGfProductbase(string articleRef, string EAN, Lang lang)
        {
            // Serves the ProductBase entry of the dispatch map, so a request for the base type
            // reads the GFProduct table.
            return await GetGfProduct(articleRef, EAN, lang);
        }

        /// <summary>
        /// Gets the missing non standard gf product.
        /// </summary>
        /// <returns>The missing non standard gf product.</returns>
        private async Task<IEnumerable<string>> GetMissingNonStandardGfProduct()
        {
            // The query left-joins VirtualQR to GFProduct on ArticleRef and keeps rows where the
            // GFProduct side is NULL and the QR type is Gf. That yields GF virtual QRs whose
            // article has no local product row.
            StringBuilder query = new StringBuilder();
            query.Append(SQL.Select)
                 .AppendFormat("{0}.*", nameof(VirtualQR))
                 .Append(SQL.From)
                 .Append(nameof(VirtualQR))
                 .Append(SQL.LeftJoin)
                 .Append(nameof(GFProduct))
                 .Append(SQL.On)
                 .AppendFormat("{0} == {1}", SQL.GetSQLColumnName<VirtualQR>(x => x.ArticleRef), SQL.GetSQLColumnName<GFProduct>(x => x.ArticleRef))
                 .Append(SQL.Where)
                 .Append(SQL.GetSQLColumnName<GFProduct>(x => x.ArticleRef))
                 .Append(SQL.IsNULL)
                 .Append(SQL.And)
                 .Append(SQL.CompileExpr<VirtualQR>(x => (int)x.Type == (int)ManufacturerType.Gf));
            // One article reference per matching virtual QR. Several QRs for the same article give
            // repeated references.
            var missingProducts = await SQLiteService.QueryAsync<VirtualQR>(query.ToString()).ConfigureAwait(false);
            return missingProducts.Select(x => x.ArticleRef);
        }

        /// <summary>
        /// Updates the generic data.
        /// </summary>
        /// <param name="newScanId">The new scan identifier.</param>
        /// <param name="oldScanId">The old scan identifier.</param>
        /// <returns>Task.</returns>
        private async Task UpdateGenericData(string newScanId, string oldScanId)
        {
            // Pin-location data for the scan holds the old scan id inside its Value text, so that
            // text is rewritten as well as the key columns.
            var genericData = await SQLiteService.GetAsync<GenericData>(x => x.ScanId == oldScanId && x.Type == GenericDataType.PinLocation);
            if (genericData.Any())
            {
                // Every occurrence of the old id in the value is replaced. Single throws if the
                // scan has more than one pin-location row.
                var newData = genericData.Single().Value.Replace(oldScanId, newScanId);
                // The value is updated while ScanId still holds the old id, because the filter
                // selects rows by the old id.
                await SQLiteService.UpdateFieldAsync<GenericData, string>(x => x.Value, newData, x => x.ScanId == oldScanId && x.Type == GenericDataType.PinLocation).ConfigureAwait(false);
            }
            // Pk is rewritten before ScanId for every generic-data row of the scan, in the same
            // order and for the same reason as the tables in the main loop.
            await SQLiteService.ReplaceFieldAsync<GenericData, string>(x => x.Pk, newScanId, oldScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
            await SQLiteService.UpdateFieldAsync<GenericData, string>(x => x.ScanId, newScanId, x => x.ScanId == oldScanId).ConfigureAwait(false);
        }
    }
}
