// Each renderer of ControlRenderer/ with the control it draws.
using TraceApp.Abstract;
using TraceApp.Droid.ControlRenderer;
using TraceApp.UserControl;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

[assembly: ExportRenderer(typeof(AllowLanscapePageBase), typeof(AllowLanscapePageBaseRenderer))]
[assembly: ExportRenderer(typeof(BorderlessDatePicker), typeof(BorderlessDatePickerRenderer))]
[assembly: ExportRenderer(typeof(BorderlessEntry), typeof(BorderlessEntryRenderer))]
[assembly: ExportRenderer(typeof(BorderlessPicker), typeof(BorderlessPickerRenderer))]
[assembly: ExportRenderer(typeof(CustomFindGPSMap), typeof(CustomFindGPSMapRenderer))]
[assembly: ExportRenderer(typeof(CustomMapABD), typeof(CustomMapAbdRenderer))]
[assembly: ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]
[assembly: ExportRenderer(typeof(CustomProgressBar), typeof(CustomProgressBarRenderer))]
[assembly: ExportRenderer(typeof(NoSelectListView), typeof(NoSelectListViewRenderer))]
[assembly: ExportRenderer(typeof(ZXingScannerView), typeof(ScannerViewRenderer))]
