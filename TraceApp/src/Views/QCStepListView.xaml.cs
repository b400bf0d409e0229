/*
 * Code-behind for a compiled XAML page built on ContentPageBase; construction only loads the
 * layout its markup defines.
 */
using TraceApp.Abstract;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.Model;
using TraceApp.DAL;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QCStepListView : ContentPageBase
    {
        public QCStepListView()
        {
            // Named elements from the XAML stay unset until this call has run.
            InitializeComponent();
        }
    }
}
