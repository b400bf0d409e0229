/*
 * Page code-behind that creates a fresh barcode scanner view each time the page appears and takes
 * it away when the page disappears. The scanner is bound to the model's scanning and analyzing
 * flags, result command and options, so the model drives it.
 */
using System.Collections.Generic;
using TraceApp.UserControl;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewScanAllView
    {
        private ZXScannerView _scannerView;

        public ZXScannerView ScannerView
        {
            get => _scannerView;
            set
            {
                // Skips the change notification when the same instance is assigned again.
                if (Equals(_scannerView, value))
                    return;

                _scannerView = value;
                OnPropertyChanged();
            }
        }
        public NewScanAllView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Removes a scanner left from an earlier appearance so the grid never holds two.
            if(ScannerView != null)
                MainGrid.Children.Remove(ScannerView);

            // Set before binding, so the new scanner picks up true as soon as its bindings attach.
            Model.IsScanning = true;
            Model.IsAnalyzing = true;

            ScannerView = new ZXScannerView
            {
                BindingContext = Model
            };

            ScannerView.SetBinding(ZXing.Net.Mobile.Forms.ZXingScannerView.IsScanningProperty, new Binding(nameof(Model.IsScanning)));
            ScannerView.SetBinding(ZXing.Net.Mobile.Forms.ZXingScannerView.IsAnalyzingProperty, new Binding(nameof(Model.IsAnalyzing)));
            ScannerView.SetBinding(ZXing.Net.Mobile.Forms.ZXingScannerView.ScanResultCommandProperty, new Binding(nameof(Model.ScanResultCommand)));
            ScannerView.SetBinding(ZXing.Net.Mobile.Forms.ZXingScannerView.OptionsProperty, new Binding(nameof(Model.Optional)));

            // Index 0 puts the scanner first among the grid's children, so later children draw
            // over it.
            MainGrid.Children.Insert(0, ScannerView);
        }

        protected override void OnDisappearing()
        {
            // Flags go false before removal, so the bound scanner stops while still attached.
            Model.IsScanning = false;
            Model.IsAnalyzing = false;

            if (ScannerView != null)
                MainGrid.Children.Remove(ScannerView);

            base.OnDisappearing();
        }
    }
}
