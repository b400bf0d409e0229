/*
 * Builds the help page, whose XAML is compiled at build time and whose base class takes
 * HelpViewModel as its type argument.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class HelpView : TypedContentPageBase<HelpViewModel>
  {
    public HelpView()
    {
      // Loads the controls declared in XAML; named elements stay null until this call runs.
      InitializeComponent();
    }
  }
}
