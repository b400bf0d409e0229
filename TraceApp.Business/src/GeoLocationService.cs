/*
 * Stores and reads GPS measurements attached to scans. Each scan keeps at most one Geolocation
 * row, whatever its measurement type. Adding a measurement replaces that row and then updates the
 * scan's last-update time. Readers load the whole table and filter in memory.
 * GetAllGeolocationAsync instead runs a raw SQL query limited by a subquery from the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TraceApp.Business.Abstract;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public class GeoLocationService : RepositoryBase, IGeoLocationService
    {
        #region Constructors

        public GeoLocationService(
            ILoginService loginService,
            ILoggerService loggerService,
            INetworkService networkService,
            ISQLiteService sqliteService) : base(loginService, loggerService, networkService, sqliteService)
        {
        }

        #endregion Constructors
        #region Methods

        public async Task AddGeolocationAsync(int? userId, string deviceId, string scanId, GpsMeasurementType type, double? longitude, double? latitude, double? altitude, double? accuracy, double? altitudeAccuracy)
        {
            var geoloc = new Geolocation()
            {
                DeviceId = deviceId,
                Source = type,
                UserId = userId,
                Accuracy = accuracy,
                High = altitude,
                HighAccuracy = altitudeAccuracy,
                Latitude = latitude,
                Longitude = longitude,
                ScanId = scanId,
                Synced = false,
                Date = DateTime.UtcNow
            };

            // Any measurement type for the scan counts here. A new GPS reading of a different
            // Source still replaces the previous one.
            if (!await SQLiteService.ExistAsync<Geolocation>(x => x.ScanId == scanId).ConfigureAwait(false))
            {
                await SQLiteService.InsertAsync<Geolocation>(geoloc).ConfigureAwait(false);
            }
            else
            {

                // The delete and the insert are separate calls, so a failure between them leaves
                // the scan without a geolocation.
                await SQLiteService.DeleteAsync<Geolocation>(x => x.ScanId == scanId).ConfigureAwait(false);

                await SQLiteService.InsertAsync<Geolocation>(geoloc).ConfigureAwait(false);
            }
            await UpdateScanLastUpdate(geoloc.Date, scanId).ConfigureAwait(false);
        }

        public async Task<Geolocation> GetGeolocationAsync(string scanId, GpsMeasurementType type)
        {
            // The whole table is loaded and then filtered in memory. The first match is returned,
            // or null if nothing matches.
            var all = await SQLiteService.GetAllAsync<Geolocation>().ConfigureAwait(false);
            return all.FirstOrDefault(x => x.ScanId == scanId && x.Source == type);
        }

        public async Task<Geolocation> GetGeolocationAsync(string scanId)
        {
            var all = await SQLiteService.GetAllAsync<Geolocation>().ConfigureAwait(false);
            return all.FirstOrDefault(x => x.ScanId == scanId);
        }

        public async Task<bool> DeleteGeolocationAsync(string scanId)
        {
            return await SQLiteService.DeleteAsync<Geolocation>(x => x.ScanId == scanId).ConfigureAwait(false);
        }

        public async Task<IEnumerable<Geolocation>> GetAllGeolocationAsync(int offset, int limit)
        {
            StringBuilder sb = new StringBuilder();
            // Builds a query that selects the ScanId column of Geolocation for rows whose ScanId
            // is in the list produced by ProductListSubQueryFilter(offset, limit).
            sb.Append(SQL.Select)
                     .Append(SQL.GetSQLColumnName<Geolocation>(x => x.ScanId))
              .Append(SQL.From)
                     .Append("Geolocation")
               .Append(SQL.Where)
                  .Append(SQL.GetSQLColumnName<Geolocation>(x => x.ScanId))
               .Append(SQL.In)
                  .AppendFormat(" ({0} )", ProductListSubQueryFilter(offset, limit));

            return await SQLiteService.QueryAsync<Geolocation>(sb.ToString()).ConfigureAwait(false);
        }

        #endregion Methods
    }
}
