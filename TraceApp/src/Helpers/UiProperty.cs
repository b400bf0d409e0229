namespace TraceApp.Helpers
{
    /// <summary>
    /// Keys of the UI properties kept by IUiService.
    /// </summary>
    public static class UiProperty
    {
        public const string SyncDate = "SyncDate";
        public const string OFFLine = "OFFLine";
        public const string SCAN_PROPERTY = "ScanProperty";
    }
}
