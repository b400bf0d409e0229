/*
 * Keeps as-built drawing records (Data) in the local database and in step with a tracking server.
 * Local reads and writes go straight to _localDataBase. Server calls configure _restHttpRequest
 * with the selected login's region tracking URL, licence id, installer id and the stored token.
 * SyncAll posts every local record flagged NoSynced, then sends the id and last-modification time
 * of all local records and applies the server's answer. ConvertDTOToABDFormat builds a new record
 * from scanned products, fetching traceability and job data and resolving an image file name for
 * each asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dranelia_XamarinDatabase.Interfaces;
using BRIRETO.TT.ABD.Common.DTO.Data;
using BRIRETO.TT.ABD.Common.ImportExportServices;
using BRIRETO.TT.ABD.Common.ImportExportServices.Interface;
using Newtonsoft.Json;
using TraceApp.Business.Abstract;
using TraceApp.Business.Common;
using TraceApp.Business.Converters;
using TraceApp.Business.Services;
using TraceApp.DAL;
using static TraceApp.DAL.ApiCaller;
using TraceApp.Model;
using TraceApp.Model.DTO;
using TraceApp.Model.Models;
using TraceApp.Model.RestModel;
using TraceApp.Model.SQLTableModel;
using Data = BRIRETO.TT.ABD.Common.DTO.Data.Data;
using ConstructionSite = BRIRETO.TT.ABD.Common.DTO.Data.ConstructionSite;
using Installer = BRIRETO.TT.ABD.Common.DTO.Data.Installer;
using Job = BRIRETO.TT.ABD.Common.DTO.Data.Job;
using GFProduct = TraceApp.Model.GFProduct;
using OtherProduct = TraceApp.Model.OtherProduct;
using ProductBase = TraceApp.Model.ProductBase;

namespace TraceApp.Business
{
    /// <summary>
    /// Passes the login, logger, network and SQLite services to RepositoryBase; networkService and
    /// sqLiteService are used only there.
    /// </summary>
    public class ABDService : RepositoryBase, IABDService
    {
        private readonly ILoggerService _loggerService;
        private readonly IAccountStoreService _accountStoreService;
        private readonly ILoginService _loginService;
        private readonly IRestHttpRequest _restHttpRequest;
        private readonly IDataImporter _dataImporter;
        private readonly IProductService _productService;
        private readonly IPicturesService _picturesService;
        private readonly IScanService _scanService;
        private readonly IConstructionSiteService _constructionSiteService;
        private readonly ILocalDataBase _localDataBase;
        

        public ABDService(ILoggerService loggerService, IAccountStoreService accountStoreService, ILoginService loginService, IRestHttpRequest restHttpClient, IDataImporter dataImporter, IProductService productService, IPicturesService picturesService, IScanService scanService, ILocalDataBase localDataBase, INetworkService networkService, ISQLiteService sqLiteService, IConstructionSiteService constructionSiteService) : base(loginService, loggerService, networkService, sqLiteService)
        {
            _localDataBase = localDataBase;
            _loggerService = loggerService ?? throw new ArgumentNullException(nameof(loggerService));
            _dataImporter = dataImporter ?? throw new ArgumentNullException(nameof(dataImporter));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _restHttpRequest = restHttpClient ?? throw new ArgumentNullException(nameof(restHttpClient));
            _productService = productService ?? throw new ArgumentNullException(nameof(productService));
            _picturesService = picturesService ?? throw new ArgumentNullException(nameof(picturesService));
            _scanService = scanService ?? throw new ArgumentNullException(nameof(scanService));
            _constructionSiteService = constructionSiteService ?? throw new ArgumentNullException(nameof(constructionSiteService));
        }

        public async Task<List<Data>> GetAllABD()
        {
            return await _localDataBase.GetAllAsync<Data>();
        }

        public async Task SaveABD(Data abd)
        {
            await _localDataBase.InsertOrUpdateAsync(abd);
        }
        public async Task SaveAllABD(IEnumerable<Data> abds)
        {
            await _localDataBase.InsertOrUpdateAllAsync(abds);
        }

        /// <summary>
        /// Imports each file in listFolder whose name ends in ".json" (any case) and deletes it
        /// once stored. Each file runs in its own awaited Task.Run, so files are handled one after
        /// another. A failing file is logged and left in place, and the loop moves on to the next
        /// file.
        /// </summary>
        public async Task MigrateOldAbdToDataBase(string listFolder)
        {
            var files = System.IO.Directory.GetFiles(listFolder).Where(s => s.EndsWith(".json", StringComparison.OrdinalIgnoreCase));

            foreach (var file in files)
            {
                await Task.Run(async () =>
                {
                    try
                    {
                        var local = _dataImporter.Import(file);
                        // Whatever DataId the imported file held is replaced by a new GUID.
                        local.DataId = Guid.NewGuid().ToString();
                        // The insert is awaited, so the file below is deleted only after the row
                        // is written, and a failed write keeps the file.
                        await _localDataBase.InsertOrUpdateAsync(local);
                        System.IO.File.Delete(file);
                    }
                    catch (Exception)
                    {
                        _loggerService.Trace(LoggerLevel.Error, "Cannot import ABD file: " + file);
                    }
                });

            }
        }

        /// <summary>
        /// Posts the search request to the server and returns the matching records without storing
        /// them locally. Null properties of the request are left out of the JSON body, and the
        /// response is read with PointOfInterestCreationConverter.
        /// </summary>
        public async Task<List<Data>> SearchAbds(AbdRequest searchRequest, CancellationToken? cancellationToken = default)
        {
            var credential = await _accountStoreService.GetCredential();
            var loginData = await _loginService.GetSelectedLoginDataAsync();
            var res = await _restHttpRequest.SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                           .SetOperationUri(AsBuiltDrawingCaller.PostSearchABD(loginData.LicenceId.ToString(), loginData.InstallerId.ToString()))
                           .AddHeader("Accept", "application/json")
                           .AddAuthorizationHeader(credential.TokenValue)
                           .SetBody(searchRequest, RestSerializationType.CamelCaseJson, new JsonSerializerSettings
                           {
                               NullValueHandling = NullValueHandling.Ignore
                           })
                           .PostAsync<List<Data>>(cancellationToken, new PointOfInterestCreationConverter());

            

            return res;
        }

        /// <summary>
        /// Sends one drawing's sketch to the server, then marks it Synced and saves it locally. A
        /// missing DataId is filled with a new GUID first, so the posted body and the saved row
        /// share the same id.
        /// </summary>
        public async Task PostABDSketchToServer(Data data)
        {
            if(string.IsNullOrEmpty(data.DataId))
            {
                data.DataId = Guid.NewGuid().ToString();
            }

            var options = new DataImportExportOptions();
            // The body is built from the result of passing data through the export serialization
            // and then the import deserialization.
            var dataToPost = options.ImportDeserialization(options.ExportSerialization(data));

            var credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            var loginData = await _loginService.GetSelectedLoginDataAsync().ConfigureAwait(false);
            // TypeNameHandling.All makes Newtonsoft.Json write type names for the objects in the
            // body.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
            };
            // Assets and Products are not sent with the sketch body; the drawing saved locally
            // below keeps them.
            dataToPost.Assets = null;
            dataToPost.Products = null;
            await _restHttpRequest.SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                           .SetOperationUri(AsBuiltDrawingCaller.PostSketchFromABD(loginData.LicenceId.ToString(), loginData.InstallerId.ToString()))
                           .AddHeader("Accept", "application/json")
                           .AddAuthorizationHeader(credential.TokenValue)
                           .SetBody(dataToPost, RestSerializationType.CamelCaseJson, jsonSerializerSettings)
                           .PostAsync().ConfigureAwait(false);

            // Reached only if PostAsync returns; if it throws, the status and the local row are
            // left as they were.
            data.Status = AbdStatus.Synced;
            await _localDataBase.InsertOrUpdateAsync(data);
        }

        /// <summary>
        /// Applies the server's sync answer by status flags. For example, Synced|Deleted is
        /// removed, Synced alone is upserted, and Synced|NoSynced is neither stored nor removed.
        /// Records with none of these flags are ignored, and deletions match on DataId.
        /// </summary>
        private async Task UpdateExistingAbd(List<Data> syncResult)
        {
            var toDelete = syncResult.Where(x => x.Status.HasFlag(AbdStatus.Deleted));

            var actives = syncResult.Where(x => x.Status.HasFlag(AbdStatus.Synced) && !x.Status.HasFlag(AbdStatus.Deleted) && !x.Status.HasFlag(AbdStatus.NoSynced));
            await _localDataBase.InsertOrUpdateAllAsync(actives);

            foreach (var data in toDelete)
            {
                await _localDataBase.DeleteAsync<Data>(x => x.DataId == data.DataId);
            }
        }

        /// <summary>
        /// Sends one entry (Id, LastModificationTime) per local record, or an empty list if there
        /// are none, and returns the server's list. SyncAll checks that list for null.
        /// </summary>
        private async Task<List<Data>> GetSyncResult()
        {
            var credential = await _accountStoreService.GetCredential();
            var loginData = await _loginService.GetSelectedLoginDataAsync();

            var all = await _localDataBase.GetAllAsync<Data>();
            var syncDatas = new List<AbdSyncRequest>();
            // Id, not DataId, identifies records to the server here.
            all.ForEach(x => syncDatas.Add(new AbdSyncRequest(x.Id, x.LastModificationTime)));

            var res = await _restHttpRequest.SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                .SetOperationUri(AsBuiltDrawingCaller.PostSync(loginData.LicenceId.ToString(), loginData.InstallerId.ToString()))
                .AddHeader("Accept", "application/json")
                .AddAuthorizationHeader(credential.TokenValue)
                .SetBody(syncDatas, RestSerializationType.CamelCaseJson)
                .PostAsync<List<Data>>(new PointOfInterestCreationConverter())
                .ConfigureAwait(false);
            return res;
        }

        public async Task Delete(Data data)
        {
            await _localDataBase.DeleteAsync<Data>(x => x.DataId == data.DataId);
        }

        public async Task DeleteAll()
        {
            await _localDataBase.DeleteAllAsync<Data>();
        }

        /// <summary>
        /// Builds a new record from the DTO with a fresh DataId and both timestamps set to the
        /// current UTC time. It adds one asset per asset product and one Product per distinct
        /// article reference.
        /// </summary>
        public async Task<Data> ConvertDTOToABDFormat(ABDInputDataDTO dataDTO)
        {
            var data = new Data()
            {
                DataId = Guid.NewGuid().ToString(),
                Name = dataDTO.DrawingName,
                SketchNumber = dataDTO.SketchNumber,
                Measurements = new Measurements()
                {
                    CreationTime = DateTime.UtcNow,
                    LastUpdateTime = DateTime.UtcNow,
                    ConstructionSite = new ConstructionSite { Name = dataDTO.ConstructionSiteName },
                    Job = new Job { Name = dataDTO.JobName },
                    Installer = new Installer
                    {
                        Id = dataDTO.User.UserId.ToString(),
                        Name = dataDTO.User.Name
                    }
                }
            };
            // Task.WhenAll starts every asset conversion at once, and its result array keeps the
            // order of AssetProducts.
            var assets = await Task.WhenAll(dataDTO.AssetProducts.Select(async x => await ConvertTTAssetProductsToABDAsset(x)));
            data.Assets = assets.ToList();

            // DistinctBy keeps the first product for each ArticleRef, so two scans of one article
            // give a single Product. A product type not handled in ConvertTTProductTypeToABDType
            // throws here.
            data.Products = dataDTO.AssetProducts.Select(x => x.Product).DistinctBy(x => x.ArticleRef).Select(ConvertTTProductTypeToABDType).ToList();

            return data;
        }

        /// <summary>
        /// The asset's Id is the first scan's ScanId, and FixImageFilename uses it to look up the
        /// image.
        /// </summary>
        private async Task<Asset> ConvertTTAssetProductsToABDAsset(ABDAssetProduct assetProduct)
        {
            var asset = await ConvertTTProductScanToABDAsset(assetProduct.ProductScans.ToList());
            asset.ImageFileName = await FixImageFilename(assetProduct.Product.ImageName, asset.Id);
            return asset;
        }

        /// <summary>
        /// Id and ProductId come from the first entry, so an empty list throws. Every other field
        /// takes the value of the first entry with the matching GenericType, or "" if there is
        /// none.
        /// </summary>
        private async Task<Asset> ConvertTTProductScanToABDAsset(List<ProductScan> productScan)
        {
            await _productService.GetTraceability(productScan.First().ScanId);
            var IdString = productScan.FirstOrDefault(x => x.Type == GenericType.JobId)?.Value ?? "";
            int jobId = -1;
            // GetJobAsync runs only when the JobId value parses as an int. For example, "42" calls
            // GetJobAsync(42), while "" or "abc" skips the call.
            if (!string.IsNullOrWhiteSpace(IdString) && int.TryParse(IdString, out jobId))
            {
                await _constructionSiteService.GetJobAsync(jobId);
            }

            var result = new Asset()
            {
                IsDrawnInSketch = false,
                Id = productScan.First().ScanId,
                ProductId = productScan.First().ArtRef,
                JobName = productScan.FirstOrDefault(x => x.Type == GenericType.Job)?.Value ?? "",
                SketchNumber = productScan.FirstOrDefault(x => x.Type == GenericType.SketchNumber)?.Value ?? "",
                SketchItemNumber = productScan.FirstOrDefault(x => x.Type == GenericType.SketchItemNumber)?.Value ?? "",
            };
            return result;
        }

        /// <summary>
        /// Picks an image name in this order: the scan's ProductImageUrl, then the product's
        /// ImageName, then the pictures service lookup by scanId. It returns "" when the first two
        /// are blank and scanId is blank too.
        /// </summary>
        private async Task<string> FixImageFilename(string imageFilename, string scanId) {

            try
            {
                var scanData = await _scanService.GetScanByIdAsync(scanId);
                if (!String.IsNullOrWhiteSpace(scanData?.ProductImageUrl))
                {
                    return scanData.ProductImageUrl;
                }

            }
            catch (Exception)
            {
            }
            
            if (!string.IsNullOrWhiteSpace(imageFilename))
            {
                return imageFilename;
            }

            if (string.IsNullOrWhiteSpace(scanId))
            {
                return string.Empty;
            }

            return await _picturesService.GetProductPictureFilenameIfExist(scanId);
        }

        /// <summary>
        /// Maps a product to the ABD Product, keyed by ArticleRef. GFProduct uses its Name for both
        /// Name and Description, ProductRef gets empty text, and OtherProduct keeps only its
        /// Description. Any other type, or null, reaches the throw.
        /// </summary>
        private Product ConvertTTProductTypeToABDType(ProductBase product)
        {
            if (product is GFProduct gFProduct)
            {
                return new Product()
                {
                    Id = gFProduct.ArticleRef,
                    ArticleReference = gFProduct.ArticleRef,
                    Description = gFProduct.Name,
                    Name = gFProduct.Name
                };
            }
            else if(product is ProductRef productRef)
            {
                return new Product()
                {
                    Id = productRef.ArticleRef,
                    ArticleReference = productRef.ArticleRef,
                    Name = string.Empty,
                    Description = string.Empty
                };
            }
            else if (product is OtherProduct otherProduct)
            {
                return new Product
                {
                    Id = otherProduct.ArticleRef,
                    ArticleReference = otherProduct.ArticleRef,
                    Name = string.Empty,
                    Description = otherProduct.Description
                };
            }

            throw new Exception("Should never happen...");
        }

        /// <summary>
        /// Pushes local unsynced drawings before asking the server for the sync list, so their
        /// updates go out before the server's answer is applied. Any exception, including from
        /// CheckConnectivity, stops the remaining steps and is only written to the console; the
        /// caller is not told.
        /// </summary>
        public async Task SyncAll()
        {
            try
            {
                CheckConnectivity("No connection while syncing ABD");

                await HandleNonSyncedAbd();

                var syncResult = await GetSyncResult();
                if (syncResult != null)
                {
                    await UpdateExistingAbd(syncResult);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Posts each local record flagged NoSynced one by one. A failure on one record is logged
        /// and the loop continues with the next.
        /// </summary>
        private async Task HandleNonSyncedAbd()
        {
            var locals = await _localDataBase.GetAllAsync<Data>();
            var nonSyncs = locals.Where(x => x.Status.HasFlag(AbdStatus.NoSynced));
            foreach (var data in nonSyncs)
            {
                try
                {
                    // The row is read again by Id before posting, and a record no longer found is
                    // skipped.
                    var dataInLocalDb = await _localDataBase.GetFirstOrDefaultAsync<Data>(x => x.Id == data.Id);

                    if(dataInLocalDb != null)
                    {
                        await PostABDSketchToServer(dataInLocalDb);

                        if (!dataInLocalDb.Status.HasFlag(AbdStatus.Synced))
                        {
                            // Sets Synced alone, so the NoSynced flag is cleared on this row.
                            dataInLocalDb.Status = AbdStatus.Synced;
                        }
                        await _localDataBase.InsertOrUpdateAsync(dataInLocalDb);
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.TraceException(ex);
                }
            }
        }
    }
}
