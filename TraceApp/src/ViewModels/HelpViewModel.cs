/*
 * Supplies the help screen with a fixed catalogue of entries. Each entry pairs a localized title
 * and description from AppResources with an image resource name. The constructor creates one empty
 * observable collection, and that same instance is kept for the object's lifetime. OnNavigatingTo
 * fills it through BuildList on a fresh navigation. BuildList refills that instance in place, so
 * anything bound to HelpListItems sees collection-change notifications rather than a property
 * change.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;

namespace TraceApp.ViewModels
{
    /// <summary>
    /// Derives from ViewModelWithFooter and passes all seven constructor services straight to it;
    /// this class stores none of them itself.
    /// </summary>
    public class HelpViewModel : ViewModelWithFooter
    {
        #region Properties

        /// <summary>
        /// Backing field, assigned only by the constructor through the private setter, so BuildList
        /// and any bound view always work on the same collection instance.
        /// </summary>
        private ObservableCollection<HelpListItem> _helpListItems;
        public ObservableCollection<HelpListItem> HelpListItems
        {
            get => _helpListItems;
            private set
            {
                // ObservableCollection does not override Equals, so this is a reference check.
                // Assigning the same instance raises nothing, while any other collection, even one
                // holding equal items, replaces it and notifies.
                if (Equals(HelpListItems, value)) { return; }
                _helpListItems = value;
                OnPropertyChanged("HelpListItems");

            }
        }

        #endregion

        #region Constructor

        public HelpViewModel(
            IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            ISettingService settingService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            #region Properties initialization

            // Created empty here so BuildList can call Clear and Add without a null check, and
            // bindings have a collection before the first navigation fills it.
            HelpListItems = new ObservableCollection<HelpListItem>();

            #endregion
        }

        #endregion

        #region Init and dispose

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            // The base class finishes its own navigation handling before the list is built.
            await base.OnNavigatingTo(parameters);

            // Only a New navigation rebuilds the list; null parameters or any other navigation
            // mode keep the entries already present.
            if (parameters?.NavigationMode == NavigationMode.New)
            {
                BuildList();
            }
        }

        #endregion

        #region Private methods

        public void BuildList()
        {
            // Clearing first makes repeated calls idempotent; without it each New navigation would
            // append another 27 entries after the existing ones.
            HelpListItems.Clear();

            // Entries are appended in this order, which becomes the collection's order; each
            // constructor call takes the title, then the description, then the image resource
            // name.
            HelpListItems.Add(new HelpListItem(AppResources.help_home_title, AppResources.help_home_description, "TraceApp.Assets.icon_work.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_product_list_title, AppResources.help_product_list_description, "TraceApp.Assets.icon_product_list.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_scan_qr_title, AppResources.help_scan_qr_description, "TraceApp.Assets.icon_scan_qr.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_setting_title, AppResources.help_setting_description, "TraceApp.Assets.icon_settings.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_logout_title, AppResources.help_logout_description, "TraceApp.Assets.icon_exit.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_job_data_title, AppResources.help_job_data_description, "TraceApp.Assets.icon_installation_data.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_geo_low_position_title, AppResources.help_geo_low_position_description, "TraceApp.Assets.icon_fitting.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_geo_high_position_title, AppResources.help_geo_high_position_description, "TraceApp.Assets.icon_gnss_bt.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_geo_map_title, AppResources.help_geo_map_description, "TraceApp.Assets.icon_switchmap.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_welding_manual_title, AppResources.help_welding_manual_description, "TraceApp.Assets.icon_welding.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_welding_bt_title, AppResources.help_welding_bt_description, "TraceApp.Assets.icon_pda_wm.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_pictures_title, AppResources.help_pictures_description, "TraceApp.Assets.icon_pictures.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_comment_title, AppResources.help_comment_description, "TraceApp.Assets.notification.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_qalist_title, AppResources.help_qalist_description, "TraceApp.Assets.icon_comment.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_server_updates_title, AppResources.help_server_updates_description, "TraceApp.Assets.icon_synchro.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_ndt_title, AppResources.help_ndt_description, "TraceApp.Assets.icon_ndt.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_green_product_data_title, AppResources.help_green_product_data_description, "TraceApp.Assets.icon_info.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_no_qr_title, AppResources.help_no_qr_description, "TraceApp.Assets.action_no_qr.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_green_circle_title, AppResources.help_green_circle_description, "TraceApp.Assets.pastille_ok.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_green_circle_number_title, AppResources.help_green_circle_number_description, "TraceApp.Assets.pastille_2.png"));

            // The remaining seven entries follow the same pattern; adding one needs a matching
            // title and description pair in AppResources plus an image resource name.
            HelpListItems.Add(new HelpListItem(AppResources.help_work_in_progress_title, AppResources.help_work_in_progress_description, "TraceApp.Assets.sign_work_in_progress.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_server_sync_done_title, AppResources.help_server_sync_done_description, "TraceApp.Assets.sign_server_reachable.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_server_sync_prod_list_title, AppResources.help_server_sync_prod_list_description, "TraceApp.Assets.scan_list_sync_state.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_refresh_title, AppResources.help_refresh_description, "TraceApp.Assets.icon_refresh.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_reset_title, AppResources.help_reset_description, "TraceApp.Assets.icon_reset.png"));
            HelpListItems.Add(new HelpListItem(AppResources.help_edit_title, AppResources.help_edit_description, "TraceApp.Assets.icon_manual_entry.png"));
            // Last entry; after this call the collection holds exactly 27 items, whatever it held
            // before.
            HelpListItems.Add(new HelpListItem(AppResources.help_barcode_title, AppResources.help_barcode_description, "TraceApp.Assets.icon_scan_barcode.png"));
        }
        #endregion
    }
}
