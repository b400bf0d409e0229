/*
 * Tests the pictures service on the database and app data folder that BusinessTest provides
 * through Get, Sql and AppData. The first test saves picture rows keyed by scan and rank. It
 * checks how counts and the not-sent list change as a picture is replaced, deleted or marked sent.
 * The second test writes picture files under a naming scheme into the Pictures folder, finds each
 * kind by its name, then clears the QA files and then the whole folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.Model.SQLTableModel;
using Xunit;

namespace TraceApp.Tests.Business
{
    public class PictureTests : BusinessTest
    {
        /// <summary>
        /// Every picture gets author 42, so a later delete as user 43 shows up as a changed row;
        /// scanId and rank pick which picture it is.
        /// </summary>
        private static Picture Photo(string scanId, int rank, DateTime date) => new Picture { ScanId = scanId, Rank = rank, AuthorId = 42, Date = date };

        [Fact]
        public async Task PicturesAreCountedUntilSentOrDeleted()
        {
            var pictures = Get<IPicturesService>();
            await Get<IScanService>().AddNewScanAsync(42, "device", "A", "753911106", null, "A", null);
            var taken = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            await pictures.AddOrUpdatePictureAsync(Photo("A", 2, taken.AddMinutes(-2)));
            await pictures.AddOrUpdatePictureAsync(Photo("A", 1, taken.AddMinutes(-1)));
            // A second save at scan A, rank 1 replaces the earlier one, so A holds ranks 1 and 2
            // and three pictures are unsent in all: A-1, A-2 and B-1.
            await pictures.AddOrUpdatePictureAsync(Photo("A", 1, taken));
            await pictures.AddOrUpdatePictureAsync(Photo("B", 1, taken.AddMinutes(-3)));

            Assert.Equal(2, await pictures.GetCountPicturesByScanId("A"));
            Assert.Equal(3, await pictures.GetCountNotSentPictures());
            // Saving a picture stamps its asset with the picture's date.
            Assert.Equal(taken, (await Get<IScanService>().GetScanByIdAsync("A")).LastUpdate);

            // User 43 on a second device deletes A-2.
            await pictures.DeletePictureAsync(await pictures.GetPictureStep(2, "A"), 43, "device-2");
            var sent = await pictures.GetPictureStep(1, "B");
            sent.Sent = true;
            // Saving B-1 again with Sent set takes it off the not-sent list.
            await pictures.AddOrUpdatePictureAsync(sent);

            // Pk reads as scan id, a dash and rank, as in "A-1".
            Assert.Equal(new[] { "A-1" }, (await pictures.GetNotSentPictures()).Select(x => x.Pk));
            Assert.Equal(1, await pictures.GetCountPicturesByScanId("A"));
            Assert.Null(await pictures.GetPictureStep(2, "A"));
            // A deleted picture stays as a row to send, with no author.
            var deleted = (await Sql.GetAsync<Picture>(x => x.ScanId == "A" && x.Rank == 2)).Single();
            // The tuple compares the three fields in one assertion.
            Assert.Equal(((int?)null, (int?)43, false), (deleted.AuthorId, deleted.UserId, deleted.Synced));
        }

        [Fact]
        public async Task PictureFilesAreFoundByTheirNamesInThePicturesFolder()
        {
            var pictures = Get<IPicturesService>();
            var folder = Directory.CreateDirectory(Path.Combine(AppData, "Pictures")).FullName;
            // The names are a scan picture by rank, a product ("assets") file, a notification
            // file, a QA reference by two numbers and a tool picture by timestamp.
            foreach (var name in new[] { "A_picture_1.jpg", "A_assets.jpg", "A_notification.jpg", "qa_5_2.jpg", "A_20300102T030405_tool.jpg" })
            {
                File.WriteAllBytes(Path.Combine(folder, name), new byte[] { 0xFF, 0xD8 });
            }

            Assert.Equal("A_picture_1.jpg", (await pictures.GetPictureFile("A", 1)).Name);
            // No file exists for rank 2, so the lookup gives null.
            Assert.Null(await pictures.GetPictureFile("A", 2));
            Assert.Equal("A_assets.jpg", await pictures.GetProductPictureFilenameIfExist("A"));
            // With no product file the lookup gives an empty string, not null.
            Assert.Equal(string.Empty, await pictures.GetProductPictureFilenameIfExist("B"));
            Assert.Equal("A_notification.jpg", (await pictures.GetNotificationPictureFile("A")).Name);
            Assert.Equal("qa_5_2.jpg", (await pictures.GetPictureRefFile(5, 2)).Name);
            // The date 2030-01-02 03:04:05 matches the "20300102T030405" part of the name.
            Assert.Equal("A_20300102T030405_tool.jpg", (await pictures.GetToolPictureFile("A", new DateTime(2030, 1, 2, 3, 4, 5))).Name);

            await Get<IUploadService>().DeleteAllQAPictures();
            // Of the five files, only qa_5_2.jpg goes, which leaves four.
            Assert.Equal(4, Directory.GetFiles(folder).Length);
            Assert.False(File.Exists(Path.Combine(folder, "qa_5_2.jpg")));
            await Get<IUploadService>().DeleteAllPictures();
            // DeleteAllPictures removes the folder itself, not just its files.
            Assert.False(Directory.Exists(folder));
        }
    }
}
