/*
 * Page that mirrors its binding context into a typed Model property, refreshing it on each
 * binding-context change and notifying bindings only when the reference actually differs.
 */
using System;
using TraceApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABDSearchView : Abstract.ContentPageBase
    {
        #region Private members

        private ABDSearchViewModel adv;
        #endregion

        #region Public members

        public ABDSearchViewModel Model
        {
            get { return adv; }
            set
            {
                // Same instance or both null skips the notification.
                if (object.Equals(adv, value))
                    return;
                adv = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Public methods
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The `as` cast yields null for any other context type, clearing Model rather than
            // throwing.
            Model = this.BindingContext as ABDSearchViewModel;
        }
        public ABDSearchView ()
		{
			InitializeComponent ();
		}
		#endregion

	}
}
