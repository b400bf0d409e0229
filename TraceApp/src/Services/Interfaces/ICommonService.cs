using TraceApp.Model;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// Reads scanned codes: the asset id out of a QR code and the traceability decoder a code needs.
    /// </summary>
    public interface ICommonService
    {
        ScanInfoModel ExtractScanInfo(string scanCode);

        string GetDecoderType(string stringRef);
    }
}
