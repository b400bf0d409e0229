// Stand-in for ZXing.Net.Mobile (not served here): the scanning options, camera resolution and
// resolution selector types that TraceApp names.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class CameraResolution
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }

    public class MobileBarcodeScanningOptions
    {
        /// <summary>Formats to look for; null or empty means all.</summary>
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }

        public bool TryInverted { get; set; }

        public bool TryHarder { get; set; }
    }
}
