/*
 * Stores step pictures per scan in SQLite, identified by ScanId and Rank. A null AuthorId marks a
 * deleted picture, so every picture read and count skips those rows. The Sent flag tracks upload
 * state, and several methods list or count unsent pictures, plus unsent Notification rows. Each
 * picture write calls UpdateScanLastUpdate so the owning scan records the change. GetAllPictures
 * pages through scans with the same subquery helper the notification service uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using TraceApp.Business.Abstract;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.Models;
using TraceApp.Model.SQLTableModel;
using static TraceApp.DAL.ApiCaller;

namespace TraceApp.Business
{
    public class PicturesService : RepositoryBase, IPicturesService
    {
        protected readonly IRestHttpRequest _restHttpRequest;

        protected readonly IAccountStoreService _accountStoreService;

        public PicturesService(IRestHttpRequest restHttpRequest, IAccountStoreService accountStoreService, ILoginService loginService, ILoggerService loggerService, INetworkService networkService, ISQLiteService sqliteService) : base(loginService, loggerService, networkService, sqliteService)
        {
            _restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
        }

        public async Task<int> GetCountPicturesByScanId(string scanId)
        {
            return await SQLiteService.CountAsync<Picture>(x => x.ScanId == scanId && x.AuthorId != null).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the live picture at this rank of the scan, or null when none exists or it was
        /// deleted.
        /// </summary>
        public async Task<Picture> GetPictureStep(int Rank, string ScanId)
        {
            return (await SQLiteService.GetAsync<Picture>(x => x.Rank == Rank && x.ScanId == ScanId && x.AuthorId != null).ConfigureAwait(false)).FirstOrDefault();
        }

        public async Task<IEnumerable<Picture>> GetNotSentPictures()
        {
            return await SQLiteService.GetAsync<Picture>(x => !x.Sent && x.AuthorId != null).ConfigureAwait(false);
        }

        public async Task<IEnumerable<Notification>> GetNotSentNotificationPictures()
        {
            return await SQLiteService.GetAsync<Notification>(x => !x.Sent).ConfigureAwait(false);
        }

        public async Task<IEnumerable<Picture>> GetNotSentPicturesByScanId(string scanID)
        {
            return await SQLiteService.GetAsync<Picture>(x => x.ScanId == scanID && !x.Sent && x.AuthorId != null).ConfigureAwait(false);
        }

        public async Task AddOrUpdatePictureAsync(Picture pic)
        {
            // Existence is tested on ScanId and Rank, so a second picture for the same step
            // updates the row instead of adding another.
            if (!await SQLiteService.ExistAsync<Picture>(x => x.ScanId == pic.ScanId && x.Rank == pic.Rank).ConfigureAwait(false))
            {
                await SQLiteService.InsertAsync(pic).ConfigureAwait(false);

            }
            else
            {
                await SQLiteService.UpdateAsync(pic).ConfigureAwait(false);
            }

            await UpdateScanLastUpdate(pic.Date, pic.ScanId).ConfigureAwait(false);
        }

        /// <summary>
        /// Soft delete: the row is kept but its AuthorId is cleared, which hides it from every
        /// AuthorId filter. It is also marked unsynced, and its Date is set to now, which also
        /// becomes the scan's timestamp. If no row matches ScanId and Rank, nothing is changed and
        /// the scan is not stamped.
        /// </summary>
        public async Task DeletePictureAsync(Picture pic, int? userId, string deviceId)
        {
            if (await SQLiteService.ExistAsync<Picture>(x => x.ScanId == pic.ScanId && x.Rank == pic.Rank).ConfigureAwait(false))
            {
                pic.UserId = userId;
                pic.DeviceId = deviceId;
                pic.AuthorId = null;
                pic.Date = DateTime.UtcNow;
                pic.Synced = false;
                await SQLiteService.UpdateAsync(pic).ConfigureAwait(false);
                await UpdateScanLastUpdate(pic.Date, pic.ScanId).ConfigureAwait(false);
            }
        }

        public async Task<int> GetCountNotSentPictures()
        {
            return await SQLiteService.CountAsync<Picture>(x => !x.Sent && x.AuthorId != null).ConfigureAwait(false);
        }

        public async Task<int> GetCountNotSentPicturesByScanId()
        {
            return await SQLiteService.CountAsync<Picture>(x => !x.Sent && x.AuthorId != null).ConfigureAwait(false);
        }
        public async Task<int> GetCountNotSentNotificationPictures()
        {
            return await SQLiteService.CountAsync<Notification>(x => !x.Sent).ConfigureAwait(false);
        }

        /// <summary>
        /// Selects only the ScanId of non-deleted pictures whose scan falls in the requested page
        /// of scans; a scan with several pictures appears once per picture.
        /// </summary>
        public async Task<IEnumerable<Picture>> GetAllPictures(int offset, int limit)
        {
            StringBuilder query = new StringBuilder();

            query.Append(SQL.Select).Append(SQL.GetSQLColumnName<Picture>(x => x.ScanId))
                .Append(SQL.From).Append("Picture")
                .Append(SQL.Where).Append(SQL.GetSQLColumnName<Picture>(x => x.AuthorId))
                .Append(SQL.IsNotNULL).Append(SQL.And)
                .Append(SQL.GetSQLColumnName<Picture>(x => x.ScanId))
                .Append(SQL.In).AppendFormat(" ({0} )", ProductListSubQueryFilter(offset, limit));
            return await SQLiteService.QueryAsync<Picture>(query.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets Synced to false on the scan's GenericData rows of type Picture in one field update.
        /// The Picture table and the scan timestamp are left untouched.
        /// </summary>
        public async Task UpdateProduct(string scanID)
        {
            await SQLiteService.UpdateFieldAsync<GenericData, bool>(
                x => x.Synced, false,
                x => x.ScanId == scanID && x.Type == DataModelTypeEnum.Picture).ConfigureAwait(false);
        }
    }
}
