/*
 * Code-behind for the installer page that opens a tapped certificate's file link externally and
 * then clears the list selection.
 */
using System;
using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.ViewModels;
using Xamarin.Forms;

namespace TraceApp.Views
{
    public partial class InstallerPageView : TypedContentPageBase<InstallerPageViewModel>
    {
        public InstallerPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resetting SelectedItem at the end lets the same row be tapped again; that reset raises
        /// this handler again with a null item, which the check skips.
        /// </summary>
        private void OnCertificateSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var cert = e.SelectedItem as Certificate;

            if (cert != null && !string.IsNullOrEmpty(cert.FileLink)) {
                try
                {
                    Device.OpenUri(new Uri(cert.FileLink));
                }
                catch (Exception)
                {
                    // A malformed link makes the Uri constructor throw, so a short alert replaces
                    // a crash.
                    App.CurrentApp.Container.Resolve<IMessageService>().ShortAlert(AppResources.error_load_url);
                }
            }
            
            ((ListView)sender).SelectedItem = null;
        }
    }
}
