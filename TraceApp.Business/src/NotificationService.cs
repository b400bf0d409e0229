/*
 * Keeps one notification per scan in SQLite and fetches new ones from the tracking API. The fetch
 * takes the region URL, licence and installer from the saved login selection and the token from
 * the account store. It then sets the record's status from its frequency and dates before storing
 * it. GetNotificationStatus maps a stored status to an embedded image resource name. Every write
 * or delete also calls UpdateScanLastUpdate so the owning scan records the change.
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
using TraceApp.Model.SQLTableModel;
using static TraceApp.DAL.ApiCaller;

namespace TraceApp.Business
{
    public class NotificationService : RepositoryBase, INotificationService
    {
        protected readonly IRestHttpRequest _restHttpRequest;

        protected readonly IAccountStoreService _accountStoreService;

        public NotificationService(ILoginService loginService, ILoggerService loggerService, IAccountStoreService accountStoreService, INetworkService networkService, IRestHttpRequest restHttpRequest, ISQLiteService sqliteService, IPicturesService picturesService, IScanService scanService) : base(loginService, loggerService, networkService, sqliteService)
        {
            _restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
        }

        /// <summary>
        /// Selects only the ScanId and Status columns from Notification. Rows are limited to scans
        /// returned by ProductListSubQueryFilter for the given offset and limit, so one page of
        /// scans yields their notifications.
        /// </summary>
        public async Task<IEnumerable<Notification>> GetAllNotifications(int offset, int limit)
        {
            StringBuilder query = new StringBuilder();

            query.Append(SQL.Select)
                .Append($"{SQL.GetSQLColumnName<Notification>(x => x.ScanId)},")
                .Append($"{SQL.GetSQLColumnName<Notification>(x => x.Status)}")
                .Append(SQL.From).Append("Notification")
                .Append(SQL.Where).Append(SQL.GetSQLColumnName<Notification>(x => x.ScanId))
                .Append(SQL.In).AppendFormat(" ({0} )", ProductListSubQueryFilter(offset, limit));
            return await SQLiteService.QueryAsync<Notification>(query.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Inserts or replaces the row keyed by ScanId (Pk), so a new notification replaces the
        /// scan's earlier one.
        /// </summary>
        public async Task AddOrUpdateNotification(Notification notification)
        {
            await SQLiteService.InsertAsync(notification).ConfigureAwait(false);
            await UpdateScanLastUpdate(notification.Date, notification.ScanId).ConfigureAwait(false);
        }

        public async Task DeleteNotification(string scanid)
        {
            // The removed row has no date to use, so the scan is stamped with the current UTC time
            // instead.
            await SQLiteService.DeleteAsync<Notification>(x => x.ScanId == scanid).ConfigureAwait(false);
            await UpdateScanLastUpdate(DateTime.UtcNow, scanid).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the scan's notification, or null when none is stored.
        /// </summary>
        public async Task<Notification> GetNotification(string scanid)
        {
            await SQLiteService.GetAllAsync<Notification>().ConfigureAwait(false);
            var notification = await SQLiteService.GetAsync<Notification>(x => x.ScanId == scanid).ConfigureAwait(false);
            return notification.FirstOrDefault();
        }

        /// <summary>
        /// A null notification gives an empty string, which callers get instead of an image name.
        /// UpToDate and any unlisted status share the same image; Updated and InProgress each have
        /// their own.
        /// </summary>
        public string GetNotificationStatus(Notification notification)
        {
            if (notification == null)
            {
                return "";
            }
            else
            {
                switch (notification.Status)
                {
                    case NotificationStatus.UpToDate:
                        {
                            return "TraceApp.Assets.pastille_qc_to_check.png";
                        }
                    case NotificationStatus.Updated:
                        {
                            return "TraceApp.Assets.pastille_qc_approved.png";
                        }
                    case NotificationStatus.InProgress:
                        {
                            return "TraceApp.Assets.pastille_qc_updated.png";
                        }
                    default:
                        {
                            return "TraceApp.Assets.pastille_qc_to_check.png";
                        }
                };
            }
        }
        /// <summary>
        /// Connectivity is checked before the retry wrapper runs, so a missing network fails before
        /// any request is sent. The fetch itself goes through RepositoryBase's
        /// retry-on-unauthorized helper.
        /// </summary>
        public async Task<bool> GetAndSaveNotificationAsync(NotificationRequest notificationRequest, string scanId)
        {
            CheckConnectivity("No Network when get settings");
            return await RetryOnUnauthorizedException(async () =>
                {
                    return await ProcessGetAndSaveNotificationAsync(notificationRequest, scanId);
                });
        }

        #region private methode

        /// <summary>
        /// Continuation is always UpToDate. For Year the StartDate decides, and for any other
        /// frequency the EndDate: a date still in the local future gives Updated, otherwise
        /// InProgress. For example, an EndDate of tomorrow gives Updated and one of yesterday gives
        /// InProgress.
        /// </summary>
        private NotificationStatus CalculateNotificationStatus(Notification notification)
        {
            switch (notification.Frequency)
            {
                case NotificationFrequency.Continuation:
                    return NotificationStatus.UpToDate;
                case NotificationFrequency.Year:
                    return notification.StartDate > DateTime.Now ? NotificationStatus.Updated : NotificationStatus.InProgress;
                default:
                    return notification.EndDate > DateTime.Now ? NotificationStatus.Updated : NotificationStatus.InProgress;
            };
        }

        /// <summary>
        /// Requires a saved login selection: GetSelectedLoginDataAsync returns null when none is
        /// complete, and the Region access below then throws.
        /// </summary>
        private async Task<bool> ProcessGetAndSaveNotificationAsync(NotificationRequest notificationRequest, string scanId)
        {
            Credential credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            SelectedLoginData selectedLoginData = await _loginService.GetSelectedLoginDataAsync();
            NewNotificationRequest notification = await _restHttpRequest.SetServiceBaseUri(new Uri(selectedLoginData.Region.tracking_url))
                .SetOperationUri(NotificationCaller.GetNotification(selectedLoginData.LicenceId.ToString(), selectedLoginData.InstallerId.ToString(), scanId))
                .AddHeader("Accept", "application/json")
                .AddAuthorizationHeader(credential.TokenValue)
                .SetBody(notificationRequest)
                .PostAsync<NewNotificationRequest>().ConfigureAwait(false);

            if (notification?.Notification?.FirstOrDefault() != null)
            {
                // Only the first notification in the response is kept, and it is bound to the
                // returned Ids rather than the requested scanId. An empty list saves nothing.
                notification.Notification.FirstOrDefault().ScanId = notification.Ids;
                // Marked synced because it came from the server; the status is then derived
                // locally before saving.
                notification.Notification.FirstOrDefault().Synced = true;
                notification.Notification.FirstOrDefault().Status = CalculateNotificationStatus(notification.Notification.FirstOrDefault());
                await AddOrUpdateNotification(notification.Notification.FirstOrDefault());
            }

            // True means the server returned a body, even if it held no notification and nothing
            // was saved.
            return notification != null;
        }
    }

    #endregion
}
