/*
 * Takes camera photos into app local storage and rewrites their pixels so they match the EXIF
 * orientation flag. TakePicture checks camera and storage permissions and asks for both if either
 * is missing. It then captures a photo under a GUID name, moves it to the requested folder and
 * file name, and passes the result to RotateImageFromMetaData. That method reads the orientation
 * tags with ExifLibrary and turns the bitmap with TransformSkia, which relies on
 * GetRelatedRotation and IsMirrored. It encodes the result to a temp file, copies the remaining
 * EXIF properties, marks the orientation Normal and replaces the original file. RenameFile and
 * DeleteFile are null-guarded wrappers that report whether they acted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ExifLibrary;
using PCLStorage;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using TraceApp.DAL;
using TraceApp.Services.Interfaces;
using Xamarin.Forms;
using SkiaSharp;

namespace TraceApp.Services
{
    public class PictureService : IPictureService
    {
        protected ILoggerService Logger;
        // list of Exif Orientations that counter image, should be flipped horizontally
        static readonly List<Orientation> EXIF_MIRRORED_ORIENTATIONS = new List<Orientation>(){
            Orientation.MirroredVertically,
            Orientation.MirroredHorizontally,
            Orientation.RotatedLeftAndMirroredVertically,
            Orientation.RotatedLeft
       };

        /// <summary>
        /// Throws on a null logger, so Logger is set to a non-null value at construction.
        /// </summary>
        public PictureService(ILoggerService logger) => Logger = logger ?? throw new ArgumentNullException(nameof(logger));

        /// <summary>
        /// Returns false when either permission ends up not granted or the user cancels the
        /// capture. Otherwise it returns true once the file is moved, whatever
        /// RotateImageFromMetaData returns.
        /// </summary>
        public async Task<bool> TakePicture(string directory, string filename, int compressionQuality, int maxWidthHeight)
        {
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            // The permission request is made only if one of the two is not granted. It asks for
            // both together, and the returned dictionary replaces both statuses.
            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                cameraStatus = results[Permission.Camera];
                storageStatus = results[Permission.Storage];
            }

            if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                // Format "N" gives 32 hex digits without hyphens. This name is only for the
                // capture step, because the file is moved to filename afterwards.
                var newPhotoName = Guid.NewGuid().ToString("N") + ".jpg";

                // PhotoSize.MaxWidthHeight makes the plugin scale the photo so its longer side is
                // at most maxWidthHeight. SaveToAlbum false keeps a copy out of the device
                // gallery.
                var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = directory,
                    Name = newPhotoName,
                    CompressionQuality = compressionQuality,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = maxWidthHeight,
                    SaveToAlbum = false
                });

                // A null result from TakePhotoAsync means no photo was taken, which is logged as a
                // cancel.
                if (photo != null)
                {
                    var srcFile = await FileSystem.Current.GetFileFromPathAsync(photo.Path);
                    // OpenIfExists reuses the folder when it is already there instead of failing.
                    var localFolder = await FileSystem.Current.LocalStorage.CreateFolderAsync(directory, CreationCollisionOption.OpenIfExists);
                    // An empty destination file is created first, replacing any file of the same
                    // name, so that its Path can be used as the move target.
                    var destFile = await localFolder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting);

                    // ReplaceExisting lets the move overwrite the placeholder just created.
                    await srcFile.MoveAsync(destFile.Path, NameCollisionOption.ReplaceExisting);

                    // The rotation runs on the moved file, so the correction is written at the
                    // final location.
                    await RotateImageFromMetaData(destFile, compressionQuality);

                    return true;
                }
                else
                {
                    Logger.TraceWarning("Picture take photo canceled.");
                    return false;
                }
            }
            else
            {
                Logger.TraceError("Picture permission denied, cannot take pictures");
                return false;
            }
        }

        /// <summary>
        /// Renames to scanID plus "_notification.jpg", so scanID "42" gives "42_notification.jpg".
        /// GenerateUniqueName picks a different name on a clash instead of failing. False means
        /// only that photo was null.
        /// </summary>
        public async Task<bool> RenameFile(IFile photo, string scanID)
        {
            if (photo != null)
            {
                await photo.RenameAsync($"{scanID}_notification.jpg", NameCollisionOption.GenerateUniqueName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only for a null photo; otherwise it deletes and returns true.
        /// </summary>
        public async Task<bool> DeleteFile(IFile photo)
        {
            if (photo != null)
            {
                await photo.DeleteAsync();
                return true;
            }

            return false;
        }

        // Make new image file to solve image orientation then delete old image 
        private async Task<IFile> TempoImagePath()
           => await (await FileSystem.Current.GetFolderFromPathAsync(System.IO.Path.GetTempPath())).CreateFileAsync(Guid.NewGuid().ToString(), CreationCollisionOption.ReplaceExisting);

        /// <summary>
        /// Mirrored means the orientation is one of the four values in EXIF_MIRRORED_ORIENTATIONS.
        /// </summary>
        static bool IsMirrored(Orientation orientation)
            => EXIF_MIRRORED_ORIENTATIONS.Contains(orientation);

        /// <summary>
        /// Maps each EXIF orientation to the degrees TransformSkia passes to RotateDegrees, for
        /// example RotatedRight gives 90. Values not listed give 360, which TransformSkia treats
        /// like 0 because 360 % 360 is 0.
        /// </summary>
        static int GetRelatedRotation(Orientation orientation)
        {
            switch (orientation)
            {
                case Orientation.Normal:
                case Orientation.MirroredVertically:
                    return 0;

                case Orientation.RotatedLeftAndMirroredVertically:
                case Orientation.RotatedRight:
                    return 90;

                case Orientation.Rotated180:
                case Orientation.MirroredHorizontally:
                    return 180;

                case Orientation.RotatedLeft:
                case Orientation.RotatedRightAndMirroredVertically:
                    return 270;

                default:
                    return 360;
            }
        }

        /// <summary>
        /// Returns the input bitmap itself when no rotation or mirror is needed, and otherwise a
        /// new bitmap. For 90 and 270 degrees the width and height are swapped. Example: a
        /// 4000x3000 image with RotatedRight gives 90 degrees, so the new bitmap is 3000x4000 and
        /// is translated right by 3000. A point (x, y) rotated 90 becomes (-y, x), then (3000 - y,
        /// x), which lands inside the new bounds.
        /// </summary>
        private SKBitmap TransformSkia(SKBitmap image, Orientation orientation)
        {
            var  angleRotation = GetRelatedRotation(orientation);
            var  mirrored = IsMirrored(orientation);

            // Also covers unknown orientations (360) that are not mirrored, which leave the image
            // untouched.
            if (angleRotation % 360 == 0 && !mirrored)
                return image;

            var width = image.Width;
            var height = image.Height;
            var transformX = 0;
            var transformY = 0;

            // Each rotation case only sets the size and offset, then jumps to case 0, which holds
            // the shared drawing code.
            switch (angleRotation)
            {
                case 90:
                    width = image.Height;
                    height = image.Width;

                    transformX = width;
                    goto case 0;
                // Rotating 180 maps (x, y) to (-x, -y). Translating by the full width and height
                // moves the result back into 0..width by 0..height.
                case 180:
                    transformX = width;
                    transformY = height;
                    goto case 0;
                // Rotating 270 maps (x, y) to (y, -x). Translating y by the new height, the old
                // width, brings the result back into range.
                case 270:
                    width = image.Height;
                    height = image.Width;

                    transformY = height;
                    goto case 0;
                case 0:
                case 360:
                    // The new bitmap has the target size. The transforms below are applied before
                    // the single DrawBitmap call.
                    SKBitmap decode = new SKBitmap(width, height);
                    using (var canvasRotated = new SKCanvas(decode))
                    {
                        canvasRotated.Translate(transformX, transformY);
                        canvasRotated.RotateDegrees(angleRotation);

                        if (mirrored)
                        {
                            // The mirror is applied after the rotation; the translate and then the
                            // negative x scale flip the drawing about the vertical middle, using
                            // the image width.
                            canvasRotated.Translate(image.Width, 0);
                            canvasRotated.Scale(-1, 1, 0, 0);
                        }

                        canvasRotated.DrawBitmap(image, 0, 0);
                    }
                    return decode;

                default:
                    // Reached only for a rotation outside 0, 90, 180, 270 and 360, which
                    // GetRelatedRotation's shown cases never return.
                    throw new NotSupportedException("Rotation: " + angleRotation);
            }
        }

        // Convert image to match image orientation rotation (base imageIOS case)
        public async Task<bool> RotateImageFromMetaData(IFile photo, int compressionQuality)
        {
            // A null file gives false without touching storage.
            if (photo == null)
                return false;

            // Any exception from reading, decoding, encoding or saving is logged and turned into
            // false.
            try
            {
                // Receive orientation by metadata in image file (exif lib)
                Orientation orientation = Orientation.Normal;
                // The thumbnail orientation is tracked separately. The has flag makes sure the tag
                // is re-added only when the original had one.
                Orientation thumbnail_orientation = Orientation.Normal;
                bool has_thumnail_orientation = false;

                // Create-temp new image file (before deleting) to contain old properties and image
                var tempo_image = await TempoImagePath();

                List<ExifProperty> backup_properties = new List<ExifProperty>();

                // ExifLibrary reads the metadata from the file path, separately from the pixel
                // stream opened later.
                ImageFile photo_original = ImageFile.FromFile(photo.Path);
                var imageFormat = photo_original.Format;

                // Do not rotate if, image orientation is already 0
                if (photo_original.Properties.Contains(ExifTag.Orientation))
                {
                    // Each orientation tag is read and then removed, so it is not copied with the
                    // other properties. It is re-added as Normal afterwards.
                    orientation = photo_original.Properties.Get<ExifEnumProperty<Orientation>>(ExifTag.Orientation).Value;
                    photo_original.Properties.Remove(ExifTag.Orientation);
                }
                if (photo_original.Properties.Contains(ExifTag.ThumbnailOrientation))
                {
                    has_thumnail_orientation = true;
                    thumbnail_orientation = photo_original.Properties.Get<ExifEnumProperty<Orientation>>(ExifTag.ThumbnailOrientation).Value;
                    photo_original.Properties.Remove(ExifTag.ThumbnailOrientation);
                }

                // Returns early only when both tags are Normal or absent. With main orientation
                // Normal and thumbnail Rotated180, processing continues: TransformSkia returns the
                // same pixels, but the file is still re-encoded and both tags are reset.
                if (orientation == Orientation.Normal && thumbnail_orientation == Orientation.Normal)
                {
                    return true;
                }

                // Iterate all properties retaining to new file
                var it = photo_original.Properties.GetEnumerator();
                // Collects every remaining EXIF property, now without the orientation tags, for
                // copying into the new file.
                while (it.MoveNext())
                {
                    backup_properties.Add(it.Current);
                }

                using (var photo_stream = await photo.OpenAsync(FileAccess.Read))
                {
                    // Only the main orientation drives the pixel transform; the thumbnail value
                    // affects only the tag.
                    SKBitmap image = SKBitmap.Decode(photo_stream);
                    image = TransformSkia(image, orientation);

                    // use fixed image path instead
                    using (var dst_stream = await tempo_image.OpenAsync(FileAccess.ReadAndWrite))
                    {
                        // conversion quality is between 0-and 100
                        image.Encode(dst_stream, SKEncodedImageFormat.Jpeg, compressionQuality);
                    }
                }

                // The temp file is reopened with ExifLibrary so the saved properties can be merged
                // into the metadata the encoder wrote.
                ImageFile image_file = ImageFile.FromFile(tempo_image.Path);

                // Re-add the old metadata
                foreach (var property in backup_properties)
                {
                    // A property is copied only when the new file lacks that tag, so tags the
                    // encoder already wrote are kept.
                    if (!image_file.Properties.Contains(property.Tag))
                    {
                        image_file.Properties.Add(property);
                    }
                }

                // Reset new image orientation to normal since, converted and re-add to original
                image_file.Properties.Add(ExifTag.Orientation, Orientation.Normal);
                // The thumbnail tag is added only if the original carried one.
                if (has_thumnail_orientation)
                {
                    image_file.Properties.Add(ExifTag.ThumbnailOrientation, Orientation.Normal);
                }

                // The original is deleted and the corrected image is saved under the same path, so
                // callers keep using photo.Path.
                await photo.DeleteAsync();
                await image_file.SaveAsync(photo.Path);
            }
            catch (Exception e)
            {
                Logger.TraceError("Could not correct orientation of image");
                Logger.TraceException(e);
                return false;
            }

            // Reached after the corrected file replaces the original.
            return true;
        }
    }
}
