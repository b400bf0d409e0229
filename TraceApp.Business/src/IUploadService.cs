using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Collections.Generic;
using System;

namespace TraceApp.Business
{
    /// <summary>
    /// Upload service interface
    /// </summary>
    public interface IUploadService
    {
        /// <summary>
        /// Get containers
        /// </summary>
        /// <returns></returns>
        Task<CloudBlobContainer> GetContainerUrlToken();

        /// <summary>
        /// Upload
        /// </summary>
        /// <param name="picture"></param>
        /// <returns></returns>
        Task UploadPicture(Picture picture, CloudBlobContainer container);

        /// <summary>
        /// Upload
        /// </summary>
        /// <param name="picture"></param>
        /// <returns></returns>
        Task<Uri> UploadToolPicture(ToolPicture picture, CloudBlobContainer container);

        /// <summary>
        /// Download
        /// </summary>
        Task DownloadToolPicture(string filename, CloudBlobContainer container);

        /// <summary>
        /// Download
        /// </summary>
        Task DownloadQualityCheckStepsPictures();

        /// <summary>
        /// Download
        /// </summary>
        Task DownloadProductPictures(string ScanId, CloudBlobContainer container);

        /// <summary>
        /// Upload notification picture
        /// </summary>
        /// <param name="notification"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        Task UploadNotificationPicture(Notification notification, CloudBlobContainer container);

        /// <param name="container"></param>
        /// <returns></returns>
        Task<List<string>> UploadProductsPicture(CloudBlobContainer container);

        /// <summary>
        /// Deletes all locally stored pictures.
        /// </summary>
        Task DeleteAllPictures();
        /// <summary>
        /// Deletes all locally stored quality check pictures.
        /// </summary>
        Task DeleteAllQAPictures();
    }
}
