using System;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;

namespace TraceApp.Abstract
{
    /// <summary>
    /// View model of a page with the app header: user, installer, customer and last sync.
    /// </summary>
    public abstract class ViewModelWithHeader : ViewModelBase
    {
        private readonly ISettingService _settingService;

        protected ISettingService SettingService => _settingService;

        public ViewModelWithHeader(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
                                   IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService) :
                                   base(uiService, navigationService, loggerService, weldingService, productService, commonService)
        {
            _settingService = settingService ?? throw new ArgumentNullException(nameof(settingService));
        }
    }
}
