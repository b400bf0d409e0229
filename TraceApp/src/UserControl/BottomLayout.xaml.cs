/*
 * Grid whose layout comes from paired XAML. It exposes an observable list of ImageTextButton items
 * and a one-way bindable ButtonGrid.
 */
using LanriVex;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomLayout : Grid
    {
        /// <summary>
        /// Defaults to null and has no change callback, so setting it only stores the value and
        /// notifies.
        /// </summary>
        public static readonly BindableProperty ButtonGridProperty = BindableProperty.Create(nameof(ButtonGrid), typeof(ButtonGrid), typeof(BottomLayout), null, BindingMode.OneWay);

        /// <summary>
        /// Backed by an ordinary field, not a bindable property, so it cannot be a binding target.
        /// Replacing the whole collection raises PropertyChanged, while item changes notify through
        /// the collection itself.
        /// </summary>
        private ObservableRangeCollection<ImageTextButton> imageTextButtons = new ObservableRangeCollection<ImageTextButton>();
        public ObservableRangeCollection<ImageTextButton> ImageTextButtons
        {
            get => imageTextButtons;
            set
            {
                if (Equals(ImageTextButtons, value))
                    return;

                imageTextButtons = value;
                OnPropertyChanged(nameof(ImageTextButtons));
            }
        }
        public ButtonGrid ButtonGrid
        {
            get { return (ButtonGrid)GetValue(ButtonGridProperty); }
            set
            {
                if (Equals(ButtonGrid, value))
                    return;
                SetValue(ButtonGridProperty, value);
                OnPropertyChanged(nameof(ButtonGrid));
            }
        }

        public BottomLayout()
        {
            InitializeComponent();
        }
    }
}
