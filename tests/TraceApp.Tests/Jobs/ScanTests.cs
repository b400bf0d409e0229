using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.ViewModels;
using TraceApp.Views;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace TraceApp.Tests.Jobs
{
    /// <summary>
    /// Asset list, scanner, product without QR, guided flow and job data from the start, signed in:
    /// the camera stand-in shows barcode images the tests write with ZXing.Net into device/camera/, and
    /// the shown scanner view decodes them at once.
    /// </summary>
    [Collection(Business.AppDataFolder.Name)]
    public abstract class ScanJobTest
    {
        protected ScanJobTest(AppSession session)
        {
            Session = session;
            ZXingScannerView.FrameInterval = TimeSpan.Zero;
        }

        protected AppSession Session { get; }

        /// <summary>
        /// A printed asset QR (the qr-ut.com form CommonService reads), for a new asset id each call.
        /// </summary>
        protected static string AssetQr(string id = null, string art = "753911106") =>
            $"http://qr-ut.com?{id ?? "GF" + Guid.NewGuid().ToString("N").Substring(0, 15).ToUpperInvariant()}&ART={art}&TR1=&TR2=&BAT=&FU1=&TR3=&TR4=&FU2=";

        /// <summary>
        /// A NEWISO2 traceability code (as the decoder tests build it) whose item code is given.
        /// </summary>
        protected static string Traceability(string item) => string.Join("]",
            "~01-2", "0", "GF", "03", "B", "110", "11", "12", "1~0396A~10040002012",
            "A12345", "PE100X", "1", "0", "7", "6000", "SN1", item, "F2897", "www.example", "", "99");

        /// <summary>
        /// Back on Welcome (the list reloaded), as the footer's List button goes.
        /// </summary>
        protected async Task<WelcomeViewModel> HomeAsync()
        {
            var welcome = Root;
            var reloaded = ReloadedAsync(welcome);
            await Session.Resolve<INavigationService>().NavigateAsync(nameof(WelcomeViewModel));
            await reloaded;
            return await PageAsync<WelcomeViewModel>(x => x == welcome);
        }

        /// <summary>
        /// The view model of WelcomeView, the shell's root page.
        /// </summary>
        protected WelcomeViewModel Root =>
            (WelcomeViewModel)((ContentPageBase)((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent()).Model;

        /// <summary>
        /// JobDataView once its saved values are restored.
        /// </summary>
        protected Task<JobDataViewModel> JobDataAsync() => PageAsync<JobDataViewModel>(x => x.IsScanVisible || x.IsDeleteVisible);

        /// <summary>
        /// WorkView once a new navigation to it has cleared the history.
        /// </summary>
        protected Task<WorkViewModel> WorkAsync(Func<WorkViewModel, bool> ready = null) =>
            PageAsync<WorkViewModel>(x => Shell.Current.Navigation.NavigationStack.Count == 2 && x.WorkViewButtonBindings.Any() && (ready == null || ready(x)));

        /// <summary>
        /// Done once the list has loaded again. Its view model names no property when it notifies
        /// (ViewModelWithFooter's override drops the caller's name): IsRefreshing went on and off.
        /// </summary>
        protected static Task ReloadedAsync(WelcomeViewModel welcome)
        {
            var loaded = new TaskCompletionSource<bool>();
            var refreshing = false;
            PropertyChangedEventHandler done = null;
            done = (s, e) =>
            {
                refreshing |= welcome.IsRefreshing;
                if (refreshing && !welcome.IsRefreshing)
                {
                    welcome.PropertyChanged -= done;
                    loaded.TrySetResult(true);
                }
            };
            welcome.PropertyChanged += done;
            return loaded.Task.WaitAsync(AppSession.Timeout);
        }

        protected async Task<NewScanAllViewModel> OpenScannerAsync()
        {
            (await HomeAsync()).GoToNewScanCommand.Execute(null);
            return await PageAsync<NewScanAllViewModel>(x => x.IsScanning && x.IsAnalyzing);
        }

        /// <summary>
        /// The view model of the shown page once it is a TModel that is ready and the Shell's
        /// navigation to it is over (its stack and location end with it). The session's
        /// WaitForPageAsync can't be used: the Shell shows a pushed page before adding it.
        /// </summary>
        protected Task<TModel> PageAsync<TModel>(Func<TModel, bool> ready) where TModel : ViewModelBase =>
            Session.WaitUntilAsync(() => (Session.ShownPage as ContentPageBase)?.Model as TModel, x => ready(x) && Settled());

        private bool Settled() => Shell.Current.Navigation.NavigationStack.Count == 1
            ? ((ContentPageBase)Session.ShownPage).Model == Root : Session.ShellNavigationOver();

        /// <summary>
        /// Puts the code before the camera and lets the shown scanner view read it.
        /// </summary>
        protected void Scan(BarcodeFormat format, string text)
        {
            Session.ShowCamera(format, text);
            var page = (ContentPage)Session.ShownPage;
            var scanner = (page as NewScanAllView)?.ScannerView ?? page.FindByName<ZXingScannerView>("ScannerView");
            var result = Assert.Single(scanner.ScanNow());
            Assert.Equal((format, text), (result.BarcodeFormat, result.Text));
        }

        /// <summary>
        /// The session's log, read while the app's console writer (synchronized on itself) waits.
        /// </summary>
        protected string Log
        {
            get
            {
                lock (Console.Out)
                {
                    return Session.Log;
                }
            }
        }

        protected ScanProperty CurrentScan => Session.Resolve<IUiService>().GetProperty<ScanProperty>("ScanProperty");
    }

    public class ScanTests : ScanJobTest, IClassFixture<AppSession>
    {
        public ScanTests(AppSession session) : base(session)
        {
        }

        [Fact]
        public async Task ScanCollectsTheCodesThenRecordsANewAssetAndStartsTheFlow()
        {
            var scan = await OpenScannerAsync();
            Scan(BarcodeFormat.EAN_13, "7611520000017");
            Scan(BarcodeFormat.CODE_128, Traceability("753911106"));
            Scan(BarcodeFormat.ITF, "123456789012345678901234");
            Assert.True(scan.EANFound && scan.TraceabilityFound && scan.FusionFound);

            var qr = AssetQr();
            Scan(BarcodeFormat.QR_CODE, qr);

            // A new asset: recorded with its QR and fusion code, then the guided flow opens its
            // first required step (the server's sequence starts with job data).
            await JobDataAsync();
            var id = CurrentScan.Id;
            Assert.Equal(qr.Substring(17, 17), id);
            var row = await Session.Resolve<IScanService>().GetScanByIdAsync(id);
            Assert.Equal(("753911106", "123456789012345678901234", qr), (row.ArtRef, row.Fusion, row.QR));
            Assert.Equal(qr, await Session.Resolve<IGenericDataService>().GetGenericDataAsync(id, GenericType.WP));
        }

        [Fact]
        public async Task WebsitesOpenInTheBrowserAndAProductLinkLoadsItsAsset()
        {
            var scan = await OpenScannerAsync();
            Scan(BarcodeFormat.QR_CODE, "https://www.example.com/fittings");
            Assert.True(scan.IsQrCodeWebsite);
            Assert.False(scan.LoadProductDataVisible);
            scan.RedirectToWebsiteCommand.Execute(null);
            Assert.Contains("https://www.example.com/fittings", Session.DeviceLog("browser.log"));

            // A GS1 link (EAN under 01, serial under 21) is a website and an asset at once.
            scan.IsAnalyzing = true;
            Scan(BarcodeFormat.QR_CODE, "https://id.example.com/01/7611520000017/21/AB123456789");
            Assert.True(scan.IsQrCodeWebsite && scan.LoadProductDataVisible);
            scan.LoadProductDataCommand.Execute(null);
            await JobDataAsync();
            Assert.Equal("AB123456789", CurrentScan.Id);
        }

        [Fact]
        public async Task InvalidCodesAreRefusedAndTheSameAssetClosesTheScanner()
        {
            var scan = await OpenScannerAsync();
            // qr-ut.com is on the blacklist: not a website but an asset code, here one without id.
            Scan(BarcodeFormat.QR_CODE, "http://qr-ut.com?label=42");
            var alert = await Session.AnswerAsync();
            Assert.Equal(AppResources.qr_invalid, alert.Message);
            Assert.False(scan.IsQrCodeWebsite);
            Assert.DoesNotContain(Session.DeviceLog("browser.log"), x => x.Contains("qr-ut.com"));

            Assert.True(scan.IsAnalyzing);
            var qr = AssetQr();
            Scan(BarcodeFormat.QR_CODE, qr);
            await JobDataAsync();
            await OpenScannerAsync();
            var back = ReloadedAsync(Root);
            Scan(BarcodeFormat.QR_CODE, qr);
            await back;
            await PageAsync<WelcomeViewModel>(x => true);
        }

        [Fact]
        public async Task TheAssetScannedBecomesCurrentAfterOneOpenedFromTheList()
        {
            await OpenScannerAsync();
            Scan(BarcodeFormat.QR_CODE, AssetQr());
            await JobDataAsync();
            var opened = CurrentScan.Id;
            var welcome = await HomeAsync();
            welcome.ProductClickCommand.Execute(welcome.ProductList.Single(x => x.Id == opened));
            await WorkAsync();

            await OpenScannerAsync();
            var qr = AssetQr();
            Scan(BarcodeFormat.QR_CODE, qr);
            await JobDataAsync();
            Assert.Equal(qr.Substring(17, 17), CurrentScan.Id);
        }

        [Fact]
        public async Task AnAssetOfTheServerOpensAndOneOfAnotherCrewIsRefused()
        {
            await OpenScannerAsync();
            Scan(BarcodeFormat.QR_CODE, AssetQr("GF000000000000B02", "753911108"));
            // Known on the server for this installer: its data comes down and WorkView opens.
            await WorkAsync();
            Assert.Equal("GF000000000000B02", CurrentScan.Id);
            Assert.Equal("HR-501 Gas main", await Session.Resolve<IGenericDataService>().GetGenericDataAsync("GF000000000000B02", GenericType.JobName));

            await OpenScannerAsync();
            var home = ReloadedAsync(Root);
            Scan(BarcodeFormat.QR_CODE, AssetQr("GF000000000000A01"));
            await home;
            await PageAsync<WelcomeViewModel>(x => true);
            Assert.Contains(AppResources.qr_code_used, await Session.WaitUntilAsync(() => Session.DeviceLog("toasts.log").LastOrDefault()));
            Assert.Null(await Session.Resolve<IScanService>().GetScanByIdAsync("GF000000000000A01"));
        }
    }

    public class AssetListTests : ScanJobTest, IClassFixture<AppSession>
    {
        public AssetListTests(AppSession session) : base(session)
        {
        }

        [Fact]
        public async Task TheListShowsModulesPagesOpensRefreshesAndClears()
        {
            // Sixteen assets recorded on this device, one placed, one with a linked product.
            var ids = Enumerable.Range(0, 16).Select(x => "GF" + Guid.NewGuid().ToString("N").Substring(0, 15).ToUpperInvariant()).ToList();
            foreach (var id in ids)
            {
                await Session.Resolve<IScanService>().AddNewScanAsync(42, "device-1", id, "753911106", null, AssetQr(id), null);
                await Session.Resolve<IGenericDataService>().AddGenericDataAsync(42, "device-1", id, GenericType.WP, AssetQr(id));
            }
            await Session.Resolve<IGeoLocationService>().AddGeolocationAsync(42, "device-1", ids[0], GpsMeasurementType.Mobile, 8.63, 47.69, 402, 3, 5);
            await Session.Resolve<ILinkedProductService>().AddProductListAsync(new LinkedProduct { ScanId = ids[1], Ref = "7611520000017", Rank = 1, UserId = 42, DeviceId = "device-1", Date = DateTime.UtcNow });

            var welcome = await HomeAsync();
            Assert.Equal(15, welcome.ProductList.Count);
            welcome.GetNextCommand.Execute(null);
            await Session.WaitUntilAsync(() => welcome, x => !x.IsRefreshing && x.ProductList.Count == 16);
            welcome.GetNextCommand.Execute(null);
            await Session.WaitUntilAsync(() => welcome, x => !x.IsRefreshing);
            Assert.Equal(ids.OrderBy(x => x), welcome.ProductList.Select(x => x.Id).OrderBy(x => x));
            var items = welcome.ProductList.ToDictionary(x => x.Id);
            Assert.Equal((ModuleStatus.Done, ModuleStatus.None), (items[ids[0]].GPS, items[ids[0]].JobData));
            Assert.Equal((ModuleStatus.None, ModuleStatus.Done), (items[ids[1]].GPS, items[ids[1]].JobData));
            Assert.False(items[ids[2]].IsSync);

            welcome.ProductClickCommand.Execute(items[ids[2]]);
            await WorkAsync();
            Assert.Equal(ids[2], CurrentScan.Id);

            // Pull to refresh (the gesture sets the view's IsRefreshing) goes through the sync and back to the list, loaded again.
            welcome = await HomeAsync();
            var added = "GF" + Guid.NewGuid().ToString("N").Substring(0, 15).ToUpperInvariant();
            await Session.Resolve<IScanService>().AddNewScanAsync(42, "device-1", added, "753911106", null, AssetQr(added), null);
            await Session.Resolve<IGenericDataService>().AddGenericDataAsync(42, "device-1", added, GenericType.WP, AssetQr(added));
            var reloaded = ReloadedAsync(welcome);
            Session.ShownPage.Descendants().OfType<RefreshView>().Single().IsRefreshing = true;
            Assert.Equal(AppResources.tv_sync, (await Session.AnswerAsync(AppResources.yes)).Title);
            await reloaded;
            Assert.Contains(added, welcome.ProductList.Select(x => x.Id));

            // Clearing empties the list, forgets the current asset, then drops the asset tables
            // and makes them again (Torque is the last of them), not to be read meanwhile.
            // The shared connection's tracer (of whichever container opened it) also tells the test.
            var connection = (SQLite.SQLiteAsyncConnection)typeof(TraceApp.DAL.SQLiteService).GetField("_connection", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var tracer = connection.Tracer;
            var made = new TaskCompletionSource<bool>();
            connection.Tracer = x =>
            {
                tracer(x);
                if (x.Contains("create table if not exists \"Torque\""))
                {
                    made.TrySetResult(true);
                }
            };
            welcome.ClearListCommand.Execute(null);
            await Session.AnswerAsync(AppResources.yes);
            await made.Task.WaitAsync(AppSession.Timeout);
            connection.Tracer = tracer;
            Assert.True(welcome.IsNoData);
            Assert.Null(CurrentScan);
            Assert.Empty((await HomeAsync()).ProductList);
        }
    }

    public class JobDataTests : ScanJobTest, IClassFixture<AppSession>
    {
        public JobDataTests(AppSession session) : base(session)
        {
        }

        [Fact]
        public async Task JobFromTheServerAndItsQrThenLinkedProductsRankedAndSaved()
        {
            await OpenScannerAsync();
            var other = AssetQr();
            Scan(BarcodeFormat.QR_CODE, AssetQr());
            var job = await JobDataAsync();
            var id = CurrentScan.Id;
            // This installer's open jobs, with their sites, as the server gave them.
            Assert.Equal(new[] { "HR-501 Gas main", "NP-502 Water line" }, job.JobsList.Select(x => x.Name));
            job.SelectedJob = job.JobsList[1];
            Assert.Equal("North Plant", job.SiteName);

            // The job's QR fills the job in.
            job.JobName.Model = "";
            job.ScanJobCommand.Execute(null);
            await PageAsync<ScanJobQrViewModel>(x => x.IsScanning && x.IsAnalyzing);
            Scan(BarcodeFormat.QR_CODE, "HR-501 Gas main");
            job = await PageAsync<JobDataViewModel>(x => x.JobName.Model == "HR-501 Gas main");
            Assert.Equal("Harbour Road", job.SiteName);
            job.SketchNumber.Model = "SK-7";
            job.ValidateCommand.Execute(null);
            var data = Session.Resolve<IGenericDataService>();
            await Session.WaitUntilAsync(() => data.GetGenericDataAsync(id, GenericType.Sketch).Result, x => x != "");
            Assert.Equal(("501", "HR-501 Gas main", "SK-7"), (await data.GetGenericDataAsync(id, GenericType.JobId), await data.GetGenericDataAsync(id, GenericType.JobName), await data.GetGenericDataAsync(id, GenericType.Sketch)));
            job.OpenUriCommand.Execute(job.SelectedJob.DocumentUrls.Single().Url);
            Assert.EndsWith("/files/job_501_order.jpg", Session.DeviceLog("browser.log").Last());

            // Linked products: a product by its EAN, a component by its traceability code,
            // another asset by its QR; each saved at the next rank.
            job.LinkProductCommand.Execute(null);
            var links = await PageAsync<LinkProductViewModel>(x => x.ProductList.Count == 1);
            await LinkAsync(links, BarcodeFormat.EAN_13, "7611520000017", true);
            await LinkAsync(links, BarcodeFormat.DATA_MATRIX, Traceability("ITEM9"), true);
            await LinkAsync(links, BarcodeFormat.QR_CODE, other, false);
            Assert.Equal(new[] { "Vendor - 753911106\nElectrofusion coupler d110", "GF\nSocket", "GF - 753911106\nElectrofusion coupler d110", null },
                links.ProductList.Select(x => x.Model.Description));

            // Removing the first one moves the others up a rank.
            links.DeleteLinkProductCommand.Execute(links.ProductList[0]);
            await Session.AnswerAsync(AppResources.yes);
            await Session.WaitUntilAsync(() => links, x => x.ProductList.Count == 3);
            var saved = (await Session.Resolve<ILinkedProductService>().GetLinkProductFromScanIdAsync(id)).OrderBy(x => x.Rank).ToList();
            Assert.Equal(new[] { (1, Traceability("ITEM9")), (2, other) }, saved.Select(x => (x.Rank, x.Ref)));
        }

        [Fact]
        public async Task LinkedProductsRemovedAndLinkedInTurnCanAllBeRemoved()
        {
            await OpenScannerAsync();
            Scan(BarcodeFormat.QR_CODE, AssetQr());
            (await JobDataAsync()).LinkProductCommand.Execute(null);
            var links = await PageAsync<LinkProductViewModel>(x => x.ProductList.Count == 1);
            await LinkAsync(links, BarcodeFormat.EAN_13, "7611520000017", true);
            await LinkAsync(links, BarcodeFormat.DATA_MATRIX, Traceability("ITEM9"), true);
            links.DeleteLinkProductCommand.Execute(links.ProductList[0]);
            await Session.AnswerAsync(AppResources.yes);
            await Session.WaitUntilAsync(() => links, x => x.ProductList.Count == 2);
            await LinkAsync(links, BarcodeFormat.QR_CODE, AssetQr(), false);

            // Each removal keeps the other saved links with their rows, down to none.
            foreach (var count in new[] { 2, 1 })
            {
                links.DeleteLinkProductCommand.Execute(links.ProductList[0]);
                await Session.AnswerAsync(AppResources.yes);
                await Session.WaitUntilAsync(() => links, x => x.ProductList.Count == count);
            }
            Assert.Empty(await Session.Resolve<ILinkedProductService>().GetLinkProductFromScanIdAsync(CurrentScan.Id));
        }

        // Scans a code on ScanLinkedView; codes other than a QR are handed back through Next.
        private async Task LinkAsync(LinkProductViewModel links, BarcodeFormat format, string text, bool next)
        {
            var count = links.ProductList.Count;
            links.GoToScanLinkedCommand.Execute(null);
            var scan = await PageAsync<ScanLinkedViewModel>(x => x.IsScanning && x.IsAnalyzing);
            Scan(format, text);
            if (next)
            {
                scan.NoQrCommand.Execute(null);
            }
            await PageAsync<LinkProductViewModel>(x => x == links && x.ValidateCommand.CanExecute(null));
            links.ProductList.Last().Model.Length = 2.5;
            links.ValidateCommand.Execute(null);
            await Session.WaitUntilAsync(() => links, x => x.ProductList.Count == count + 1);
        }
    }

    public class NoQrTests : ScanJobTest, IClassFixture<AppSession>
    {
        public NoQrTests(AppSession session) : base(session)
        {
        }

        [Fact]
        public async Task AProductWithoutQrGetsAVirtualQrFromTheServerAndItsInfoEdited()
        {
            // Nothing scanned: the manual input asks for the codes one by one.
            (await OpenScannerAsync()).NoQrCommand.Execute(null);
            var unavailable = await PageAsync<ScanUnavailableViewModel>(x => x.ManufacturerItems.Any());
            unavailable.GetEANCommand.Execute(null);
            await PageAsync<ScanEANViewModel>(x => x.IsScanning && x.IsAnalyzing);
            Scan(BarcodeFormat.EAN_13, "5901234123457");
            unavailable = await PageAsync<ScanUnavailableViewModel>(x => x.EAN == "5901234123457");
            unavailable.GetTraceabilityCommand.Execute(null);
            var traceability = await PageAsync<ScanEANAndTraceabilityViewModel>(x => x.IsScanning && x.IsAnalyzing);
            // A label read only in part is refused and the screen waits for a whole one.
            Scan(BarcodeFormat.CODE_128, "~01-2]0]GF]03");
            Assert.Equal(AppResources.traceability_invalid, (await Session.AnswerAsync()).Message);
            await Session.WaitUntilAsync(() => traceability, x => x.IsAnalyzing);
            Assert.Same(traceability, ((ContentPageBase)Session.ShownPage).Model);
            Scan(BarcodeFormat.CODE_128, Traceability("ITEM9"));
            unavailable = await PageAsync<ScanUnavailableViewModel>(x => x.Traceability == Traceability("ITEM9"));
            unavailable.ArtRef = "PX-77";
            unavailable.NextCommand.Execute(null);

            // An unknown product: the label takes the codes given and the decoded traceability.
            var info = await PageAsync<ProductInfoViewModel>(x => x.IsSubmitBackVisible);
            Assert.Equal(("GF", "PX-77", "5901234123457", "Socket", "A12345"), (info.Manufacturer, info.ArtRef, info.EAN.Model, info.Traceability.Component, info.Traceability.BatchNumber));
            info.SubmitCommand.Execute(null);
            await JobDataAsync();
            var temporary = CurrentScan.Id;
            Assert.StartsWith("VQR", temporary);
            var products = Session.Resolve<IProductService>();
            var label = await products.GetVirualQrCode(temporary);
            Assert.Equal((ManufacturerType.Other, "PX-77", "5901234123457", Traceability("ITEM9")), (label.Type, label.ArticleRef, label.Ean, label.Traceability));

            // The sync exchanges the device's id for one the server hands out.
            var welcome = await HomeAsync();
            var reloaded = ReloadedAsync(welcome);
            Session.ShownPage.Descendants().OfType<RefreshView>().Single().IsRefreshing = true;
            await Session.AnswerAsync(AppResources.yes);
            await reloaded;
            var id = CurrentScan.Id;
            Assert.Contains(id, (await AppSession.Server.StateAsync())["VirtualQrIds"].Select(x => (string)x));
            Assert.Null(await products.GetVirualQrCode(temporary));

            // Opened from the list under that id, its product info read from WorkView, edited and
            // saved again.
            welcome.ProductClickCommand.Execute(welcome.ProductList.Single(x => x.Id == id));
            (await WorkAsync(x => CurrentScan.Id == id)).GotoProductInfoCommand.Execute(null);
            info = await PageAsync<ProductInfoViewModel>(x => x.IsResetEditVisible);
            Assert.Equal(("PX-77", "5901234123457", "A12345"), (info.ArtRef, info.EAN.Model, info.Traceability.BatchNumber));
            info.EditCommand.Execute(null);
            info.EAN.Model = "5901234123464";
            info.SubmitCommand.Execute(null);
            await JobDataAsync();
            Assert.Equal(("5901234123464", id), ((await products.GetVirualQrCode(id)).Ean, CurrentScan.Id));
        }
    }

    public class WorkHubTests : ScanJobTest, IAsyncLifetime
    {
        public WorkHubTests() : base(new AppSession())
        {
        }

        /// <summary>
        /// Signed in with the basic licence (no torque, no as-built drawings) and its crew.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Chosen as soon as the sign-in data preselects the first licence, before Next.
            var entry = await Session.LaunchAsync();
            entry.PropertyChanged += (s, e) =>
            {
                if (entry.SelectedLicence?.id == 10)
                {
                    entry.SelectedLicence = entry.LicencesItems.Single(x => x.id == 11);
                }
            };
            await Session.SignInAsync();
        }

        public Task DisposeAsync() => Session.DisposeAsync();

        [Fact]
        public async Task TheFlowLeadsToTheRequiredStepAndWorkViewShowsTheModulesAllowed()
        {
            // A new asset: the guided flow opens the first required step of the server's sequence.
            await OpenScannerAsync();
            Scan(BarcodeFormat.QR_CODE, AssetQr());
            var job = await JobDataAsync();
            Assert.True(Session.Resolve<IFlowModel>().CanNavigateToNextStep());
            job.SelectedJob = job.JobsList.Single(x => x.Name == "NP-511 Basic job");
            job.ValidateCommand.Execute(null);
            // Saved after the id: the job's name, which WorkView's job-data badge counts (empty
            // while there is none).
            var data = Session.Resolve<IGenericDataService>();
            await Session.WaitUntilAsync(() => data.GetGenericDataAsync(CurrentScan.Id, GenericType.Job).Result, x => x != "");
            Assert.Equal("511", await data.GetGenericDataAsync(CurrentScan.Id, GenericType.JobId));

            // The flow ends here; the buttons in the sequence's order, job data done.
            job.GoToWorkCommand.Execute(null);
            var work = await WorkAsync(x => x.WorkViewButtonBindings.Any(b => b.IsCompleted) && !Session.Resolve<IFlowModel>().CanNavigateToNextStep());
            Assert.Equal(new[] { FlowKey.JobData, FlowKey.Welding, FlowKey.GeoPosition, FlowKey.QualityCheck, FlowKey.Notification, FlowKey.Torque, FlowKey.AssetDocument, FlowKey.Ndt },
                work.WorkViewButtonBindings.Select(x => x.ButtonType));
            Assert.Equal(new[] { FlowKey.JobData }, work.WorkViewButtonBindings.Where(x => x.IsCompleted).Select(x => x.ButtonType));

            // Torque and as-built drawings are off in this licence.
            work.WorkViewButtonBindings.Single(x => x.ButtonType == FlowKey.Torque).OnClickCommand.Execute(null);
            Assert.Equal(AppResources.disabled_feature, (await Session.AnswerAsync()).Message);
            work.GoToABDCommand.Execute(null);
            Assert.Equal(AppResources.disabled_feature, (await Session.AnswerAsync()).Message);
            work.WorkViewButtonBindings.Single(x => x.ButtonType == FlowKey.GeoPosition).OnClickCommand.Execute(null);
            await PageAsync<GeoPositionViewModel>(x => true);
        }
    }
}
