using System.Threading.Tasks;
using PCLStorage;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// Takes photos with the camera and keeps the picture files.
    /// </summary>
    public interface IPictureService
    {
        Task<bool> TakePicture(string directory, string filename, int compressionQuality, int maxWidthHeight);

        Task<bool> DeleteFile(IFile photo);
    }
}
