namespace TraceApp.Model
{
    /// <summary>
    /// What a scanned code turned out to be, and whether it is taken.
    /// </summary>
    public enum ScanResult
    {
        NotFound,
        WrongFormat,
        Reference,
        Success,
        Ok,
        Accept,
        Reject,
        RejectDifferentArtRef,
        SameQR,
        OtherScan,
        Scan,
        Job,
        Valid,
        Invalid,
        WrongQuantity
    }
}
