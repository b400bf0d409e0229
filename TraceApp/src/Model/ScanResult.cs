namespace TraceApp.Model
{
    /// <summary>
    /// What a scanned code turned out to be, and whether it is taken. CommonService.ExtractScanInfo
    /// answers NotFound, Reference (the current scan again) or Success; the screens read the same
    /// three values under their own names.
    /// </summary>
    public enum ScanResult
    {
        NotFound,
        WrongFormat = NotFound,
        Reject = NotFound,
        RejectDifferentArtRef = NotFound,
        OtherScan = NotFound,
        Invalid = NotFound,
        Reference,
        SameQR = Reference,
        WrongQuantity = Reference,
        Job = Reference,
        Success,
        Ok = Success,
        Accept = Success,
        Scan = Success,
        Valid = Success
    }
}
