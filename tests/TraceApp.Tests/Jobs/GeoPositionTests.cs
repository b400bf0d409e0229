using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using TraceApp.Business;
using TraceApp.Droid.ControlRenderer;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Tests.Business;
using TraceApp.UserControl;
using TraceApp.Abstract;
using TraceApp.Utils;
using TraceApp.ViewModels;
using TraceApp.Views;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TraceApp.Tests.Jobs
{
    /// <summary>
    /// Geo-position: WorkView's geo-position button, the position sources, finding it again.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class GeoPositionTests : IClassFixture<AppSession>
    {
        /// <summary>
        /// The class fixture: one signed-in app whose database and device folder every test of this
        /// class shares, so assets and settings left by earlier tests stay visible.
        /// </summary>
        private readonly AppSession _session;

        public GeoPositionTests(AppSession session)
        {
            _session = session;
            // xUnit builds the class anew for each test, so this runs before every test; emptying
            // toasts.log and launches.log is what lets the exact toast counts below count only the
            // current test's toasts.
            foreach (var name in new[] { "gps.txt", "nmea.txt", "bluetooth.txt", "permissions.txt", "compass.txt", "toasts.log", "launches.log" })
            {
                File.Delete(Path.Combine(session.AppData, "device", name));
            }
        }

        /// <summary>
        /// An NMEA sentence with its checksum.
        /// </summary>
        private static string Nmea(string body) => $"${body}*{body.Aggregate(0, (sum, c) => sum ^ c):X2}";

        /// <summary>
        /// Keeps the text after the first tab of each toasts.log line; a line with no tab makes the
        /// index fail.
        /// </summary>
        private string[] Toasts => _session.DeviceLog("toasts.log").Select(x => x.Split('\t')[1]).ToArray();

        /// <summary>
        /// A new asset recorded through the scan service and made current as Welcome does, WorkView,
        /// then its geo-position button.
        /// </summary>
        private Task<(string Id, GeoPositionViewModel Model)> OpenGeoPositionAsync() => OpenGeoPositionAsync(_session);

        /// <summary>
        /// The asset id is "GF" followed by the first 15 hex digits of a new Guid, upper-cased, so
        /// each call records an asset the shared database has not seen; saving ScanProperty makes
        /// it the asset WorkView opens on.
        /// </summary>
        internal static async Task<(string Id, GeoPositionViewModel Model)> OpenGeoPositionAsync(AppSession session)
        {
            var id = "GF" + Guid.NewGuid().ToString("N").Substring(0, 15).ToUpperInvariant();
            var ui = session.Resolve<IUiService>();
            await session.Resolve<IScanService>().AddNewScanAsync(ui.GetProperty<User>("UserProperty").UserId, "device", id, "753911106", null, id, null);
            await ui.SavePropertyAsync("ScanProperty", new ScanProperty { Id = id, Art = "753911106", QR = id }, false);
            await session.Resolve<INavigationService>().NavigateAsync<WorkViewModel>();
            // Its new navigation clears the history (WorkView's OnNavigatedTo) before its buttons go on.
            (await session.WaitForPageAsync<WorkViewModel>(x => Shell.Current.Navigation.NavigationStack.Count == 2
                && Shell.Current.Navigation.NavigationStack[1] == session.ShownPage)).GotoGeoPositionCommand.Execute(null);
            // Returns the id for the later StoredAsync and generic data lookups, together with the
            // GeoPosition view model once its page has appeared.
            return (id, await session.WaitForPageAsync<GeoPositionViewModel>());
        }

        /// <summary>
        /// Polls every 50 ms, for up to the session's 30 s, until the service returns a stored
        /// position for this asset and source; the task is waited on inside the synchronous value
        /// delegate.
        /// </summary>
        private Task<Geolocation> StoredAsync(string id, GpsMeasurementType source) =>
            _session.WaitUntilAsync(() => _session.Resolve<IGeoLocationService>().GetGeolocationAsync(id, source).Result);

        /// <summary>
        /// Hands the Forms map to a renderer the test built, then reads MapRenderer's non-public
        /// NativeMap by reflection, so the test can click the GoogleMap as a user's tap would.
        /// </summary>
        private static T Renderer<T>(T renderer, Xamarin.Forms.Maps.Map map, out GoogleMap native) where T : MapRenderer
        {
            ((IVisualElementRenderer)renderer).SetElement(map);
            native = (GoogleMap)typeof(MapRenderer).GetProperty("NativeMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);
            return renderer;
        }

        [Fact]
        public async Task PhoneGpsPositionIsRecordedFoundAgainWithTheServersThresholdsAndSentAtSync()
        {
            // The stored Mobile position below takes 47.6951 and 8.6348 from the first two fields
            // and 4 as its accuracy, and it keeps no height even though the third field gives
            // 402.5.
            _session.WriteDeviceFile("gps.txt", "47.6951;8.6348;402.5;4\n");
            var (id, geo) = await OpenGeoPositionAsync();
            Assert.Equal(GpsMeasurementType.Mobile, geo.SelectedSource.Source);
            Assert.Contains(geo.SourceItems, x => x.Source == GpsMeasurementType.GnssRtk);
            geo.FittingCommand.Execute(null);
            var gps = await _session.WaitForPageAsync<GpsMeasurementViewModel>(x => x.GeoPosition.Model != null);
            // The measurement page's map is the one CustomMap among its Grid's children; Single
            // fails if there are none or several.
            var map = ((Grid)((ContentPageBase)_session.ShownPage).FlowContent).Children.OfType<CustomMap>().Single();
            Assert.Equal(47.6951, Assert.Single(map.Pins).Position.Latitude);
            gps.SubmitCommand.Execute(null);
            var stored = await StoredAsync(id, GpsMeasurementType.Mobile);
            // Tuples compare field by field, so one assertion covers latitude, longitude, the 4.0
            // accuracy and the null height.
            Assert.Equal((47.6951, 8.6348, 4.0, (double?)null), (stored.Latitude, stored.Longitude, stored.Accuracy, stored.High));
            gps.BackCommand.Execute(null);
            geo = await _session.WaitForPageAsync<GeoPositionViewModel>(x => x.GeoPosition != null);
            Assert.Equal(8.6348, geo.GeoPosition.Longitude);

            // Standing 5.6 m south of it, facing east: the second band (D2 3 m < d < D1 10 m).
            _session.WriteDeviceFile("gps.txt", "47.69505;8.6348;402.5;2\n");
            _session.WriteDeviceFile("compass.txt", "90\n");
            geo.FindCommand.Execute(null);
            var find = await _session.WaitForPageAsync<FindGeoPositionViewModel>(x => !x.IsLoading);
            // These thresholds are expected from the test server's find parameters.
            Assert.Equal((10.0, 3.0, 0.5), (find.FindParameters.D1, find.FindParameters.D2, find.FindParameters.D3));
            // 0.00005 degrees of latitude at about 111,195 m a degree is 5.56 m, which lies in the
            // asserted range and between D2 3 m and D1 10 m.
            Assert.InRange(find.Distance, 5.5, 5.6);
            Assert.Equal((AppResources.find_text_guide, (Color)Application.Current.Resources["purple"], false), (find.GuideText, find.IndicatorColor, find.IsWarning));
            // The target lies north: the needle turns a quarter left of the heading.
            Assert.Equal((90.0, 270.0), (find.CompassProp, Math.Round(find.Bearing, 3)));
            var findMap = _session.ShownPage.FindByName<CustomFindGPSMap>("GpsMap");
            // The find map gets its pins after loading, so the test polls until both are there
            // before reading the labels.
            await _session.WaitUntilAsync(() => findMap.Pins.Count == 2 ? findMap.Pins : null);
            Assert.Equal(new[] { FindGeoPositionViewModel.CURRENT_POSITION_LABEL, FindGeoPositionViewModel.TARGET_LABEL }, findMap.Pins.Select(x => x.Label).OrderBy(x => x));
            Assert.Equal("#702FA0", find.Pins.Single(x => x.Label == FindGeoPositionViewModel.TARGET_LABEL).IconColor);
            find.BackCommand.Execute(null);
            await _session.WaitForPageAsync<GeoPositionViewModel>();
            // Back stops the beeps, and the page's leaving stops them again without failing.
            await _session.WaitUntilAsync(() => _session.Log.Contains("Page disappear: TraceApp.Views.FindGeoPositionView") ? _session : null);
            // Log holds every line since the session began, so a NullReferenceException from an
            // earlier test of this class fails this assertion too.
            Assert.DoesNotContain("NullReferenceException", _session.Log);

            // Welcome's pull-to-refresh syncs: the tracking carries the position.
            await _session.Resolve<INavigationService>().NavigateAsync<WelcomeViewModel>();
            (await _session.WaitForPageAsync<WelcomeViewModel>()).RefreshCommand.Execute(null);
            // Accepts the oldest dialog the refresh raised (Cancel if it has no Accept button) so
            // the sync goes on.
            await _session.AnswerAsync();
            // SingleOrDefault gives null until the server holds a tracking with this id, which
            // keeps the poll going; two trackings with the same id would throw.
            var sent = await _session.WaitUntilAsync(() => AppSession.Server.StateAsync().Result["Trackings"].SingleOrDefault(x => (string)x["Id"] == id));
            var location = sent["Tracking"]["Geolocations"].Single();
            Assert.Equal(((int)GpsMeasurementType.Mobile, 47.6951), ((int)location["Source"], (double)location["Latitude"]));
        }

        [Fact]
        public async Task GnssReceiverPositionIsRecordedFromItsNmeaSentencesWithHeightAndAccuracy()
        {
            _session.WriteDeviceFile("gps.txt", "47.6951;8.6348;402.5;4\n");
            // Each line is a paired device, listed in this order by NmeaDevices; the receiver is
            // the second entry.
            _session.WriteDeviceFile("bluetooth.txt", "Headset\nGS18 T 3471\n");
            // RTK fixed at 47 41.7100 N, 8 38.0900 E, 403.25 m; GST errors 0.012 and 0.016 m.
            _session.WriteDeviceFile("nmea.txt", string.Join("\r\n",
                Nmea("GPGST,101500.00,0.020,0.015,0.010,30.0,0.012,0.016,0.025"),
                Nmea("GPGGA,101500.00,4741.7100,N,00838.0900,E,4,14,0.7,403.25,M,47.9,M,1.0,0000"),
                "$GPGGA,garbled*00"));
            var (id, geo) = await OpenGeoPositionAsync();
            geo.SelectedSource = geo.SourceItems.Single(x => x.Source == GpsMeasurementType.GnssRtk);
            await _session.WaitUntilAsync(() => geo.NmeaDevice, x => geo.IsPreciseGeoPosition);
            Assert.Equal(new[] { "Headset", "GS18 T 3471" }, geo.NmeaDevices.Select(x => x.DisplayName));
            geo.NmeaDevice = geo.NmeaDevices[1];
            geo.FittingCommand.Execute(null);
            var gps = await _session.WaitForPageAsync<GpsMeasurementViewModel>(x => x.GeoPosition.Model != null);
            Assert.Contains("Connecting with GS18 T 3471", Toasts);
            var precise = Assert.IsType<PrecisePosition>(gps.GeoPosition.Model);
            // Degrees and minutes give 47 + 41.71/60 = 47.695167 and 8 + 38.09/60 = 8.634833. The
            // GST sentence's latitude and longitude errors give sqrt(0.012^2 + 0.016^2) = 0.02 m
            // as the accuracy.
            Assert.Equal((47.695167, 8.634833, 403.25, 0.02), (Math.Round(precise.Latitude, 6), Math.Round(precise.Longitude, 6), precise.Altitude, Math.Round(precise.PositionAccuracy.Value, 6)));
            gps.SubmitCommand.Execute(null);
            var stored = await StoredAsync(id, GpsMeasurementType.GnssRtk);
            // The stored height accuracy is that same 0.02, not the 0.025 that ends the GST
            // sentence.
            Assert.Equal((403.25, 0.02), (stored.High, Math.Round(stored.HighAccuracy.Value, 6)));
            gps.BackCommand.Execute(null);
            geo = await _session.WaitForPageAsync<GeoPositionViewModel>(x => x.GeoPosition is PrecisePosition);
            Assert.Equal(403.25, ((PrecisePosition)geo.GeoPosition).Altitude);

            // The next asset opens on the phone's GPS, whose plain position is saved as such.
            (id, geo) = await OpenGeoPositionAsync();
            // No source is chosen here: the new asset's page starts on the phone's GPS again, not
            // on the receiver picked for the previous asset.
            geo.FittingCommand.Execute(null);
            gps = await _session.WaitForPageAsync<GpsMeasurementViewModel>(x => x.GeoPosition.Model != null);
            gps.SubmitCommand.Execute(null);
            Assert.Equal(47.6951, (await StoredAsync(id, GpsMeasurementType.Mobile)).Latitude);
        }

        [Fact]
        public async Task GnssReceiverIsListedAndChosenWithThePhonesLocationOff()
        {
            // gps.txt was deleted by the constructor, so the phone's location is off while the
            // receiver is still paired.
            _session.WriteDeviceFile("bluetooth.txt", "GS18 T 3471\n");
            var (_, geo) = await OpenGeoPositionAsync();
            geo.SelectedSource = geo.SourceItems.Single(x => x.Source == GpsMeasurementType.GnssRtk);
            await _session.WaitUntilAsync(() => geo.NmeaDevice, x => geo.IsPreciseGeoPosition);
            Assert.Equal(new[] { "GS18 T 3471" }, geo.NmeaDevices.Select(x => x.DisplayName));
            Assert.Empty(Toasts);
        }

        [Fact]
        public async Task ManualPositionIsTappedOnTheMapWithoutGpsAndFindingItNeedsTheGps()
        {
            var (id, geo) = await OpenGeoPositionAsync();
            geo.SelectedSource = geo.SourceItems.Single(x => x.Source == GpsMeasurementType.Manual);
            geo.FittingCommand.Execute(null);
            // No GPS: said, and the map still takes a tap.
            var gps = await _session.WaitForPageAsync<GpsMeasurementViewModel>(x => x.IsManualGPS);
            Assert.Equal(new[] { AppResources.gps_not_available }, Toasts);
            var map = ((Grid)((ContentPageBase)_session.ShownPage).FlowContent).Children.OfType<CustomMap>().Single();
            // The renderer is built by the test with the application context; the native click
            // stands in for a tap on the map.
            Renderer(new CustomMapRenderer(Android.App.Application.Context), map, out var native);
            native.Click(new LatLng(47.7002, 8.6401));
            Assert.Equal((47.7002, 8.6401), (gps.GeoPosition.Model.Latitude, gps.GeoPosition.Model.Longitude));
            // The renderer draws the tapped point as the native map's only marker.
            Assert.Equal(47.7002, Assert.Single(native.Markers).Position.Latitude);
            gps.SubmitCommand.Execute(null);
            Assert.Equal(8.6401, (await StoredAsync(id, GpsMeasurementType.Manual)).Longitude);
            // The recorded point is locked.
            native.Click(new LatLng(47.8, 8.7));
            Assert.Equal(47.7002, gps.GeoPosition.Model.Latitude);
            gps.BackCommand.Execute(null);
            geo = await _session.WaitForPageAsync<GeoPositionViewModel>(x => x.GeoPosition != null);

            // A compass reading is given but gps.txt is still absent, so Find gives the second
            // toast and GeoPosition stays shown.
            _session.WriteDeviceFile("compass.txt", "0\n");
            geo.FindCommand.Execute(null);
            await _session.WaitUntilAsync(() => Toasts.Length == 2 ? Toasts : null);
            Assert.Equal(AppResources.gps_compass_not_available, Toasts.Last());
            await _session.WaitForPageAsync<GeoPositionViewModel>();
        }

        [Fact]
        public async Task RefusedLocationPermissionEndsThePhoneMeasurement()
        {
            _session.WriteDeviceFile("gps.txt", "47.6951;8.6348;402.5;4\n");
            // Location is listed in permissions.txt; the expected outcome is two gps_not_available
            // toasts and a return to GeoPositionView.
            _session.WriteDeviceFile("permissions.txt", "Location\n");
            var (_, geo) = await OpenGeoPositionAsync();
            geo.FittingCommand.Execute(null);
            await _session.WaitUntilAsync(() => Toasts.Length == 2 ? Toasts : null);
            Assert.Equal(new[] { AppResources.gps_not_available, AppResources.gps_not_available }, Toasts);
            await _session.WaitUntilAsync(() => _session.ShownPage as GeoPositionView);
        }

        [Fact]
        public async Task PhoneMeasurementWithoutAFixInTimeGoesBackToTheGeoPositionOnce()
        {
            // The GPS is on but gets no fix.
            _session.WriteDeviceFile("gps.txt", "");
            var (_, geo) = await OpenGeoPositionAsync();
            geo.FittingCommand.Execute(null);
            // The page is held before it leaves so its first navigation can be checked afterwards;
            // that wait gets 40 s because the 20 s timeout comes on top of the navigation.
            var page = await _session.WaitUntilAsync(() => _session.ShownPage as GpsMeasurementView);
            // Its 20 s timeout goes back before its navigation is over.
            await _session.WaitUntilAsync(() => page, x => AppSession.FirstNavigationOver(x), TimeSpan.FromSeconds(40));
            // GeoPosition must be both shown and at the end of the Shell's stack and location,
            // which checks that the timeout's single back navigation ran to completion.
            await _session.WaitForPageAsync<GeoPositionViewModel>(x => _session.ShellNavigationOver());
            Assert.Empty(Toasts);
        }

        [Fact]
        public async Task GnssReceiverNeedsBluetoothPermissionAPairedReceiverAndItsData()
        {
            _session.WriteDeviceFile("gps.txt", "47.6951;8.6348;402.5;4\n");
            // With BLUETOOTH_CONNECT listed, choosing the receiver source gives only the
            // permission toast and lists no device.
            _session.WriteDeviceFile("permissions.txt", "BLUETOOTH_CONNECT\n");
            var (_, geo) = await OpenGeoPositionAsync();
            var rtk = geo.SourceItems.Single(x => x.Source == GpsMeasurementType.GnssRtk);
            geo.SelectedSource = rtk;
            await _session.WaitUntilAsync(() => Toasts.FirstOrDefault());
            Assert.Equal((AppResources.bluetooth_perm_required, 0), (Toasts.Single(), geo.NmeaDevices.Count));
            geo.TrenchDepth.Model = 1.1;
            geo.SubmitCommand.Execute(null);
            Assert.Contains("APPLICATION_DETAILS_SETTINGS", await _session.WaitUntilAsync(() => _session.DeviceLog("launches.log").LastOrDefault()));

            // Granted, no receiver paired.
            File.Delete(Path.Combine(_session.AppData, "device", "permissions.txt"));
            // Choosing another source first makes the receiver a new selection, so its checks run
            // again with the permission now granted.
            geo.SelectedSource = geo.SourceItems[0];
            geo.SelectedSource = rtk;
            // Three toasts so far in this test, the last being nmea_warning, and no precise
            // position is available.
            await _session.WaitUntilAsync(() => Toasts.Length == 3 ? Toasts : null);
            Assert.Equal((AppResources.nmea_warning, false), (Toasts.Last(), geo.IsPreciseGeoPosition));

            // Paired, but it sends nothing.
            _session.WriteDeviceFile("bluetooth.txt", "GS18 T 3471\n");
            geo.SelectedSource = geo.SourceItems[0];
            geo.SelectedSource = rtk;
            await _session.WaitUntilAsync(() => geo.NmeaDevice, x => geo.IsPreciseGeoPosition);
            geo.FittingCommand.Execute(null);
            await _session.WaitUntilAsync(() => Toasts.Length == 5 ? Toasts : null);
            // Skip(3) leaves this step's two toasts: the connection attempt and
            // check_nmea_connection, after which the app stays on GeoPosition.
            Assert.Equal(new[] { "Connecting with GS18 T 3471", AppResources.check_nmea_connection }, Toasts.Skip(3));
            Assert.IsType<GeoPositionViewModel>(((ContentPageBase)_session.ShownPage).Model);
        }

        [Fact]
        public async Task TrenchDepthIsSavedAndRestoredAndDeletedAfterAsking()
        {
            var (id, geo) = await OpenGeoPositionAsync();
            geo.SelectedSource = geo.SourceItems.Single(x => x.Source == GpsMeasurementType.Trenchdepth);
            geo.TrenchDepth.Model = 1.25;
            // With the trench-depth source, Submit is shown and the fitting button is hidden.
            Assert.Equal((false, true), (geo.IsFittingVisible, geo.IsSubmitVisible));
            geo.SubmitCommand.Execute(null);
            var data = _session.Resolve<IGenericDataService>();
            // Saved: Delete takes Submit's place.
            await _session.WaitUntilAsync(() => geo, x => !x.IsSubmitVisible);
            // The depth is kept as generic data under the asset id, as the text "1.25".
            Assert.Equal("1.25", await data.GetGenericDataAsync(id, GenericType.Trenchdepth));

            // Leaving for WorkView and opening geo-position again has to reload both the saved
            // depth and the saved source.
            await _session.Resolve<INavigationService>().GoBackAsync();
            (await _session.WaitForPageAsync<WorkViewModel>()).GotoGeoPositionCommand.Execute(null);
            geo = await _session.WaitForPageAsync<GeoPositionViewModel>(x => x.TrenchDepth.Model == 1.25);
            Assert.Equal(GpsMeasurementType.Trenchdepth, geo.SelectedSource.Source);
            geo.DeleteCommand.Execute(null);
            // AnswerAsync accepts the confirmation, whose message is the are_you_sure text.
            Assert.Equal(AppResources.are_you_sure, (await _session.AnswerAsync()).Message);
            await _session.WaitUntilAsync(() => geo, x => x.IsSubmitVisible);
            Assert.Null(await data.GetGenericDataAsync(id, GenericType.Trenchdepth));
        }
    }

    /// <summary>
    /// Geo-position under a licence without the GNSS-RTK feature.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class GeoPositionLicenceTests
    {
        [Fact]
        public async Task WithoutTheGnssRtkFeatureNoReceiverIsOffered()
        {
            // This session is separate from the class fixture so the test can pick a licence by
            // hand; disposing it stops the app and restores HOME and the console.
            using (var session = new AppSession())
            {
                // LaunchAsync only starts the app and empties the database; InitializeAsync is
                // never run, so the default sign-in with the first licence is skipped.
                var entry = await session.LaunchAsync();
                entry.LoginCommand.Execute(null);
                await session.WaitUntilAsync(() => entry, x => x.EnableSelectionPanel);
                // Picks the licence without enable_gnss_rtk_geo_position; Single fails unless
                // exactly one such licence is offered.
                entry.SelectedLicence = entry.LicencesItems.Single(x => !x.enable_gnss_rtk_geo_position);
                await session.NextAsync(entry);
                var (_, geo) = await GeoPositionTests.OpenGeoPositionAsync(session);
                // Only the three other sources are offered, in this order.
                Assert.Equal(new[] { GpsMeasurementType.Manual, GpsMeasurementType.Mobile, GpsMeasurementType.Trenchdepth }, geo.SourceItems.Select(x => x.Source));
            }
        }
    }
}
