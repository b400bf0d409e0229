/*
 * A Grid control with two one-way bindable properties, a found flag and a text, and a layout built
 * from its paired XAML.
 */
using Xamarin.Forms;

namespace TraceApp.UserControl
{
    public partial class ScanLabel : Grid
    {
        public static readonly BindableProperty FoundScanProperty =
  BindableProperty.Create(nameof(FoundScan), typeof(bool), typeof(ScanLabel), null, BindingMode.OneWay);

        public bool FoundScan
        {
            get => (bool)GetValue(FoundScanProperty);
            set
            {
                // Equal values return early, so no change notification is raised; bindings write
                // through SetValue and skip this check.
                if (FoundScan == value) return;
                SetValue(FoundScanProperty, value);
                OnPropertyChanged(nameof(FoundScan));
            }
        }

        public static readonly BindableProperty TextProperty =
  BindableProperty.Create(nameof(Text), typeof(string), typeof(ScanLabel), null, BindingMode.OneWay);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                // Ordinal comparison is case-sensitive, so changing "abc" to "ABC" still updates.
                if (string.Equals(Text, value, System.StringComparison.Ordinal)) return;
                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }
        public ScanLabel()
        {
            // Builds the children defined in the XAML.
            InitializeComponent();
        }
    }
}
