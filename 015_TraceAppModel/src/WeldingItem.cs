using System;

namespace TraceApp.Model
{
    /// <summary>
    /// One weld as the welding pages list it.
    /// </summary>
    public class WeldingItem
    {
        public DateTime CreatedDate { get; set; }
        public int? FusionNumber { get; set; }
        public WeldingStatus Satus { get; set; }
        public string SerialNumber { get; set; }
        public string UserName { get; set; }
    }
}
