/*
 * A popup page holding a caller-supplied list in ItemsSource and a caller-supplied ItemClicked
 * command. InternalItemClicked, created in the constructor, passes its parameter to ItemClicked
 * and then closes the topmost popup.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupListSelection : PopupPage
    {
        public PopupListSelection()
        {
            // Assigned before InitializeComponent so the command already exists when the page's
            // markup is loaded.
            InternalItemClicked = new Command(OnInternalItemClicked);

            InitializeComponent();
        }

        private void OnInternalItemClicked(object obj)
        {
            // When no ItemClicked command is set, the popup just closes. CanExecute is not
            // consulted.
            ItemClicked?.Execute(obj);

            // Pops whichever popup is topmost on the shared popup stack.
            Application.Current.NavigationProxy.PopPopupAsync();
        }

        public static readonly BindableProperty ItemsSourceProperty = 
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), 
            typeof(PopupListSelection), default(IList), BindingMode.OneWay);

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set
            {
                // The object.Equals check makes setting the same list reference again a no-op.
                if (Equals(ItemsSource, value))
                {
                    return;
                }
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        public static readonly BindableProperty ItemClickedProperty = 
            BindableProperty.Create(nameof(ItemClicked), typeof(ICommand), 
            typeof(PopupListSelection), default(ICommand), BindingMode.OneWay);

        public ICommand ItemClicked
        {
            get => (ICommand)GetValue(ItemClickedProperty);
            set
            {
                if (Equals(ItemClicked, value))
                {
                    return;
                }
                SetValue(ItemClickedProperty, value);
                OnPropertyChanged(nameof(ItemClicked));
            }
        }

        private ICommand internalItemClicked;

        /// <summary>
        /// A plain CLR property rather than a BindableProperty, so bindings can read it but cannot
        /// target it.
        /// </summary>
        public ICommand InternalItemClicked
        {
            get => internalItemClicked;
            set
            {
                if (Equals(internalItemClicked, value))
                {
                    return;
                }
                internalItemClicked = value;
                OnPropertyChanged(nameof(InternalItemClicked));
            }
        }
    }
}
