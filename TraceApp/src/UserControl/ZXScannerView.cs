/*
 * A subclass of the ZXing Forms scanner view that only calls the base constructor.
 */
using ZXing.Net.Mobile.Forms;

namespace TraceApp.UserControl
{
    public class ZXScannerView : ZXingScannerView
    {
        public ZXScannerView() : base()
        {
        }
    }
}
