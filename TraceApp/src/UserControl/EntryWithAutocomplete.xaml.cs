/*
 * Autocomplete entry built on GfEntry, with its layout loaded from compiled XAML, adding a
 * bindable ShowOnlyComboBox flag whose setter skips equal values.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryWithAutoComplete : GfEntry
    {
        public EntryWithAutoComplete()
        {
            // Loads the compiled XAML layout; elements named in the markup can only be used after
            // this call.
            InitializeComponent();
        }
        /// <summary>
        /// Binding defaults to TwoWay, so changes the control makes flow back to the bound source
        /// without each binding asking for it.
        /// </summary>
        public static readonly BindableProperty ShowOnlyComboBoxProperty = BindableProperty.Create(nameof(ShowOnlyComboBox),
                                                                           typeof(bool),
                                                                           typeof(EntryWithAutoComplete),
                                                                           defaultBindingMode: BindingMode.TwoWay);
        public bool ShowOnlyComboBox
        {
            get => (bool)GetValue(ShowOnlyComboBoxProperty);
            set
            {
                if (ShowOnlyComboBox == value) return;
                SetValue(ShowOnlyComboBoxProperty, value);
                OnPropertyChanged(nameof(ShowOnlyComboBox));
            }
        }
    }
}
