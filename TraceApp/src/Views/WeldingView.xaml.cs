/*
 * Code-behind for a Xamarin.Forms page typed to WeldingViewModel; its list handler immediately
 * clears every selection.
 */
using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [FlowSequenceInfo(typeof(WeldingViewModel), typeof(WeldingView), FlowKey.WeldingView, true)]
    public partial class WeldingView : TypedContentPageBase<WeldingViewModel>
    {
        public WeldingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing SelectedItem removes the row highlight and lets the same row be selected again;
        /// the reset raises ItemSelected once more, with a null item.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e) => (sender as ListView).SelectedItem = null;
    }
}
