using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressBarView : ContentView
    {
        /// <summary>
        /// Identifier utilisé par le systéme pour la propriété Title
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(ProgressBarView), null,
                BindingMode.OneWay, null, OnTitlePropertyChanged);

        /// <summary>
        /// Identifier utilisé par le systéme pour la propriété Progress
        /// </summary>
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBarView), 0.0,
                BindingMode.OneWay, null, OnProgressPropertyChanged);

        /// <summary>
        /// Titre
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set
            {
                // The early return skips a redundant SetValue and a second PropertyChanged
                // notification; SetValue itself raises the notification when the value really
                // changes.
                if (this.Title == value) return;
                SetValue(TitleProperty, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Progression (de 0 à 1)
        /// </summary>
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set
            {
                if (this.Progress == value) return;
                SetValue(ProgressProperty, value);
                OnPropertyChanged(nameof(Progress));
            }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public ProgressBarView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Méthode appelée lors d'un changement de la propriété Title
        /// </summary>
        /// <param name="bindable">Objet lié</param>
        /// <param name="oldValue">Ancienne valeur</param>
        /// <param name="newValue">Nouvelle valeur</param>
        private static void OnTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast assumes the property is only ever set on a ProgressBarView, which is the
            // declaring type passed to Create.
            var ProgressBarView = (ProgressBarView)bindable;
            // The setter returns early because GetValue already holds newValue, so this assignment
            // does not re-enter the callback or loop.
            ProgressBarView.Title = (string)newValue;
        }

        /// <summary>
        /// Méthode appelée lors d'un changement de la propriété Progress
        /// </summary>
        /// <param name="bindable">Objet lié</param>
        /// <param name="oldValue">Ancienne valeur</param>
        /// <param name="newValue">Nouvelle valeur</param>
        private static void OnProgressPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ProgressBarView = (ProgressBarView)bindable;
            var progress = (double)newValue;
            // The bar and the percentage text are only written here, so before Progress first
            // changes from its default 0.0 the label stays empty.
            ProgressBarView.UcProgressbar.Progress = progress;
            // Truncates toward zero rather than rounding: 0.999 shows "99%", 0.5 shows "50%".
            // Values outside 0 to 1 are not clamped, so 1.5 shows "150%".
            ProgressBarView.Percentlabel.Text = $"{((int)(progress * 100))}%";
        }
    }
}
