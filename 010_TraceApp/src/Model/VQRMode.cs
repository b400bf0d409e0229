namespace TraceApp.Model
{
    /// <summary>
    /// How a virtual QR code (a product without a printed one) was identified.
    /// </summary>
    public enum VQRMode
    {
        None,
        UnKnown,
        GF,
        RefGF,
        Other,
        Accastillage,
        Conso,
        ArtOkRef,
        ArtOkRefRefGF,
        ArtOkRefRefOT,
        ArtSERIAL
    }
}
