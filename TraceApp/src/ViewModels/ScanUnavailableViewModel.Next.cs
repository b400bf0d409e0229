using System.Threading.Tasks;
using TraceApp.Model;
using TraceApp.Resx;
using GFProduct = TraceApp.Model.GFProduct;
using OtherProduct = TraceApp.Model.OtherProduct;

namespace TraceApp.ViewModels
{
    public partial class ScanUnavailableViewModel
    {
        /// <summary>
        /// The product page needs an article reference or an EAN. The catalogue the product is
        /// found in sets the virtual QR mode: GF product, GF reference, other product, or unknown.
        /// </summary>
        private async Task<bool> CanNextExecute()
        {
            if (string.IsNullOrWhiteSpace(ArtRef) && string.IsNullOrWhiteSpace(EAN))
            {
                await UiService.OkAlert(AppResources.caution, AppResources.tv_missingEANorArtRef);
                return false;
            }

            IsLoading = true;
            var lang = UiService.GetProperty<Lang>("CurrentLang");
            if (await ProductService.GetProductByArticleRefOrEANAsync<GFProduct>(ArtRef, EAN, lang) != null)
            {
                _virtualQrMode = VQRMode.GF;
            }
            else if (await ProductService.GetProductByArticleRefOrEANAsync<ProductRef>(ArtRef, EAN, lang) != null)
            {
                _virtualQrMode = VQRMode.RefGF;
            }
            else if (await ProductService.GetProductByArticleRefOrEANAsync<OtherProduct>(ArtRef, EAN, lang) != null)
            {
                _virtualQrMode = VQRMode.Other;
            }
            else
            {
                _virtualQrMode = VQRMode.UnKnown;
            }

            return true;
        }
    }
}
