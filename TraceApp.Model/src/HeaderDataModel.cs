/*
 * Groups an installer name, a customer name and an optional sync date that stays null until set.
 */
using System;

namespace TraceApp.Model
{
    public class HeaderDataModel
    {
        public string InstallerName { get; set; }
        public string CustomerName { get; set; }
        public DateTime? SyncDate { get; set; }
    }
}
