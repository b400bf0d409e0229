/*
 * Page code-behind that copies the page's binding context into a typed Model property and raises a
 * change notification, so the XAML can bind through Model to the sketch view model.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SketchView : ContentPageBase
    {
        private SketchViewModel _model;

        public SketchViewModel Model
        {
            get => _model;
            set
            {
                // The static Equals also handles null on either side, and returning early on an
                // equal value avoids a redundant change notification.
                if (Equals(_model, value)) return;

                _model = value;
                OnPropertyChanged();
            }
        }

        public SketchView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A binding context of any other type sets Model to null.
            Model = BindingContext as SketchViewModel;
        }
    }
}
