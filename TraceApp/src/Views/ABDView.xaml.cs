/*
 * Mirrors its binding context into a typed Model property and, when a swipe ends, records on the
 * bound ABDItem whether its swipe view stayed open.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.Abstract;
using TraceApp.ViewModels;
using TraceApp.Model;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABDView : ContentPageBase
    {
        ABDViewModel _model;

        public ABDViewModel Model
        {
            get => _model;
            set
            {
                // Equal values return early so no PropertyChanged fires.
                if (object.Equals(_model, value))
                    return;

                _model = value;
                OnPropertyChanged();
            }
        }

        protected override void OnBindingContextChanged()
        {
            // Model becomes null when the context is not an ABDViewModel.
            Model = BindingContext as ABDViewModel;
            base.OnBindingContextChanged();
        }

        public ABDView()
        {
            InitializeComponent();
        }

        private void SwipeView_OnSwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            // Senders bound to anything else are ignored.
            var item = (sender as Element).BindingContext as ABDItem;

            if (item != null)
            {
                item.SwipeViewIsOpened = e.IsOpen;
            }

        }
    }
}
