/*
 * Stores one free-form value for each scan and GenericType pair in SQLite, and records the scan's
 * last-update time on every change. Add inserts or overwrites that pair's row. Delete keeps the
 * row but clears its Value. Both mark the row unsynced and stamp it with the current UTC time,
 * then pass that same time to UpdateScanLastUpdate. The read methods query by type, or by scan and
 * type. They skip or count only rows whose Value is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business.Abstract;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public class GenericDataService : RepositoryBase, IGenericDataService
    {
        #region Constructors

        public GenericDataService(
            ILoginService loginService,
            ILoggerService loggerService,
            INetworkService networkService,
            ISQLiteService sqliteService) : base(loginService, loggerService, networkService, sqliteService)
        {
        }

        #endregion Constructors

        #region Methods

        public async Task AddGenericDataAsync(int? userId, string deviceId, string scanId, GenericType genericType, string value)
        {
            // The date set here goes both into the row and into the scan's last-update time.
            GenericData genericData = new GenericData()
            {
                DeviceId = deviceId,
                ScanId = scanId,
                Type = genericType,
                UserId = userId,
                Value = value,
                Date = DateTime.UtcNow,
                Synced = false
            };

            // One row per (ScanId, Type): the primary key Pk is built from both, so the update
            // matches the new object to the existing row.
            if (!await SQLiteService.ExistAsync<GenericData>(x => x.Type == genericType && x.ScanId == scanId).ConfigureAwait(false))
            {
                await SQLiteService.InsertAsync<GenericData>(genericData).ConfigureAwait(false);
            }
            else
            {
                await SQLiteService.UpdateAsync<GenericData>(genericData).ConfigureAwait(false);
            }
            await UpdateScanLastUpdate(genericData.Date, scanId).ConfigureAwait(false);
        }

        public async Task DeleteGenericDataAsync(int? userId, string deviceId, string scanId, GenericType genericType)
        {
            var genericDatas = await SQLiteService.GetAsync<GenericData>(x => x.Type == genericType && x.ScanId == scanId).ConfigureAwait(false);
            if (genericDatas != null && genericDatas.Any())
            {
                // Single throws if more than one row matches the scan and type. The Any check
                // above rules out the empty case.
                var genericData = genericDatas.Single();
                genericData.UserId = userId;
                genericData.DeviceId = deviceId;
                // The row is kept, with Value set to null, rather than removed. The count method
                // then ignores it, and the get method returns null for it.
                genericData.Value = null;
                genericData.Date = DateTime.UtcNow;
                genericData.Synced = false;
                await SQLiteService.UpdateAsync<GenericData>(genericData).ConfigureAwait(false);
                await UpdateScanLastUpdate(genericData.Date, scanId).ConfigureAwait(false);
            }
            else
            {
                // Deleting a pair that was never stored is only logged. No exception reaches the
                // caller.
                LoggerService.TraceError($"Can't delete {typeof(GenericData).Name}s with ScanId = {scanId} and Type ={genericType}.No Data registred");
            }
        }

        public async Task<IEnumerable<string>> GetAllGenericDataAsync(GenericType genericType)
        {
            var gData = await SQLiteService.GetAsync<GenericData>(x => x.Type == genericType).ConfigureAwait(false);
            if (gData != null && gData.Any())
            {
                // Values from all scans of this type are merged, with empty and null values
                // dropped and duplicates removed. For example, "A", "", "A", "B" gives "A", "B".
                return gData.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => x.Value).Distinct();
            }
            else
            {
                return new List<string>();
            }
        }

        public async Task<int> GetCountNonNullGenericDataAsync(string id, GenericType genericType)
        {
            // The check is only Value != null, so a row holding an empty string is still counted,
            // while rows cleared by Delete are not.
            return await SQLiteService.CountAsync<GenericData>(x => x.ScanId == id && x.Type == genericType && x.Value != null);
        }

        public async Task<string> GetGenericDataAsync(string scanId, GenericType genericType)
        {
            var gData = await SQLiteService.GetAsync<GenericData>(x => x.ScanId == scanId && x.Type == genericType).ConfigureAwait(false);
            if (gData != null && gData.Any())
            {
                // This can return null for a cleared row, whereas no row at all gives an empty
                // string.
                return gData.Single().Value;
            }
            else
            {
                return string.Empty;
            }
        }

        #endregion Methods
    }
}
