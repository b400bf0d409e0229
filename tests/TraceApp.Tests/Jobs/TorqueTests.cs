/*
 * Drives torque recording of bolted joints (tool entry, joint settings, bolt-by-bolt slider
 * values, overview, history), the NDT reference and the licence torque flag, all from WorkView.
 * OpenAssetAsync stores a new asset with a random id and opens it from Welcome, so each test gets
 * its own asset while the class shares one AppSession through IClassFixture. TakeToolPictureAsync
 * puts the server's tool image into the device folder before the take-picture command, and
 * TorqueBoltsAsync moves the page's slider once per bolt. Results are checked in the server's
 * state after SyncAsync. NoTorqueLicenceSession signs in on the licence without the torque flag,
 * for TorqueLicenceTests.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Tests.Business;
using TraceApp.UserControl;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TraceApp.Tests.Jobs
{
    /// <summary>
    /// Torque of bolted joints and NDT reference, from WorkView of an asset opened from
    /// Welcome's list, against the test server.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class TorqueTests : IClassFixture<AppSession>
    {
        /// <summary>
        /// One session shared by all tests of the class; the random asset ids keep their data
        /// apart.
        /// </summary>
        private readonly AppSession _session;

        public TorqueTests(AppSession session)
        {
            _session = session;
        }

        [Fact]
        public async Task AFlangeIsTorquedBoltByBoltSavedSyncedAndReadBackAsHistory()
        {
            // The tool picture is uploaded to blob storage, whose blob is checked further down, so
            // this test needs the Azurite emulator.
            AppSession.Server.RequireAzurite();
            // FL-D110 is the article reference of the asset, a flange known to the torque
            // catalogue.
            var (id, work) = await OpenAssetAsync(_session, "FL-D110");
            work.GotoNMCommand.Execute(null);
            var manual = await _session.WaitForPageAsync<NMManualTorqueViewModel>();
            await TakeToolPictureAsync(manual);
            // The photo viewed a moment later: back from it, the photo taken is still the one Next
            // uploads.
            await Task.Delay(1100);
            manual.PictureClickedCommand.Execute(null);
            (await _session.WaitForPageAsync<NMToolPictureViewModel>(x => x.ToolPicture != null)).GoBackCommand.Execute(null);
            await _session.WaitForPageAsync<NMManualTorqueViewModel>();
            // Tool brand, model and serial number are typed into the entries found by their
            // placeholders.
            Type(AppResources.torque_brand, "TorqueCo");
            Type(AppResources.torque_model, "TW-200");
            Type(AppResources.torque_serialnumber, "SN-1");
            manual.NextCommand.Execute(null);

            // The asset is a flange of list-flanges (8 bolts); the gasket typed in sets the torque.
            var settings = await _session.WaitForPageAsync<NMSettingsViewModel>();
            // The flange was found in the catalogue, and its bolt count filled in as text.
            Assert.Equal(("8", true), (settings.NbBolts, settings.TorqueAssembly.FlangeInDatabase));
            // Typing the gasket reference makes the page look up the torque and the gasket type.
            Type(AppResources.gasket_ean, "GK-D110");
            // The torque is set first, the gasket's type after it.
            await _session.WaitUntilAsync(() => settings, x => x.TorqueValue == "35" && x.TorqueAssembly.GasketType == "EPDM");
            settings.NextCommand.Execute(null);
            // The regulation notice comes before the bolt page and must be answered.
            Assert.Equal(AppResources.torque_regulation_info, (await _session.AnswerAsync()).Message);
            // Eight bolts at slider 0.5, except bolt 3 at 0.8, which is outside the valid band.
            var overview = await TorqueBoltsAsync(0.5, 0.5, 0.8, 0.5, 0.5, 0.5, 0.5, 0.5);
            var red = (Color)Application.Current.Resources["dark_red"];
            // Bolt names are numbers; only bolt 3 is drawn in the dark_red resource colour.
            Assert.Equal(new[] { 3 }, overview.TorqueMeasurements.Where((x, i) => overview.Colors[i] == red).Select(x => x.Name));
            overview.SaveCommand.Execute(null);
            await _session.AnswerAsync();
            // Save opens a new WorkViewModel whose button text counts one completed torque.
            work = await _session.WaitForPageAsync<WorkViewModel>(x => x != work && x.WorkViewButtonBindings.Any(b => b.SecondaryText == AppResources.completed + " : 1"));
            Assert.Contains(_session.DeviceLog("toasts.log"), x => x.EndsWith(AppResources.torque_seq_saved));

            await SyncAsync(_session);
            // The server's torque record for this asset, found through its random id.
            var torque = (JObject)(await AppSession.Server.StateAsync())["Torques"].Single(x => (string)x["asset_id"] == id);
            Assert.Equal(("FL-D110", "GK-D110", "EPDM"), ((string)torque["flange_id"], (string)torque["gasket_id"], (string)torque["gasket_type"]));
            // A target of 35 with a range of 3.5; the gasket set both.
            Assert.Equal((35.0, 3.5), ((double)torque["torque_target"], (double)torque["torque_range"]));
            var sent = torque["measurements"].Single();
            Assert.Equal(("TorqueCo", "SN-1"), ((string)sent["tool_brand"], (string)sent["tool_serial_number"]));
            // 0.5 on the slider gave the target, 35, and 0.8 gave 43.1.
            Assert.Equal(new[] { 35, 35, 43.1, 35, 35, 35, 35, 35 }, sent["torque_measurements"].Select(x => (double)x));
            var upload = _session.Resolve<IUploadService>();
            // The picture URL sent to the server names a blob that exists in the upload container.
            Assert.True(await (await upload.GetContainerUrlToken()).GetBlockBlobReference((string)sent["tool_picture_url"]).ExistsAsync());

            // Torqued already: the torque button opens the history of the joint.
            work.GotoNMCommand.Execute(null);
            var history = await _session.WaitForPageAsync<NMHistoryViewModel>();
            // The history shows the latest torque: who did it, the tool, and 43.1 for bolt 3.
            Assert.Equal(("Alex Martin", "TorqueCo", 43.1), (history.CurrentUsername, history.CurrentMeasurement.ToolBrand, history.TorqueMeasurements.Single(x => x.Name == 3).Value));
            history.InfoCommand.Execute(null);
            var info = await _session.WaitForPageAsync<NMInfoViewModel>();
            // The info page holds the model and serial typed in the manual entry.
            Assert.Equal(("TW-200", "SN-1"), (info.Model, info.SerialNumber));
            Assert.NotNull(info.ToolPicture);
        }

        /// <summary>
        /// A second torque of the same joint starts at bolt 1 with the last torque's target, and
        /// the history then holds both.
        /// </summary>
        [Fact]
        public async Task AnotherTorqueOfAJointStartsAtItsFirstBoltAndJoinsItsHistory()
        {
            AppSession.Server.RequireAzurite();
            var (_, work) = await OpenAssetAsync(_session, "FL-D110");
            work.GotoNMCommand.Execute(null);
            var manual = await _session.WaitForPageAsync<NMManualTorqueViewModel>();
            await TakeToolPictureAsync(manual);
            manual.NextCommand.Execute(null);
            var settings = await _session.WaitForPageAsync<NMSettingsViewModel>();
            // The torque is typed straight in, with no gasket lookup.
            settings.TorqueValue = "50";
            settings.NextCommand.Execute(null);
            await _session.AnswerAsync();
            (await TorqueBoltsAsync(Enumerable.Repeat(0.5, 8).ToArray())).SaveCommand.Execute(null);
            await _session.AnswerAsync();
            (await _session.WaitForPageAsync<WorkViewModel>(x => x != work)).GotoNMCommand.Execute(null);

            // New from the history: the tool is kept and the bolts of the last torque come back.
            (await _session.WaitForPageAsync<NMHistoryViewModel>()).NewCommand.Execute(null);
            // NewCommand opens a new manual entry that keeps the last tool picture.
            manual = await _session.WaitForPageAsync<NMManualTorqueViewModel>(x => x != manual && x.ToolPicture != null);
            manual.NextCommand.Execute(null);
            var bolt = await _session.WaitForPageAsync<NMBoltViewModel>();
            // Bolt 1 of 8, valid band targeting the 50 of the last torque.
            Assert.Equal((1, 8, 50.0), (bolt.CurrentMeasurement.Name, bolt.TorqueMeasurements.Count, bolt.TorqueLimits[TorqueMeasurement.LimitLevel.VALID_LEVEL].Target));
            // Next without moving the slider leaves bolt 1 as it came back and moves to bolt 2.
            bolt.NextCommand.Execute(null);
            Assert.Equal(2, bolt.CurrentMeasurement.Name);
            (await TorqueBoltsAsync(Enumerable.Repeat(0.8, 7).ToArray())).SaveCommand.Execute(null);
            await _session.AnswerAsync();
            (await _session.WaitForPageAsync<WorkViewModel>(x => x != work)).GotoNMCommand.Execute(null);
            var history = await _session.WaitForPageAsync<NMHistoryViewModel>();
            // On the newest torque: one earlier torque to go back to, none later.
            Assert.Equal((1, 0), (history.TorqueNavigation.Previous, history.TorqueNavigation.Next));
            history.PreviousCommand.Execute(null);
            // After Previous the counts swap, and bolt 2 of the first torque reads the 50 set at
            // 0.5.
            Assert.Equal((0, 1, 50.0), (history.TorqueNavigation.Previous, history.TorqueNavigation.Next, history.TorqueMeasurements[1].Value));
        }

        [Fact]
        public async Task AToolPictureSentWhileTheServerIsUnreachableShowsTheAlertAndEndsLoading()
        {
            var (_, work) = await OpenAssetAsync(_session, "FL-D110");
            work.GotoNMCommand.Execute(null);
            var manual = await _session.WaitForPageAsync<NMManualTorqueViewModel>();
            await TakeToolPictureAsync(manual);
            // From here the server refuses every request, so the tool picture upload sent by Next
            // fails.
            await AppSession.Server.Http.PostAsync(AppSession.Server.Url + "/test/unreachable", null);
            try
            {
                // Next goes on to the settings while the tool picture it sends fails.
                manual.NextCommand.Execute(null);
                // The failed upload raises the unreachable-server alert, which is answered.
                Assert.Equal(AppResources.errorServerUnreachable, (await _session.AnswerAsync()).Message);
                // The loading state ends after the failure.
                await _session.WaitUntilAsync(() => manual, x => !x.IsLoading);
                // The settings page still opens.
                await _session.WaitForPageAsync<NMSettingsViewModel>();
            }
            finally
            {
                // Reachability is restored for the other tests of the shared session.
                await AppSession.Server.Http.PostAsync(AppSession.Server.Url + "/test/unreachable?on=false", null);
            }
        }

        [Fact]
        public async Task AFirstToolPhotoTakenOnThePhotoPageIsShown()
        {
            // No tool photo taken on the device yet: the manual entry and its photo page open without one.
            await _session.Resolve<IUiService>().DeletePropertyAsync("NMLastToolPicture");
            var (_, work) = await OpenAssetAsync(_session, "FL-D110");
            work.GotoNMCommand.Execute(null);
            var manual = await _session.WaitForPageAsync<NMManualTorqueViewModel>();
            Assert.Null(manual.ToolPicture);
            manual.PictureClickedCommand.Execute(null);
            var photo = await _session.WaitForPageAsync<NMToolPictureViewModel>();
            Assert.Null(photo.ToolPicture);
            // The image file must exist in the device folder before the take-picture command runs.
            _session.WriteDeviceFile("photo.jpg", await AppSession.Server.Http.GetByteArrayAsync(AppSession.Server.Url + "/files/tool.jpg"));
            photo.TakePictureCommand.Execute(null);
            await _session.WaitUntilAsync(() => photo.ToolPicture);
        }

        [Fact]
        public async Task TheSettingsRefuseWhatCannotBeTorquedAndATwoSidedFlangeTakesItsSide()
        {
            AppSession.Server.RequireAzurite();
            // 753911106 is not in any reference list, so nothing about the joint is filled in.
            var (_, work) = await OpenAssetAsync(_session, "753911106");
            work.GotoNMCommand.Execute(null);
            var manual = await _session.WaitForPageAsync<NMManualTorqueViewModel>();
            // Clearing the picture makes the next Next stop with the tool_picture alert.
            manual.ClearCommand.Execute(null);
            manual.NextCommand.Execute(null);
            Assert.Equal(AppResources.tool_picture, (await _session.AnswerAsync()).Message);
            await TakeToolPictureAsync(manual);
            manual.NextCommand.Execute(null);

            // The asset is in none of the reference lists: the user is asked what it is.
            Assert.Equal(new[] { "Flange", "Adaptor", "Gasket" }, (await _session.AnswerAsync("cancel")).Buttons);
            var settings = await _session.WaitForPageAsync<NMSettingsViewModel>();
            // Each case pairs torque text and bolt text with the alert it must raise: both empty,
            // torque not a number, and a bolt count of 5.
            var refusals = new[]
            {
                ("", "", AppResources.manualTorque + " " + AppResources.numberofbolts + " " + AppResources.empty),
                ("x", "8", AppResources.manualTorque + " " + AppResources.invalid),
                ("35", "5", AppResources.numberofbolts + " " + AppResources.invalid),
            };
            // Each case is answered before the next, so only one alert is pending at a time.
            foreach (var (torque, bolts, alert) in refusals)
            {
                (settings.TorqueValue, settings.NbBolts) = (torque, bolts);
                settings.NextCommand.Execute(null);
                Assert.Equal(alert, (await _session.AnswerAsync()).Message);
            }

            // A two-sided flange from the catalogue: 4 bolts, with 40 for the side shown first.
            Type(AppResources.flange_ean, "WG-D110");
            await _session.WaitUntilAsync(() => settings, x => x.TorqueValue == "40");
            Assert.Equal(("4", true), (settings.NbBolts, settings.TorqueAssembly.TwoSided));
            // Choosing side 2 switches the torque to 60.
            settings.SideClickedCommand.Execute("2");
            await _session.WaitUntilAsync(() => settings, x => x.TorqueValue == "60");
            settings.NextCommand.Execute(null);
            await _session.AnswerAsync();
            var bolt = await _session.WaitForPageAsync<NMBoltViewModel>();
            Assert.Equal("2", bolt.TorqueAssembly.Side);
            // The bolts of this joint are walked in the order 1, 3, 2, 4.
            Assert.Equal(new[] { 1, 3, 2, 4 }, bolt.TorqueMeasurements.Select(x => x.Name));
        }

        [Fact]
        public async Task AnNdtReferenceIsRecordedKeptAndSynced()
        {
            // An asset outside the reference lists is enough for NDT.
            var (id, work) = await OpenAssetAsync(_session, "753911106");
            work.GotoNDTCommand.Execute(null);
            var ndt = await _session.WaitForPageAsync<NDTViewModel>();
            // Before any reference, only the validate button shows.
            Assert.Equal((true, false), (ndt.IsValidVisible, ndt.IsDeleteVisible));
            ndt.ValidateCommand.Execute(null);
            // Validating with nothing typed only shows a toast asking for the reference.
            Assert.EndsWith(AppResources.enter_ndt_ref, _session.DeviceLog("toasts.log").Last());
            ndt.NdtRef.Model = "NDT-2024-77";
            ndt.ValidateCommand.Execute(null);
            Assert.Equal((false, true), (ndt.IsValidVisible, ndt.IsDeleteVisible));
            // The value is stored asynchronously, so it is polled until it is no longer empty.
            await EventuallyAsync(() => _session.Resolve<IGenericDataService>().GetGenericDataAsync(id, GenericType.NDTRef), x => x != "");

            ndt.GoToWorkCommand.Execute(null);
            // The module's badge is read after its buttons are shown.
            work = await _session.WaitForPageAsync<WorkViewModel>(x => x != work
                && x.WorkViewButtonBindings.Single(b => b.ButtonType == global::TraceApp.Model.SQLTableModel.FlowKey.Ndt).WorkButtonStatus == ViewBindingAggregators.WorkButtonStatus.Completed);
            // After sync, the tracking record of this asset carries the NDT reference as generic
            // data.
            await SyncAsync(_session);
            var tracking = (await AppSession.Server.StateAsync())["Trackings"].Single(x => (string)x["Id"] == id)["Tracking"];
            Assert.Contains(tracking["Data"], x => (int)x["Type"] == (int)GenericType.NDTRef && (string)x["Value"] == "NDT-2024-77");

            work.GotoNDTCommand.Execute(null);
            ndt = await _session.WaitForPageAsync<NDTViewModel>(x => x != ndt);
            // Reopened, the page shows the stored reference with its delete button.
            Assert.Equal(("NDT-2024-77", true), (ndt.NdtRef.Model, ndt.IsDeleteVisible));
            ndt.DeleteCommand.Execute(null);
            await _session.AnswerAsync();
            // After confirming the delete, the stored value is polled until it is null; if it
            // never is, EventuallyAsync returns the last value after its last round and the
            // assertion fails.
            Assert.Null(await EventuallyAsync(() => _session.Resolve<IGenericDataService>().GetGenericDataAsync(id, GenericType.NDTRef), x => x == null));
        }

        /// <summary>
        /// A new asset stored as the virtual QR screen stores one (its scan and its QR text), then
        /// opened from Welcome's list (flyout Home reloads it).
        /// </summary>
        internal static async Task<(string Id, WorkViewModel Work)> OpenAssetAsync(AppSession session, string artRef)
        {
            // "GF" plus 15 uppercase hex digits of a new Guid, 17 characters in all, the same
            // length as GF00000000000S001, and new on every call.
            var id = "GF" + Guid.NewGuid().ToString("N").Substring(0, 15).ToUpperInvariant();
            // Scan for user 42 with empty optional fields, then the QR text as WP generic data
            // built from the id and the article reference.
            await session.Resolve<IScanService>().AddNewScanAsync(42, "device", id, artRef, "", "", "");
            await session.Resolve<IGenericDataService>().AddGenericDataAsync(42, "device", id, GenericType.WP, $"HTTP://QR-UT.COM?{id}&ART={artRef}&TR1=&TR2=&BAT=&FU1=&TR3=&TR4=&FU2=");
            ((AppShell)Shell.Current).HomeCommand.Execute(null);
            var welcome = await session.WaitForPageAsync<WelcomeViewModel>();
            // Waits until the reloaded list contains the new asset, then clicks it.
            welcome.ProductClickCommand.Execute(await session.WaitUntilAsync(() => welcome.ProductList.FirstOrDefault(x => x.Id == id)));
            return (id, await session.WaitForPageAsync<WorkViewModel>());
        }

        /// <summary>
        /// Flyout Sync, until its "done" toast.
        /// </summary>
        internal static async Task SyncAsync(AppSession session)
        {
            // Toasts already in the log are counted so an earlier "done" toast cannot end the
            // wait.
            var toasts = session.DeviceLog("toasts.log").Length;
            ((AppShell)Shell.Current).SyncCommand.Execute(null);
            await session.WaitUntilAsync(() => session.DeviceLog("toasts.log").Skip(toasts).FirstOrDefault(x => x.EndsWith(AppResources.sync_done)));
        }

        /// <summary>
        /// Reads the value every 50 ms until the condition holds or the read with index 400 is
        /// reached (401 reads, about 20 seconds of delay), then returns the last value read in
        /// either case.
        /// </summary>
        private static async Task<T> EventuallyAsync<T>(Func<Task<T>> value, Func<T, bool> condition)
        {
            for (var i = 0; ; i++)
            {
                var current = await value();
                if (condition(current) || i == 400)
                {
                    return current;
                }
                await Task.Delay(50);
            }
        }

        private async Task TakeToolPictureAsync(NMManualTorqueViewModel manual)
        {
            // The server's tool image is written as the device file photo.jpg before the command
            // runs; the wait ends once the view model has a picture.
            _session.WriteDeviceFile("photo.jpg", await AppSession.Server.Http.GetByteArrayAsync(AppSession.Server.Url + "/files/tool.jpg"));
            manual.TakePictureCommand.Execute(null);
            await _session.WaitUntilAsync(() => manual.ToolPicture);
        }

        /// <summary>
        /// On the shown NMBoltView, each value set on its slider (0..1 over the error and valid
        /// bands) for the current bolt, then Next; the overview once the last bolt is passed.
        /// </summary>
        private async Task<NMOverviewViewModel> TorqueBoltsAsync(params double[] slider)
        {
            // One value per bolt: the count given decides how many bolts are passed, and the
            // overview only comes up after the last one.
            var bolt = await _session.WaitForPageAsync<NMBoltViewModel>();
            foreach (var value in slider)
            {
                ((Element)_session.ShownPage).Descendants().OfType<Slider>().Single().Value = value;
                bolt.NextCommand.Execute(null);
            }
            return await _session.WaitForPageAsync<NMOverviewViewModel>();
        }

        /// <summary>
        /// Types text into the shown page's entry of that placeholder.
        /// </summary>
        private void Type(string placeholder, string text)
        {
            ((Element)_session.ShownPage).Descendants().OfType<GfEntry>().Single(x => x.Placeholder == placeholder).Text = text;
        }
    }

    /// <summary>
    /// The app signed in on the licence of the server's list whose Torque flag is off.
    /// </summary>
    public sealed class NoTorqueLicenceSession : IAsyncLifetime
    {
        /// <summary>
        /// Created with the fixture; xUnit calls InitializeAsync before the first test of the class
        /// that uses it.
        /// </summary>
        public AppSession Session { get; } = new AppSession();

        public async Task InitializeAsync()
        {
            var entry = await Session.LaunchAsync();
            entry.LoginCommand.Execute(null);
            await Session.WaitUntilAsync(() => entry, x => x.EnableSelectionPanel);
            // Single requires exactly one licence of the server's list to have the torque flag
            // off.
            entry.SelectedLicence = entry.LicencesItems.Single(x => !x.enable_torque);
            await Session.NextAsync(entry);
        }

        /// <summary>
        /// The session is disposed with the fixture, after that class's last test.
        /// </summary>
        public Task DisposeAsync() => Session.DisposeAsync();
    }

    [Collection(AppDataFolder.Name)]
    public class TorqueLicenceTests : IClassFixture<NoTorqueLicenceSession>
    {
        private readonly AppSession _session;

        public TorqueLicenceTests(NoTorqueLicenceSession session)
        {
            _session = session.Session;
        }

        [Fact]
        public async Task WithoutTheTorqueFlagTheTorqueButtonOnlySaysSo()
        {
            // The flange would have been torqued on a licence with the flag on.
            var (_, work) = await TorqueTests.OpenAssetAsync(_session, "FL-D110");
            Assert.False(work.AcceptGoToTorque);
            work.GotoNMCommand.Execute(null);
            Assert.Equal(AppResources.disabled_feature, (await _session.AnswerAsync()).Message);
            // Given time to navigate, the app must still show the same WorkViewModel: the button
            // only showed the alert.
            await Task.Delay(500);
            Assert.Same(work, _session.ShownPage.BindingContext);
        }
    }
}
