/*
 * Constructor for the search-result page: it loads the page's XAML, clears a stored start-page
 * flag, binds the page to itself and wires a toolbar command. It then resolves a presenter and
 * runs a fixed series of setup steps, reporting any failure instead of throwing.
 */
using System;
using Dranelia_XamarinWidgets.Presenters.Abstract;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Crashes;
using TraceApp.Factories;
using TraceApp.Factory;
using TraceApp.Prompter;
using TraceApp.Presenters;
using TraceApp.Services.Model;
using TraceApp.ViewModels;
using WKFileBrowser;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.Abstract;
using TraceApp.Localization;
using TraceApp.Model;
using TraceApp.Styles;
using static System.String;

namespace TraceApp.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ABDSearchResultView : ContentPageBase
    {
        #region Constructor

        public ABDSearchResultView()
        {
            try
            {
                InitializeComponent();
                Environment.VaultInstance.Set(VaultParameter.HasOpenedItemStartPage, false);
                // Bindings resolve against this page's own properties.
                BindingContext = this;
                _screenToMapFactory =
                    new ScreenToMapFactory(new Point(0, 30));

                _rightToolbarItem.Command = new Command(ShowHideDropping);
                _abdLiteDbPresenter = DependencyService.Get<IABDLiteDbPresenter>();

                CommandInitialization();
                ViewModelInitialization();
                CursorInitialization();
                ValidationInitialization();
                ChessInitialization();
                ReferencePointInitialization();
                PositioningInitialization();
                // The layout is initialised in its Search state.
                StackLayoutInitialization(StackViewLayout.Search);
            }
            catch (Exception exception)
            {
                // The exception is swallowed, so the page is still constructed, but any setup
                // steps after the failing one are skipped.
                Crashes.TrackError(exception);
            }
        }

        #endregion
    }
}
