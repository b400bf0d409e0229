/*
 * Builds two view models from the first stored SelectedLoginData row, which is read from SQLite
 * together with its child records. The header model takes the installer and licence names, and the
 * permission model copies the licence's feature flags. Every call reads the database again, and
 * the two methods share no state. If no login row exists, each method returns a model left at its
 * default values.
 */
using System;
using System.Threading.Tasks;
using TraceApp.Business.Abstract;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public class SettingService : RepositoryBase, ISettingService
    {
        protected readonly IRestHttpRequest _restHttpRequest;
        protected readonly IAccountStoreService _accountStoreService;

        public SettingService(
            ILoginService loginService, 
            ILoggerService loggerService,
            INetworkService networkService, 
            ISQLiteService sqliteService, 
            IRestHttpRequest restHttpRequest,
            IAccountStoreService accountStoreService) : base(loginService, loggerService, networkService, sqliteService)
        {
            // The first four dependencies go to RepositoryBase. Only the two held by this class
            // are null-checked here, so a null throws while the service is being constructed.
            _restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
        }

        public async Task<HeaderDataModel> GetHeaderInformationAsync()
        {
            // The model is created before the read, so a caller gets an object with unset names,
            // not null, when no login data is stored.
            HeaderDataModel headerDataModel = new HeaderDataModel();
            SelectedLoginData loginData = await SQLiteService.GetFirstWithChildrenAsync<SelectedLoginData>().ConfigureAwait(false);

            if (loginData != null)
            {
                // A missing Installer or Licence gives an empty string, not null, so the header
                // can show blank text for either name on its own.
                headerDataModel.InstallerName = (loginData.Installer != null) ? loginData.Installer.name : "";
                headerDataModel.CustomerName = (loginData.Licence != null) ? loginData.Licence.name : "";
            }

            return headerDataModel;
        }

        public async Task<PermissionDataModel> GetPermissionsAsync()
        {
            // Each flag is set only when a login row exists; otherwise the model keeps its default
            // flag values.
            PermissionDataModel dataModel = new PermissionDataModel();
            SelectedLoginData loginData = await SQLiteService.GetFirstWithChildrenAsync<SelectedLoginData>().ConfigureAwait(false);

            if (loginData != null)
            {
                var licence = loginData.Licence;
                // The licence's enable_* fields map one to one onto the permission flags; for
                // example, enable_torque becomes Torque.
                dataModel.MscanNoGf = licence.enable_auto_welding_with_non_gf_product;
                dataModel.GeoPosition = licence.enable_gnss_rtk_geo_position;
                dataModel.QualityCheck = licence.enable_quality_check;
                dataModel.OtherProducts = licence.enable_other_products;
                dataModel.ABD = licence.enable_abd;
                dataModel.Torque = licence.enable_torque;
            }

            return dataModel;
        }
    }
}
