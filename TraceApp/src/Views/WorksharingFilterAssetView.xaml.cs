/*
 * Code-behind for a Xamarin.Forms page bound to WorksharingFilterAssetViewModel; it cleans up the
 * LastAssetNo entry when that entry loses focus.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.ViewModels;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorksharingFilterAssetView : Abstract.TypedContentPageBase<WorksharingFilterAssetViewModel>
    {
        public WorksharingFilterAssetView()
        {
            InitializeComponent();
        }

        private void LastAssetNo_Unfocused(object sender, FocusEventArgs e)
        {
            // Text that parses as an Int32 is rewritten in canonical form, so " 007" becomes "7";
            // anything else, including empty text, is cleared.
            if( Int32.TryParse( LastAssetNo.Text, out Int32 result ) == true )
            {
                LastAssetNo.Text = result.ToString();
            }
            else
            {
                LastAssetNo.Text = "";

                // The guard skips the model update when no view model is attached.
                if(this.Model != null)
                {
                    this.Model.LastAssetNo = null;
                }
            }
        }
    }
}
