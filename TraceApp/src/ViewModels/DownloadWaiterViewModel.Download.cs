using System.Threading.Tasks;
using TraceApp.Model;

namespace TraceApp.ViewModels
{
    public partial class DownloadWaiterViewModel
    {
        private bool _isLogged;

        /// <summary>
        /// True once the user is signed in and the session's data is being prepared.
        /// </summary>
        public bool IsLogged
        {
            get => _isLogged;
            set
            {
                if (_isLogged == value) return;
                _isLogged = value;
                OnPropertyChanged(nameof(IsLogged));
            }
        }

        /// <summary>
        /// First session: each product catalogue is emptied and fetched whole, page by page, one
        /// progress segment each (half of the bar), then the licence's reference data (the other
        /// half).
        /// </summary>
        private async Task DownloadBulkDataAsync()
        {
            ProgressBar.IsVisible = true;
            _DownloadSegmentCount = 6;
            await GetDataWithProgressAsync("GFProduct", ProductService.GetProductCountAsync, ProductService.GetAndSaveProductAsync,
                ProductService.GetTotalProductAsync, ProductService.DeleteAllProductAsync).ConfigureAwait(false);
            await GetDataWithProgressAsync("GFProductRef", ProductService.GetProductRefCountAsync, ProductService.GetAndSaveProductRefAsync,
                ProductService.GetTotalProductRefAsync, ProductService.DeleteAllProductRefAsync).ConfigureAwait(false);
            await GetDataWithProgressAsync("OtherProduct", ProductService.GetOtherProductCountAsync, ProductService.GetAndSaveOtherProductAsync,
                ProductService.GetTotalOtherProductAsync, ProductService.DeleteAllOtherProductRefAsync).ConfigureAwait(false);
            await DownloadLicenceDataAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Later sessions: only the catalogue rows changed since the newest local one of each
        /// catalogue (half of the bar), then the licence's reference data (the other half).
        /// </summary>
        private async Task DownloadIncrementalDataAsync()
        {
            ProgressBar.IsVisible = true;
            var productSince = await ProductService.GetTheLastModifiedGFProductDateAsync().ConfigureAwait(false);
            var productRefSince = await ProductService.GetTheLastModifiedGFProductRefDateAsync().ConfigureAwait(false);
            var otherProductSince = await ProductService.GetTheLastModifiedOtherProductDateAsync().ConfigureAwait(false);
            await ExecuteIncrementalSync(
                () => ProductService.GetAndSaveProductAsync(0, null, productSince),
                () => ProductService.GetAndSaveProductRefAsync(0, null, productRefSince),
                () => ProductService.GetAndSaveOtherProductAsync(0, null, otherProductSince)).ConfigureAwait(false);
            await DownloadLicenceDataAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// What the selected licence works with, fetched whole each session: construction sites
        /// and jobs, quality check lists, torque references (inserted, never replaced, so the old
        /// ones go first) and the find parameters.
        /// </summary>
        private Task DownloadLicenceDataAsync()
        {
            return ExecuteIncrementalSync(
                () => _constructionSiteService.GetAndSaveConstructionSiteAsync(0, null, null),
                () => _qualityCheckService.GetAndSaveAllQcAsync(null),
                async () =>
                {
                    await _torqueService.DeleteAllTorqueReferenceAsync().ConfigureAwait(false);
                    await _torqueService.GetAndSaveTorqueReferenceAsync(0, null, null).ConfigureAwait(false);
                },
                () => _findParametersService.GetFindParameters());
        }
    }
}
