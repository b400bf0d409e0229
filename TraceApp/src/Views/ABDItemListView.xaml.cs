/*
 * Code-behind for a page that takes its view model from the binding context and exposes a command
 * that passes a tapped point of interest on to that model. It also notifies the model when the
 * page is detached from its parent. Model is reassigned on each binding-context change, so both
 * the command and the detach notice act on the latest view model.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using BRIRETO.TT.ABD.Common.DTO.Data;
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABDItemListView : ContentPageBase
    {
        private ABDItemListViewModel _model;
        private ICommand _clickCommand;

        public ABDItemListViewModel Model
        {
            get => _model;
            set
            {
                // Skips the change notification when the same model is assigned again.
                if (object.Equals(_model, value))
                {
                    return;
                }
                _model = value;
                OnPropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        /// Hides the base class member of the same name, so bindings resolved against this page
        /// type get this command.
        /// </summary>
        public new ICommand ClickCommand
        {
            get => _clickCommand;
            set
            {
                if (object.Equals(_clickCommand, value))
                {
                    return;
                }
                _clickCommand = value;
                OnPropertyChanged(nameof(ClickCommand));
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A binding context of any other type sets Model to null.
            Model = BindingContext as ABDItemListViewModel;
        }
        public ABDItemListView()
        {
            InitializeComponent();
            ClickCommand = new Command(OnItemClicked);
        }

        private void OnItemClicked(object context)
        {
            // A null parameter returns early; a non-null parameter of another type makes this cast
            // throw.
            var poi = (PointOfInterest)context;
            if (poi==null)
            {
                return;
            }
            Model.OnItemClicked(poi);
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the page has been removed from its container, so the model is
            // notified through PageDisposed.
            if (Parent == null)
                Model?.PageDisposed();
        }
    }
}
