/*
 * A Xamarin.Forms view with a bindable, two-way WaitTitle string whose change callback writes the
 * new value back through the setter, where an ordinal equality check ends the round trip.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Waiter : ContentView
    {
        public static readonly BindableProperty WaitTitleProperty = BindableProperty.Create("WaitTitle", typeof(string), typeof(Waiter), null, BindingMode.TwoWay, null, OnWaitTitlePropertyChanged);

        public string WaitTitle
        {
            set
            {
                // An ordinal match skips SetValue and the extra PropertyChanged, so assigning the
                // current title does nothing.
                if (string.Equals(WaitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(WaitTitleProperty, value);
                OnPropertyChanged("WaitTitle");
            }
            get { return (string)GetValue(WaitTitleProperty);}
        }

        private static void OnWaitTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (Waiter)bindable;
            // The value is already stored by this point, so this assignment stops at the setter's
            // equality check instead of recursing.
            view.WaitTitle = (string)newValue;
        }

        public Waiter()
        {
            InitializeComponent();
        }
    }
}
