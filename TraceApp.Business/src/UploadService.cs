/*
 * Moves picture files between the device's local "Pictures" folder and an Azure blob container,
 * and pulls quality-check step images over HTTP. Each public method calls CheckConnectivity and
 * then runs a private Process method inside RetryOnUnauthorizedException. The container-based
 * calls need a CloudBlobContainer, which GetContainerUrlToken builds from an upload-token URL
 * fetched with the stored credential, so callers obtain it first and pass it in. Uploads write
 * JPEG blobs named from the scan id and set Sent flags in SQLite. Sync methods list the container,
 * compare blob and local modification times, and then either download the newer blob or re-upload
 * the local file, clearing FFImageLoading's memory and disk caches so views reload the images.
 */
using FFImageLoading;
using Microsoft.AppCenter.Analytics;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using FileAccess = PCLStorage.FileAccess;

namespace TraceApp.Business
{
    public class UploadService : Abstract.RepositoryBase, IUploadService
    {
        /// <summary>
        /// Builds the REST request that fetches the upload token in ProcessGetUploadToken.
        /// </summary>
        protected readonly IRestHttpRequest _restHttpRequest;
        /// <summary>
        /// Supplies the credential whose token value authorizes the upload-token request.
        /// </summary>
        protected readonly IAccountStoreService _accountStoreService;
        /// <summary>
        /// Locates the local scan, product, tool and notification picture files that the upload
        /// paths read.
        /// </summary>
        protected readonly IPicturesService _picturesService;
        /// <summary>
        /// Reads a local file's last-modified time, which the sync paths compare with the blob's
        /// LastModified.
        /// </summary>
        protected readonly IFileHelper _fileHelper;

