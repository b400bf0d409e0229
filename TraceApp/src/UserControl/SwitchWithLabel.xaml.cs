/*
 * A ContentView that pairs a text caption with a checked state, both exposed as bindable
 * properties so a page can bind to them. The visual layout comes from XAML built by
 * InitializeComponent. A tap handler toggles IsChecked through its setter, so the new state
 * reaches any bindings.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchWithLabel : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SwitchWithLabel));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
	            if (string.Equals(Text, value, StringComparison.Ordinal)) return;
                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(SwitchWithLabel));

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set
            {
	            if (IsChecked == value) return;
                SetValue(IsCheckedProperty, value);
                OnPropertyChanged();
            }
        }

        public SwitchWithLabel()
        {
            // This must run before the XAML-defined children exist or can be used.
            InitializeComponent();
        }

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Going through the setter, rather than calling SetValue directly, keeps the equality
            // check and change notification. Each call flips true to false or false to true.
            IsChecked = !IsChecked;
        }
    }
}
