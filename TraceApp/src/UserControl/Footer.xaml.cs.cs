/*
 * Defines a reusable Xamarin.Forms content view whose markup is compiled at build time, and whose
 * constructor does nothing beyond building that markup.
 */
namespace TraceApp.UserControl
{
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Footer : ContentView
    {
        #region Constructor

        // --------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="Footer"/> class.
        /// </summary>
        public Footer()
        {
            // Builds the view's child elements from its XAML, so any later code that uses named
            // elements must run after this call.
            InitializeComponent();
        }

        // --------------------------------------------------------------------------------------------------------------------

        #endregion
    }
}
