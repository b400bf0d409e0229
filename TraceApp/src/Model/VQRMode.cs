namespace TraceApp.Model
{
    /// <summary>
    /// How a virtual QR code (a product without a printed one) was identified: in the maker's
    /// catalogue, its reference list, the other products, or not at all. The scan screen names the
    /// same modes after the lookup that found the article (ArtOkRef...), ArtSERIAL when only the
    /// traceability code names it.
    /// </summary>
    public enum VQRMode
    {
        None,
        UnKnown,
        ArtSERIAL = UnKnown,
        GF,
        ArtOkRef = GF,
        RefGF,
        ArtOkRefRefGF = RefGF,
        Other,
        ArtOkRefRefOT = Other,
        Accastillage,
        Conso
    }
}
