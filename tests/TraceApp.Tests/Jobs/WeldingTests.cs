using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace TraceApp.Tests.Jobs
{
    /// <summary>
    /// Welding from the start, signed in: an asset recorded through the app's scan service opens WorkView,
    /// whose welding button leads to the three kinds of welding. The welding app is a package of the
    /// device stand-in; its protocol comes back as a link Android hands to MainActivity.
    /// </summary>
    [Collection(Business.AppDataFolder.Name)]
    public class WeldingTests : IClassFixture<AppSession>
    {
        private const string WeldingApp = "eu.aton.mobiscan.weldinair";

        private readonly AppSession _session;

        public WeldingTests(AppSession session)
        {
            _session = session;
            ZXingScannerView.FrameInterval = TimeSpan.Zero;
            _session.WriteDeviceFile("packages.txt", WeldingApp + "\n");
        }

        [Fact]
        public async Task AutomaticWeldingHandsOffToTheWeldingAppAndStoresItsProtocol()
        {
            var id = "WELDAUTO000000001";
            var setup = await AutoSetupAsync(id);
            setup.GoToScanFusionBarcodeCommand.Execute(null);
            await PageAsync<ScanFusionBarcodeViewModel>(x => x.IsScanning);
            Scan(BarcodeFormat.ITF, "123456789012345678901234");
            setup = await PageAsync<WeldingAutoSetupViewModel>(x => x.FusionCode != null);
            Assert.Equal("123456789012345678901234", setup.FusionCode);

            setup.LaunchCommand.Execute(null);
            var progress = await PageAsync<WeldingAutoInProgressViewModel>(x => x.Welding != null);
            Assert.Equal(WeldingStatus.AutomaticExecuting, progress.Welding.Satus);
            var launch = await _session.WaitUntilAsync(() => _session.DeviceLog("launches.log").LastOrDefault());
            Assert.Contains($"\"titleID\":\"{id}_1\"", launch);
            Assert.Contains("\"Status\":\"WELDING\"", launch);
            Assert.Contains("%3Cfu%3E123456789012345678901234%3C%2Ffu%3E", launch);
            Assert.Contains("<fu>123456789012345678901234</fu>", File.ReadAllText(SharedFile(id + "_1.xml")));

            var protocol = Protocol(id, "0");
            Deliver($"Status=PROTOCOL&titleID={id}_1&android.intent.extra.TEXT={Uri.EscapeDataString(protocol)}");
            await PageAsync<WorkViewModel>();
            var weld = await WeldAsync(id, WeldingStatus.WELDING_AIR_RECEIVED_PROTOCOL_SUCCEED);
            Assert.Equal(("WM-4711", 42, protocol), (weld.SerialNumber, weld.FusionNumber, weld.FusionRecord));
        }

        [Fact]
        public async Task ManualWeldingIsReportedInProgressThenFinished()
        {
            var id = "WELDMANUAL0000001";
            (await WeldingAsync(id)).GotoWeldingManualSetupCommand.Execute(null);
            var setup = await PageAsync<WeldingManualSetupViewModel>();
            setup.SelectedMachine = "WM-0815";
            setup.FusionNumber = "17";
            setup.LaunchCommand.Execute(null);
            var progress = await PageAsync<WeldingManualInProgessViewModel>(x => x.Welding != null);
            Assert.Equal(WeldingStatus.ManualExecuting, progress.Welding.Satus);

            // Back on the asset later, its welding button resumes the weld in progress.
            (await WorkAsync(id)).GotoWeldingCommand.Execute(null);
            await _session.AnswerAsync();
            progress = await PageAsync<WeldingManualInProgessViewModel>(x => x.Welding != null);
            progress.SuccessCommand.Execute(null);
            var list = await PageAsync<WeldingViewModel>(x => x.WeldingList.Count == 1);
            Assert.Equal(("WM-0815", 17, WeldingStatus.SUCCESS), (list.WeldingList[0].SerialNumber, list.WeldingList[0].FusionNumber, list.WeldingList[0].Satus));
            var report = (await WeldAsync(id, WeldingStatus.SUCCESS)).FusionRecord.Split('\n');
            Assert.Equal("Serial Number: WM-0815", report[1]);
            Assert.Equal("Fusion Number:,Welding Date/Time:,Job Number:,Operator Identity:", report[2]);
            Assert.StartsWith("17,", report[3]);
        }

        [Fact]
        public async Task ButtFusionHandsOffToTheWeldingAppAndStoresItsProtocol()
        {
            var id = "WELDBUTT000000001";
            (await WeldingAsync(id)).GotoElectrofusionCommand.Execute(null);
            var progress = await PageAsync<WeldingButtFusionInProgressViewModel>(x => x.Welding != null);
            Assert.Equal(WeldingStatus.ButtFusionExecuting, progress.Welding.Satus);
            var launch = await _session.WaitUntilAsync(() => _session.DeviceLog("launches.log").LastOrDefault(x => x.Contains("WELDINGCNC")));
            Assert.Contains($"\"titleID\":\"{id}Bf_1\"", launch);
            // The operator code is the user's butt-fusion certificate number.
            Assert.StartsWith("<oc>BF/2021/00042</oc>", File.ReadAllText(SharedFile(id + "Bf_1.xml")));

            // The CNC protocol is one line: the machine's serial number in cell 12, the fusion
            // number in 6, the error code in 46.
            var cells = Enumerable.Range(0, 47).Select(i => "-").ToArray();
            (cells[6], cells[12], cells[46]) = ("8", "BF-900", "0");
            var protocol = string.Join(",", cells) + "\n";
            Deliver($"Status=PROTOCOLCNC&titleID={id}Bf_1&android.intent.extra.TEXT={Uri.EscapeDataString(protocol)}");
            await PageAsync<WorkViewModel>();
            var weld = await WeldAsync(id, WeldingStatus.WELDING_CNC_RECEIVED_PROTOCOL_SUCCEED);
            Assert.Equal(("BF-900", 8, protocol), (weld.SerialNumber, weld.FusionNumber, weld.FusionRecord));
            Assert.Contains(AppResources.welding_protocol_recevied, _session.DeviceLog("toasts.log").Last());
        }

        [Fact]
        public async Task WeldingIsRefusedToAnUnknownUserAndOnAnotherMakersProductWithoutTheLicenceFlag()
        {
            var sqlite = _session.Resolve<ISQLiteService>();
            var user = await _session.Resolve<IUserService>().GetCurrentUserAsync();
            await sqlite.DeleteAsync<User>(x => x.UserId == user.UserId);
            (await WorkAsync("WELDUNKNOWN000001")).GotoWeldingCommand.Execute(null);
            var refusal = await _session.AnswerAsync();
            await sqlite.InsertAsync(user);
            Assert.Equal(AppResources.disabled_feature, refusal.Message);
            Assert.IsType<WorkViewModel>(((ContentPageBase)_session.ShownPage).Model);

            // A product of another maker (its virtual label says Other): the licence of the
            // session allows automatic welding on it, a licence without the flag does not.
            var licence = (await _session.Resolve<ILoginService>().GetSelectedLoginDataAsync()).Licence;
            Assert.True(licence.enable_auto_welding_with_non_gf_product);
            await _session.Resolve<IProductService>().AddVirtualQRAsync(user.UserId, "device", "WELDOTHER00000001", ManufacturerType.Other, "OT-1", null, null, "Other coupler");
            (await WeldingAsync("WELDOTHER00000001")).GotoWeldingAutoSetupCommand.Execute(null);
            await PageAsync<WeldingAutoSetupViewModel>();
            licence.enable_auto_welding_with_non_gf_product = false;
            await sqlite.UpdateAsync(licence);
            try
            {
                (await WeldingAsync("WELDOTHER00000001")).GotoWeldingAutoSetupCommand.Execute(null);
                Assert.Equal(AppResources.welding_mscan_is_not_supported, (await _session.AnswerAsync()).Message);
            }
            finally
            {
                licence.enable_auto_welding_with_non_gf_product = true;
                await sqlite.UpdateAsync(licence);
            }
        }

        [Fact]
        public async Task AWeldInProgressBlocksOthersUntilTheWeldingAppReportsAnError()
        {
            // Without the welding app on the device the weld is recorded all the same.
            _session.WriteDeviceFile("packages.txt", string.Empty);
            var id = "WELDERROR00000001";
            var setup = await AutoSetupAsync(id);
            setup.FusionCode = "123456789012345678901234";
            setup.LaunchCommand.Execute(null);
            Assert.Equal(AppResources.welding_mscan_is_missing, (await _session.AnswerAsync()).Message);
            await PageAsync<WeldingAutoInProgressViewModel>(x => x.Welding != null);

            (await WeldingAsync("WELDBLOCKED000001")).GotoWeldingAutoSetupCommand.Execute(null);
            Assert.Equal(AppResources.welding_in_progress_on_another_product, (await _session.AnswerAsync()).Message);

            // A protocol of another asset under this weld's name changes nothing.
            var other = Protocol("WELDBLOCKED000001", "0");
            var toasts = _session.DeviceLog("toasts.log").Length;
            var shown = _session.ShownPage;
            Deliver($"Status=PROTOCOL&titleID={id}_1&android.intent.extra.TEXT={Uri.EscapeDataString(other)}");
            await PageAsync<WorkViewModel>(after: shown);
            Assert.Contains(AppResources.welding_generic_error, _session.DeviceLog("toasts.log").Skip(toasts).Single());
            await WeldAsync(id, WeldingStatus.AutomaticExecuting);

            shown = _session.ShownPage;
            Deliver("Status=ERROR");
            await PageAsync<WorkViewModel>(after: shown);
            await WeldAsync(id, WeldingStatus.WELDING_AIR_RECEIVED_PROTOCOL_ERROR);
        }

        // The asset recorded as the scanner records a new code, then WorkView.
        private async Task<WorkViewModel> WorkAsync(string id)
        {
            var ui = _session.Resolve<IUiService>();
            var user = ui.GetProperty<User>("UserProperty");
            var qr = $"HTTP://QR-UT.COM?{id}&ART=753911106&TR1=&TR2=&BAT=&FU1=&TR3=&TR4=&FU2=";
            var scan = _session.Resolve<ICommonService>().ExtractScanInfo(qr).NewScanProperty;
            await _session.Resolve<IScanService>().AddNewScanAsync(user.UserId, "device", scan.Id, scan.Art, null, qr, string.Empty);
            await ui.SavePropertyAsync("ScanProperty", scan, false);
            var before = _session.ShownPage;
            await _session.Resolve<INavigationService>().NavigateAsync<WorkViewModel>();
            return await PageAsync<WorkViewModel>(after: before);
        }

        // WorkView's welding button warns of the expired butt fusion certificate of the seed and
        // opens WeldingView.
        private async Task<WeldingViewModel> WeldingAsync(string id)
        {
            (await WorkAsync(id)).GotoWeldingCommand.Execute(null);
            Assert.Equal(AppResources.certificate_expired_generic, (await _session.AnswerAsync()).Message);
            return await PageAsync<WeldingViewModel>(x => !x.IsLoading);
        }

        private async Task<WeldingAutoSetupViewModel> AutoSetupAsync(string id)
        {
            (await WeldingAsync(id)).GotoWeldingAutoSetupCommand.Execute(null);
            return await PageAsync<WeldingAutoSetupViewModel>();
        }

        // A WeldinAir protocol as IncomingUriParser reads it: serial number in cell (0,1), fusion
        // number in (0,3), the product's QR code under the "QR Code" header, the error code in (19,3).
        private static string Protocol(string id, string error)
        {
            var header = Enumerable.Range(0, 20).Select(i => $"Column {i}:").ToArray();
            var values = Enumerable.Range(0, 20).Select(i => "-").ToArray();
            (header[0], values[0]) = ("Fusion Number:", "0042");
            (header[4], values[4]) = ("QR Code", $"HTTP://QR-UT.COM?{id}&ART=753911106&TR1=&TR2=&BAT=&FU1=&TR3=&TR4=&FU2=");
            (header[19], values[19]) = ("Error Code:", error);
            return $"Print out date: 2026-01-05 10:00\nSerial Number: WM-4711\n{string.Join(",", header)}\n{string.Join(",", values)}\n";
        }

        // The welding app calls back: Android gives MainActivity the link as a new intent.
        private static void Deliver(string query)
        {
            var link = Android.Net.Uri.Parse("com.teltalin.traceapp://weldingair?" + query);
            Android.App.Application.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, link));
        }

        private Task<Connection> WeldAsync(string id, WeldingStatus status) => _session.WaitUntilAsync(() =>
            _session.Resolve<IWeldingService>().GetWeldindListAsync(id).Result.SingleOrDefault(x => x.Status == status));

        private string SharedFile(string name) => Path.Combine(_session.AppData, "WeldinAir", "TraceApp_Share", name);

        // The shown page's view model once its first OnNavigatingTo is over and ready holds (the
        // session's watch of appearing pages can start after a page pushed in the Shell appeared).
        private Task<TModel> PageAsync<TModel>(Func<TModel, bool> ready = null, Page after = null) where TModel : ViewModelBase =>
            _session.WaitUntilAsync(() => _session.ShownPage is ContentPageBase page && page != after && AppSession.FirstNavigationOver(page) ? page.Model as TModel : null, ready);

        // Puts the code before the camera and lets the shown scanner view read it.
        private void Scan(BarcodeFormat format, string text)
        {
            _session.ShowCamera(format, text);
            Assert.Single(((ContentPage)_session.ShownPage).FindByName<ZXingScannerView>("ScannerView").ScanNow());
        }
    }
}
