/*
 * Builds the help page in code rather than XAML. The constructor calls InitializeComponent, which
 * sets the title and adds one row per help topic to a vertical stack in a fixed order. The stack
 * is then wrapped in a scroll view so the long list can scroll.
 */
using TraceApp.Abstract;
using TraceApp.Extensions;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.UserControl;
using TraceApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpView : TypedContentPageBase<HelpViewModel>
    {
        private HelpView HelpViewPage;

        public HelpView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            HelpViewPage = this;
            if (StyleId == null)
            {
                StyleId = "HelpViewPage";
            }

            Title = AppResources.help;

            var rows = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = (Color)Application.Current.Resources["background_color"]
            };

            AddHelpRow(rows, "TraceApp.Assets.icon_work.png", AppResources.help_home_title, AppResources.help_home_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_product_list.png", AppResources.help_product_list_title, AppResources.help_product_list_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_scan_qr.png", AppResources.help_scan_qr_title, AppResources.help_scan_qr_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_settings.png", AppResources.help_setting_title, AppResources.help_setting_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_exit.png", AppResources.help_logout_title, AppResources.help_logout_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_installation_data.png", AppResources.help_job_data_title, AppResources.help_job_data_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_fitting.png", AppResources.help_geo_low_position_title, AppResources.help_geo_low_position_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_gnss_bt.png", AppResources.help_geo_high_position_title, AppResources.help_geo_high_position_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_switchmap.png", AppResources.help_geo_map_title, AppResources.help_geo_map_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_welding.png", AppResources.help_welding_manual_title, AppResources.help_welding_manual_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_pda_wm.png", AppResources.help_welding_bt_title, AppResources.help_welding_bt_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_pictures.png", AppResources.help_pictures_title, AppResources.help_pictures_description);
            AddHelpRow(rows, "TraceApp.Assets.notification.png", AppResources.help_comment_title, AppResources.help_comment_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_comment.png", AppResources.help_qalist_title, AppResources.help_qalist_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_synchro.png", AppResources.help_server_updates_title, AppResources.help_server_updates_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_ndt.png", AppResources.help_ndt_title, AppResources.help_ndt_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_info.png", AppResources.help_green_product_data_title, AppResources.help_green_product_data_description);
            AddHelpRow(rows, "TraceApp.Assets.action_no_qr.png", AppResources.help_no_qr_title, AppResources.help_no_qr_description);
            AddHelpRow(rows, "TraceApp.Assets.pastille_ok.png", AppResources.help_green_circle_title, AppResources.help_green_circle_description);
            AddHelpRow(rows, "TraceApp.Assets.pastille_2.png", AppResources.help_green_circle_number_title, AppResources.help_green_circle_number_description);
            AddHelpRow(rows, "TraceApp.Assets.sign_work_in_progress.png", AppResources.help_work_in_progress_title, AppResources.help_work_in_progress_description);
            AddHelpRow(rows, "TraceApp.Assets.sign_server_reachable.png", AppResources.help_server_sync_done_title, AppResources.help_server_sync_done_description);
            AddHelpRow(rows, "TraceApp.Assets.scan_list_sync_state.png", AppResources.help_server_sync_prod_list_title, AppResources.help_server_sync_prod_list_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_refresh.png", AppResources.help_refresh_title, AppResources.help_refresh_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_reset.png", AppResources.help_reset_title, AppResources.help_reset_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_manual_entry.png", AppResources.help_edit_title, AppResources.help_edit_description);
            AddHelpRow(rows, "TraceApp.Assets.icon_scan_barcode.png", AppResources.help_barcode_title, AppResources.help_barcode_description);

            Content = new ScrollView { Content = rows };
        }

        private static void AddHelpRow(StackLayout parent, string iconResource, string title, string description)
        {
            // The icon comes from an embedded resource name, resolved by calling the markup
            // extension directly with no service provider.
            var icon = new Image
            {
                HeightRequest = 50d,
                WidthRequest = 50d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = iconResource }).ProvideValue(null)
            };

            var texts = new StackLayout { Orientation = StackOrientation.Vertical };
            texts.Children.Add(new HtmlLabel { FontAttributes = FontAttributes.Bold, Text = title });
            texts.Children.Add(new HtmlLabel { Text = description });

            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            row.Children.Add(icon);
            row.Children.Add(texts);

            // Rows show in the order they are added, so the order of calls in InitializeComponent
            // sets the order on screen.
            parent.Children.Add(row);
        }
    }
}
