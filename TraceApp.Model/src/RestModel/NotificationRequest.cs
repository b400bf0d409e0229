using System.Collections.Generic;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Model
{
    /// <summary>
    /// Body of a notification POST: the scan id and the notification set on it.
    /// </summary>
    public class NotificationRequest
    {
        public string Ids { get; set; }

        public Notification Notification { get; set; }
    }

    /// <summary>
    /// Reply of a notification POST: the scan id and the notification the server keeps, as a list.
    /// </summary>
    public class NewNotificationRequest
    {
        public string Ids { get; set; }

        public List<Notification> Notification { get; set; }
    }
}
