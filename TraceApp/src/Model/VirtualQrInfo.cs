namespace TraceApp.Model
{
    /// <summary>
    /// What is known of a product without a QR code of its own: its article reference and EAN,
    /// and how it was identified.
    /// </summary>
    public class VirtualQrInfo
    {
        public string ArtRef { get; set; }

        public string EAN { get; set; }

        public VQRMode VQRMode { get; set; }
    }
}
