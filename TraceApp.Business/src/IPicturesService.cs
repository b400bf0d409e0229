using PCLStorage;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    /// <summary>
    /// Picture rows in the database plus picture files in the "Pictures" folder, matching
    /// RepositoryBase.
    /// </summary>
    public interface IPicturesService
    {
        /// <summary>
        /// Gets the count by scan identifier.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        /// <returns></returns>
        Task<int> GetCountPicturesByScanId(string scanId);

        /// <summary>
        /// Gets the picture step.
        /// </summary>
        /// <param name="Stepid">The stepid.</param>
        /// <param name="ScanId">The scan identifier.</param>
        /// <returns></returns>
        Task<Picture> GetPictureStep(int Stepid, string ScanId);

        /// <summary>
        /// Adds the or update picture asynchronous.
        /// </summary>
        /// <param name="pic">The picture.</param>
        /// <returns></returns>
        Task AddOrUpdatePictureAsync(Picture pic);

        /// <summary>
        /// Deletes the picture asynchronous.
        /// </summary>
        /// <param name="pic">The picture.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns></returns>
        Task DeletePictureAsync(Picture pic, int? userId, string deviceId);

        /// <summary>
        /// Gets the not sent pictures asynchronous.
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<Picture>> GetNotSentPictures();

        /// <summary>
        /// Gets the count not sent pictures asynchronous.
        /// </summary>
        /// <returns></returns>
        Task<int> GetCountNotSentPictures();

        /// <summary>
        /// Gets the all pictures asynchronous.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="limit">The limit.</param>
        /// <returns></returns>
        Task<IEnumerable<Picture>> GetAllPictures(int offset, int limit);

        /// <summary>
        /// Gets the picture file.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        /// <param name="stepId">The step identifier.</param>
        /// <returns></returns>
        Task<IFile> GetPictureFile(string scanId, int stepId);

        /// <summary>
        /// Gets the notification picture file.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        /// <returns></returns>
        Task<IFile> GetNotificationPictureFile(string scanId);

        /// <summary>
        /// Gets the picture ref file.
        /// </summary>
        /// <param name="listId">The list identifier.</param>
        /// <param name="stepId">The step identifier.</param>
        /// <returns></returns>
        Task<IFile> GetPictureRefFile(int listId, int stepId);

        /// <summary>
        /// Gets the tool picture file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        Task<IFile> GetToolPictureFile(string filename);

        /// <summary>
        /// Gets the tool picture file.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        /// <param name="datetime">The datetime.</param>
        /// <returns></returns>
        Task<IFile> GetToolPictureFile(string scanId, System.DateTime datetime);

        /// <summary>
        /// Updates the product.
        /// </summary>
        /// <param name="scanID">The scan identifier.</param>
        /// <returns></returns>
        Task UpdateProduct(string scanID);

        /// <summary>
        /// Gets the product picture file.
        /// </summary>
        /// <param name="scanID">The scan identifier.</param>
        /// <returns></returns>
        Task<IFile> GetProductPictureFile(string scanID);

        /// <summary>
        /// Returns an empty string when there is no product picture for the scan.
        /// </summary>
        Task<string> GetProductPictureFilenameIfExist(string scanID);

        /// <summary>
        /// Gets the not sent pictures by scan identifier asynchronous.
        /// </summary>
        /// <param name="scanID">The scan identifier.</param>
        /// <returns></returns>
        Task<IEnumerable<Picture>> GetNotSentPicturesByScanId(string scanID);

        /// <summary>
        /// Gets the count not sent notification pictures asynchronous.
        /// </summary>
        /// <returns></returns>
        Task<int> GetCountNotSentNotificationPictures();

        /// <summary>
        /// Gets the not sent notification pictures asynchronous.
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<Notification>> GetNotSentNotificationPictures();

        /// <summary>
        /// Gets the picture reference file.
        /// </summary>
        /// <param name="photoName">The photo name.</param>
        /// <returns></returns>
        Task<PCLStorage.IFile> GetPictureRefFile(string photoName);
    }
}
