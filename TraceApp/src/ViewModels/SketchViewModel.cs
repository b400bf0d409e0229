/*
 * Backs the sketch page, whose only work on arrival is to look up one navigation parameter and
 * discard it.
 */
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Extensions;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;

namespace TraceApp.ViewModels
{
    public class SketchViewModel : ViewModelWithHeader
    {
        public SketchViewModel(IUiService uiService,
            INavigationService navigationService,
            ILoggerService loggerService,
            IWeldingService weldingService,
            IProductService productService,
            ICommonService commonService,
            ISettingService settingService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
        }

        public async override Task OnNavigatedTo(NavigationParameters parameters)
        {
            // Tries to read the "AbdSktech" entry as that DTO type and drops the result.
            // base.OnNavigatedTo is not called here.
            parameters.TryGetValueAs<string, object, BRIRETO.TT.ABD.Common.DTO.Data.Data>("AbdSktech", out _);

        }
    }
}