        /// <summary>
        /// The login, logger, network and SQLite services go to the base class. The four kept here
        /// are checked for null at construction, so a missing one fails at once instead of on first
        /// use.
        /// </summary>
        public UploadService(ILoginService loginService, ILoggerService loggerService, IAccountStoreService accountStoreService, INetworkService networkService,
            IRestHttpRequest restHttpRequest, ISQLiteService sqliteService, IPicturesService picturesService, IFileHelper fileHelper)
            : base(loginService, loggerService, networkService, sqliteService)
        {
            _restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));
            _picturesService = picturesService ?? throw new ArgumentNullException(nameof(picturesService));
            _fileHelper = fileHelper ?? throw new ArgumentNullException(nameof(fileHelper));
        }

        #region Implementation

        /// <summary>
        /// Uploads a scan picture and its product picture, then marks the picture as sent
        /// </summary>
        /// <param name="picture">Picture.</param>
        /// <param name="container">Container.</param>
        private async Task ProcessUploadPictureAsync(Picture picture, CloudBlobContainer container)
        {
            // Both lookups run before either check. Either file may be null, and each upload is
            // skipped on its own. For ScanId "A12" and Rank 3, the blobs are "A12_picture_3.jpg"
            // and "A12_assets.jpg".
            IFile file = await _picturesService.GetPictureFile(picture.ScanId, picture.Rank);
            IFile fileProductPic = await _picturesService.GetProductPictureFile(picture.ScanId);
            if (file != null)
            {
                using (var fileStream = await file.OpenAsync(FileAccess.Read))
                {
                    var blob = container.GetBlockBlobReference($"{picture.ScanId}_picture_{picture.Rank}.jpg");
                    blob.Properties.ContentType = "image/jpeg";
                    await blob.UploadFromStreamAsync(fileStream);
                }
            }

            if (fileProductPic != null)
            {
                using (var fileStream = await fileProductPic.OpenAsync(FileAccess.Read))
                {
                    var blob = container.GetBlockBlobReference($"{picture.ScanId}_assets.jpg");
                    blob.Properties.ContentType = "image/jpeg";
                    await blob.UploadFromStreamAsync(fileStream);
                }
            }

            // The row matching this ScanId and Rank is marked sent even when neither local file
            // existed, so nothing is retried for it later.
            await SQLiteService.UpdateFieldAsync<Picture, bool>(x => x.Sent, true, x => x.ScanId == picture.ScanId && x.Rank == picture.Rank).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads a tool picture
        /// </summary>
        /// <returns>The uri of the uploaded picture, or null when there is no file.</returns>
        /// <param name="picture">Picture.</param>
        /// <param name="container">Container.</param>
        private async Task<Uri> ProcessUploadPictureAsync(ToolPicture picture, CloudBlobContainer container)
        {
            // The tool picture is found by scan id and date, and the blob keeps the local file's
            // own name instead of a name built from the scan id.
            IFile file = await _picturesService.GetToolPictureFile(picture.ScanId, picture.Date);
            if (file != null)
            {
                using (var fileStream = await file.OpenAsync(FileAccess.Read))
                {
                    var blob = container.GetBlockBlobReference(file.Name);
                    blob.Properties.ContentType = "image/jpeg";
                    await blob.UploadFromStreamAsync(fileStream);
                    // Returning from inside the using block disposes the read stream before the
                    // caller gets the blob's Uri.
                    return blob.Uri;
                }
            }

            // Null tells UploadToolPicture's caller that there was no local file to send.
            return null;
        }

        /// <summary>
        /// Uploads a notification picture and marks the notification as sent
        /// </summary>
        /// <param name="notification">Notification.</param>
        /// <param name="container">Container.</param>
        private async Task ProcessUploadNotificationPictureAsync(Notification notification, CloudBlobContainer container)
        {
            var fileNotif = await _picturesService.GetNotificationPictureFile(notification.ScanId);

            if (fileNotif != null)
            {
                // Logged before the upload, so the message appears even if the upload then fails.
                LoggerService.TraceInfo($"Picture Uploaded: {fileNotif.Name}");
                
                using (var fileStream = await fileNotif.OpenAsync(FileAccess.Read))
                {
                    var blob = container.GetBlockBlobReference($"{notification.ScanId}_notification.jpg");
                    blob.Properties.ContentType = "image/jpeg";
                    await blob.UploadFromStreamAsync(fileStream);
                }
            }

            // Sent is set whether or not a local notification picture existed.
            await SQLiteService.UpdateFieldAsync<Notification, bool>(x => x.Sent, true, x => x.ScanId == notification.ScanId).ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronizes a notification picture with the blob storage, keeping the newest version
        /// </summary>
        /// <param name="container">Container.</param>
        /// <param name="notification">Notification.</param>
        private async Task ProcessReplaceNotificationPicture(CloudBlobContainer container, Notification notification)
        {
            // The method takes one of two branches. With a local file, the newer copy wins in
            // either direction. Without one, the blob is only downloaded when it exists.
            var fileNotif = await GetNotificationPictureFile(notification.ScanId);

            if (fileNotif != null)
            {
                // Local timestamp used below to decide the direction of the sync.
                var lastDateModified =  _fileHelper.GetLastModifiedDateFile(fileNotif.Path);

                LoggerService.TraceInfo("Downloading Pics...");

                // The whole container is read page by page until the continuation token comes back
                // null. Every listed item is cast to CloudBlockBlob.
                var allBlobsList = new List<CloudBlockBlob>();
                BlobContinuationToken blobContinuationToken = null;
                do
                {
                    var results = await container.ListBlobsSegmentedAsync(blobContinuationToken);
                    if (results.Results.Count() > 0)
                    {
                        var blockBlobResult = results.Results.Cast<CloudBlockBlob>();
                        allBlobsList.AddRange(blockBlobResult);
                    }
                    blobContinuationToken = results.ContinuationToken;
                }
                while (blobContinuationToken != null); // Loop while the continuation token is not null.

                // Exact name match, so only "{ScanId}_notification.jpg" counts, e.g.
                // "A12_notification.jpg".
                var file = allBlobsList.Where(x => x.Name == $"{notification.ScanId}_notification.jpg").FirstOrDefault();
                if (file != null)
                {
                    var blob = container.GetBlobReference(file.Name);

                    // The local time is converted to UTC before the comparison. If the blob's
                    // LastModified is null, the lifted comparison is false and the local file is
                    // uploaded. Example: local 10:00 UTC, blob 10:05 UTC gives a download; local
                    // 10:05, blob 10:00 gives an upload.
                    if (lastDateModified.ToUniversalTime() < file.Properties.LastModified)
                    {
                        if (await blob.ExistsAsync())
                        {
                            // The folder is opened or created, and a file with the blob's name
                            // replaces any existing one.
                            IFolder localFolder = FileSystem.Current.LocalStorage;
                            IFolder template_folder = await localFolder.CreateFolderAsync("Pictures", CreationCollisionOption.OpenIfExists);
                            IFile newFile = await template_folder.CreateFileAsync(file.Name, CreationCollisionOption.ReplaceExisting);
                            // FetchAttributesAsync fills Properties.Length, so the buffer is sized
                            // to the exact blob length before the download fills it.
                            await blob.FetchAttributesAsync();
                            byte[] blobBytes = new byte[blob.Properties.Length];
                            await blob.DownloadToByteArrayAsync(blobBytes, 0);

                            using (System.IO.Stream stream = await newFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                            {
                                stream.Write(blobBytes, 0, blobBytes.Length);
                            }
                        }
                    }
                    else
                    {
                        // Equal or newer local copy: the local picture overwrites the blob.
                        LoggerService.TraceInfo($"Picture Uploaded: {fileNotif.Name}");

                        using (var fileStream = await fileNotif.OpenAsync(FileAccess.Read))
                        {
                            var blobN = container.GetBlockBlobReference($"{notification.ScanId}_notification.jpg");
                            blobN.Properties.ContentType = "image/jpeg";
                            await blobN.UploadFromStreamAsync(fileStream);
                        }
                    }
                }
                else
                {
                    // No blob with that name yet, so the local picture is uploaded.
                    LoggerService.TraceInfo($"Picture Uploaded: {fileNotif.Name}");

                    using (var fileStream = await fileNotif.OpenAsync(FileAccess.Read))
                    {
                        var blobN = container.GetBlockBlobReference($"{notification.ScanId}_notification.jpg");
                        blobN.Properties.ContentType = "image/jpeg";
                        await blobN.UploadFromStreamAsync(fileStream);
                    }
                }

                // Both flags are set whenever a local file existed, whether this pass uploaded,
                // downloaded or did nothing.
                await SQLiteService.UpdateFieldAsync<Notification, bool>(x => x.Sent, true, x => x.ScanId == notification.ScanId).ConfigureAwait(false);
                await SQLiteService.UpdateFieldAsync<Notification, bool>(x => x.HasPicture, true, x => x.ScanId == notification.ScanId).ConfigureAwait(false);
            }
            else
            {
                // Same paged listing as above, used here only to find a blob to download.
                var allBlobsList = new List<CloudBlockBlob>();
                BlobContinuationToken blobContinuationToken = null;
                do
                {
                    var results = await container.ListBlobsSegmentedAsync(blobContinuationToken);
                    if (results.Results.Count() > 0)
                    {
                        var blockBlobResult = results.Results.Cast<CloudBlockBlob>();
                        allBlobsList.AddRange(blockBlobResult);
                    }
                    blobContinuationToken = results.ContinuationToken;
                } while (blobContinuationToken != null); // Loop while the continuation token is not null.

                var file = allBlobsList.Where(x => x.Name == $"{notification.ScanId}_notification.jpg").FirstOrDefault();
                if (file != null)
                {
                    var blob = container.GetBlobReference(file.Name);
                    // In this branch the flags are set only after a download, so a notification
                    // with neither a local file nor a blob keeps its current flags.
                    if (await blob.ExistsAsync())
                    {
                        IFolder localFolder = FileSystem.Current.LocalStorage;
                        IFolder template_folder = await localFolder.CreateFolderAsync("Pictures", CreationCollisionOption.OpenIfExists);
                        IFile newFile = await template_folder.CreateFileAsync(file.Name, CreationCollisionOption.ReplaceExisting);
                        await blob.FetchAttributesAsync();
                        byte[] blobBytes = new byte[blob.Properties.Length];
                        await blob.DownloadToByteArrayAsync(blobBytes, 0);

                        using (System.IO.Stream stream = await newFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                        {
                            stream.Write(blobBytes, 0, blobBytes.Length);
                        }

                        await SQLiteService.UpdateFieldAsync<Notification, bool>(x => x.Sent, true, x => x.ScanId == notification.ScanId).ConfigureAwait(false);
                        await SQLiteService.UpdateFieldAsync<Notification, bool>(x => x.HasPicture, true, x => x.ScanId == notification.ScanId).ConfigureAwait(false);
                    }
                }
            }

            // Invalidate cache to force reload with the new picture
            ImageService.Instance.InvalidateMemoryCache();
            // Caches are cleared on every path through the method, even when no file changed.
            await ImageService.Instance.InvalidateDiskCacheAsync();
        }

        /// <summary>
        /// Synchronizes the local product pictures with the blob storage, keeping the newest version
        /// </summary>
        /// <returns>The scan ids whose product picture was uploaded.</returns>
        /// <param name="container">Container.</param>
        private async Task<List<string>> ProcessReplaceProductPicture(CloudBlobContainer container)
        {
            // Collects the scan ids whose local product picture was uploaded; downloads add
            // nothing to it.
            var scan_id_list = new List<string>();

            var filesNotif = await GetALLProductPictureFile();
            // Shared by both upload cases below. It uploads to "{ScanId}_assets.jpg" and then
            // records the scan id for the return value.
            Func<IFile, string, Task> upload_picture_fct = async (fileNotif, ScanId) => 
            {
                LoggerService.TraceInfo($"Picture Uploaded: {fileNotif.Name}");

                using (var fileStream = await fileNotif.OpenAsync(FileAccess.Read))
                {
                    var blobN = container.GetBlockBlobReference($"{ScanId}_assets.jpg");
                    blobN.Properties.ContentType = "image/jpeg";
                    await blobN.UploadFromStreamAsync(fileStream);
                }

                scan_id_list.Add(ScanId);
            };  


            foreach (var fileNotif in filesNotif)
            {
                if (fileNotif != null)
                {
                    // The scan id is the file name before its first underscore, e.g.
                    // "A12_assets.jpg" gives "A12". A name without an underscore gives IndexOf -1,
                    // and Substring then throws ArgumentOutOfRangeException.
                    var ScanId = fileNotif.Name.Substring(0, fileNotif.Name.IndexOf("_"));
                    var lastDateModified =  _fileHelper.GetLastModifiedDateFile(fileNotif.Path);

                    LoggerService.TraceInfo("Downloading Pics...");

	                // The container is listed afresh on every pass of the loop, once per local
	                // product picture.
	                var allBlobsList = new List<CloudBlockBlob>();
	                BlobContinuationToken blobContinuationToken = null;
	                do
	                {
                        var results = await container.ListBlobsSegmentedAsync(blobContinuationToken);
		                if (results.Results.Count() > 0)
		                {
			                var blockBlobResult = results.Results.Cast<CloudBlockBlob>();
			                allBlobsList.AddRange(blockBlobResult);
		                }
		                blobContinuationToken = results.ContinuationToken;
	                }
	            	while (blobContinuationToken != null); // Loop while the continuation token is not null.

                    // Exact match on the product blob name derived from this file's scan id.
                    var file = allBlobsList.Where(x => x.Name == $"{ScanId}_assets.jpg").FirstOrDefault();
                    if (file != null)
                    {
                        var blob = container.GetBlobReference(file.Name);
                        
                        // Same direction rule as the notification sync: a strictly newer blob is
                        // downloaded, and otherwise the local file is uploaded.
                        if (lastDateModified.ToUniversalTime() < file.Properties.LastModified)
                        {
                            if (await blob.ExistsAsync())
	                        {
                                IFolder localFolder = FileSystem.Current.LocalStorage;
		                        IFolder template_folder = await localFolder.CreateFolderAsync("Pictures", CreationCollisionOption.OpenIfExists);
		                        // The downloaded copy is stored under the blob's name in the
		                        // Pictures folder.
		                        IFile newFile = await template_folder.CreateFileAsync(file.Name, CreationCollisionOption.ReplaceExisting);
                                await blob.FetchAttributesAsync();
                                byte[] blobBytes = new byte[blob.Properties.Length];
                                await blob.DownloadToByteArrayAsync(blobBytes, 0);

		                        using (System.IO.Stream stream = await newFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
		                        {
			                        stream.Write(blobBytes, 0, blobBytes.Length);
		                        }
	                        }
                        }
                        else
                        {
                            // The blob is not newer, so the local picture replaces it and its scan
                            // id is recorded.
                            await upload_picture_fct(fileNotif, ScanId);
                        }
                    }
                    else
                    {
                        // No blob for this scan id, so the local picture is uploaded and recorded.
                        await upload_picture_fct(fileNotif, ScanId);
                    }
                }
            }

            // Invalidate cache to force reload with the new picture
            ImageService.Instance.InvalidateMemoryCache();
            await ImageService.Instance.InvalidateDiskCacheAsync();
        
            // The list holds one entry per uploaded file, in loop order.
            return scan_id_list;
        }

        /// <summary>
        /// Downloads a tool picture when the blob storage holds a newer version
        /// </summary>
        /// <param name="filename">File name.</param>
        /// <param name="container">Container.</param>
        private async Task ProcessDownloadToolPictures(string filename, CloudBlobContainer container)
        {
            LoggerService.TraceInfo($"Downloading Tool Picture {filename} ...");

            // Every blob in the container is listed before the search.
            var allBlobsList = new List<CloudBlockBlob>();
            BlobContinuationToken blobContinuationToken = null;
            do
            {
                var results = await container.ListBlobsSegmentedAsync(blobContinuationToken);
                if (results.Results.Count() > 0)
                {
                    var blockBlobResult = results.Results.Cast<CloudBlockBlob>();
                    allBlobsList.AddRange(blockBlobResult);
                }
                blobContinuationToken = results.ContinuationToken;
            } while (blobContinuationToken != null);

            // Contains is a substring match, so filename "T5" would match both "T5.jpg" and
            // "T50.jpg". The first match in list order is taken.
            var file = allBlobsList.FirstOrDefault(i => i.Name.Contains(filename));

            if (file != null)
            {
                var folder = await FileSystem.Current.LocalStorage.CreateFolderAsync("Pictures", CreationCollisionOption.OpenIfExists);
                // If a local copy exists, it is replaced only when the blob is strictly newer. If
                // none exists, the blob is always downloaded.
                if (await folder.CheckExistsAsync(file.Name) == ExistenceCheckResult.FileExists)
                {
                    var fileLocal = await folder.GetFileAsync(file.Name);
                    var lastDateModified = _fileHelper.GetLastModifiedDateFile(fileLocal.Path);
                    var blob = container.GetBlobReference(file.Name);
                    // Equal or older blob: nothing is written.
                    if (lastDateModified < file.Properties.LastModified)
                    {
                        if (await blob.ExistsAsync())
                        {
                            LoggerService.TraceInfo("File : " + file.Name + "  Last Modif : " + file.Properties.LastModified);
                            await blob.FetchAttributesAsync();
                            byte[] blobBytes = new byte[blob.Properties.Length];
                            await blob.DownloadToByteArrayAsync(blobBytes, 0);

                            // The existing file is opened in place and cut to the new length after
                            // the write, so no old trailing bytes remain.
                            using (System.IO.Stream stream = await fileLocal.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                            {
                                stream.Write(blobBytes, 0, blobBytes.Length);
                                stream.SetLength(blobBytes.Length);
                            }
                        }
                    }
                }
                else
                {
                    // New local file named after the blob, created before the blob's existence is
                    // checked.
                    var fileLocal = await folder.CreateFileAsync(file.Name, CreationCollisionOption.ReplaceExisting);
                    var blob = container.GetBlobReference(file.Name);
                    if (await blob.ExistsAsync())
                    {
                        LoggerService.TraceInfo("File : " + file.Name + "  Last Modif : " + file.Properties.LastModified);
                        await blob.FetchAttributesAsync();
                        byte[] blobBytes = new byte[blob.Properties.Length];
                        await blob.DownloadToByteArrayAsync(blobBytes, 0);
                        using (var stream = await fileLocal.OpenAsync(FileAccess.ReadAndWrite))
                        {
                            stream.Write(blobBytes, 0, blobBytes.Length);
                        }
                    }
                }
                // Invalidate cache to force reload with the new picture
                ImageService.Instance.InvalidateMemoryCache();
                // Caches are cleared only when a matching blob was found.
                await ImageService.Instance.InvalidateDiskCacheAsync();
            }
        }

        private async Task ProcessDownloadQualityCheckStepsPictures()
        {
            // Times the whole batch for the log line and the analytics event below.
            var timer = System.Diagnostics.Stopwatch.StartNew();
            var steps = await SQLiteService.GetAllAsync<QcStep>().ConfigureAwait(false);
            // One HttpClient instance is shared by every step download in this batch.
            var httpClient = new HttpClient();

            // Select the tasks to download the step image
            var downloadTasksQuery = steps.Select(step => DownloadQualityCheckStepPicture(step, httpClient));

            // Use ToList to execute the query and start the download tasks.
            List<Task> downloadTasks = downloadTasksQuery.ToList();

            // Add and remove the tasks to register the progression of the download
            while (downloadTasks.Any())
            {
                // WhenAny returns a finished task without throwing. A task that failed outside
                // DownloadImageAsync's catch is removed here and its exception is not rethrown, so
                // the loop always drains the list.
                Task finishedTask = await Task.WhenAny(downloadTasks);
                downloadTasks.Remove(finishedTask);
            }

            ImageService.Instance.InvalidateMemoryCache();
            await ImageService.Instance.InvalidateDiskCacheAsync();

            timer.Stop();
            // Convert.ToInt32 rounds half to even, so 12.6 s logs "13" and 12.5 s logs "12".
            var totalTime = Convert.ToInt32(timer.Elapsed.TotalSeconds).ToString();
            LoggerService.TraceInfo("Quality Check steps pictures download time: " + totalTime);
            // Sends the duration in whole seconds to App Center under the "ServerSync" event.
            Analytics.TrackEvent("ServerSync", new Dictionary<string, string>() { { "DownloadQualityCheckStepsPicturesDuration", totalTime } });
        }

        private async Task DownloadQualityCheckStepPicture(QcStep step, HttpClient httpClient)
        {
            // A step with no link is skipped and leaves any local file untouched.
            if (step.PhotoLink == null)
                return;

            // Each concurrent call opens or creates the same Pictures folder.
            var folder = await FileSystem.Current.LocalStorage.CreateFolderAsync("Pictures", CreationCollisionOption.OpenIfExists);
            IFile file;

            // PhotoName is the local file name; an existing file is only refreshed when it is
            // older than step.Modified.
            if (await folder.CheckExistsAsync(step.PhotoName) == ExistenceCheckResult.FileExists)
            {
                file = await folder.GetFileAsync(step.PhotoName);
                var lastDateModified = _fileHelper.GetLastModifiedDateFile(file.Path);

                // Local image is already up to date with the step
                if (lastDateModified >= step.Modified)
                    return;
            }
            else
            {
                // If the file does not exist, it is created once the download succeeds
                file = null;
            }

            // DownloadImageAsync returns null on a non-200 status or on any exception.
            // In that case the step is left as it is.
            byte[] imgBytes = await DownloadImageAsync(step.PhotoLink, httpClient);
            if (imgBytes == null)
                return;

            // Creating the file only after a successful download means a failed request leaves no
            // empty file behind.
            if (file == null)
                file = await folder.CreateFileAsync(step.PhotoName, CreationCollisionOption.ReplaceExisting);

            // The file is cut to the new length after the write, so a smaller image leaves no
            // old trailing bytes.
            using (var stream = await file.OpenAsync(FileAccess.ReadAndWrite))
            {
                stream.Write(imgBytes, 0, imgBytes.Length);
                stream.SetLength(imgBytes.Length);
            }
        }

        private async Task<byte[]> DownloadImageAsync(string imageUrl, HttpClient httpClient)
        {
            try
            {
                using (HttpResponseMessage httpResponse = await httpClient.GetAsync(imageUrl))
                {
                    // Only 200 counts as success; any other status, such as 204 or 404, gives
                    // null.
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        return await httpResponse.Content.ReadAsByteArrayAsync();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                // Network errors, bad URLs and other failures all return null instead of throwing
                // into the download batch.
                return null;
            }
        }


        /// <summary>
        /// Downloads the product pictures of a scan when the blob storage holds a newer version
        /// </summary>
        /// <param name="container">Container.</param>
        /// <param name="ScanId">Scan Id.</param>
        private async Task ProcessDownloadProductPictures(CloudBlobContainer container, string ScanId)
        {
            LoggerService.TraceInfo("Downloading Products Pics...");

            var allBlobsList = new List<CloudBlockBlob>();
            BlobContinuationToken blobContinuationToken = null;
            do
            {
                var results = await container.ListBlobsSegmentedAsync(blobContinuationToken);
                if (results.Results.Count() > 0)
                {
                    var blockBlobResult = results.Results.Cast<CloudBlockBlob>();
                    allBlobsList.AddRange(blockBlobResult);
                }
                blobContinuationToken = results.ContinuationToken;
            }
            while (blobContinuationToken != null); // Loop while the continuation token is not null.

            // StartsWith matches every blob beginning with the scan id, e.g. "A1" also matches
            // "A12_assets.jpg".
            var filesBlob = allBlobsList.Where(x => x.Name.StartsWith(ScanId));
            foreach (var file in filesBlob)
            {
                if (file.Name.StartsWith(ScanId))
                {
                    // The folder is opened, or created if missing, on each iteration before the
                    // existence check.
                    var folder = await FileSystem.Current.LocalStorage.CreateFolderAsync("Pictures", CreationCollisionOption.OpenIfExists);
                    if (await folder.CheckExistsAsync(file.Name) == ExistenceCheckResult.FileExists)
                    {
                        var fileLocal = await folder.GetFileAsync(file.Name);
                        var lastDateModified = _fileHelper.GetLastModifiedDateFile(fileLocal.Path);
                        var blob = container.GetBlobReference(file.Name);
                        // Download only when the blob is strictly newer than the local copy.
                        if (lastDateModified < file.Properties.LastModified)
                        {
                            if (await blob.ExistsAsync())
                            {
                                LoggerService.TraceInfo("File : " + file.Name + "  Last Modif : " + file.Properties.LastModified);
                                await blob.FetchAttributesAsync();
                                byte[] blobBytes = new byte[blob.Properties.Length];
                                await blob.DownloadToByteArrayAsync(blobBytes, 0);

                                // The file is overwritten in place and cut to the new length, the
                                // same as the tool path.
                                using (var stream = await fileLocal.OpenAsync(FileAccess.ReadAndWrite))
                                {
                                    stream.Write(blobBytes, 0, blobBytes.Length);
                                    stream.SetLength(blobBytes.Length);
                                }
                            }
                        }
                    }
                    else
                    {
                        // No local copy, so the blob is downloaded into a new file with the same
                        // name.
                        var fileLocal = await folder.CreateFileAsync(file.Name, CreationCollisionOption.ReplaceExisting);
                        var blob = container.GetBlobReference(file.Name);
                        if (await blob.ExistsAsync())
                        {
                            LoggerService.TraceInfo("File : " + file.Name + "  Last Modif : " + file.Properties.LastModified);
                            await blob.FetchAttributesAsync();
                            byte[] blobBytes = new byte[blob.Properties.Length];
                            await blob.DownloadToByteArrayAsync(blobBytes, 0);
                            using (var stream =
                                await fileLocal.OpenAsync(FileAccess.ReadAndWrite))
                            {
                                stream.Write(blobBytes, 0, blobBytes.Length);
                            }
                        }
                    }
                }
            }

            // Invalidate cache to force reload with the new picture
            ImageService.Instance.InvalidateMemoryCache();
            // Caches are cleared after the loop, even when no blob matched the scan id.
            await ImageService.Instance.InvalidateDiskCacheAsync();
            
        }

        #endregion

        #region Interface

        /// <summary>
        /// Upload a scan picture
        /// </summary>
        public async Task UploadPicture(Picture picture, CloudBlobContainer container)
        {
            // The connectivity check runs once, outside the retry wrapper, before any work starts.
            CheckConnectivity("No Network when upload pic");
            await RetryOnUnauthorizedException(async () =>
            {
                await ProcessUploadPictureAsync(picture, container);
            });
        }

        /// <summary>
        /// Upload a tool picture
        /// </summary>
        public async Task<Uri> UploadToolPicture(ToolPicture picture, CloudBlobContainer container)
        {
            CheckConnectivity("No Network when upload pic");
            // Passes on the blob Uri, or null when the tool picture had no local file.
            return await RetryOnUnauthorizedException(async () =>
            {
                return await ProcessUploadPictureAsync(picture, container);
            });
        }

        /// <summary>
        /// Synchronize a notification picture
        /// </summary>
        public async Task UploadNotificationPicture(Notification notification, CloudBlobContainer container)
        {
            CheckConnectivity("No Network when upload pic");
            // Goes to the two-way sync, not the plain upload, so this call can also download a
            // newer blob.
            await RetryOnUnauthorizedException(async () =>
            {
                await ProcessReplaceNotificationPicture(container, notification);
            });
        }

        /// <summary>
        /// Synchronize the product pictures
        /// </summary>
        public async Task<List<string>> UploadProductsPicture(CloudBlobContainer container)
        {
            CheckConnectivity("No Network when upload pic");
            // Returns the scan ids whose product pictures were uploaded during the sync.
            return await RetryOnUnauthorizedException(async () =>
            {
                return await ProcessReplaceProductPicture(container);
            });
        }

        /// <summary>
        /// Download the product pictures of a scan
        /// </summary>
        public async Task DownloadProductPictures(string ScanId, CloudBlobContainer container)
        {
            CheckConnectivity("No Network when download pic");
            await RetryOnUnauthorizedException(async () =>
            {
                // Note that the argument order differs between the public method and the private
                // one.
                await ProcessDownloadProductPictures(container, ScanId);
            });
        }

        /// <summary>
        /// Download the quality check steps pictures
        /// </summary>
        public async Task DownloadQualityCheckStepsPictures()
        {
            // No container is needed here, because step images come straight from each step's
            // PhotoLink over HTTP.
            CheckConnectivity("No Network when upload pic");
            await RetryOnUnauthorizedException(async () =>
            {
                await ProcessDownloadQualityCheckStepsPictures();
            });
        }

        /// <summary>
        /// Download a tool picture
        /// </summary>
        public async Task DownloadToolPicture(string filename, CloudBlobContainer container)
        {
            CheckConnectivity("No Network when downloading tool pictures");
            await RetryOnUnauthorizedException(async () =>
            {
                await ProcessDownloadToolPictures(filename, container);
            });
        }

        /// <summary>
        /// Get the blob container from the upload token
        /// </summary>
        private async Task<CloudBlobContainer> ProcessGetUploadToken()
        {
            // The stored credential's TokenValue authorizes the token request below.
            var credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            var selectedLoginData = await LoginService.GetSelectedLoginDataAsync();
            // The request goes to the selected login's region tracking_url, with the licence and
            // installer ids built into the operation path.
            var uploadToken = await _restHttpRequest.SetServiceBaseUri(new Uri(selectedLoginData.Region.tracking_url))
                .SetOperationUri(ApiCaller.Api.GetUploadToken(selectedLoginData.LicenceId.ToString(), selectedLoginData.InstallerId.ToString()))
                .AddHeader("Accept", "application/json")
                .AddAuthorizationHeader(credential.TokenValue)
                .GetAsync<UploadToken>().ConfigureAwait(false);

            // No separate credentials object is passed, so access to the container rests on the
            // returned URL itself.
            var container = new CloudBlobContainer(new Uri(uploadToken.Url));

            return container;
        }

        /// <summary>
        /// Get the blob container from the upload token
        /// </summary>
        public async Task<CloudBlobContainer> GetContainerUrlToken()
        {
            CheckConnectivity("No Network when upload pic");
            // The method group is passed directly, so the whole token fetch runs inside the retry
            // wrapper.
            return await RetryOnUnauthorizedException(ProcessGetUploadToken);
        }

        /// <summary>
        /// Delete All Picture
        /// </summary>
        public async Task DeleteAllPictures()
        {
            IFolder pathInternalStorage = FileSystem.Current.LocalStorage;
            // Nothing happens when the folder is absent.
            if (await pathInternalStorage.CheckExistsAsync("Pictures") == ExistenceCheckResult.FolderExists)
            {
                IFolder path = await pathInternalStorage.GetFolderAsync("Pictures");

                // Removes the Pictures folder itself with all its contents; the other methods
                // recreate it with OpenIfExists when they next need it.
                await path.DeleteAsync();
            }

        }

        /// <summary>
        /// Delete all quality assurance pictures
        /// </summary>
        public async Task DeleteAllQAPictures()
        {
            IFolder pathInternalStorage = FileSystem.Current.LocalStorage;
            if (await pathInternalStorage.CheckExistsAsync("Pictures") == ExistenceCheckResult.FolderExists)
            {
                IFolder path = await pathInternalStorage.GetFolderAsync("Pictures");
                var filesPic = await path.GetFilesAsync();

                foreach (var indxPic in filesPic)
                {
                    // Ordinal, case-sensitive prefix test, so "QA_x.jpg" is kept and "qa_x.jpg" is
                    // deleted.
                    if (indxPic.Name.StartsWith("qa_", StringComparison.Ordinal))
                        await indxPic.DeleteAsync();
                }
            }
        }

        #endregion
    }
}
