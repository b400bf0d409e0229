/*
 * Keeps a local SQLite store of scans and their child rows (generic data, linked products, virtual
 * QR, traceability, connections, geolocations, notifications, pictures, documents, quality) in
 * step with a remote tracking service. On the way out, GetTrackingQuery picks the scans that own
 * unsynced child rows. SendTrackingDataAsync joins those scans into flat GetTracking rows,
 * TransformTracking regroups each scan's rows into one Tracking, and ProcessTrackingAsync PATCHes
 * them and then flags the local rows as synced. On the way in, CanFindUpdatedScan and
 * GetUpdatedQualitiesDataAsync fetch Tracking data from the server, and ReplaceScanData or
 * ReplaceQcData rewrite the local rows inside one transaction. For a scan, CopyPictureSentFlags
 * runs first, outside that transaction. Remote calls pass through CheckConnectivity and
 * RetryOnUnauthorizedException, and the Synced flag on the tables is the shared state that links
 * the two directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using TraceApp.Model.SQLTableModel;
using TraceApp.Business.Abstract;
using TraceApp.DAL;
using TraceApp.Business.Common;
using TraceApp.Business.Common.Shared;
using static TraceApp.DAL.ApiCaller;
using TraceApp.Model;
using TraceApp.Model.RestModel;
using TraceApp.Model.Models;

namespace TraceApp.Business
{
    /// <summary>
    /// Builds on RepositoryBase, whose SQLiteService, LoginService, LoggerService,
    /// CheckConnectivity, RetryOnUnauthorizedException and ProductListSubQueryFilter are used
    /// throughout; the fields below add the REST builder and the credential store used by each
    /// remote call.
    /// </summary>
    public class ScanService : RepositoryBase, IScanService
    {
        /// <summary>
        /// Fluent request builder; each remote method here sets the base URI, the operation URI,
        /// the Accept header and the authorization header again before it sends.
        /// </summary>
        protected readonly IRestHttpRequest _restHttpRequest;
        /// <summary>
        /// Supplies the token for the authorization header; it is read again at the start of each
        /// remote operation rather than kept in a field.
        /// </summary>
        protected readonly IAccountStoreService _accountStoreService;
        protected readonly IUserService _userService;

        /// <summary>
        /// The first four dependencies go to RepositoryBase; the remaining three are checked here,
        /// and a null one throws ArgumentNullException with the parameter name, so a wrong
        /// registration fails when the service is built rather than on first use.
        /// </summary>
        public ScanService(ILoginService loginService, ILoggerService loggerService, INetworkService networkService, ISQLiteService sqliteService, IRestHttpRequest restHttpRequest, IUserService userService, IAccountStoreService accountStoreService)
         : base(loginService, loggerService, networkService, sqliteService)
        {
            _restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
        }

        /// <summary>
        /// Inserts a scan only when no row with the same ScanId exists; a duplicate id returns
        /// false and leaves the stored row as it was. A new row starts with Synced false, and Date
        /// and LastUpdate each take the current UTC time; DateTime.UtcNow is read twice, so the two
        /// can differ by a few ticks. The result is whatever InsertAsync reports.
        /// </summary>
        public async Task<bool> AddNewScanAsync(int? userId, string deviceId, string scanId, string artRef, string fusion, string qr, string productImageUrl)
        {
            bool exist = await SQLiteService.ExistAsync<Scan>(x => x.ScanId == scanId);
            if (!exist)
            {
                var scan = new Scan
                {
                    DeviceId = deviceId,
                    ArtRef = artRef,
                    ScanId = scanId,
                    UserId = userId,
                    Fusion = fusion,
                    QR = qr,
                    ProductImageUrl = productImageUrl,
                    Date = DateTime.UtcNow,
                    LastUpdate = DateTime.UtcNow,
                    Synced = false,
                };
                return await SQLiteService.InsertAsync(scan);
            }

            return false;
        }

        /// <summary>
        /// Upsert by ScanId. An existing row has its seven incoming fields overwritten, while its
        /// stored Date, LastUpdate and Synced stay as they were. With no row, it falls back to
        /// AddNewScanAsync, which creates one with Synced false and fresh timestamps.
        /// </summary>
        public async Task<bool> UpdateScanAsync(int? userId, string deviceId, string scanId, string artRef, string fusion, string qr, string productImageUrl)
        {
            var entity = await SQLiteService.FindAsync<Scan>(x => x.ScanId == scanId);
            if (entity != null)
            {
                entity.UserId = userId;
                entity.DeviceId = deviceId;
                // ScanId is set to the value it was matched on, so it keeps the same value.
                entity.ScanId = scanId;
                entity.ArtRef = artRef;
                entity.Fusion = fusion;
                entity.QR = qr;
                entity.ProductImageUrl = productImageUrl;
                return await SQLiteService.UpdateAsync(entity);
            }

            return await AddNewScanAsync(userId, deviceId, scanId, artRef, fusion, qr, productImageUrl);
        }

        /// <summary>
        /// Overload that takes a whole Scan. When a row with that ScanId exists, newScan itself is
        /// handed to UpdateAsync, not the fetched entity. Otherwise only seven of its fields reach
        /// AddNewScanAsync, which sets its own dates and Synced false, so the Date, LastUpdate and
        /// Synced carried by newScan are dropped.
        /// </summary>
        public async Task<bool> UpdateScanAsync(Scan newScan)
        {
            var entity = await SQLiteService.FindAsync<Scan>(x => x.ScanId == newScan.ScanId);
            if (entity != null)
            {
                return await SQLiteService.UpdateAsync(newScan);
            }

            return await AddNewScanAsync(newScan.UserId, newScan.DeviceId, newScan.ScanId, newScan.ArtRef, newScan.Fusion, newScan.QR, newScan.ProductImageUrl);
        }

        /// <summary>
        /// Returns the first row with the given ScanId, or null when there is none;
        /// ConfigureAwait(false) lets the continuation run off the caller's context.
        /// </summary>
        public async Task<Scan> GetScanByIdAsync(string scanId)
        {
            return (await SQLiteService
                .GetAsync<Scan>(x => x.ScanId == scanId).ConfigureAwait(false)).FirstOrDefault();
        }

        /// <summary>
        /// Pulls the server's version of one scan and rewrites the local copy. GetLastUpdateDate
        /// runs before the try block, so a failure there reaches the caller without being logged;
        /// for example, Single throws when two rows share the ScanId. Inside the try,
        /// UnauthorizedException is logged and rethrown, DataNotModifiedException is rethrown
        /// without logging, and any other exception is logged and turned into false.
        /// </summary>
        public async Task<bool> CanFindUpdatedScan(string id)
        {
            var lastUpdate = await GetLastUpdateDate(id);
            try {
                CheckConnectivity("No Network when get tracking data");
                // The result is true when ProcessGetUpdatedScanDataAsync replaced the local data
                // and false when the fetched scan belongs to another installer.
                return await RetryOnUnauthorizedException(() => ProcessGetUpdatedScanDataAsync(id, lastUpdate)).ConfigureAwait(false);
             }
             catch (UnauthorizedException ex){
                LoggerService.TraceException(ex);
                throw;
            }catch (DataNotModifiedException ex){
                throw ex;
            }catch(Exception ex ){
                LoggerService.TraceException(ex);
                return false;
            }
        }

        /// <summary>
        /// Counts the distinct scans waiting for upload: the tracking query returns Scan rows whose
        /// ids have unsynced children, and the lookup groups them by ScanId. For example, rows with
        /// ids A, B and B make two groups and a result of 2.
        /// </summary>
        public async Task<int> GetTrackingCountAsync()
        {
            // Whole Scan rows are selected so that QueryAsync<Scan> can map them.
            var trackQuery = GetTrackingQuery(SQL.SelectAll);
            var scanCountByIDs = (await SQLiteService.QueryAsync<Scan>(trackQuery).ConfigureAwait(false))
                                          .ToLookup(x => x.ScanId);

            return scanCountByIDs.Count();
        }

        /// <summary>
        /// Returns the full Scan rows chosen by the tracking query, one for each scan that has
        /// unsynced child data, in the order the store returns them.
        /// </summary>
        public async Task<IEnumerable<Scan>> GetTrackingScanIDAsync()
        {
            var trackQuery = GetTrackingQuery(SQL.SelectAll);
            var scanAllIDs = (await SQLiteService.QueryAsync<Scan>(trackQuery).ConfigureAwait(false));

            return scanAllIDs;
        }

        /// <summary>
        /// Loads every pending scan and filters in memory. After the Where, all remaining rows
        /// share one key, so the lookup holds at most one group: the result is 1 when scanID is
        /// pending and 0 otherwise.
        /// </summary>
        public async Task<int> GetTrackingCountByScanIDAsync(string scanID)
        {
            var trackQuery = GetTrackingQuery(SQL.SelectAll);
            var scanCountByIDs = (await SQLiteService.QueryAsync<Scan>(trackQuery).ConfigureAwait(false))
                                          .Where(x => x.ScanId == scanID).ToLookup(x => x.ScanId);

            return scanCountByIDs.Count();
        }

        /// <summary>
        /// Uploads one batch of pending scans and returns how many scans were sent, or 0 when none
        /// are pending. A single flat query left-joins each scan to its unsynced child rows. The
        /// rows are grouped by scan id and rebuilt into Tracking objects by TransformTracking, then
        /// the private overload sends them and flags them as synced. The limit caps the number of
        /// scans in a batch, not the number of rows.
        /// </summary>
        public async Task<int> SendTrackingDataAsync(int offset, int limit)
        {
            // This subquery selects only the ScanId of scans with unsynced children. It is placed
            // inside the IN ( … ) of the main WHERE, and ORDER BY LastUpdate and LIMIT are
            // appended to it before the closing bracket, so the limit picks the oldest-updated
            // scans first and the joins then expand each of them.
            var trackQueryMinienitureScan = GetTrackingQuery(SQL.Select + SQL.GetSQLColumnName<Scan>(x => x.ScanId));

            // Column list: each TransformAs pairs a table column with the GetTracking property
            // meant to receive it. Every entry except the last ends with a comma, because the list
            // runs straight into FROM; a column added at the end must carry the comma over. The
            // Picture Rank column is aliased to PictureStepId, and TraceabilityCode keeps its own
            // name.
            var query = new StringBuilder();
            // Each join is a LEFT JOIN on ScanId with that table's unsynced filter in the ON
            // clause, so a scan with no pending rows in a table still appears, with null for that
            // table's columns. Joining several tables multiplies one scan into the product of its
            // matches: two pending links and three pending geolocations give six rows, which is
            // why TransformTracking deduplicates.
            query.Append(SQL.Select)
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.ScanId, x => x.Id) + ",")
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.LastUpdate, x => x.ScanLastUpdate) + ",")
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.ArtRef, x => x.ScanArtRef) + ",")
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.Date, x => x.ScanDate) + ",")
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.UserId, x => x.ScanUserId) + ",")
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.DeviceId, x => x.ScanDeviceId) + ",")
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.Synced, x => x.ScanSync) + ",")

                .Append(SQL.TransformAs<GenericData, GetTracking>(x => x.Type, x => x.GenericDataType) + ",")
                .Append(SQL.TransformAs<GenericData, GetTracking>(x => x.Value, x => x.GenericDataValue) + ",")
                .Append(SQL.TransformAs<GenericData, GetTracking>(x => x.Date, x => x.GenericDataDate) + ",")
                .Append(SQL.TransformAs<GenericData, GetTracking>(x => x.UserId, x => x.GenericDataUserId) + ",")
                .Append(SQL.TransformAs<GenericData, GetTracking>(x => x.DeviceId, x => x.GenericDataDeviceId) + ",")

                .Append(SQL.TransformAs<LinkedProduct, GetTracking>(x => x.Rank, x => x.LinkedProductRank) + ",")
                .Append(SQL.TransformAs<LinkedProduct, GetTracking>(x => x.Ref, x => x.LinkedProductRef) + ",")
                .Append(SQL.TransformAs<LinkedProduct, GetTracking>(x => x.Length, x => x.LinkedProductLenght) + ",")
                .Append(SQL.TransformAs<LinkedProduct, GetTracking>(x => x.Date, x => x.LinkedProductDate) + ",")
                .Append(SQL.TransformAs<LinkedProduct, GetTracking>(x => x.UserId, x => x.LinkedProductUserId) + ",")
                .Append(SQL.TransformAs<LinkedProduct, GetTracking>(x => x.DeviceId, x => x.LinkedProductDeviceId) + ",")

                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.TempId, x => x.VirtualQRTempId) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.Type, x => x.VirtualQRType) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.ArticleRef, x => x.VirtualQRArticleRef) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.Ean, x => x.VirtualQREan) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.Traceability, x => x.VirtualQRTraceability) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.Description, x => x.VirtualQRDescription) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.Date, x => x.VirtualQRDate) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.UserId, x => x.VirtualQRUserId) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.DeviceId, x => x.VirtualQRDeviceId) + ",")

                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.TraceabilityCode, x => x.TraceabilityCode) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.BatchNumber, x => x.TraceBatchNo) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.Manufacturer, x => x.TraceManufacturer) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.Component, x => x.TraceComponent) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.SDR, x => x.TraceSDR) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.Material, x => x.TraceMaterial) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.Dimension, x => x.TraceDimension) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.Date, x => x.TraceDate) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.UserId, x => x.TraceUserId) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.DeviceId, x => x.TraceDeviceId) + ",")

                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.Ref, x => x.ConnectionRef) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.SerialNumber, x => x.ConnectionSerialNumber) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.FusionNumber, x => x.ConnectionFusionNumber) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.WelderId, x => x.ConnectionWelderId) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.CertificateNumber, x => x.ConnectionCertificateNumber) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.Status, x => x.ConnectionStatus) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.InputData, x => x.ConnectionInputData) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.FusionRecord, x => x.ConnectionFusionRecord) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.Created, x => x.ConnectionCreated) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.Date, x => x.ConnectionDate) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.UserId, x => x.ConnectionUserId) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.DeviceId, x => x.ConnectionDeviceId) + ", ")


                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.ScanId, x => x.GeolocationScanId) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.Source, x => x.GeolocationSource) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.TrenchDepth, x => x.GeolocationTrenchDepth) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.Latitude, x => x.GeolocationLatitude) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.Longitude, x => x.GeolocationLongitude) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.High, x => x.GeolocationHigh) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.Accuracy, x => x.GeolocationAccuracy) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.Date, x => x.GeolocationDate) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.UserId, x => x.GeolocationUserId) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.DeviceId, x => x.GeolocationDeviceId) + ", ")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.HighAccuracy, x => x.GeolocationHighAccuracy) + ",")

                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.ScanId, x => x.NotificationScanId) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.Comment, x => x.NotificationComment) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.Frequency, x => x.NotificationFrequency) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.Status, x => x.NotificationStatus) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.StartDate, x => x.NotificationStartDate) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.EndDate, x => x.NotificationEndDate) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.Email, x => x.NotificationEmail) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.Date, x => x.NotificationDate) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.UserId, x => x.NotificationUserId) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.DeviceId, x => x.NotificationDeviceId) + ", ")

                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.ScanId, x => x.PictureScanId) + ",")
                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.Rank, x => x.PictureStepId) + ",")
                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.AuthorId, x => x.PictureAuthorId) + ",")
                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.UserId, x => x.PictureUserId) + ",")
                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.DeviceId, x => x.PictureDeviceId) + ",")
                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.Date, x => x.PictureDate) + ",")
                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.Status, x => x.PictureStatus))

                .Append(SQL.From).Append(nameof(Scan))
                .Append(SQL.LeftJoin).Append(nameof(LinkedProduct)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<LinkedProduct>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.And, SQL.CompileExpr<LinkedProduct>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(VirtualQR)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<VirtualQR>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.And, SQL.CompileExpr<VirtualQR>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(Traceability)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<Traceability>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.And, SQL.CompileExpr<Traceability>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(Connection)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.GetSQLColumnName<Connection>(x => x.ScanId), SQL.And, SQL.CompileExpr<Connection>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(Geolocation)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.GetSQLColumnName<Geolocation>(x => x.ScanId), SQL.And, SQL.CompileExpr<Geolocation>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(Notification)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.GetSQLColumnName<Notification>(x => x.ScanId), SQL.And, SQL.CompileExpr<Notification>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(Picture)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.GetSQLColumnName<Picture>(x => x.ScanId), SQL.And, SQL.CompileExpr<Picture>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(GenericData)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.GetSQLColumnName<GenericData>(x => x.ScanId), SQL.And, SQL.CompileExpr<GenericData>(x => !x.Synced))
                .Append(SQL.Where).Append(SQL.GetSQLColumnName<Scan>(x => x.ScanId)).Append(SQL.In).Append("(").Append(trackQueryMinienitureScan).Append(SQL.Order).Append(SQL.GetSQLColumnName<Scan>(s=>s.LastUpdate)).Append(SQL.Limit).Append(limit).Append(")");

            // One GetTracking per joined row; many rows can share the same Id.
            var result = (await SQLiteService.QueryAsync<GetTracking>(query.ToString()).ConfigureAwait(false));

            if (result.Any())
            {
                var trackingData = new List<Tracking>();
                // Groups the flat rows back by scan. Each group becomes exactly one Tracking, so
                // trackingData.Count counts scans, not rows.
                var resultLookups = result.ToLookup(x => x.Id);
                foreach (var item in resultLookups)
                {
                    trackingData.Add(TransformTracking(item));
                }

                // The send happens before the count is returned. If it throws, the exception
                // reaches the caller and no row is flagged synced, because ProcessTrackingAsync
                // flags rows only after the PATCH.
                await SendTrackingDataAsync(trackingData).ConfigureAwait(false);
                return trackingData.Count;
            }
            return 0;
        }

        /// <summary>
        /// Uploads a single scan in the same way. The query has no LIMIT and applies ORDER BY
        /// LastUpdate to the outer query, so it loads the joined rows for every pending scan and
        /// then keeps only those whose Id equals scanID. The result is 1 when that scan had pending
        /// data and was sent, and 0 otherwise. In this column list the Traceability columns come
        /// before the VirtualQR ones.
        /// </summary>
        public async Task<int> SendTrackingDataByScanIdAsync(string scanID)
        {
            var trackQuery = GetTrackingQuery(SQL.Select + SQL.GetSQLColumnName<Scan>(x => x.ScanId));

            var query = new StringBuilder();
            query.Append(SQL.Select)
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.ScanId, x => x.Id) + ",")
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.LastUpdate, x => x.ScanLastUpdate) + ",")
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.ArtRef, x => x.ScanArtRef) + ",")
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.Date, x => x.ScanDate) + ",")
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.UserId, x => x.ScanUserId) + ",")
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.DeviceId, x => x.ScanDeviceId) + ",")
                .Append(SQL.TransformAs<Scan, GetTracking>(x => x.Synced, x => x.ScanSync) + ",")

                .Append(SQL.TransformAs<GenericData, GetTracking>(x => x.Type, x => x.GenericDataType) + ",")
                .Append(SQL.TransformAs<GenericData, GetTracking>(x => x.Value, x => x.GenericDataValue) + ",")
                .Append(SQL.TransformAs<GenericData, GetTracking>(x => x.Date, x => x.GenericDataDate) + ",")
                .Append(SQL.TransformAs<GenericData, GetTracking>(x => x.UserId, x => x.GenericDataUserId) + ",")
                .Append(SQL.TransformAs<GenericData, GetTracking>(x => x.DeviceId, x => x.GenericDataDeviceId) + ",")

                .Append(SQL.TransformAs<LinkedProduct, GetTracking>(x => x.Rank, x => x.LinkedProductRank) + ",")
                .Append(SQL.TransformAs<LinkedProduct, GetTracking>(x => x.Ref, x => x.LinkedProductRef) + ",")
                .Append(SQL.TransformAs<LinkedProduct, GetTracking>(x => x.Length, x => x.LinkedProductLenght) + ",")
                .Append(SQL.TransformAs<LinkedProduct, GetTracking>(x => x.Date, x => x.LinkedProductDate) + ",")
                .Append(SQL.TransformAs<LinkedProduct, GetTracking>(x => x.UserId, x => x.LinkedProductUserId) + ",")
                .Append(SQL.TransformAs<LinkedProduct, GetTracking>(x => x.DeviceId, x => x.LinkedProductDeviceId) + ",")

                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.TraceabilityCode, x => x.TraceabilityCode) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.BatchNumber, x => x.TraceBatchNo) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.Manufacturer, x => x.TraceManufacturer) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.Component, x => x.TraceComponent) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.SDR, x => x.TraceSDR) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.Material, x => x.TraceMaterial) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.Dimension, x => x.TraceDimension) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.Date, x => x.TraceDate) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.UserId, x => x.TraceUserId) + ",")
                .Append(SQL.TransformAs<Traceability, GetTracking>(x => x.DeviceId, x => x.TraceDeviceId) + ",")

                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.TempId, x => x.VirtualQRTempId) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.Type, x => x.VirtualQRType) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.ArticleRef, x => x.VirtualQRArticleRef) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.Ean, x => x.VirtualQREan) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.Traceability, x => x.VirtualQRTraceability) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.Description, x => x.VirtualQRDescription) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.Date, x => x.VirtualQRDate) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.UserId, x => x.VirtualQRUserId) + ",")
                .Append(SQL.TransformAs<VirtualQR, GetTracking>(x => x.DeviceId, x => x.VirtualQRDeviceId) + ",")

                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.Ref, x => x.ConnectionRef) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.SerialNumber, x => x.ConnectionSerialNumber) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.FusionNumber, x => x.ConnectionFusionNumber) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.WelderId, x => x.ConnectionWelderId) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.CertificateNumber, x => x.ConnectionCertificateNumber) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.Status, x => x.ConnectionStatus) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.InputData, x => x.ConnectionInputData) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.FusionRecord, x => x.ConnectionFusionRecord) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.Created, x => x.ConnectionCreated) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.Date, x => x.ConnectionDate) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.UserId, x => x.ConnectionUserId) + ",")
                .Append(SQL.TransformAs<Connection, GetTracking>(x => x.DeviceId, x => x.ConnectionDeviceId) + ", ")


                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.ScanId, x => x.GeolocationScanId) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.Source, x => x.GeolocationSource) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.TrenchDepth, x => x.GeolocationTrenchDepth) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.Latitude, x => x.GeolocationLatitude) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.Longitude, x => x.GeolocationLongitude) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.High, x => x.GeolocationHigh) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.Accuracy, x => x.GeolocationAccuracy) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.Date, x => x.GeolocationDate) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.UserId, x => x.GeolocationUserId) + ",")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.DeviceId, x => x.GeolocationDeviceId) + ", ")
                .Append(SQL.TransformAs<Geolocation, GetTracking>(x => x.HighAccuracy, x => x.GeolocationHighAccuracy) + ",")

                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.ScanId, x => x.NotificationScanId) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.Comment, x => x.NotificationComment) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.Frequency, x => x.NotificationFrequency) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.Status, x => x.NotificationStatus) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.StartDate, x => x.NotificationStartDate) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.EndDate, x => x.NotificationEndDate) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.Email, x => x.NotificationEmail) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.Date, x => x.NotificationDate) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.UserId, x => x.NotificationUserId) + ",")
                .Append(SQL.TransformAs<Notification, GetTracking>(x => x.DeviceId, x => x.NotificationDeviceId) + ", ")

                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.ScanId, x => x.PictureScanId) + ",")
                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.Rank, x => x.PictureStepId) + ",")
                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.AuthorId, x => x.PictureAuthorId) + ",")
                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.UserId, x => x.PictureUserId) + ",")
                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.DeviceId, x => x.PictureDeviceId) + ",")
                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.Date, x => x.PictureDate) + ",")
                .Append(SQL.TransformAs<Picture, GetTracking>(x => x.Status, x => x.PictureStatus))

                .Append(SQL.From).Append(nameof(Scan))
                .Append(SQL.LeftJoin).Append(nameof(LinkedProduct)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<LinkedProduct>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.And, SQL.CompileExpr<LinkedProduct>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(VirtualQR)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<VirtualQR>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.And, SQL.CompileExpr<VirtualQR>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(Traceability)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<Traceability>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.And, SQL.CompileExpr<Traceability>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(Connection)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.GetSQLColumnName<Connection>(x => x.ScanId), SQL.And, SQL.CompileExpr<Connection>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(Geolocation)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.GetSQLColumnName<Geolocation>(x => x.ScanId), SQL.And, SQL.CompileExpr<Geolocation>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(Notification)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.GetSQLColumnName<Notification>(x => x.ScanId), SQL.And, SQL.CompileExpr<Notification>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(Picture)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.GetSQLColumnName<Picture>(x => x.ScanId), SQL.And, SQL.CompileExpr<Picture>(x => !x.Synced))
                .Append(SQL.LeftJoin).Append(nameof(GenericData)).Append(SQL.On).AppendFormat("{3} {2} {0} = {1}", SQL.GetSQLColumnName<Scan>(x => x.ScanId), SQL.GetSQLColumnName<GenericData>(x => x.ScanId), SQL.And, SQL.CompileExpr<GenericData>(x => !x.Synced))
                .Append(SQL.Where).Append(SQL.GetSQLColumnName<Scan>(x => x.ScanId)).Append(SQL.In).Append("(").Append(trackQuery).Append(")").Append(SQL.Order).Append(SQL.GetSQLColumnName<Scan>(s => s.LastUpdate));



            // The rows of all pending scans come back here; the next line narrows them to one
            // scan.
            var result = (await SQLiteService.QueryAsync<GetTracking>(query.ToString()));
            // Id holds Scan.ScanId, so this keeps exactly the rows of the requested scan. An
            // unknown scanID, or one with nothing pending, leaves no rows and the method returns
            // 0.
            result = result.Where(x => x.Id == scanID);

            if (result.Any())
            {
                var trackingData = new List<Tracking>();
                // Every row has the same key at this point, so the loop runs at most once.
                foreach (var item in result.ToLookup(x => x.Id))
                {
                    trackingData.Add(TransformTracking(item));
                }

                await SendTrackingDataAsync(trackingData);
                return trackingData.Count;
            }
            return 0;
        }


        /// <summary>
        /// Returns product rows for one page of scans, newest LastUpdate first. There is one
        /// ProductScan per GenericData row, carrying the scan's id, article reference and
        /// LastUpdate together with that row's type and value. The INNER JOIN drops scans with no
        /// GenericData. ProductListSubQueryFilter chooses the page from offset and limit. A scan
        /// with three GenericData rows contributes three items.
        /// </summary>
        public async Task<IEnumerable<ProductScan>> GetProductListAsync(int offset, int limit)
        {
            var query = new StringBuilder();
            // Only the last TransformAs needs the ?? guard: the others are joined to "," first,
            // and a concatenation with a literal is never null.
            query.Append(SQL.Select)
           .Append(SQL.TransformAs<Scan, ProductScan>(x => x.ScanId, x => x.ScanId) + ",")
           .Append(SQL.TransformAs<Scan, ProductScan>(x => x.ArtRef, x => x.ArtRef) + ",")
           .Append(SQL.TransformAs<Scan, ProductScan>(x => x.LastUpdate, x => x.LastUpdate) + ",")
           .Append(SQL.TransformAs<GenericData, ProductScan>(x => x.Type, x => x.Type) + ",")
           .Append(SQL.TransformAs<GenericData, ProductScan>(x => x.Value, x => x.Value) ?? "")
           .Append(SQL.From).Append(nameof(Scan))
           .Append(SQL.InnerJoin)
           .Append(nameof(GenericData))
           .Append(SQL.On).AppendFormat("{0} = {1}", SQL.GetSQLColumnName<GenericData>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId))
           .Append(SQL.Where).Append(SQL.GetSQLColumnName<Scan>(x => x.ScanId)).Append(SQL.In).AppendFormat(" ({0} )", ProductListSubQueryFilter(offset, limit))
           .Append(SQL.Order).Append(SQL.GetSQLColumnName<Scan>(x => x.LastUpdate)).Append(SQL.Desc);
               

            return await SQLiteService.QueryAsync<ProductScan>(query.ToString());
        }

        /// <summary>
        /// Returns the ids of scans on the page that carry job data: a GenericData row of type
        /// IdentJob or PtvJob with a non-null value, or a LinkedProduct with a non-null Ref. The
        /// page subquery is placed in each branch of the union. The results are read as Scan
        /// objects only to take ScanId, so the single selected column has to map to that property.
        /// </summary>
        public async Task<IEnumerable<string>> GetAllScanJobDataBadgeAsync(int offset, int limit)
        {
            var subQueryScanFiltered = ProductListSubQueryFilter(offset, limit);
            var query = new StringBuilder();
            query.Append(SQL.Select).Append(SQL.GetSQLColumnLightName<GenericData, string>(x => x.ScanId))
             .Append(SQL.From).Append(nameof(GenericData))
             .Append(SQL.Where).AppendFormat("({0})", SQL.CompileExpr<GenericData>(x => x.Type == GenericType.IdentJob || x.Type == GenericType.PtvJob)).Append(SQL.And).AppendFormat("{0} {1} ", SQL.GetSQLColumnLightName<GenericData, string>(x => x.Value), SQL.IsNotNULL).Append(SQL.And).Append(SQL.GetSQLColumnName<GenericData>(x => x.ScanId)).Append(SQL.In).AppendFormat(" ({0} )", subQueryScanFiltered)
             .Append(SQL.Union)
             .Append(SQL.Select).Append(SQL.GetSQLColumnLightName<LinkedProduct, string>(x => x.ScanId))
             .Append(SQL.From).Append(nameof(LinkedProduct))
             .Append(SQL.Where).AppendFormat("{0} {1} ", SQL.GetSQLColumnLightName<LinkedProduct, string>(x => x.Ref), SQL.IsNotNULL).Append(SQL.And).Append(SQL.GetSQLColumnName<LinkedProduct>(x => x.ScanId)).Append(SQL.In).AppendFormat(" ({0} )", subQueryScanFiltered);
            return (await SQLiteService.QueryAsync<Scan>(query.ToString()).ConfigureAwait(false)).Select(x => x.ScanId);
        }

        /// <summary>
        /// Returns the ids of scans on the page that still hold unsynced rows in GenericData,
        /// LinkedProduct, VirtualQR, Connection, Geolocation, Notification or Picture. For
        /// GenericData, a scan's lone Print row is left out: excludeIdentAndPtv selects the Print
        /// rows of scans that have exactly one GenericData row, and the left join keeps only the
        /// rows with no match there.
        /// </summary>
        public async Task<IEnumerable<string>> GetAllNotsyncDataAsync(int offset, int limit)
        {
            var subQueryScanFiltered = ProductListSubQueryFilter(offset, limit);
            // Example: scan A, with only an unsynced Print row, is matched here and dropped. Scan
            // B, with Print and IdentJob rows, has a count of two, is not matched, and both of its
            // unsynced rows count.
            var excludeIdentAndPtv = new StringBuilder();
            excludeIdentAndPtv.Append(SQL.Select).Append(SQL.GetSQLColumnName<GenericData, string>(x => x.ScanId) + ",").Append(SQL.GetSQLColumnName<GenericData, GenericType>(x => x.Type))
             .Append(SQL.From).Append(nameof(GenericData))
             .Append(SQL.Where).Append(SQL.GetSQLColumnName<GenericData, string>(x => x.ScanId)).Append(SQL.In).Append("(").Append(SQL.Select).Append(SQL.GetSQLColumnName<GenericData>(x => x.ScanId)).Append(SQL.From).Append(nameof(GenericData))
             .Append(SQL.GroupBy).Append(SQL.GetSQLColumnName<GenericData>(s => s.ScanId)).Append(SQL.Having).Append(" (Count (*) = 1 ) ").Append(")")
             .Append(SQL.And).Append(SQL.CompileExpr<GenericData>(x => x.Type == GenericType.Print));

            var query = new StringBuilder();
            // Exclude names the derived table; the WHERE keeps the GenericData rows whose
            // Exclude.ScanId is null, which is the left-join form of "has no match".
            query.Append(SQL.Select).Append(SQL.TransformAs<GenericData, Scan>(x => x.ScanId, x => x.ScanId) ?? "")
             .Append(SQL.From).Append(nameof(GenericData))
             .Append(SQL.LeftJoin).AppendFormat(" ({0} )", excludeIdentAndPtv.ToString()).Append(SQL.As).Append(SQL.Exclude).Append(SQL.On).AppendFormat("{0}.{1} = {2}", SQL.Exclude, SQL.GetSQLColumnLightName<GenericData, string>(x => x.ScanId), SQL.GetSQLColumnName<GenericData>(x => x.ScanId)).Append(SQL.And).AppendFormat("{0}.{1} = {2}", SQL.Exclude, SQL.GetSQLColumnLightName<GenericData, GenericType>(x => x.Type), SQL.GetSQLColumnName<GenericData>(x => x.Type))
             .Append(SQL.Where).AppendFormat("{0}.{1}{2}", SQL.Exclude, SQL.GetSQLColumnLightName<GenericData, string>(x => x.ScanId), SQL.IsNULL).Append(SQL.And).Append(SQL.GetSQLColumnName<GenericData>(x => x.ScanId)).Append(SQL.In).AppendFormat(" ({0} )", subQueryScanFiltered)
             .Append(SQL.And).Append(SQL.CompileExpr<GenericData>(x => !x.Synced))
             .Append(SQL.Union)
             .Append(SQL.Select).Append(SQL.TransformAs<LinkedProduct, Scan>(x => x.ScanId, x => x.ScanId) ?? "")
             .Append(SQL.From).Append(nameof(LinkedProduct))
             .Append(SQL.Where).Append(SQL.GetSQLColumnName<LinkedProduct>(x => x.ScanId)).Append(SQL.In).AppendFormat(" ({0} )", subQueryScanFiltered)
             .Append(SQL.And).Append(SQL.CompileExpr<LinkedProduct>(x => !x.Synced))
             .Append(SQL.Union)
             .Append(SQL.Select).Append(SQL.TransformAs<VirtualQR, Scan>(x => x.ScanId, x => x.ScanId) ?? "")
             .Append(SQL.From).Append(nameof(VirtualQR))
             .Append(SQL.Where).Append(SQL.GetSQLColumnName<VirtualQR>(x => x.ScanId)).Append(SQL.In).AppendFormat(" ({0} )", subQueryScanFiltered)
             .Append(SQL.And).Append(SQL.CompileExpr<VirtualQR>(x => !x.Synced))
             .Append(SQL.Union)
             .Append(SQL.Select).Append(SQL.TransformAs<Connection, Scan>(x => x.ScanId, x => x.ScanId) ?? "")
             .Append(SQL.From).Append(nameof(Connection))
             .Append(SQL.Where).Append(SQL.GetSQLColumnName<Connection>(x => x.ScanId)).Append(SQL.In).AppendFormat(" ({0} )", subQueryScanFiltered)
             .Append(SQL.And).Append(SQL.CompileExpr<Connection>(x => !x.Synced))
             .Append(SQL.Union)
             .Append(SQL.Select).Append(SQL.TransformAs<Geolocation, Scan>(x => x.ScanId, x => x.ScanId) ?? "")
             .Append(SQL.From).Append(nameof(Geolocation))
             .Append(SQL.Where).Append(SQL.GetSQLColumnName<Geolocation>(x => x.ScanId)).Append(SQL.In).AppendFormat(" ({0} )", subQueryScanFiltered)
             .Append(SQL.And).Append(SQL.CompileExpr<Geolocation>(x => !x.Synced))
             .Append(SQL.Union)
             .Append(SQL.Select).Append(SQL.TransformAs<Notification, Scan>(x => x.ScanId, x => x.ScanId) ?? "")
             .Append(SQL.From).Append(nameof(Notification))
             .Append(SQL.Where).Append(SQL.GetSQLColumnName<Notification>(x => x.ScanId)).Append(SQL.In).AppendFormat(" ({0} )", subQueryScanFiltered)
             .Append(SQL.And).Append(SQL.CompileExpr<Notification>(x => !x.Synced))
             .Append(SQL.Union)
             .Append(SQL.Select).Append(SQL.TransformAs<Picture, Scan>(x => x.ScanId, x => x.ScanId) ?? "")
             .Append(SQL.From).Append(nameof(Picture))
             .Append(SQL.Where).Append(SQL.GetSQLColumnName<Picture>(x => x.ScanId)).Append(SQL.In).AppendFormat(" ({0} )", subQueryScanFiltered)
             .Append(SQL.And).Append(SQL.CompileExpr<Picture>(x => !x.Synced));

            // Each union branch selects one column aliased to Scan's ScanId, which is read back
            // through Scan.
            return (await SQLiteService.QueryAsync<Scan>(query.ToString()).ConfigureAwait(false)).Select(x => x.ScanId);
        }

        /// <summary>
        /// Returns true when any of seven tables holds an unsynced row for scanId; GenericData rows
        /// of type Print are not counted. The counts run together through Task.WhenAll, and a
        /// continuation adds them up. The method awaits that continuation, so count is final before
        /// it is compared. Example: counts 0, 2, 0, 0, 1, 0, 0 add up to 3, giving true.
        /// </summary>
        public async Task<bool> HasUnsyncedDataAsync(string scanId) {
            var count = 0;
            await Task.WhenAll(
                SQLiteService.CountAsync<GenericData>(x => !x.Synced && x.ScanId == scanId && x.Type != GenericType.Print),
                SQLiteService.CountAsync<LinkedProduct>(x => !x.Synced && x.ScanId == scanId),
                SQLiteService.CountAsync<VirtualQR>(x => !x.Synced && x.ScanId == scanId),
                SQLiteService.CountAsync<Connection>(x => !x.Synced && x.ScanId == scanId),
                SQLiteService.CountAsync<Geolocation>(x => !x.Synced && x.ScanId == scanId),
                SQLiteService.CountAsync<Picture>(x => !x.Synced && x.ScanId == scanId),
                SQLiteService.CountAsync<Notification>(x => !x.Synced && x.ScanId == scanId)
            ).ContinueWith(t => {
                // IsCompleted is also true for a faulted WhenAll. Reading Result then throws,
                // which faults the continuation, and the await above passes that exception to the
                // caller.
                if (t.IsCompleted && t.Result.Any()) {
                    foreach (var result in t.Result) {
                        count += result;
                    }   
                }
            });

            return count != 0;
        }

        /// <summary>
        /// Rebuilds one Tracking from all the flat rows of one scan. The Scan part is filled from
        /// the first row only when the scan itself is unsynced; otherwise it stays null.
        /// Collections are deduplicated because the joins repeat each child row once for every
        /// match in the other tables. The single-valued parts (VirtualQr, Traceability,
        /// Notification) take the first row that has them. A nullable column read with .Value must
        /// be set whenever its row has the key column, or InvalidOperationException is thrown.
        /// </summary>
        private Tracking TransformTracking(IGrouping<string, GetTracking> getTracking)
        {
            var items = new Tracking()
            {
                Id = getTracking.Key,
            };

            // ScanSync is the scan's own Synced flag and is the same on every row of the group, so
            // the first row decides.
            if (!getTracking.First().ScanSync)
                items.Scan = new Scan()
                {
                    ArtRef = getTracking.First().ScanArtRef,
                    Date = getTracking.First().ScanDate,
                    DeviceId = getTracking.First().ScanDeviceId,
                    LastUpdate = getTracking.First().ScanLastUpdate,
                    UserId = getTracking.First().ScanUserId
                };

            // Two passes: first one row per GenericDataType, then GenericData.DistinctComparer
            // over the built objects. Example: rows with types T1, T1 and T2, repeated by the
            // join, give two items. Rows without a type come from scans with no pending
            // GenericData and are skipped.
            items.Data = getTracking.Where(x => x.GenericDataType.HasValue)
                                    .Distinct(new GenericCompare<GetTracking>(x => x.GenericDataType.Value))
                                    .Select(x => new GenericData
                                    {
                                        Date = x.GenericDataDate.Value,
                                        DeviceId = x.GenericDataDeviceId,
                                        Value = x.GenericDataValue,
                                        Type = x.GenericDataType.Value,
                                        UserId = x.GenericDataUserId
                                    }).Distinct(new GenericData.DistinctComparer());

            // Same pattern, keyed by rank. Links of rank 1 and 2 repeated across three geolocation
            // rows give six rows and two LinkedProducts; rows that share a rank but differ
            // elsewhere keep only the first.
            items.Links = getTracking.Where(x => x.LinkedProductRank.HasValue)
                                     .Distinct(new GenericCompare<GetTracking>(x => x.LinkedProductRank.Value))
                                     .Select(x => new LinkedProduct
                                     {
                                         Date = x.LinkedProductDate.Value,
                                         Rank = x.LinkedProductRank.Value,
                                         UserId = x.LinkedProductUserId,
                                         DeviceId = x.LinkedProductDeviceId,
                                         Length = x.LinkedProductLenght,
                                         Ref = x.LinkedProductRef
                                     }).Distinct(new LinkedProduct.DistinctComparer());

            // Only the first row with a TempId is used, and its Type and Date must be set.
            items.VirtualQr = getTracking.Where(x => !string.IsNullOrEmpty(x.VirtualQRTempId))
                                         .Select(x => new VirtualQR
                                         {
                                             TempId = x.VirtualQRTempId,
                                             Type = x.VirtualQRType.Value,
                                             ArticleRef = x.VirtualQRArticleRef,
                                             Ean = x.VirtualQREan,
                                             Traceability = x.VirtualQRTraceability,
                                             Description = x.VirtualQRDescription,
                                             Date = x.VirtualQRDate.Value,
                                             UserId = x.VirtualQRUserId,
                                             DeviceId = x.VirtualQRDeviceId
                                         }).FirstOrDefault();

            // The first row with a traceability code is used, and its TraceDate must be set.
            items.Traceability = getTracking.Where(x => !string.IsNullOrEmpty(x.TraceabilityCode))
                                            .Select(x => new Traceability
                                            {
                                                TraceabilityCode = x.TraceabilityCode,
                                                BatchNumber = x.TraceBatchNo,
                                                Manufacturer = x.TraceManufacturer,
                                                Component = x.TraceComponent,
                                                SDR = x.TraceSDR,
                                                Material = x.TraceMaterial,
                                                Dimension = x.TraceDimension,
                                                Date = x.TraceDate.Value,
                                                UserId = x.TraceUserId,
                                                DeviceId = x.TraceDeviceId
                                            }).FirstOrDefault();
            // Connections are deduplicated only by Connection.DistinctComparer, with no key pass
            // before it; Created, Date and Status must be set whenever ConnectionRef is.
            items.Connections = getTracking.Where(x => !string.IsNullOrEmpty(x.ConnectionRef))
                                        .Select(x => new Connection
                                        {
                                            CertificateNumber = x.ConnectionCertificateNumber,
                                            Created = x.ConnectionCreated.Value,
                                            Date = x.ConnectionDate.Value,
                                            DeviceId = x.ConnectionDeviceId,
                                            FusionNumber = x.ConnectionFusionNumber,
                                            FusionRecord = x.ConnectionFusionRecord,
                                            InputData = x.ConnectionInputData,
                                            Ref = x.ConnectionRef,
                                            SerialNumber = x.ConnectionSerialNumber,
                                            Status = x.ConnectionStatus.Value,
                                            UserId = x.ConnectionUserId,
                                            WelderId = x.ConnectionWelderId
                                        }).Distinct(new Connection.DistinctComparer());

            // Geolocation rows are recognised by their own ScanId column being non-empty. Source
            // must be set, while Date is copied as it is.
            items.Geolocations = getTracking.Where(x => !string.IsNullOrEmpty(x.GeolocationScanId))
                                   .Select(x => new Geolocation
                                   {
                                       Date = x.GeolocationDate,
                                       Source = x.GeolocationSource.Value,
                                       TrenchDepth = x.GeolocationTrenchDepth,
                                       Latitude = x.GeolocationLatitude,
                                       Longitude = x.GeolocationLongitude,
                                       High = x.GeolocationHigh,
                                       Accuracy = x.GeolocationAccuracy,
                                       HighAccuracy = x.GeolocationHighAccuracy,
                                       DeviceId = x.GeolocationDeviceId,
                                       UserId = x.GeolocationUserId
                                   }).Distinct(new Geolocation.DistinctComparer());

            // Only one notification is kept, taken from the first matching row.
            items.Notification = getTracking.Where(x => !string.IsNullOrEmpty(x.NotificationScanId))
                                            .Select(x => new Notification()
                                            {
                                                Comment = x.NotificationComment,
                                                Status = x.NotificationStatus,
                                                Frequency = x.NotificationFrequency,
                                                StartDate = x.NotificationStartDate,
                                                Date = x.NotificationDate.Value,
                                                UserId = x.NotificationUserId,
                                                EndDate = x.NotificationEndDate,
                                                Email = x.NotificationEmail,
                                                ScanId = x.NotificationScanId,
                                                DeviceId = x.NotificationDeviceId
                                            }).FirstOrDefault();
            // Rows with a non-empty AssetDocumentScanId become AssetDocuments, deduplicated with
            // that type's comparer.
            items.Documents = getTracking.Where(x => !string.IsNullOrEmpty(x.AssetDocumentScanId))
                                       .Select(x => new AssetDocuments
                                       {
                                           ScanId = x.AssetDocumentScanId,
                                           Id = x.AssetDocumentId,
                                           Title = x.AssetDocumentTitle,
                                           Description = x.AssetDocumentDescription,
                                           MimeType = x.AssetDocumentMimeType,
                                           FileName = x.AssetDocumentFileName,
                                           Url = x.AssetDocumentUrl
                                       }).Distinct(new AssetDocuments.DistinctComparer());
            // PictureStepId carries the stored Picture Rank, which was aliased in the query, and
            // goes back into Rank here.
            items.Pictures = getTracking.Where(x => !string.IsNullOrEmpty(x.PictureScanId))
                                       .Select(x => new Picture()
                                       {
                                           ScanId = x.PictureScanId,
                                           Rank = x.PictureStepId,
                                           AuthorId = x.PictureAuthorId,
                                           Date = x.PictureDate,
                                           DeviceId = x.PictureDeviceId,
                                           UserId = x.PictureUserId,
                                           Status = x.PictureStatus
                                       }).Distinct(new Picture.DistinctComparer());
            // Each collection member is a deferred LINQ sequence, so it is evaluated only when
            // something enumerates it, such as the request body serializer.
            return items;
        }

        /// <summary>
        /// Checks connectivity with its own message, then runs the PATCH and the sync flagging
        /// inside RetryOnUnauthorizedException.
        /// </summary>
        private async Task SendTrackingDataAsync(IEnumerable<Tracking> trackingData)
        {
            CheckConnectivity("No Network when set tracking");
            await RetryOnUnauthorizedException(async () => await ProcessTrackingAsync(trackingData));
        }

        /// <summary>
        /// Fetches quality-check results for the request and writes them locally. It returns true
        /// when the server returned a list and false when the response is null. Unlike
        /// CanFindUpdatedScan, it catches no exceptions.
        /// </summary>
        public async Task<bool> GetUpdatedQualitiesDataAsync(QualityCheckRequest qualityChechRequest)
        {
            CheckConnectivity("No Network when set tracking");
            return await RetryOnUnauthorizedException(async () => await ProcessGetUpdatedQualitiesDataAsync(qualityChechRequest));
        }

        /// <summary>
        /// Sends all Tracking objects in one PATCH to the tracking URL of the selected login's
        /// region, addressed by licence id and installer id. It then marks every local row of each
        /// sent scan as synced. The flags are written only after PatchAsync returns, so a failed
        /// request leaves everything pending for the next batch.
        /// </summary>
        private async Task ProcessTrackingAsync(IEnumerable<Tracking> trackingData)
        {
            // Credentials and login data are read again on every call, so the request uses
            // whichever login is currently selected.
            var credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            var selectedLoginData = await LoginService.GetSelectedLoginDataAsync().ConfigureAwait(false);

            await _restHttpRequest.SetServiceBaseUri(new Uri(selectedLoginData.Region.tracking_url))
                                .SetOperationUri(ScanCaller.SetTracking(selectedLoginData.LicenceId.ToString(),
                                                                        selectedLoginData.InstallerId.ToString()))
                                .AddHeader("Accept", "application/json")
                                .AddAuthorizationHeader(credential.TokenValue)
                                .SetBody(trackingData)
                                .PatchAsync().ConfigureAwait(false);

            //Update Sync Status
            foreach (var tracking in trackingData)
            {
                // For each scan, nine tables are updated together, and all nine finish before the
                // next scan starts. The filter is the scan id alone, so every row of that scan in
                // these tables is flagged.
                await Task.WhenAll(
                          SQLiteService.UpdateFieldAsync<Scan, bool>(x => x.Synced, true, x => x.ScanId == tracking.Id),
                          SQLiteService.UpdateFieldAsync<GenericData, bool>(x => x.Synced, true, x => x.ScanId == tracking.Id),
                          SQLiteService.UpdateFieldAsync<LinkedProduct, bool>(x => x.Synced, true, x => x.ScanId == tracking.Id),
                          SQLiteService.UpdateFieldAsync<Traceability, bool>(x => x.Synced, true, x => x.ScanId == tracking.Id),
                          SQLiteService.UpdateFieldAsync<VirtualQR, bool>(x => x.Synced, true, x => x.ScanId == tracking.Id),
                          SQLiteService.UpdateFieldAsync<Connection, bool>(x => x.Synced, true, x => x.ScanId == tracking.Id),
                          SQLiteService.UpdateFieldAsync<Picture, bool>(x => x.Synced, true, x => x.ScanId == tracking.Id),
                          SQLiteService.UpdateFieldAsync<Notification, bool>(x => x.Synced, true, x => x.ScanId == tracking.Id),
                          SQLiteService.UpdateFieldAsync<Geolocation, bool>(x => x.Synced, true, x => x.ScanId == tracking.Id)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the scan's LastUpdate marked as UTC by DateHelper.SpecifyUTC, or null when no
        /// row has this ScanId. Single throws InvalidOperationException if two rows share the id.
        /// </summary>
        private async Task<DateTime?> GetLastUpdateDate(string scanId)
        {
            var scans = await SQLiteService.GetAsync<Scan>(x => x.ScanId == scanId).ConfigureAwait(false);
            if(scans.Any())
                return DateHelper.SpecifyUTC(scans.Single().LastUpdate);
            return null;
        }

        /// <summary>
        /// Fetches the scan from the server and replaces the local data, but refuses a scan that
        /// belongs to another installer. The response's InstallerId is a string read with TryParse,
        /// and an unparsable value becomes 0, which matches only a login whose InstallerId is 0.
        /// Example: "42" with login installer 42 passes; "42" with 17 returns false and nothing is
        /// written. When the response has no Scan, the check is skipped.
        /// </summary>
        private async Task<bool> ProcessGetUpdatedScanDataAsync(string id, DateTime? lastUpdate)
        {
            var credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            var loginData = await LoginService.GetSelectedLoginDataAsync();
            var trackingData = await GetUpdatedScanDataAsync(id, default(DateTime?)).ConfigureAwait(false);

            if(trackingData?.Scan != null){
                int installerResponseID = 0;
                int.TryParse(trackingData.InstallerId, out installerResponseID);
                if(installerResponseID != loginData.InstallerId){
                    return  false;
                }
            }

            await ReplaceScanData(trackingData);
            return true;
        }

        /// <summary>
        /// Sends a GET for one scan's tracking data to the region's tracking URL; ScanCaller builds
        /// the operation path from the licence id, installer id, scan id and lastUpdate.
        /// </summary>
        public async Task<Tracking> GetUpdatedScanDataAsync(string id, DateTime? lastUpdate)
        {
            var credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            var loginData  = await LoginService.GetSelectedLoginDataAsync();

            return await _restHttpRequest.SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                                .SetOperationUri(ScanCaller.GetTrackingData(loginData.LicenceId.ToString(), loginData.InstallerId.ToString(), id, lastUpdate))
                                .AddHeader("Accept", "application/json")
                                .AddAuthorizationHeader(credential.TokenValue)
                                .GetAsync<Tracking>().ConfigureAwait(false);
        }

        /// <summary>
        /// Sets ProductImageUrl on the scan with the given id and checks the affected-row count. A
        /// count of 1 is success; 0 logs a warning because no such scan exists; more than 1 logs an
        /// error for duplicate ids; any other value, such as a negative one, logs a generic error.
        /// Only 1 returns true, and a blank scanId returns false before the store is touched. When
        /// several rows match, they are already updated even though false comes back.
        /// </summary>
        public async Task<bool> UpdateScanImageUrl(string scanId, string imageUrl)
         {
             if(string.IsNullOrWhiteSpace(scanId)){
                 return false;
             }
             var result = await SQLiteService.UpdateFieldAsync<Scan, string>(x => x.ProductImageUrl, imageUrl, x => x.ScanId == scanId).ConfigureAwait(false);
             if (result == 1) {
                 return true;
             }else if(result == 0) {
                 LoggerService.TraceWarning("Cannot replace image url, no entry for the scan id: " + scanId);
                 return false;
             }else if(result > 1) {
                 LoggerService.TraceError("Multiple row while replace image url for the scan id: " + scanId);
                 return false;
             }
             LoggerService.TraceError("Something went wrong while replace image url for the scan id: " + scanId);
             return false;
         }

        /// <summary>
        /// POSTs the quality-check request and receives one Tracking per scan. A non-null list is
        /// written through ReplaceQcData, whose own result is not returned.
        /// </summary>
        private async Task<bool> ProcessGetUpdatedQualitiesDataAsync(QualityCheckRequest qualityChechRequest)
        {
            var credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            var loginData = await LoginService.GetSelectedLoginDataAsync();

            var qcData = await _restHttpRequest.SetServiceBaseUri(new Uri(loginData.Region.tracking_url))
                                .SetOperationUri(QcListCaller.GetQualityPictureList(loginData.LicenceId.ToString(), loginData.InstallerId.ToString()))
                                .AddHeader("Accept", "application/json")
                                .AddAuthorizationHeader(credential.TokenValue)
                                .SetBody(qualityChechRequest)
                                .PostAsync<IEnumerable<Tracking>>().ConfigureAwait(false);

            if (qcData != null) {
                await ReplaceQcData(qcData);
            }
            return qcData != null;
        }

        /// <summary>
        /// Rewrites the local copy of one scan from server data. A table whose incoming collection
        /// is null or empty keeps its local rows, because each Update method returns before its
        /// delete. A table that receives data loses all rows of the scan and gets the server's
        /// rows, flagged Synced. The single entities (Quality, Scan, VirtualQr, Traceability,
        /// Notification) are only inserted. The result is the transaction's success flag.
        /// </summary>
        public async Task<bool> ReplaceScanData(Tracking tracking)
        {
            // Read on the shared connection before the transaction: inside it, such a read waits
            // for the lock the transaction holds.
            await CopyPictureSentFlags(tracking.Pictures, tracking.Id).ConfigureAwait(false);
            // Every delete and insert below takes x, so they all run in the same transaction.
            return await SQLiteService.RunInTransactionAsync(async x => {
                await UpdateGenericData(tracking.Data, tracking.Id, x).ConfigureAwait(false);
                await UpdateQuality(tracking.Quality, tracking.Id, x).ConfigureAwait(false);
                await UpdateScan(tracking.Scan, tracking.Id, x).ConfigureAwait(false);
                await UpdateLinkProduct(tracking.Links, tracking.Id, x).ConfigureAwait(false);
                await UpdateVirtualQr(tracking.VirtualQr, tracking.Id, x).ConfigureAwait(false);
                await UpdateTraceability(tracking.Traceability, tracking.Id, x).ConfigureAwait(false);
                await UpdateNotification(tracking.Notification, tracking.Id, x).ConfigureAwait(false);
                await UpdateWelding(tracking.Connections, tracking.Id, x).ConfigureAwait(false);
                await UpdateGeolocations(tracking.Geolocations, tracking.Id, x).ConfigureAwait(false);
                // The pictures already carry the Sent flags that CopyPictureSentFlags set before
                // the transaction. The delete inside UpdatePictures removes the stored rows those
                // flags were copied from, so the copy has to happen first.
                await UpdatePictures(tracking.Pictures, tracking.Id, x).ConfigureAwait(false);
                await UpdateDocuments(tracking.Documents, tracking.Id, x).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Applies quality-check results for many scans in one transaction. Each Quality is
        /// inserted. For each incoming picture, only the stored status changes, on rows matched by
        /// scan and rank whose Sent flag is true. Pictures not yet sent keep their local status,
        /// and no picture rows are added or removed.
        /// </summary>
        private async Task<bool> ReplaceQcData(IEnumerable<Tracking> qcDatas)
        {
            return await SQLiteService.RunInTransactionAsync(async x =>
            {
                foreach (var qcdata in qcDatas)
                {
                    await UpdateQuality(qcdata.Quality, qcdata.Id, x);
                    if (qcdata.Pictures != null)
                    {
                        foreach (var picture in qcdata.Pictures)
                        {
                            // Example: an incoming rank 2 with a new status updates that scan's
                            // stored rank 2 row only if it was sent; an unsent or absent rank 2 is
                            // left as it is.
                            await SQLiteService.UpdateFieldAsync<Picture, QualityCheckStatus>(i => i.Status, picture.Status, i => i.ScanId == qcdata.Id && i.Rank == picture.Rank && i.Sent, x);
                        }
                    }
                }
            });
        }

        #region Private

        /// <summary>
        /// Replaces the scan's GenericData only when the server sent at least one item. All rows
        /// for the scan are deleted, each new item is stamped with the scan id and Synced true, and
        /// the items are inserted. A null or empty list leaves the local rows, unsynced ones
        /// included, as they are.
        /// </summary>
        private async Task UpdateGenericData(IEnumerable<GenericData> newData, string scanId, TransactionObject transaction)
        {
            if (newData != null && newData.Any())
            {
                await SQLiteService.ExecuteAsync(GetDeleteQuery<GenericData>(c => c.ScanId, scanId), transaction).ConfigureAwait(false);
                Action<GenericData> updateData = (GenericData genericData) => { genericData.ScanId = scanId; genericData.Synced = true; };
                await UpdateData(newData, updateData, scanId, transaction).ConfigureAwait(false);
            }
               
        }

        /// <summary>
        /// Same delete-then-insert as GenericData, applied to linked products.
        /// </summary>
        private async Task UpdateLinkProduct(IEnumerable<LinkedProduct> newLinkProduct, string scanId, TransactionObject transaction)
        {
            if (newLinkProduct != null && newLinkProduct.Any())
            {
                await SQLiteService.ExecuteAsync(GetDeleteQuery<LinkedProduct>(c => c.ScanId, scanId), transaction).ConfigureAwait(false);
                Action<LinkedProduct> updateData = (LinkedProduct linkedProduct) => { linkedProduct.ScanId = scanId; linkedProduct.Synced = true; };
                await UpdateData(newLinkProduct, updateData, scanId, transaction).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// The local Sent flag is preserved across replacement: CopyPictureSentFlags has matched
        /// the server's pictures to the stored ones by scan and rank before the transaction.
        /// </summary>
        private async Task UpdatePictures(IEnumerable<Picture> newPictures, string scanId, TransactionObject transaction)
        {
            // A null or empty picture list keeps the stored pictures and their Sent flags.
            if (newPictures != null && newPictures.Any())
            {
                await SQLiteService.ExecuteAsync(GetDeleteQuery<Picture>(c => c.ScanId, scanId), transaction).ConfigureAwait(false);
                Action<Picture> updateData = (Picture picture) => { picture.ScanId = scanId; picture.Synced = true; };
                await UpdateData(newPictures, updateData, scanId, transaction).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// Copies the local Sent flag onto the server's pictures, matched by scan and rank.
        /// </summary>
        private async Task CopyPictureSentFlags(IEnumerable<Picture> newPictures, string scanId)
        {
            // Null means the server sent no pictures, so nothing is read; an empty list simply
            // skips the loop.
            if (newPictures == null)
            {
                return;
            }
            //get old state
            foreach (var picture in newPictures)
            {
                // One query per picture; a stored match by scan and rank hands over its Sent flag.
                // Example: a stored rank 3 with Sent false gives false to the incoming rank 3,
                // while an incoming rank 5 with no stored row gets true.
                var oldPicture = (await SQLiteService.GetAsync<Picture>(x => x.ScanId == scanId && x.Rank == picture.Rank)
                                                     .ConfigureAwait(false)).FirstOrDefault();
                //copy old state
                if (oldPicture != null)
                {
                    picture.Sent = oldPicture.Sent;
                }
                else
                {
                    // A picture that came from the server is sent already.
                    picture.Sent = true;
                }
            }
        }

        /// <summary>
        /// Documents follow the same delete-then-insert rule, and the stored AssetDocuments rows
        /// are Synced true.
        /// </summary>
        private async Task UpdateDocuments(IEnumerable<AssetDocuments> newDocuments, string scanId, TransactionObject transaction)
        {
            if (newDocuments != null && newDocuments.Any())
            {
                await SQLiteService.ExecuteAsync(GetDeleteQuery<AssetDocuments>(c => c.ScanId, scanId), transaction).ConfigureAwait(false);
                Action<AssetDocuments> updateData = (AssetDocuments documentAsset) => { documentAsset.ScanId = scanId; documentAsset.Synced = true; };
                await UpdateData(newDocuments, updateData, scanId, transaction).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Quality has no delete step: the single object is stamped with the scan id and Synced
        /// true and then passed to InsertAsync.
        /// </summary>
        private async Task UpdateQuality(Quality newQuality, string scanId, TransactionObject transaction)
        {
            if (newQuality != null)
            {
                Action<Quality> updateData = (Quality scan) => { scan.ScanId = scanId; scan.Synced = true; };
                await UpdateDatum(newQuality, updateData, scanId, transaction).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The scan's connections are replaced as a whole when at least one arrives.
        /// </summary>
        private async Task UpdateWelding(IEnumerable<Connection> newConnections, string scanId, TransactionObject transaction)
        {
            if (newConnections != null && newConnections.Any())
            {
                await SQLiteService.ExecuteAsync(GetDeleteQuery<Connection>(c => c.ScanId, scanId), transaction).ConfigureAwait(false);
                Action<Connection> updateData = (Connection linkedProduct) => { linkedProduct.ScanId = scanId; linkedProduct.Synced = true; };
                await UpdateData(newConnections, updateData, scanId, transaction).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Geolocations follow the same replace-all rule.
        /// </summary>
        private async Task UpdateGeolocations(IEnumerable<Geolocation> newGeolocations, string scanId, TransactionObject transaction)
        {
            if (newGeolocations != null && newGeolocations.Any())
            {
                await SQLiteService.ExecuteAsync(GetDeleteQuery<Geolocation>(c => c.ScanId, scanId), transaction).ConfigureAwait(false);
                Action<Geolocation> updateData = (Geolocation geolocations) => { geolocations.ScanId = scanId; geolocations.Synced = true; };
                await UpdateData(newGeolocations, updateData, scanId, transaction).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The scan row is stamped and inserted without a delete, like the other single entities.
        /// ScanId is set to the tracking id, whatever value the server object held.
        /// </summary>
        private async Task UpdateScan(Scan newScan, string scanId, TransactionObject transaction)
        {
            if (newScan != null)
            {
                Action<Scan> updateData = (Scan scan) => { scan.ScanId = scanId; scan.Synced = true; };
                await UpdateDatum(newScan, updateData, scanId, transaction).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// VirtualQR is a single object: it is stamped and inserted without a delete.
        /// </summary>
        private async Task UpdateVirtualQr(VirtualQR virtualQr, string scanId, TransactionObject transaction)
        {
            if (virtualQr != null)
            {
                Action<VirtualQR> updateData = (VirtualQR scan) => { scan.ScanId = scanId; scan.Synced = true; };
                await UpdateDatum(virtualQr, updateData, scanId, transaction).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Traceability is a single object: it is stamped and inserted without a delete.
        /// </summary>
        private async Task UpdateTraceability(Traceability traceability, string scanId, TransactionObject transaction)
        {
            if (traceability != null)
            {
                Action<Traceability> updateData = (Traceability scan) => { scan.ScanId = scanId; scan.Synced = true; };
                await UpdateDatum(traceability, updateData, scanId, transaction).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Notification is a single object: it is stamped and inserted without a delete.
        /// </summary>
        private async Task UpdateNotification(Notification notification, string scanId, TransactionObject transaction)
        {
            if (notification != null)
            {
                Action<Notification> updateData = (Notification scan) => { scan.ScanId = scanId; scan.Synced = true; };
                await UpdateDatum(notification, updateData, scanId, transaction).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Stamps each item through updateModel, then bulk-inserts the same sequence within the
        /// transaction. Because data is enumerated twice, it must yield the same objects both
        /// times, as a list or an array does; a sequence that builds new objects on each pass would
        /// insert them unstamped.
        /// </summary>
        private async Task UpdateData<T>(IEnumerable<T> data, Action<T> updateModel, string scanId, TransactionObject transaction) where T : new()
        {
            foreach (var newData in data)
            {
                updateModel(newData);
            }
            await SQLiteService.InsertAsync(data, transaction).ConfigureAwait(false);
        }

        /// <summary>
        /// Single-object form of UpdateData: stamp the object, then insert it within the
        /// transaction.
        /// </summary>
        private async Task UpdateDatum<T>(T datum, Action<T> updateModel, string scanId, TransactionObject transaction) where T : new()
        {
            updateModel(datum);
            await SQLiteService.InsertAsync(datum, transaction).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a query that lists selectedField from unsynced GenericData rows, leaving out the
        /// one row of any scan whose only GenericData row is of type Print. excludePrint finds the
        /// scans with exactly one GenericData row. The derived table Exclude holds those rows when
        /// their type is Print. The left join with an IS NULL test on Exclude.ScanId keeps every
        /// other row. Example: scan A, with a lone unsynced Print row, yields nothing; scan B, with
        /// unsynced Print and IdentJob rows, yields both.
        /// </summary>
        private string GetGenericDataSubQuery(string selectedField)
        {
            var excludePrint = new StringBuilder();
            excludePrint.Append(SQL.Select).Append(SQL.GetSQLColumnName<GenericData>(x => x.ScanId))
             .Append(SQL.From).Append(nameof(GenericData))
             .Append(SQL.GroupBy).Append(SQL.GetSQLColumnName<GenericData>(s => s.ScanId)).Append(SQL.Having).Append(" (Count (*) = 1 ) ");

            var excludePrintQuery = new StringBuilder();
            // selectedField is placed verbatim after SELECT, so it must be a column expression
            // that is valid against GenericData.
            excludePrintQuery.Append(SQL.Select).Append(selectedField)
                             .Append(SQL.From).Append(nameof(GenericData))
                             .Append(SQL.LeftJoin)
                             .Append("(")
                             .Append(SQL.Select).Append(SQL.GetSQLColumnName<GenericData>(x => x.ScanId) + ", ")
                             .Append(SQL.GetSQLColumnName<GenericData>(x => x.Type))
                             .Append(SQL.From).Append(nameof(GenericData))
                             .Append(SQL.Where).Append(SQL.GetSQLColumnName<GenericData>(x => x.ScanId)).Append(SQL.In).AppendFormat("( {0} )", excludePrint)
                             .Append(SQL.And).Append(SQL.CompileExpr<GenericData>(x => x.Type == GenericType.Print))
                             .Append(")")
                             .Append(SQL.As).Append(SQL.Exclude)
                             .Append(SQL.On).AppendFormat("{0}.{1} = {2}", SQL.Exclude, SQL.GetSQLColumnLightName<GenericData, string>(x => x.ScanId), SQL.GetSQLColumnName<GenericData>(x => x.ScanId))
                             .Append(SQL.And).AppendFormat("{0}.{1} = {2}", SQL.Exclude, SQL.GetSQLColumnLightName<GenericData, GenericType>(x => x.Type), SQL.GetSQLColumnName<GenericData>(x => x.Type))
                             .Append(SQL.Where).AppendFormat("{0}.{1}{2}", SQL.Exclude, SQL.GetSQLColumnLightName<GenericData, string>(x => x.ScanId), SQL.IsNULL)
                             .Append(SQL.And).Append(SQL.CompileExpr<GenericData>(x => !x.Synced));
                                
            return excludePrintQuery.ToString();
        }

        /// <summary>
        /// Returns selectColumn, then FROM Scan, then a WHERE that keeps ScanIds found in a union.
        /// The union takes the ids of unsynced rows in LinkedProduct, VirtualQR, Connection,
        /// Geolocation, Notification, Picture and AssetDocuments, plus GenericData through the
        /// Print-excluding subquery. selectColumn must already start with the select keyword:
        /// callers pass SQL.SelectAll for whole rows, or SQL.Select plus the ScanId column when the
        /// result is used as a subquery.
        /// </summary>
        private string GetTrackingQuery(string selectColumn)
        {
            string excludePrintQuery = GetGenericDataSubQuery(SQL.GetSQLColumnName<GenericData>(x => x.ScanId));

            var unsyncedEntityQuery = new StringBuilder();
            unsyncedEntityQuery.Append(SQL.Select).Append(SQL.GetSQLColumnName<LinkedProduct>(x => x.ScanId))
                               .Append(SQL.From).Append(nameof(LinkedProduct))
                               .Append(SQL.Where).Append(SQL.CompileExpr<LinkedProduct>(x => !x.Synced))
                               .Append(SQL.Union)
                               .Append(SQL.Select).Append(SQL.GetSQLColumnName<VirtualQR>(x => x.ScanId))
                               .Append(SQL.From).Append(nameof(VirtualQR))
                               .Append(SQL.Where).Append(SQL.CompileExpr<VirtualQR>(x => !x.Synced))
                               .Append(SQL.Union)
                               .Append(SQL.Select).Append(SQL.GetSQLColumnName<Connection>(x => x.ScanId))
                               .Append(SQL.From).Append(nameof(Connection))
                               .Append(SQL.Where).Append(SQL.CompileExpr<Connection>(x => !x.Synced))
                               .Append(SQL.Union)
                               .Append(SQL.Select).Append(SQL.GetSQLColumnName<Geolocation>(x => x.ScanId))
                               .Append(SQL.From).Append(nameof(Geolocation))
                               .Append(SQL.Where).Append(SQL.CompileExpr<Geolocation>(x => !x.Synced))
                               .Append(SQL.Union)
                               .Append(SQL.Select).Append(SQL.GetSQLColumnName<Notification>(x => x.ScanId))
                               .Append(SQL.From).Append(nameof(Notification))
                               .Append(SQL.Where).Append(SQL.CompileExpr<Notification>(x => !x.Synced))
                               .Append(SQL.Union)
                               .Append(SQL.Select).Append(SQL.GetSQLColumnName<Picture>(x => x.ScanId))
                               .Append(SQL.From).Append(nameof(Picture))
                               .Append(SQL.Where).Append(SQL.CompileExpr<Picture>(x => !x.Synced))
                               .Append(SQL.Union)
                               .Append(SQL.Select).Append(SQL.GetSQLColumnName<AssetDocuments>(x => x.ScanId))
                               .Append(SQL.From).Append(nameof(AssetDocuments))
                               .Append(SQL.Where).Append(SQL.CompileExpr<AssetDocuments>(x => !x.Synced))
                               .Append(SQL.Union)
                               .Append(excludePrintQuery);


            var trackQuery = new StringBuilder();
            // The IN list is written with a literal " IN (", so the result ends on its own
            // bracket; callers that embed it wrap it in brackets of their own.
            trackQuery.Append(selectColumn)
                      .Append(SQL.From).Append(nameof(Scan))
                      .Append(SQL.Where).Append(SQL.GetSQLColumnName<Scan>(x => x.ScanId))
                      .AppendFormat(" IN ({0})", unsyncedEntityQuery);

            return trackQuery.ToString();
        }

        /// <summary>
        /// Builds a DELETE on the table named after type T, with a WHERE that compares one column
        /// to a quoted literal. Single quotes in the value are doubled, so A'1 becomes 'A''1'; a
        /// null value yields two quotes with nothing between them.
        /// </summary>
        private string GetDeleteQuery<T> (Expression<Func<T, object>> e, string WhereCompare)
        {
            var deleteQuery = new StringBuilder();
            deleteQuery.Append(SQL.Delete)
                .Append(typeof(T).Name + " ")
                .Append(SQL.Where)
                .Append(SQL.GetSQLColumnName(e) ?? "")
                .Append(" = ")
                .Append("'" + WhereCompare?.Replace("'", "''") + "'");

            return deleteQuery.ToString();
        }

        #endregion
        #region Count Child Model
        /// <summary>
        /// Counts the scan's geolocations that have both a latitude and a longitude; rows missing
        /// either are not counted.
        /// </summary>
        public async Task<int> GetGeolocationCountAsync(string id)
        {
            return await SQLiteService.CountAsync<Geolocation>(e => e.ScanId == id && e.Longitude != null && e.Latitude != null);
        }
        /// <summary>
        /// Counts every AssetDocuments row of the scan, synced or not.
        /// </summary>
        public async Task<int> GetAssetDocumentCountAsync(string id)
        {
            return await SQLiteService.CountAsync<AssetDocuments>(e => e.ScanId == id);
        }
        #endregion
    }
}
