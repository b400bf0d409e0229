/*
 * Fills the product header for the current scan each time the page is navigated to. It looks up
 * the scan's virtual QR code, which sets the manufacturer type. It takes the article reference
 * from the scan, or else from the QR code, and loads the catalogue product in the current
 * language. From these it sets the description and the picture source. When there is no scan,
 * nothing is loaded. The two commands open the product information page and the product picture
 * page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;

namespace TraceApp.Abstract
{
    /// <summary>
    /// View model of a page about the current asset. On each navigation it fills the product
    /// header (article, description, picture) from the current scan; tapping the header opens the
    /// product information, tapping its picture the product picture.
    /// </summary>
    public abstract class ViewModelWithProduct : ViewModelWithFooter
    {
        /// <summary>
        /// These services are protected so that derived view models can use them for their own scan
        /// and picture work.
        /// </summary>
        protected readonly IScanService _scanService;
        protected readonly IDecoderFactory _decoderFactory;
        protected readonly IPicturesService _picturesModelService;
        protected readonly IProductImageService _productImageService;

        public ViewModelWithProduct(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
                                    IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService,
                                    IScanService scanService, IDecoderFactory decoderFactory, IPicturesService picturesService, IProductImageService productImageService) :
                                    base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            _scanService = scanService ?? throw new ArgumentNullException(nameof(scanService));
            _decoderFactory = decoderFactory ?? throw new ArgumentNullException(nameof(decoderFactory));
            _picturesModelService = picturesService ?? throw new ArgumentNullException(nameof(picturesService));
            _productImageService = productImageService ?? throw new ArgumentNullException(nameof(productImageService));

            ProductHeaderClickCommand = new Command(async () => await NavigationService.NavigateAsync<ProductInfoViewModel>());
            ProductPictureClickedCommand = new Command(async () => await NavigationService.NavigateAsync<ProductPictureViewModel>());
        }

        /// <summary>
        /// The property is getter-only, so the same ProductHeaderModel instance is kept and only
        /// its members are rewritten on each navigation.
        /// </summary>
        public ProductHeaderModel ProductContext { get; } = new ProductHeaderModel();

        /// <summary>
        /// Who makes the current product: the kind recorded with its virtual QR code, else the
        /// app's own catalogue (a product with its own QR label).
        /// </summary>
        public ManufacturerType ProductManufacturerType { get; private set; } = ManufacturerType.Internal;

        public ICommand ProductHeaderClickCommand { get; }

        public ICommand ProductPictureClickedCommand { get; }

        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            // Without a scan, the header keeps whatever values it held before.
            if (ScanProperty == null)
            {
                return;
            }

            try
            {
                var virtualQr = await ProductService.GetVirualQrCode(ScanProperty.Id);
                // A scan with no virtual QR code, or one with no Type, counts as Internal.
                ProductManufacturerType = virtualQr?.Type ?? ManufacturerType.Internal;

                // The scan's Art wins when it is set; with an empty Art and a QR ArticleRef of
                // "X", the reference is "X".
                var articleRef = string.IsNullOrEmpty(ScanProperty.Art) ? virtualQr?.ArticleRef : ScanProperty.Art;
                // With no reference at all, the catalogue lookup is skipped and product stays
                // null; the language is read from the UI property "CurrentLang".
                var product = string.IsNullOrEmpty(articleRef) ? null : await ProductService.GetGFProductByArticleRefAsync(articleRef, UiService.GetProperty<Lang>("CurrentLang"));

                ProductContext.Artref = articleRef;
                // The catalogue name comes first, then the QR code's description; both missing
                // gives null.
                ProductContext.Description = product?.Name ?? virtualQr?.Description;
                // The image service receives the manufacturer type and the scan id, plus the
                // catalogue image name, which is null when no product was found.
                ProductContext.Source = await _productImageService.GetProductImageSource(ProductManufacturerType, ScanProperty.Id, product?.ImageName);
            }
            catch (Exception e)
            {
                // A failure part-way through leaves the fields set before it, such as
                // ProductManufacturerType, at their new values.
                LoggerService.TraceException(e);
            }
        }
    }
}
