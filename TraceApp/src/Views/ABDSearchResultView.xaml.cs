/*
 * Page that keeps a typed Model property in step with its binding context, raising a change
 * notification when a different view model arrives.
 */
using Rg.Plugins.Popup.Extensions;
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABDSearchResultView : TraceApp.Abstract.ContentPageBase
    {
        public ABDSearchResultView()
        {
            InitializeComponent();
        }

        ABDSearchResultViewModel acq;
    

        public ABDSearchResultViewModel Model
        {
            get { return acq; }
            set
            {
                // Skips the notification when an equal value, or null over null, is assigned.
                if (Equals(acq, value))
                {
                    return;
                }

                acq = value;
                OnPropertyChanged();
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A context of any other type sets Model to null.
            Model = BindingContext as ABDSearchResultViewModel;
        }

        
    }
}
