/*
 * Simple page whose only action is a click handler that pops the page off the navigation stack,
 * returning to the page beneath it.
 */
using System;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class NotAvailableView : global::TraceApp.Abstract.ContentPageBase {
        
        public NotAvailableView() {
            this.InitializeComponent();
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
        }
        
        private void Button_Clicked(object sender, EventArgs e) {
            // PopAsync is not awaited, so the handler returns before the pop finishes.
            this.Navigation.PopAsync();
        }
    }
}
