/*
 * Keeps the local record of welding connections in SQLite and answers status queries about them.
 * Each add method inserts a Connection only when no row has the same Ref, marks the new row
 * unsynced with Date set to Created, and then calls UpdateScanLastUpdate for the scan whether or
 * not a row was inserted. Status changes go through UpdatdeWeldingStatusAsync, which stamps the
 * current UTC time and updates the scan as well. Fusion data changes go through
 * UpdateWeldingAsync, which rewrites that data without touching dates. The in-progress checks and
 * lookups look at the Pending, PrecommissionedAir and PrecommissionedCNC statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public class WeldingService : TraceApp.Business.Abstract.RepositoryBase, IWeldingService
    {
        public WeldingService(ILoginService loginService, ILoggerService loggerService, INetworkService networkService, ISQLiteService sqliteService)
            : base(loginService, loggerService, networkService, sqliteService) { }

        /// <summary>
        /// This overload stores InputData and CertificateNumber; fusion number, serial number and
        /// fusion record stay at their defaults.
        /// </summary>
        public async Task AddWeldingAsync(string ScanId, string Ref, int WelderId, string CertificateNumber, Model.WeldingStatus Status, string InputData,
            DateTime Created, int? UserId, string DeviceId)
        {
            // Ref acts as the de-duplication key: two calls with the same Ref insert once, and the
            // second call neither updates the existing row nor fails.
            if (!await SQLiteService.ExistAsync<Connection>(x => x.Ref == Ref))
            {
                var weld = new Connection()
                {
                    ScanId = ScanId,
                    Ref = Ref,
                    CertificateNumber = CertificateNumber,
                    Created = Created,
                    Date = Created,
                    DeviceId = DeviceId,
                    InputData = InputData,
                    Status = Status,
                    Synced = false,
                    UserId = UserId,
                    WelderId = WelderId
                };
                await SQLiteService.InsertAsync(weld).ConfigureAwait(false);
            }
            // Runs even when the insert was skipped, passing this Created time for the scan on
            // every call.
            await UpdateScanLastUpdate(Created, ScanId).ConfigureAwait(false);
        }

        /// <summary>
        /// Stores FusionRecord in place of InputData; otherwise it follows the same insert-if-new
        /// flow as the overload above.
        /// </summary>
        public async Task AddWeldingManualAsync(string ScanId, string Ref, int WelderId, string CertificateNumber, Model.WeldingStatus Status, string FusionRecord,
           DateTime Created, int? UserId, string DeviceId)
        {
            if (!await SQLiteService.ExistAsync<Connection>(x => x.Ref == Ref))
            {
                var weld = new Connection()
                {
                    ScanId = ScanId,
                    Ref = Ref,
                    CertificateNumber = CertificateNumber,
                    Created = Created,
                    Date = Created,
                    DeviceId = DeviceId,
                    FusionRecord = FusionRecord,
                    Status = Status,
                    Synced = false,
                    UserId = UserId,
                    WelderId = WelderId
                };
                await SQLiteService.InsertAsync(weld).ConfigureAwait(false);
            }
            await UpdateScanLastUpdate(Created, ScanId).ConfigureAwait(false);
        }

        /// <summary>
        /// Carries fusion number, serial number and fusion record but no certificate number, which
        /// stays unset on the new row.
        /// </summary>
        public async Task AddWeldingAsync(string ScanId, string Ref, int WelderId, Model.WeldingStatus Status, DateTime Created, int? UserId, string DeviceId, string FusionRecord,
            int FusionNumber, string SerialNumber)
        {
            if (!await SQLiteService.ExistAsync<Connection>(x => x.Ref == Ref))
            {
                var weld = new Connection()
                {
                    ScanId = ScanId,
                    Ref = Ref,
                    FusionNumber = FusionNumber,
                    SerialNumber = SerialNumber,
                    FusionRecord = FusionRecord,
                    Created = Created,
                    Date = Created,
                    DeviceId = DeviceId,
                    Status = Status,
                    Synced = false,
                    UserId = UserId,
                    WelderId = WelderId,
                };
                await SQLiteService.InsertAsync(weld).ConfigureAwait(false);
            }
            await UpdateScanLastUpdate(Created, ScanId).ConfigureAwait(false);
        }

        public async Task<bool> CheckWeldingInprogessAsync()
        {
            int count = 0;
            // Three separate count queries are summed; true means at least one connection is in
            // any of the three working statuses.
            count += await SQLiteService.CountAsync<Connection>(x => x.Status == Model.WeldingStatus.Pending);
            count += await SQLiteService.CountAsync<Connection>(x => x.Status == Model.WeldingStatus.PrecommissionedAir);
            count += await SQLiteService.CountAsync<Connection>(x => x.Status == Model.WeldingStatus.PrecommissionedCNC);

            return count != 0;
        }

        public async Task<bool> CheckWeldingAutoInprogessAsync()
        {
            // A narrower variant of the check above, using a single count query for one status.
            return await SQLiteService.CountAsync<Connection>(x => x.Status == Model.WeldingStatus.PrecommissionedAir) != 0;
        }

        public async Task<bool> CheckWeldingCNCInprogessAsync()
        {
            return await SQLiteService.CountAsync<Connection>(x => x.Status == Model.WeldingStatus.PrecommissionedCNC) != 0;
        }

        public async Task<bool> CheckWeldingExistAsync(string serialNumber, int? fusionNumber)
        {
            // A welding is identified here by serial number together with fusion number; both must
            // match.
            return await SQLiteService.CountAsync<Connection>(x => x.SerialNumber == serialNumber && x.FusionNumber == fusionNumber).ConfigureAwait(false) != 0;
        }

        public async Task<IEnumerable<Connection>> GetAllWeldingAsync(int offset, int limit)
        {
            StringBuilder sb = new StringBuilder();
            // Builds SELECT ScanId, Date, Status FROM Connection WHERE ScanId IN (subquery), with
            // offset and limit passed on to ProductListSubQueryFilter, which builds the subquery.
            sb.Append(SQL.Select)
              .Append(SQL.GetSQLColumnName<Connection>(x => x.ScanId) + ",")
              .Append(SQL.GetSQLColumnName<Connection>(x => x.Date) + ",")
              .Append(SQL.GetSQLColumnName<Connection>(x => x.Status))
              .Append(SQL.From).Append("Connection")
              .Append(SQL.Where).Append(SQL.GetSQLColumnName<Connection>(x => x.ScanId)).Append(SQL.In)
              .AppendFormat(" ({0} )", ProductListSubQueryFilter(offset, limit));
            // Only those three columns are selected, so the other properties of the returned
            // Connection objects are not filled from the table.
            return await SQLiteService.QueryAsync<Connection>(sb.ToString()).ConfigureAwait(false);
        }

        public async Task<IEnumerable<string>> GetAllWeldingMachine()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SQL.Select)
                .Append(SQL.GetSQLColumnName<Connection>(x => x.SerialNumber) ?? "")
                .Append(SQL.From).Append("Connection")
                .Append(SQL.Where).Append(SQL.GetSQLColumnName<Connection>(x => x.Status)).Append(SQL.In)
                .AppendFormat(" ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7} )", 610, 611, 612, 613, 600, 601, 602, 603);
            // Rows are mapped to their SerialNumber and de-duplicated in memory, so each serial
            // number appears once however many connections carry it.
            return (await SQLiteService.QueryAsync<Connection>(sb.ToString()).ConfigureAwait(false)).Select(x => x.SerialNumber).Distinct();
        }

        public async Task<Connection> GetLastWelding(string scanId)
        {
            // Looks up one Connection of the scan using Date as the sort key; the true flag sets
            // the order in which FindAsync sorts.
            return await SQLiteService.FindAsync<Connection, DateTime>(x => x.ScanId == scanId, x => x.Date, true);
        }

        public async Task<IEnumerable<Connection>> GetWeldindListAsync(string scanId)
        {
            return await SQLiteService.GetAsync<Connection>(x => x.ScanId == scanId);
        }

        public async Task<Connection> GetWeldingInprogess()
        {
            // Checks statuses in priority order (PrecommissionedAir, then PrecommissionedCNC, then
            // Pending) and returns the match for the first status that has one; null means none of
            // the three exist.
            var weldings = await SQLiteService.FindAsync<Connection>(x => x.Status == Model.WeldingStatus.PrecommissionedAir);
            if (weldings == null)
            {
                weldings = await SQLiteService.FindAsync<Connection>(x => x.Status == Model.WeldingStatus.PrecommissionedCNC);
                if (weldings == null)
                {
                    weldings = await SQLiteService.FindAsync<Connection>(x => x.Status == Model.WeldingStatus.Pending);
                }
            }

            return weldings;
        }

        public async Task<Connection> GetWeldingAutoInprogess()
        {
            return await SQLiteService.FindAsync<Connection>(x => x.Status == Model.WeldingStatus.PrecommissionedAir);
        }

        public async Task<Connection> GetWeldingCNCInprogess()
        {
            return await SQLiteService.FindAsync<Connection>(x => x.Status == Model.WeldingStatus.PrecommissionedCNC);
        }

        public async Task UpdatdeWeldingStatusAsync(string weldingRef, Model.WeldingStatus newStatus, int? userId)
        {
            // One timestamp is taken up front, so the connection's Date and the value passed to
            // UpdateScanLastUpdate are identical.
            DateTime newDate = DateTime.UtcNow;
            var welding = await SQLiteService.FindAsync<Connection>(x => x.Ref == weldingRef);
            if (welding != null)
            {
                welding.Date = newDate;
                welding.Status = newStatus;
                // Any status change resets Synced, so the edited row is flagged as unsynced again.
                welding.Synced = false;
                await SQLiteService.UpdateAsync(welding);
                await UpdateScanLastUpdate(newDate, welding.ScanId).ConfigureAwait(false);
            }
            else
            {
                // An unknown Ref is an error here, unlike in UpdateWeldingAsync, which silently
                // does nothing.
                throw new InvalidOperationException("weding not found");
            }
        }

        public async Task UpdateWeldingAsync(string refWelding, string serialNumber, int fusionNumber, Model.WeldingStatus weldingStatus,
           string fusionRecord, int? userId)
        {
            // A missing Ref is ignored without an error; when the row is found, its Date and the
            // scan are left untouched.
            var welding = await SQLiteService.FindAsync<Connection>(x => x.Ref == refWelding).ConfigureAwait(false);
            if (welding != null)
            {
                welding.SerialNumber = serialNumber;
                welding.FusionNumber = fusionNumber;
                welding.Status = weldingStatus;
                welding.FusionRecord = fusionRecord;
                welding.Synced = false;
                // A null userId keeps the stored UserId instead of clearing it.
                if (userId.HasValue)
                    welding.UserId = userId;
                await SQLiteService.UpdateAsync(welding).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// The fullest manual overload, which stores certificate, fusion record, fusion number and
        /// serial number in a single insert-if-new call.
        /// </summary>
        public async Task AddWeldingManualAsync(string ScanId, string Ref, int WelderId, string CertificateNumber, Model.WeldingStatus Status, string FusionRecord,
           DateTime Created, int? UserId, string DeviceId, int FusionNumber, string SerialNumber)
        {
            if (!await SQLiteService.ExistAsync<Connection>(x => x.Ref == Ref))
            {
                var weld = new Connection()
                {
                    ScanId = ScanId,
                    Ref = Ref,
                    CertificateNumber = CertificateNumber,
                    Created = Created,
                    Date = Created,
                    FusionNumber = FusionNumber,
                    SerialNumber = SerialNumber,
                    DeviceId = DeviceId,
                    FusionRecord = FusionRecord,
                    Status = Status,
                    Synced = false,
                    UserId = UserId,
                    WelderId = WelderId
                };
                await SQLiteService.InsertAsync(weld).ConfigureAwait(false);
            }
            await UpdateScanLastUpdate(Created, ScanId).ConfigureAwait(false);
        }
    }
}
