/*
 * Resource dictionary whose entries come from its XAML markup, compiled at build time.
 */
namespace TraceApp.Resources
{
    using Xamarin.Forms;
    using Xamarin.Forms.StyleSheets;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainResources : ResourceDictionary
    {
         public MainResources()
        {
            // Without this call, the dictionary would stay empty.
            InitializeComponent();
        }
    }
}
