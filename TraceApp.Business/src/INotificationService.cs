using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    /// <summary>
    /// Notifications, kept one per scan id.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Adds or update notification
        /// </summary>
        /// <param name="notification"></param>
        /// <returns></returns>
        Task AddOrUpdateNotification(Notification notification);

        /// <summary>
        /// Gets the notification asynchronous.
        /// </summary>
        /// <param name="scanid">The scanid.</param>
        /// <returns></returns>
        Task<Notification> GetNotification(string scanid);

        /// <summary>
        /// Gets the notification status.
        /// </summary>
        /// <param name="notification">The notification.</param>
        /// <returns></returns>
        string GetNotificationStatus(Notification notification);

        /// <summary>
        /// Gets all notification late asynchronous.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="limit">The limit.</param>
        /// <returns></returns>
        Task<IEnumerable<Notification>> GetAllNotifications(int offset, int limit);

        /// <summary>
        /// Deletes the notification asynchronous.
        /// </summary>
        /// <param name="scanid">The scanid.</param>
        Task DeleteNotification(string scanid);

        /// <summary>
        /// Gets all notification asynchronous.
        /// </summary>
        /// <param name="notificationRequest">The notification request.</param>
        /// <param name="scanId">The scan identifier.</param>
        /// <returns></returns>
        Task<bool> GetAndSaveNotificationAsync(NotificationRequest notificationRequest, string scanId);
    }
}
