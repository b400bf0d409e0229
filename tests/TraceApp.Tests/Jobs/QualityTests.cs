/*
 * Drives the signed-in app end to end through its view models, shell and services, then checks the
 * results on local storage, in files under Pictures, in the test server's state and in blobs.
 * Every test shares one AppSession fixture, and every wait polls through Session.WaitUntilAsync.
 * An asset opens in a fixed order: it is fetched if it is not stored locally, Welcome is opened
 * and refreshed until it lists the asset, and then its row is clicked. Camera shots are JPEGs
 * built with SkiaSharp and given an EXIF orientation, which the app must straighten. Syncs are
 * confirmed through dialogs and seen to finish through the toast log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using BRIRETO.TT.ABD.Common.DTO.Data;
using ExifLibrary;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.Droid;
using TraceApp.Helpers;
using TraceApp.Model;
using TraceApp.Model.RestModel;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TraceApp.Tests.Jobs
{
    /// <summary>
    /// Quality checks, comments, documents and sync from the start, signed in, against the test server
    /// and Azurite. The seeded assets are fetched as the worksharing screen does and opened from
    /// Welcome's list; the photo camera takes device/photo.jpg, which the tests make with SkiaSharp and
    /// an EXIF orientation.
    /// </summary>
    [Collection(Business.AppDataFolder.Name)]
    public class QualityTests : IClassFixture<AppSession>
    {
        /// <summary>
        /// Both ids serve as scan ids, as prefixes of photo file and blob names (A01 +
        /// "_picture_2.jpg") and as the "Ids" key that ServerListAsync filters the server lists on.
        /// </summary>
        private const string A01 = "GF000000000000A01";
        private const string B02 = "GF000000000000B02";

        /// <summary>
        /// xUnit makes a new instance for each test, so Azurite is required again before each test
        /// runs, while the session itself is shared by the class.
        /// </summary>
        public QualityTests(AppSession session)
        {
            Session = session;
            AppSession.Server.RequireAzurite();
        }

        private AppSession Session { get; }

        /// <summary>
        /// Photos taken and reference pictures fetched are saved in this folder, and the tests read
        /// them back by file name.
        /// </summary>
        private string Pictures => Path.Combine(Session.AppData, "Pictures");

        /// <summary>
        /// Returns null while navigation is unsettled or the shown page's model is not a TModel;
        /// the waits here treat null as not yet. The optional ready predicate must then accept the
        /// model before it is returned.
        /// </summary>
        private Task<TModel> PageAsync<TModel>(Func<TModel, bool> ready = null) where TModel : ViewModelBase =>
            Session.WaitUntilAsync(() => Settled() ? (Session.ShownPage as ContentPageBase)?.Model as TModel : null, ready);

        /// <summary>
        /// Settled when only the root page is on the stack, or when the session reports that shell
        /// navigation is over, so no model is taken while a push or pop is still running.
        /// </summary>
        private bool Settled() => Shell.Current.Navigation.NavigationStack.Count == 1 || Session.ShellNavigationOver();

        /// <summary>
        /// Blocks on the async check inside the poll. Any non-null result ends the wait, and null
        /// keeps it going.
        /// </summary>
        private Task UntilAsync(Func<Task<bool>> condition) => Session.WaitUntilAsync(() => condition().Result ? "" : null);

        /// <summary>
        /// A row of the shown step list, made by the page's item template, tapped.
        /// </summary>
        private string TapStep(int index)
        {
            // Single() fails the test unless the page holds exactly one CollectionView.
            var list = Session.ShownPage.Descendants().OfType<CollectionView>().Single();
            // A fresh row is built from the template and bound by hand, so the tap does not depend
            // on rows having been realized on screen.
            var row = (View)list.ItemTemplate.CreateContent();
            // The source must be an IList<StepDataModel>; an index past its end throws.
            row.BindingContext = ((IList<StepDataModel>)list.ItemsSource)[index];
            // Tap returns whether the row's touch command ran, so a row without a wired command
            // fails here.
            Assert.True(Xamarin.CommunityToolkit.Effects.TouchEffect.Tap(row));
            // The row's single label text is returned so callers can check which step was tapped.
            return row.Descendants().OfType<Label>().Single().Text;
        }

        /// <summary>
        /// Welcome, as the flyout's Home opens it, once its list has loaded again and shows the asset.
        /// </summary>
        private async Task<WelcomeViewModel> HomeAsync(string shows = null)
        {
            // The model is taken from the shell's current content before navigating, so the wait
            // below can insist on this very instance.
            var welcome = (WelcomeViewModel)((ContentPageBase)((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent()).Model;
            var refreshed = 0;
            // Counts property changes seen while IsRefreshing is true. A count above zero means a
            // refresh began after subscribing, so a list loaded earlier cannot satisfy the wait.
            PropertyChangedEventHandler count = (s, e) => refreshed += welcome.IsRefreshing ? 1 : 0;
            welcome.PropertyChanged += count;
            try
            {
                await Session.Resolve<INavigationService>().NavigateAsync(nameof(WelcomeViewModel));
                // Ready only after a refresh has both started and ended, and, when shows is given,
                // once the list contains that id.
                return await PageAsync<WelcomeViewModel>(x => x == welcome && refreshed > 0 && !x.IsRefreshing && (shows == null || x.ProductList.Any(p => p.Id == shows)));
            }
            finally
            {
                // Unsubscribed in finally so the counter is removed even when the wait throws.
                welcome.PropertyChanged -= count;
            }
        }

        /// <summary>
        /// The seeded asset fetched as the worksharing selection does (then Welcome), and opened from
        /// Welcome's list.
        /// </summary>
        private async Task<WorkViewModel> OpenAssetAsync(string id)
        {
            // The fetch runs only when no scan is stored, so a later open of the same asset in
            // this session reuses the stored one.
            if (await Session.Resolve<IScanService>().GetScanByIdAsync(id) == null)
            {
                await Session.Resolve<IWorksharingService>().FetchDetailedAssets(new FetchDetailedAssetParameter { Ids = new List<string> { id }, FetchFull = true });
            }
            // Waiting until Welcome lists the id keeps the Single below from throwing on a list
            // that has not loaded yet.
            var welcome = await HomeAsync(id);
            welcome.ProductClickCommand.Execute(welcome.ProductList.Single(x => x.Id == id));
            // The work page counts only once ScanProperty holds the asset just clicked, not one
            // opened by an earlier test.
            return await Session.WaitForPageAsync<WorkViewModel>(x => Settled() && Session.Resolve<IUiService>().GetProperty<ScanProperty>("ScanProperty")?.Id == id);
        }

        /// <summary>
        /// Welcome's list pulled down (its refresh view starts refreshing, which runs its command) and
        /// the sync confirmed, until the sync has said it is done.
        /// </summary>
        private async Task<SyncViewModel> PullToSyncAsync()
        {
            // Only toasts written after this point are searched, so the sync_done toast of an
            // earlier sync cannot end the wait.
            var toasts = Session.DeviceLog("toasts.log").Length;
            await HomeAsync();
            // Setting IsRefreshing on the refresh view is what a pull does, and a confirmation
            // dialog must follow it.
            Session.ShownPage.Descendants().OfType<RefreshView>().Single().IsRefreshing = true;
            // AnswerAsync handles the next dialog, whose message must be the are_you_sure text.
            Assert.Equal(AppResources.are_you_sure, (await Session.AnswerAsync()).Message);
            var sync = await PageAsync<SyncViewModel>();
            await Session.WaitUntilAsync(() => Session.DeviceLog("toasts.log").Skip(toasts).FirstOrDefault(x => x.EndsWith(AppResources.sync_done)));
            // Returning to Welcome is waited for so callers resume on a settled page, and the sync
            // model is returned for checks on its progress bar.
            await PageAsync<WelcomeViewModel>();
            return sync;
        }

        /// <summary>
        /// A 2400x1800 camera JPEG, red in its top-left corner, whose EXIF says by default the camera
        /// was turned left (8: the picture is shown turned a quarter counter-clockwise).
        /// </summary>
        private void CameraPhoto(int orientation = 8)
        {
            // The picture is landscape, 2400 wide and 1800 tall. Navy fills it and a 400x300 red
            // rectangle marks the top-left corner, so any turn or mirroring can be traced by
            // colour.
            using (var bitmap = new SKBitmap(2400, 1800))
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Navy);
                canvas.DrawRect(0, 0, 400, 300, new SKPaint { Color = SKColors.Red });
                using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90))
                {
                    // The JPEG is written as the device file photo.jpg, which the camera then
                    // returns.
                    var path = Session.WriteDeviceFile("photo.jpg", data.ToArray());
                    var jpeg = ImageFile.FromFile(path);
                    // The orientation tag is added after encoding and saved over the same path;
                    // Wait blocks because the method is synchronous.
                    jpeg.Properties.Add(ExifTag.Orientation, (Orientation)orientation);
                    jpeg.SaveAsync(path).Wait();
                }
            }
        }

        /// <summary>
        /// Downloads the named blob from the container that the upload service's token gives, fully
        /// into memory, so it can be compared byte for byte with the local file.
        /// </summary>
        private static async Task<byte[]> BlobAsync(IUploadService upload, string name)
        {
            using (var stream = new MemoryStream())
            {
                await (await upload.GetContainerUrlToken()).GetBlockBlobReference(name).DownloadToStreamAsync(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Takes the named list from the server state and keeps the entries whose "Ids" equals id;
        /// an entry without "Ids" casts to null and is dropped.
        /// </summary>
        private static async Task<List<JToken>> ServerListAsync(string list, string id) =>
            (await AppSession.Server.StateAsync())[list].Where(x => (string)x["Ids"] == id).ToList();

        [Fact]
        public async Task AStepPhotoIsTakenUprightSyncedAndUploadedAndTheReferencePhotoShown()
        {
            // The morning sync brings the reference photos from their links.
            await PullToSyncAsync();
            (await OpenAssetAsync(A01)).GotoQualityCheckCommand.Execute(null);
            // A01's quality page starts with three step rows, which come from its first list.
            var qc = await PageAsync<QualityCheckViewModel>(x => x.QcStepItems.Count == 3);
            Assert.Equal(new[] { "Electrofusion joint", "Flange joint" }, qc.QcListItems.Select(x => x.Name));
            // Picking the second list replaces the rows, and the wait ends once the first row
            // shows that list's first step.
            qc.SelectedQcList = qc.QcListItems[1];
            await Session.WaitUntilAsync(() => qc.QcStepItems[0].QcStep.Name == "Gasket seated" ? qc : null);
            // The rows are the chosen list's two steps, none left from the first list's three.
            Assert.Equal(new[] { "Gasket seated", "Bolts tightened crosswise" }, qc.QcStepItems.Select(x => x.QcStep.Name));

            // The first step carries the photo another device took, approved on the server.
            Assert.Equal("Gasket seated", TapStep(0));
            // The step model loads asynchronously, so both its title and its approved status are
            // waited for.
            var step = await PageAsync<QualityCheckStepViewModel>(x => x.StepTitle == "Gasket seated" && x.StatusTxt == AppResources.quality_check_approved);
            step.GoNextCommand.Execute(null);
            // GoNext moves to the second step, which is ready once its reference picture is a
            // local file.
            step = await PageAsync<QualityCheckStepViewModel>(x => x.StepTitle == "Bolts tightened crosswise" && x.RefPictureUrl is FileImageSource);
            Assert.Equal(("Torque in three passes", AppResources.quality_check_to_check), (step.TextStep1, step.StatusTxt));
            var reference = ((FileImageSource)step.RefPictureUrl).File;
            // The cached reference file must match the server file byte for byte.
            Assert.Equal(await AppSession.Server.Http.GetByteArrayAsync(AppSession.Server.Url + "/files/qc_ref_2_2.jpg"), File.ReadAllBytes(reference));

            CameraPhoto();
            step.TakePictureCommand.Execute(null);
            // Done once the author label carries the signed-in user's name and the picture is a
            // local file.
            await Session.WaitUntilAsync(() => step.PictureAuthor == AppResources.welding_by_label + " Alex Martin" ? step.StepPicture as FileImageSource : null);
            Assert.Equal(AppResources.quality_check_to_check, step.StatusTxt);
            // Scaled to 1920 at most, turned upright (the red corner now bottom left), EXIF normal.
            var photo = Path.Combine(Pictures, A01 + "_picture_2.jpg");
            using (var saved = SKBitmap.Decode(photo))
            {
                // Worked example: the 2400x1800 shot turned upright is 1800x2400, and scaling its
                // long side to 1920 gives 1800*1920/2400 = 1440 wide.
                Assert.Equal((1440, 1920), (saved.Width, saved.Height));
                // The 400x300 red corner, turned and scaled by 0.8, becomes 240x320 at the bottom
                // left (y 1600 to 1920), so (20,1900) is red while the far bottom corner and the
                // top left are not.
                Assert.True(saved.GetPixel(20, 1900).Red > 200 && saved.GetPixel(1420, 1900).Red < 50 && saved.GetPixel(20, 20).Red < 50);
            }
            // The saved orientation is reset to Normal, so viewers do not turn the already
            // straightened pixels again.
            Assert.Equal(Orientation.Normal, ImageFile.FromFile(photo).Properties.Get<ExifEnumProperty<Orientation>>(ExifTag.Orientation).Value);

            step.SyncStepCommand.Execute(null);
            var pictures = Session.Resolve<IPicturesService>();
            // Waits for the rank-2 picture record to be marked Sent and for the step to stop
            // loading.
            await UntilAsync(async () => (await pictures.GetPictureStep(2, A01)).Sent && !step.IsLoading);
            // Only the photo taken here is sent: the one that came from the server is sent already.
            var sent = Assert.Single(await ServerListAsync("QcSteps", A01))["Picture"];
            // The server entry holds rank 2, author id 42 and status 0.
            Assert.Equal((2, 42, 0), ((int)sent["Rank"], (int)sent["AuthorId"], (int)sent["Status"]));
            Assert.Equal(File.ReadAllBytes(photo), await BlobAsync(Session.Resolve<IUploadService>(), A01 + "_picture_2.jpg"));

            // The reference screen must show the very file that was cached during the sync.
            step.PictureRefClickedCommand.Execute(null);
            Assert.Equal(reference, ((FileImageSource)(await PageAsync<PictureRefViewModel>(x => x.RefPicture != null)).RefPicture).File);
        }

        [Fact]
        public async Task TheListOfAPhotographedAssetIsFixedAndOnlyNewOrRetakenPhotosAreSentAgain()
        {
            (await OpenAssetAsync(B02)).GotoQualityCheckCommand.Execute(null);
            // B02 opens with three rows and a status image but no list chosen.
            var qc = await PageAsync<QualityCheckViewModel>(x => x.QcStepItems.Count == 3 && x.StatusImg != null);
            Assert.False(qc.IsSelected);
            Assert.Null(qc.SelectedQcList);

            // No list chosen: a row is a step of the first list, whose rows are shown, and shown once
            // again after the device's back.
            TapStep(0);
            // With no list chosen, the step's list title is the first list's name.
            await PageAsync<QualityCheckStepViewModel>(x => x.StepTitle == "Pipe ends scraped" && x.ListTitle == "Electrofusion joint");
            var badge = qc.StatusImg;
            // The Android back button returns to the same model, and a changed badge shows that
            // the model reloaded.
            MainActivity.Current.OnBackPressed();
            await PageAsync<QualityCheckViewModel>(x => x == qc && x.StatusImg != badge);
            Assert.Equal(new[] { "Pipe ends scraped", "Clamps in place", "Fusion indicators out" }, qc.QcStepItems.Select(x => x.QcStep.Name));
            TapStep(0);
            var step = await PageAsync<QualityCheckStepViewModel>(x => x.StepTitle == "Pipe ends scraped");
            CameraPhoto();
            step.TakePictureCommand.Execute(null);
            // Taking the photo stores "1" as the asset's QCIdentifier, which fixes list 1 as the
            // asset's list.
            await UntilAsync(async () => await Session.Resolve<IGenericDataService>().GetGenericDataAsync(B02, GenericType.QCIdentifier) == "1");

            // Back on the list: the photographed list is the asset's, and its refresh syncs the photo.
            await Session.Resolve<INavigationService>().GoBackAsync();
            // Back on the list page, list 1 must now be selected.
            qc = await PageAsync<QualityCheckViewModel>(x => x.SelectedQcList?.Id == 1 && x.IsSelected);
            var pictures = Session.Resolve<IPicturesService>();
            // The first refresh sends the photo. The second must leave exactly one server entry,
            // showing that a sent photo is not sent again.
            foreach (var pass in new[] { 1, 2 })
            {
                if (pass == 2)
                {
                    // Approved on the server meanwhile: the refresh with every photo sent shows it.
                    await AppSession.Server.PatchTrackingsAsync((await Session.Resolve<IAccountStoreService>().GetCredential()).TokenValue,
                        new JObject { ["Id"] = B02, ["Quality"] = new JObject { ["Status"] = (int)QualityCheckStatus.Approved } });
                }
                qc.RefreshCommand.Execute(null);
                // Each refresh is waited out until IsLoading clears before the checks run.
                await Session.WaitUntilAsync(() => qc.IsLoading ? null : qc);
                Assert.True((await pictures.GetPictureStep(1, B02)).Sent);
                Assert.Single(await ServerListAsync("QcSteps", B02));
            }
            await Session.WaitUntilAsync(() => qc, x => x.StatusTxt == AppResources.quality_check_approved);

            // Taken again from the photo's own screen, the sent photo is marked updated and sent again.
            TapStep(0);
            // The first step now opens with its saved photo.
            step = await PageAsync<QualityCheckStepViewModel>(x => x.StepPicture != null);
            step.PictureClickedCommand.Execute(null);
            var picture = await PageAsync<PictureViewModel>(x => x.StepPicture != null);
            // Orientation 7 mirrors and turns the image, so a straightening that only rotates
            // would move the red corner.
            CameraPhoto(7);
            picture.TakePictureCommand.Execute(null);
            // A retake clears Sent on the picture record.
            await UntilAsync(async () => !(await pictures.GetPictureStep(1, B02)).Sent);
            // Mirrored and turned right (7), the retake is straightened whole: the red corner stays top left.
            using (var saved = SKBitmap.Decode(Path.Combine(Pictures, B02 + "_picture_1.jpg")))
            {
                // The size is 1440x1920 again. The red corner becomes 240x320 at the top left, so
                // (20,400) lies below it in navy and the top-right corner is not red.
                Assert.Equal((1440, 1920), (saved.Width, saved.Height));
                Assert.True(saved.GetPixel(20, 20).Red > 200 && saved.GetPixel(20, 400).Blue > 80 && saved.GetPixel(1420, 20).Red < 50);
            }
            picture.GoBackCommand.Execute(null);
            // Back on the step, its status reads as updated.
            step = await PageAsync<QualityCheckStepViewModel>(x => x.StatusTxt == AppResources.quality_check_updated);
            step.SyncStepCommand.Execute(null);
            await UntilAsync(async () => !step.IsLoading && (await pictures.GetPictureStep(1, B02)).Sent);
            // The resend adds a second server entry with status Updated, and the first entry is
            // kept.
            Assert.Equal((int)QualityCheckStatus.Updated, (int)(await ServerListAsync("QcSteps", B02))[1]["Picture"]["Status"]);
        }

        [Fact]
        public async Task ACommentWithFrequencyDatesMailAndPhotoIsSentAndKept()
        {
            var work = await OpenAssetAsync(A01);
            work.GotoCommentsCommand.Execute(null);
            // The page is ready once a notification exists and all five frequencies are offered.
            var comment = await PageAsync<NotificationViewModel>(x => x.CurrentNotification != null && x.Frequencies.Count == 5);
            // The weekly period starts tomorrow and ends 28 days later.
            var start = DateTime.Today.AddDays(1);
            comment.SelectedFrequency = comment.Frequencies.Single(x => x.Source == NotificationFrequency.Weekly);
            (comment.StartDate, comment.EndDate) = (start, start.AddDays(28));
            comment.Comment.Model = "Check the coupler";
            comment.Email.Model = "site@installer.test";
            CameraPhoto();
            comment.TakePictureCommand.Execute(null);
            // The photo counts as attached once the image is a local file.
            await Session.WaitUntilAsync(() => comment.NotificationImg as FileImageSource);
            comment.ValidateCommand.Execute(null);
            // Validation marks the comment as submitted locally before any sync.
            await Session.WaitUntilAsync(() => comment.Submitted ? comment : null);

            comment.SyncCommand.Execute(null);
            // Syncing is done once the page stops loading and the server lists a notification for
            // A01.
            await UntilAsync(async () => !comment.IsLoading && (await ServerListAsync("Notifications", A01)).Any());
            var sent = (await ServerListAsync("Notifications", A01)).Single()["Notification"];
            // The server keeps dates as strings, so they are parsed back before the comparison.
            Assert.Equal(("Check the coupler", (int)NotificationFrequency.Weekly, "site@installer.test", start, start.AddDays(28)),
                ((string)sent["Comment"], (int)sent["Frequency"], (string)sent["Email"], DateTime.Parse((string)sent["StartDate"]), DateTime.Parse((string)sent["EndDate"])));
            var photo = Path.Combine(Pictures, A01 + "_notification.jpg");
            Assert.Equal(File.ReadAllBytes(photo), await BlobAsync(Session.Resolve<IUploadService>(), A01 + "_notification.jpg"));
            comment.PictureClickedCommand.Execute(null);
            // The picture screen must open the same local file that was uploaded.
            Assert.Equal(photo, ((FileImageSource)(await PageAsync<PictureNotificationViewModel>(x => x.RefPicture != null)).RefPicture).File);

            // Opened again, the comment shows as it was sent.
            (await OpenAssetAsync(A01)).GotoCommentsCommand.Execute(null);
            // Opened again, the model reloads from storage, and the wait ends once the stored
            // weekly frequency is selected.
            comment = await PageAsync<NotificationViewModel>(x => x.Submitted && x.SelectedFrequency?.Source == NotificationFrequency.Weekly);
            Assert.Equal(("Check the coupler", "site@installer.test", start, start.AddDays(28), photo),
                (comment.Comment.Model, comment.Email.Model, comment.StartDate, comment.EndDate, (comment.NotificationImg as FileImageSource)?.File));
        }

        [Fact]
        public async Task ACommentWithABadMailAnEndBeforeItsStartOrAOnceDateNotAheadIsRefused()
        {
            (await OpenAssetAsync(B02)).GotoCommentsCommand.Execute(null);
            var comment = await PageAsync<NotificationViewModel>(x => x.CurrentNotification != null && x.Frequencies.Count == 5);
            comment.Comment.Model = "Refused";
            // Only toasts written after this count are checked.
            var refused = Session.DeviceLog("toasts.log").Length;
            void Validate(NotificationFrequency frequency, DateTime start, DateTime end, string mail)
            {
                comment.SelectedFrequency = comment.Frequencies.Single(x => x.Source == frequency);
                (comment.StartDate, comment.EndDate, comment.Email.Model) = (start, end, mail);
                comment.ValidateCommand.Execute(null);
            }
            // A one-time comment dated today is refused because its date is not ahead of today.
            Validate(NotificationFrequency.Once, DateTime.Today, DateTime.Today, "");
            // Here the end date comes a day before the start date.
            Validate(NotificationFrequency.Monthly, DateTime.Today.AddDays(5), DateTime.Today.AddDays(4), "");
            // An address without a domain is refused even when the frequency is None.
            Validate(NotificationFrequency.None, DateTime.Today, DateTime.Today, "site@");

            // Exactly three new toasts are expected, one for each refusal.
            await Session.WaitUntilAsync(() => Session.DeviceLog("toasts.log").Length - refused == 3 ? "" : null);
            Assert.All(Session.DeviceLog("toasts.log").Skip(refused), x => Assert.EndsWith(AppResources.error_data, x));
            Assert.False(comment.Submitted);
            // Nothing is stored for B02, so no refusal saved a notification.
            Assert.Null(await Session.Resolve<INotificationService>().GetNotification(B02));
        }

        [Fact]
        public async Task TheAssetsDocumentsAreListedAndOneOpensInTheBrowser()
        {
            (await OpenAssetAsync(A01)).GoToAssetDocsCommand.Execute(null);
            var documents = await PageAsync<AssetDocViewModel>(x => x.ListAssetDoc != null);
            // A01 has exactly one document, whose link points at the test server.
            var document = Assert.Single(documents.ListAssetDoc);
            Assert.Equal(("Pressure test", AppSession.Server.Url + "/files/pressure_test_A01.jpg"), (document.Title, document.Url));

            documents.OpenUriCommand.Execute(document.Url);
            // Opening the link writes its URL to the browser log, and the wait looks for it there.
            await Session.WaitUntilAsync(() => Session.DeviceLog("browser.log").LastOrDefault(x => x == document.Url));
        }

        [Fact]
        public async Task TheSyncSendsWhatIsPendingAndRefreshesTheReferenceData()
        {
            await OpenAssetAsync(B02);
            // Each kind of pending data is created locally below, so that one sync must send all
            // of it.
            await Session.Resolve<IGenericDataService>().AddGenericDataAsync(42, "device-1", B02, GenericType.SketchItemNumber, "SI-17");
            var photo = Directory.CreateDirectory(Pictures).FullName + "/" + B02 + "_picture_3.jpg";
            File.WriteAllBytes(photo, await AppSession.Server.Http.GetByteArrayAsync(AppSession.Server.Url + "/files/pending.jpg"));
            var pictures = Session.Resolve<IPicturesService>();
            // The picture record is saved without Sent, so it counts as pending, and its file is
            // already in place under the name the sync uploads.
            await pictures.AddOrUpdatePictureAsync(new Picture { ScanId = B02, Rank = 3, AuthorId = 42, UserId = 42, DeviceId = "device-1", Date = DateTime.UtcNow });
            var licence = (await Session.Resolve<ILoginService>().GetSelectedLoginDataAsync()).LicenceId;
            // The torque has no measurements and starts unsynced.
            await Session.Resolve<ITorqueService>().SaveTorqueAsync(new Torque { AssetId = B02, LicenceId = licence, Type = "flange", TorqueTarget = 35, Measurements = new List<Measurement>() });
            // The drawing is marked NoSynced so the sync must upload it.
            var drawing = new Data { DataId = Guid.NewGuid().ToString(), Name = "Sync branch", Status = AbdStatus.NoSynced, LastModificationTime = DateTime.UtcNow };
            await Session.Resolve<IABDService>().SaveABD(drawing);
            // Taken just before the sync, so the check below proves that SyncDate moved forward.
            var before = DateTime.UtcNow;

            var sync = await PullToSyncAsync();

            // The progress bar passed the halfway point and is hidden once the sync ends.
            Assert.True(sync.ProgressBar.Progress > 0.5 && !sync.ProgressBar.IsVisible);
            Assert.True(Session.Resolve<IUiService>().GetProperty<DateTime?>(UiProperty.SyncDate) >= before);
            // TrackingPatches holds batches of patches, so it is flattened before filtering by id.
            var patched = (await AppSession.Server.StateAsync())["TrackingPatches"].SelectMany(x => x).Where(x => (string)x["Id"] == B02);
            Assert.Contains(patched.SelectMany(x => x["Data"]), x => (int)x["Type"] == (int)GenericType.SketchItemNumber && (string)x["Value"] == "SI-17");
            Assert.False(await Session.Resolve<IScanService>().HasUnsyncedDataAsync(B02));
            var state = await AppSession.Server.StateAsync();
            Assert.Equal(35, (double)state["Torques"].Single(x => (string)x["asset_id"] == B02)["torque_target"]);
            Assert.Equal("Sync branch", (string)state["Sketches"].Single(x => (string)x["DataId"] == drawing.DataId)["Name"]);
            Assert.True((await Session.Resolve<ITorqueService>().GetTorqueAsync(B02)).Synced);
            Assert.True((await pictures.GetPictureStep(3, B02)).Sent);
            Assert.Equal(File.ReadAllBytes(photo), await BlobAsync(Session.Resolve<IUploadService>(), B02 + "_picture_3.jpg"));
            // The sync fetched all five reference pictures; ordinal sorting keeps the order fixed
            // across cultures.
            Assert.Equal(new[] { "qc_ref_1_1.jpg", "qc_ref_1_2.jpg", "qc_ref_1_3.jpg", "qc_ref_2_1.jpg", "qc_ref_2_2.jpg" },
                Directory.GetFiles(Pictures, "qc_ref_*").Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));
        }

        [Fact]
        public async Task ASyncWithoutNetworkSaysSoAndOneThatFailsOffersARetry()
        {
            // Kept so the test can show that an offline sync leaves the date alone.
            var synced = Session.Resolve<IUiService>().GetProperty<DateTime?>(UiProperty.SyncDate);
            await HomeAsync();
            // While this device file exists, the sync must report no network.
            var offline = Session.WriteDeviceFile("offline", "");
            ((AppShell)Shell.Current).SyncCommand.Execute(null);
            var sync = await PageAsync<SyncViewModel>();
            await Session.WaitUntilAsync(() => Session.DeviceLog("toasts.log").LastOrDefault(x => x == "Long\t" + AppResources.no_network));
            // The progress stays at 0, the bar stays hidden and the sync page remains shown.
            Assert.Equal((0.0, false), (sync.ProgressBar.Progress, sync.ProgressBar.IsVisible));
            Assert.IsType<SyncViewModel>(((ContentPageBase)Session.ShownPage).Model);
            Assert.Equal(synced, Session.Resolve<IUiService>().GetProperty<DateTime?>(UiProperty.SyncDate));
            // Deleted so the retry below has a network.
            File.Delete(offline);

            // The server out of reach: the sync offers to try again, which runs it all once it is back.
            var login = Session.Resolve<ILoginService>();
            var selection = await login.GetSelectedLoginDataAsync();
            var server = selection.Region.tracking_url;
            // Port 0 gives a free loopback port, and stopping the listener leaves nothing
            // listening there, so connecting to that URL fails.
            var closed = new TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            selection.Region.tracking_url = "http://" + closed.LocalEndpoint + "/";
            closed.Stop();
            // Saved so that the next sync reads the unreachable URL.
            await login.SaveSelectedLoginDataAsync(selection);
            DialogRequest retry;
            try
            {
                await HomeAsync();
                ((AppShell)Shell.Current).SyncCommand.Execute(null);
                // Waits up to the session timeout for the next dialog.
                retry = await Dialogs.NextAsync(AppSession.Timeout);
            }
            finally
            {
                // Restored in finally so the retry and later tests reach the real server even if
                // the wait fails.
                selection.Region.tracking_url = server;
                await login.SaveSelectedLoginDataAsync(selection);
            }
            Assert.Equal((AppResources.errorSync, AppResources.tryAgain), (retry.Message, retry.Accept));
            var toasts = Session.DeviceLog("toasts.log").Length;
            // Accepting runs the sync again, now against the restored URL.
            retry.Answer(retry.Accept);
            await Session.WaitUntilAsync(() => Session.DeviceLog("toasts.log").Skip(toasts).FirstOrDefault(x => x.EndsWith(AppResources.sync_done)));
            await PageAsync<WelcomeViewModel>();
            // A successful retry moves SyncDate.
            Assert.NotEqual(synced, Session.Resolve<IUiService>().GetProperty<DateTime?>(UiProperty.SyncDate));
        }
    }
}
