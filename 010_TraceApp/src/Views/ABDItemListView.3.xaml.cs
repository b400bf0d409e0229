using BRIRETO.TT.ABD.Common.DTO.Data;
using TraceApp.Abstract;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABDItemListView : ContentPageBase
    {
        
    }
}
