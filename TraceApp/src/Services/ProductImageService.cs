/*
 * Finds a product image for a scan as a stream or an ImageSource. It prefers a picture file stored
 * for the scan and falls back to an embedded assembly resource for internal manufacturers.
 * GetProductImageSource wraps GetProductImageStream, and both give null when neither source
 * exists.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using Xamarin.Forms;

namespace TraceApp.Services
{
    public class ProductImageService : IProductImageService
    {
        private readonly IPicturesService _pictureService;
        private readonly IUiService _uiService;

        public ProductImageService(IPicturesService pictureService, IUiService uiService)
        {
            _pictureService = pictureService ?? throw new ArgumentNullException(nameof(pictureService));
            _uiService = uiService ?? throw new ArgumentNullException(nameof(uiService));
        }

        /// <summary>
        /// The factory lambda hands back the same already-open stream each time it is invoked.
        /// </summary>
        public async Task<ImageSource> GetProductImageSource(ManufacturerType manufacturerType, string scanId, string imageName)
        {
            var streamImage = await GetProductImageStream(manufacturerType, scanId, imageName).ConfigureAwait(false);

            return streamImage == null
                ? null
                : ImageSource.FromStream(() => streamImage);
        }

        public async Task<Stream> GetProductImageStream(ManufacturerType manufacturerType, string scanId, string imageName)
        {
            var pictureFile = await _pictureService.GetProductPictureFile(scanId).ConfigureAwait(false);

            if (pictureFile != null)
            {
                // Each time a stored file is found, FFImageLoading's memory and disk caches are
                // cleared for every image, not just this one.
                FFImageLoading.ImageService.Instance.InvalidateMemoryCache();
                await FFImageLoading.ImageService.Instance.InvalidateDiskCacheAsync();

                return await pictureFile.OpenAsync(PCLStorage.FileAccess.Read).ConfigureAwait(false);
            }
            else if (manufacturerType == ManufacturerType.Internal && !string.IsNullOrWhiteSpace(imageName))
            {
                // FindResourceAsync returns an empty string when nothing matches, which the next
                // check catches.
                var resource = await _uiService.FindResourceAsync("TraceApp.Assets.Product", imageName).ConfigureAwait(false);

                if (!string.IsNullOrWhiteSpace(resource))
                {
                    // The executing assembly is the one holding this code, so the resource name
                    // must belong to it.
                    return Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
                }
            }

            return null;
        }
    }
}
