/*
 * Exercises the app's upload and read-back paths against the local server. Tests that move
 * pictures also use the Azurite blob service. Each test signs in, creates a tracking and sends
 * data in the order the app's screens do. It then empties the local asset tables with
 * ForgetAssetsAsync and reads everything back, so each check proves a full round trip through the
 * server. Blob tests call RequireAzurite first, so a missing install fails with the install hint
 * instead of a connection error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using Xunit;

namespace TraceApp.Tests.Server
{
    public class UploadTests : ServerTest
    {
        /// <summary>
        /// A short fixed byte sequence used as file content. Files are compared byte for byte
        /// against it, and its reverse serves as a second, different content.
        /// </summary>
        private static readonly byte[] s_jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 0xFF, 0xD9 };

        /// <summary>
        /// Recomputed on each read. CreateDirectory returns the folder when it already exists, so
        /// the Pictures folder is there before any file is written.
        /// </summary>
        private static string Pictures => Directory.CreateDirectory(Path.Combine(AppData, "Pictures")).FullName;

        /// <summary>
        /// Another device, or this one after a licence change: the asset tables are emptied.
        /// </summary>
        private async Task ForgetAssetsAsync()
        {
            await Get<IInitializationService>().DeleteLicenseData();
            // Picture rows go too, so later reads cannot be answered from local picture records.
            await Get<IUploadService>().DeleteAllPictures();
        }

        [Fact]
        public async Task ATrackingIsUploadedThenReadBackAndIsNotModifiedSinceThen()
        {
            await SignInAsync();
            var scans = Get<IScanService>();
            var id = await UploadTrackingAsync();
            // Taken after the tracking went up, so asking for changes since this moment must end
            // in DataNotModifiedException.
            var sent = DateTime.UtcNow;
            Assert.Equal(0, await scans.SendTrackingDataAsync(0, 10));
            // The server's own copy of the tracking is read to check the article reference that
            // was sent.
            Assert.Equal("753911106", (string)(await ServerTrackingAsync(id))["Scan"]["ArtRef"]);

            await ForgetAssetsAsync();
            // With the local tables empty, the scan can only be found by fetching it from the
            // server. That fetch also restores the user, job id and geolocation checked below.
            Assert.True(await scans.CanFindUpdatedScan(id));
            Assert.Equal((42, "753911106"), ((await scans.GetScanByIdAsync(id)).UserId, (await scans.GetScanByIdAsync(id)).ArtRef));
            Assert.Equal("502", await Get<IGenericDataService>().GetGenericDataAsync(id, GenericType.JobId));
            Assert.Equal(47.6951, (await Get<IGeoLocationService>().GetGeolocationAsync(id)).Latitude);
            await Assert.ThrowsAsync<DataNotModifiedException>(() => scans.GetUpdatedScanDataAsync(id, sent));
            // The tracking of another installer's asset is not taken.
            Assert.False(await scans.CanFindUpdatedScan("GF000000000000A01"));
            // Since it is not taken from the server, nothing is saved locally for it either.
            Assert.Null(await scans.GetScanByIdAsync("GF000000000000A01"));
        }

        [Fact]
        public async Task AQualityCheckStepIsSyncedAndTheQualitiesReadBack()
        {
            await SignInAsync();
            var id = await UploadTrackingAsync();
            var pictures = Get<IPicturesService>();
            // Rank 2 is the step number that GetPictureStep looks up further down.
            await pictures.AddOrUpdatePictureAsync(new Picture { ScanId = id, Rank = 2, AuthorId = 42, UserId = 42, DeviceId = "device-1", Date = DateTime.UtcNow });

            // As the step screen does: the tracking, then each unsent picture, then the qualities.
            await Get<IScanService>().SendTrackingDataByScanIdAsync(id);
            // Only pictures not yet sent are synced, with one SyncStepQa call per picture, and
            // each call must succeed.
            foreach (var picture in await pictures.GetNotSentPicturesByScanId(id))
            {
                Assert.True(await Get<IQualityCheckService>().SyncStepQa(new QualityStep { Ids = id, Picture = picture }, id));
            }
            // Asks for the qualities of the new tracking and of another asset, whose Approved
            // status is read back below.
            Assert.True(await Get<IScanService>().GetUpdatedQualitiesDataAsync(new QualityCheckRequest { Ids = new[] { id, "GF000000000000A01" } }));

            // The steps the server recorded are matched by tracking id to check the rank and
            // author that were sent.
            var step = (await Server.StateAsync())["QcSteps"].Single(x => (string)x["Ids"] == id);
            Assert.Equal((2, 42), ((int)step["Picture"]["Rank"], (int)step["Picture"]["AuthorId"]));
            Assert.Equal(2, (int)(await ServerTrackingAsync(id))["Pictures"].Single()["Rank"]);
            var local = await pictures.GetPictureStep(2, id);
            // After the quality read-back, the local step is expected to be ToCheck with Sent
            // false.
            Assert.Equal((QualityCheckStatus.ToCheck, false), (local.Status, local.Sent));
            Assert.Equal(QualityCheckStatus.Approved, (await Get<IQualityCheckService>().GetQuality("GF000000000000A01")).Status);
        }

        [Fact]
        public async Task APictureIsUploadedToAzuriteAndReadBack()
        {
            Server.RequireAzurite();
            await SignInAsync();
            var id = await UploadTrackingAsync();
            // Two files are written under the scan id: one for the rank 1 picture row added below
            // and one for the product image. Their contents differ, so a swap between them would
            // fail the byte checks at the end.
            File.WriteAllBytes(Path.Combine(Pictures, id + "_picture_1.jpg"), s_jpeg);
            File.WriteAllBytes(Path.Combine(Pictures, id + "_assets.jpg"), s_jpeg.Reverse().ToArray());
            var pictures = Get<IPicturesService>();
            await pictures.AddOrUpdatePictureAsync(new Picture { ScanId = id, Rank = 1, AuthorId = 42, Date = DateTime.UtcNow });

            // As the sync's picture step does.
            var upload = Get<IUploadService>();
            // One container token is fetched and shared by every upload in this step.
            var container = await upload.GetContainerUrlToken();
            // The product picture upload returns the ids whose images it sent, and only this
            // tracking is expected.
            Assert.Equal(new[] { id }, await upload.UploadProductsPicture(container));
            foreach (var picture in await pictures.GetNotSentPictures())
            {
                await upload.UploadPicture(picture, container);
            }
            // Every picture row must be marked sent once its upload is done.
            Assert.Equal(0, await pictures.GetCountNotSentPictures());
            var tracking = await Get<IScanService>().GetUpdatedScanDataAsync(id, null);
            Assert.EndsWith($"/pictures/{id}_assets.jpg", tracking.Scan.ProductImageUrl);
            // The blob URL reported by the server is saved on the local scan.
            Assert.True(await Get<IScanService>().UpdateScanImageUrl(id, tracking.Scan.ProductImageUrl));

            await ForgetAssetsAsync();
            // A fresh container token is fetched for the download after the local data is gone.
            await upload.DownloadProductPictures(id, await upload.GetContainerUrlToken());
            Assert.Equal(s_jpeg, File.ReadAllBytes(Path.Combine(Pictures, id + "_picture_1.jpg")));
            Assert.Equal(s_jpeg.Reverse(), File.ReadAllBytes(Path.Combine(Pictures, id + "_assets.jpg")));
        }

        [Fact]
        public async Task ATorqueIsSyncedWithItsToolPictureAndItsHistoryReadBack()
        {
            Server.RequireAzurite();
            await SignInAsync();
            var id = NewScanId();
            var taken = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // The name joins the scan id and the capture time. In this format the T is copied as a
            // literal, so 2030-01-02 03:04:05 UTC gives <id>_20300102T030405_tool.jpg.
            var tool = $"{id}_{taken:yyyyMMddTHHmmss}_tool.jpg";
            File.WriteAllBytes(Path.Combine(Pictures, tool), s_jpeg);
            var upload = Get<IUploadService>();
            // The returned URI's path must end with that same name, so the blob is stored under
            // it.
            Assert.EndsWith("/" + tool, (await upload.UploadToolPicture(new ToolPicture { ScanId = id, Date = taken }, await upload.GetContainerUrlToken())).AbsolutePath);
            var torques = Get<ITorqueService>();
            // The measurement refers to the tool picture by file name, and that name is how the
            // history read-back can bring the picture back.
            await torques.SaveTorqueAsync(new Torque
            {
                AssetId = id, LicenceId = 10, Type = "flange", GasketType = "EPDM", TorqueTarget = 35, TorqueRange = 5,
                Measurements = new List<Measurement>
                {
                    new Measurement { UserId = 42, InstallerId = 100, LicenceId = 10, ToolType = "manual", ToolPictureFilename = tool, CreatedAt = taken, MeasurementOrderedArray = new List<double> { 35.1, 34.9 } }
                }
            });

            // Sends the unsynced torque; the torque must then be flagged Synced and its target
            // must appear in the server's state.
            await torques.SyncTorque();
            Assert.True((await torques.GetTorqueAsync(id)).Synced);
            Assert.Equal(35, (double)(await Server.StateAsync())["Torques"].Single(x => (string)x["asset_id"] == id)["torque_target"]);

            await ForgetAssetsAsync();
            await torques.GetAndSaveTorqueHistory(id);
            var read = await torques.GetTorqueAsync(id);
            Assert.Equal((true, "EPDM"), (read.Synced, read.GasketType));
            var measurement = await torques.GetLastMeasurementAsync(id);
            // Converted to UTC before comparing, since taken is a UTC value.
            Assert.Equal(taken, measurement.CreatedAt.ToUniversalTime());
            Assert.Equal(new[] { 35.1, 34.9 }, measurement.MeasurementOrderedArray);
            // The history read-back also downloaded the tool picture, restored byte for byte.
            Assert.Equal(s_jpeg, File.ReadAllBytes(Path.Combine(Pictures, tool)));
        }

        [Fact]
        public async Task ANewerToolPictureSmallerThanTheLocalOneReplacesItWhole()
        {
            Server.RequireAzurite();
            await SignInAsync();
            var id = NewScanId();
            var taken = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var tool = Path.Combine(Pictures, $"{id}_{taken:yyyyMMddTHHmmss}_tool.jpg");
            File.WriteAllBytes(tool, s_jpeg);
            var upload = Get<IUploadService>();
            var container = await upload.GetContainerUrlToken();
            await upload.UploadToolPicture(new ToolPicture { ScanId = id, Date = taken }, container);

            // An older and larger picture of the same name is on the device.
            File.WriteAllBytes(tool, Enumerable.Repeat((byte)7, 32).ToArray());
            // Backdating makes the 32-byte local file older than the uploaded blob. The assertion
            // expects the 10-byte blob to replace it entirely, with no leftover bytes from the
            // longer file.
            File.SetLastWriteTimeUtc(tool, DateTime.UtcNow.AddHours(-1));
            await upload.DownloadToolPicture(Path.GetFileName(tool), container);
            Assert.Equal(s_jpeg, File.ReadAllBytes(tool));
        }
    }
}
