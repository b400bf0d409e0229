/*
 * Holds eleven scanned fields as strings that start empty; Id through Fu2 share their names with
 * the capture groups of Constant.Regex.Group.Extract_qrInfo.
 */
namespace TraceApp.Model
{
    public class ScanProperty
    {
        public string Id { get; set; } = "";
        public string Art { get; set; } = "";
        public string Tr1 { get; set; } = "";
        public string Tr2 { get; set; } = "";
        public string Bat { get; set; } = "";
        public string Fu1 { get; set; } = "";
        public string Tr3 { get; set; } = "";
        public string Tr4 { get; set; } = "";
        public string Fu2 { get; set; } = "";
        public string EAN { get; set; } = "";
        public string QR { get; set; } = "";
    }
}
