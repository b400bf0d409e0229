/*
 * Code-behind for a XAML page built on ContentPageBase; the constructor only loads the compiled
 * markup.
 */
using TraceApp.Abstract;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentsView : ContentPageBase
    {
        public CommentsView()
        {
            InitializeComponent();
        }
    }
}
