/*
 * Code-behind for a page bound to LinkProductViewModel. A bindable command passes the tapped list
 * entry's wrapped LinkedProductItem to the view model, and a tap handler makes the tapped cell
 * recompute its size.
 */
using System;
using System.Windows.Input;
using TraceApp.Abstract;
using TraceApp.Model;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(LinkProductViewModel), typeof(LinkProductView), TraceApp.Model.SQLTableModel.FlowKey.LinkProduct)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkProductView : TypedContentPageBase<LinkProductViewModel>
    {
        private ICommand _onItemClicked;

        public ICommand OnItemClicked
        {
            get
            {
                return _onItemClicked;
            }
            set
            {
                // Returning early on an equal value means PropertyChanged is raised only when the
                // command actually changes.
                if (Equals(_onItemClicked, value))
                {
                    return;
                }

                _onItemClicked = value;
                OnPropertyChanged();
            }
        }

        public LinkProductView()
        {
            // The command is assigned before InitializeComponent, so it exists when the XAML is
            // loaded.
            OnItemClicked = new Command(ListView_ItemSelected);
            InitializeComponent();
        }

        private void ListView_ItemSelected(object e)
        {
            // A parameter that isn't a ValidateModel<LinkedProductItem> yields null, so
            // ItemSelected receives null. Nothing is called when Model is null.
            var t = e as ValidateModel<LinkedProductItem>;
            Model?.ItemSelected(t?.Model);
        }

        private void Handle_Tapped(object sender, EventArgs e)
        {
            (sender as ViewCell).ForceUpdateSize();
        }
    }
}
