/*
 * Gives this XAML-compiled page, which derives from ContentPageBase, its parameterless
 * constructor; the constructor only loads the page's markup.
 */
using BRIRETO.TT.ABD.Common.DTO.Common;
using BRIRETO.TT.ABD.Common.DTO.Data;
using TraceApp.Abstract;
using TraceApp.Constants;
using TraceApp.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InterApp;
using Xamarin.Forms.Maps;
using TraceApp.Core.Helpers;
using TraceApp.Model;
using TraceApp.Common;
using TraceApp.Business;
using BRIRETO.TT.ABD.Common.DTO.Common.Audit;
using Utility.Extensions;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABDItemListView : ContentPageBase
    {
        #region Fields/Properties
        #endregion
        #region Costructer
        public ABDItemListView()
        {
            // Builds the element tree from the compiled XAML and assigns the named fields, so any
            // code that reads those elements must run after this call.
            InitializeComponent();
        }
        #endregion
    }
}
