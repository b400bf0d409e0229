/*
 * Abstract base for view models whose pages list product items. It exposes one bindable command
 * that a tapped item binds to, and hands that item to the subclass through OnProductClicked. The
 * command parameter is cast with as, so anything that is not an IProductItem reaches the subclass
 * as null.
 */
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    public abstract class ProductItemViewModel : ViewModelWithFooter
    {
        private ICommand _productClickCommand;

        public ICommand ProductClickCommand { get { return _productClickCommand; } set { if (Equals(_productClickCommand, value)) return; _productClickCommand = value; OnPropertyChanged(nameof(ProductClickCommand)); } }

        protected ProductItemViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            // Created once per instance. Views bind to it and pass the tapped item as the command
            // parameter.
            ProductClickCommand = new Command(ProductClicked);
        }

        private void ProductClicked(object obj)
        {
            var im = obj as IProductItem;
            OnProductClicked(im);
        }

        protected abstract void OnProductClicked(IProductItem obj);
    }
}
