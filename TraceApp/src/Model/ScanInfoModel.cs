/*
 * Pairs a ScanResult with a new ScanProperty and an optional old one.
 */
namespace TraceApp.Model
{
    public class ScanInfoModel
    {
        public ScanResult ScanResult { get; set; }
        public ScanProperty NewScanProperty { get; set; }
        public ScanProperty OldScanProperty { get; set; }

        /// <summary>
        /// Chains to the three-argument constructor with a null OldScanProperty.
        /// </summary>
        public ScanInfoModel(ScanResult scanResult, ScanProperty newScanProperty) : this(scanResult, newScanProperty, null)
        {
        }

        public ScanInfoModel(ScanResult scanResult, ScanProperty newScanProperty, ScanProperty oldScanProperty)
        {
            ScanResult = scanResult;
            NewScanProperty = newScanProperty;
            OldScanProperty = oldScanProperty;
        }


    }
}
