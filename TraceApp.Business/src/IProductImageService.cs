using System.IO;
using System.Threading.Tasks;
using TraceApp.Model;
using Xamarin.Forms;

namespace TraceApp.Business
{
    /// <summary>
    /// Reads product images by manufacturer, scan and image name.
    /// </summary>
    public interface IProductImageService
    {
        Task<Stream> GetProductImageStream(ManufacturerType manufacturerType, string scanId, string imageName);

        /// <summary>
        /// Returns an ImageSource for the product image if it exists.
        /// </summary>
        /// <param name="manufacturerType">Manufacturer Type</param>
        /// <param name="scanId">Scan Id</param>
        /// <returns>ImageSource if the image is available</returns>
        Task<ImageSource> GetProductImageSource(ManufacturerType manufacturerType, string scanId, string imageName);
    }
}
