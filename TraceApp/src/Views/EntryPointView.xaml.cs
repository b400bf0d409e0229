/*
 * Code-behind for a compiled XAML page typed to EntryPointViewModel, exposing a bindable flag and
 * running its appearing logic during construction.
 */
using TraceApp.Abstract;
using TraceApp.Extensions;
using TraceApp.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryPointView : TypedContentPageBase<EntryPointViewModel>
    {
        /// <summary>
        /// Raises a change notification only when the value differs, so repeated sets leave
        /// bindings untouched.
        /// </summary>
        public bool OpenAbdAfter { get => _openAbdAfter; set { if (_openAbdAfter == value) return; _openAbdAfter = value; OnPropertyChanged(); } }
        private bool _openAbdAfter;
       

        public EntryPointView()
        {
            InitializeComponent();
            // Called after InitializeComponent so the appearing logic finds the XAML elements
            // already loaded.
            OnAppearing();

        }
    }
}
