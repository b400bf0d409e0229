/*
 * Base for welding screens that adds a user service and an app-link service to the product view
 * model base. The constructor passes the shared services on to the base class and rejects a null
 * for either of the two new ones. GetUserName turns a user id into a display name. TryLaunchApp
 * asks the app-link service to open another application with key-value parameters and shows a
 * caution alert when that fails.
 */
using TraceApp.Model.SQLTableModel;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Business;
using System;
using System.Threading.Tasks;
using TraceApp.Resx;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace TraceApp.Abstract
{
    public class ViewModelWelding : ViewModelWithProduct
    {

        #region Attributes
        /// <summary>
        /// Service for welding user table
        /// </summary>
        protected readonly IUserService _userService;
        /// <summary>
        /// Service for connection to welding app
        /// </summary>
        protected readonly IAppLinkService _appLinkService;
        #endregion

        #region Properties
        /// <summary>
        /// IUserService property access
        /// </summary>
        protected IUserService UserService => _userService;
        #endregion

        #region View Model Constructor
        public ViewModelWelding(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService,
                                IProductService productService, ICommonService commonService, ISettingService settingService, IScanService scanService,
                                IDecoderFactory decoderFactory, IPicturesService picturesService, IProductImageService productImageService,
                                IUserService userService, IAppLinkService appLinkService) :
            base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesService, productImageService)
        {
            // Failing here surfaces a missing registration when the view model is built, rather
            // than at first use.
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _appLinkService = appLinkService ?? throw new ArgumentNullException(nameof(appLinkService));
        }
        #endregion

        /// <summary>
        /// Get User by Id
        /// </summary>
        protected async Task<string> GetUserName(int userId)
        {
            // ConfigureAwait(false) lets the rest run off the calling context, which is fine
            // because only string selection follows.
            User user = await _userService.GetUserAsync(userId).ConfigureAwait(false);
            // A missing user gives an empty string, and a user with an empty Name falls back to
            // Login, e.g. Name "" and Login "jdoe" returns "jdoe".
            return user == null ? string.Empty : (string.IsNullOrEmpty(user.Name) ? user.Login : user.Name);
        }

        protected async Task TryLaunchApp(params/* additional parameters */ KeyValuePair<string, string>[] param)
        {
            // The parameters are passed through unchanged; a false result leads to the alert
            // below.
            bool isNavigated = await _appLinkService.NavigateAsync(param);
            if (!isNavigated)
            {
                //Application is not installed on device
                await UiService.OkAlert(AppResources.caution, AppResources.welding_mscan_is_missing);
            }
        }
    }
}
