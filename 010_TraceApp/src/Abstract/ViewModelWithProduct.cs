using System;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;

namespace TraceApp.Abstract
{
    /// <summary>
    /// View model of a page about the current asset, with its product header.
    /// </summary>
    public abstract class ViewModelWithProduct : ViewModelWithFooter
    {
        public ViewModelWithProduct(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
                                    IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService,
                                    IScanService scanService, IDecoderFactory decoderFactory, IPicturesService picturesService, IProductImageService productImageService) :
                                    base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
        }
    }
}
