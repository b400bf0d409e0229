/*
 * Creates a WorkButton content view whose layout, compiled from XAML, is built in its constructor.
 */
using FFImageLoading.Forms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class WorkButton : ContentView
  {
    public WorkButton ()
    {
      // Elements declared in the XAML exist only after this call.
      InitializeComponent ();
    }
  }
}
