/*
 * A date picker content view whose bound date can be null. Setting NullableDate, from a binding or
 * from the inner DatePicker's DateSelected handler, puts the value into the inner picker and
 * formats DateDisplay with DateFormat. A null date shows a run of underscores instead. The grid's
 * click command focuses the inner picker.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NullableDatePicker : ContentView
    {
        private string dateDisplay;

        public static readonly BindableProperty DateFormatProperty = BindableProperty.Create(propertyName: nameof(DateFormat), returnType: typeof(string), declaringType: typeof(NullableDatePicker), defaultValue: null);

        public string DateDisplay
        {
            get { return dateDisplay; }
            set
            {
                if (string.Equals(dateDisplay, value, StringComparison.Ordinal)) // Can be `null`.
                    return;

                dateDisplay = value;
                OnPropertyChanged("DateDisplay");
            }
        }

        public DateTime? NullableDate
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            set
            {
                // Equals on nullable values treats two nulls as equal, so clearing an already
                // empty date does nothing.
                if (Equals(NullableDate, value))
                    return;

                SetValue(NullableDateProperty, value);
                OnNullableDateChanged();
                OnPropertyChanged(nameof(NullableDate));
            }
        }

        /// <summary>
        /// TwoWay by default, so a date chosen in the inner picker flows back to the bound source.
        /// The callback refreshes DateDisplay when a binding changes the value without going
        /// through the setter.
        /// </summary>
        public static BindableProperty NullableDateProperty = BindableProperty.Create("NullableDate", typeof(DateTime?), typeof(DatePicker), propertyChanged: NullableDateCallBack, defaultBindingMode: BindingMode.TwoWay);

        public static BindableProperty PlaceHolderProperty = BindableProperty.Create("PlaceHolder", typeof(string), typeof(DatePicker), null);

        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set
            {
                if (string.Equals(PlaceHolder, value, StringComparison.Ordinal))
                    return;

                SetValue(PlaceHolderProperty, value);
                OnPropertyChanged(nameof(PlaceHolder));
            }
        }

        public string DateFormat
        {
            get { return (string)GetValue(DateFormatProperty); }
            set
            {
                if (string.Equals(DateFormat, value, StringComparison.Ordinal))
                    return;

                SetValue(DateFormatProperty, value);
                OnPropertyChanged(nameof(DateFormat));
            }
        }

        public ICommand OnGridClickCommand { get; }

        public NullableDatePicker()
        {
            OnGridClickCommand = new Command(OnMainGridClicked);

            InitializeComponent();
        }

        private static void NullableDateCallBack(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((NullableDatePicker)bindable).OnNullableDateChanged();
        }

        private void OnNullableDateChanged()
        {
            if (NullableDate.HasValue)
            {
                // Assigning the inner picker's Date can raise DateSelected, which sets
                // NullableDate back to the same value; the setter's equality check ends that loop.
                DatePicker.Date = NullableDate.Value;
                // A null or empty DateFormat falls back to the default general date-time format of
                // the current culture.
                DateDisplay = NullableDate.Value.ToString(DateFormat);
            }
            else
            {
                DateDisplay = "________________________";
            }
        }

        private void OnMainGridClicked()
        {
            DatePicker.Focus();
        }

        private void DatePicker_OnDateSelected(object sender, DateChangedEventArgs e)
        {
            // Copies the picked date into the nullable property, which refreshes DateDisplay and
            // updates any two-way binding.
            NullableDate = e.NewDate;
        }
    }
}
