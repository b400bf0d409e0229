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
    /// J9 geo-position: WorkView's geo-position button, the position sources, finding it again.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class GeoPositionTests : IClassFixture<AppSession>
    {
        private readonly AppSession _session;

        public GeoPositionTests(AppSession session)
        {
            _session = session;
            foreach (var name in new[] { "gps.txt", "nmea.txt", "bluetooth.txt", "permissions.txt", "compass.txt", "toasts.log", "launches.log" })
            {
                File.Delete(Path.Combine(session.AppData, "device", name));
            }
        }

        /// <summary>
        /// An NMEA sentence with its checksum.
        /// </summary>
        private static string Nmea(string body) => $"${body}*{body.Aggregate(0, (sum, c) => sum ^ c):X2}";

        private string[] Toasts => _session.DeviceLog("toasts.log").Select(x => x.Split('\t')[1]).ToArray();

        /// <summary>
        /// A new asset recorded through the scan service and made current as Welcome does, WorkView,
        /// then its geo-position button.
        /// </summary>
        private async Task<(string Id, GeoPositionViewModel Model)> OpenGeoPositionAsync()
        {
            var id = "GF" + Guid.NewGuid().ToString("N").Substring(0, 15).ToUpperInvariant();
            var ui = _session.Resolve<IUiService>();
            await _session.Resolve<IScanService>().AddNewScanAsync(ui.GetProperty<User>("UserProperty").UserId, "device", id, "753911106", null, id, null);
            await ui.SavePropertyAsync("ScanProperty", new ScanProperty { Id = id, Art = "753911106", QR = id }, false);
            await _session.Resolve<INavigationService>().NavigateAsync<WorkViewModel>();
            (await _session.WaitForPageAsync<WorkViewModel>()).GotoGeoPositionCommand.Execute(null);
            return (id, await _session.WaitForPageAsync<GeoPositionViewModel>());
        }

        private Task<Geolocation> StoredAsync(string id, GpsMeasurementType source) =>
            _session.WaitUntilAsync(() => _session.Resolve<IGeoLocationService>().GetGeolocationAsync(id, source).Result);

        private static T Renderer<T>(T renderer, Xamarin.Forms.Maps.Map map, out GoogleMap native) where T : MapRenderer
        {
            ((IVisualElementRenderer)renderer).SetElement(map);
            native = (GoogleMap)typeof(MapRenderer).GetProperty("NativeMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);
            return renderer;
        }

        [Fact]
        public async Task PhoneGpsPositionIsRecordedFoundAgainWithTheServersThresholdsAndSentAtSync()
        {
            _session.WriteDeviceFile("gps.txt", "47.6951;8.6348;402.5;4\n");
            var (id, geo) = await OpenGeoPositionAsync();
            Assert.Equal(GpsMeasurementType.Mobile, geo.SelectedSource.Source);
            Assert.Contains(geo.SourceItems, x => x.Source == GpsMeasurementType.GnssRtk);
            geo.FittingCommand.Execute(null);
            var gps = await _session.WaitForPageAsync<GpsMeasurementViewModel>(x => x.GeoPosition.Model != null);
            var map = ((Grid)((ContentPageBase)_session.ShownPage).FlowContent).Children.OfType<CustomMap>().Single();
            Assert.Equal(47.6951, Assert.Single(map.Pins).Position.Latitude);
            gps.SubmitCommand.Execute(null);
            var stored = await StoredAsync(id, GpsMeasurementType.Mobile);
            Assert.Equal((47.6951, 8.6348, 4.0, (double?)null), (stored.Latitude, stored.Longitude, stored.Accuracy, stored.High));
            gps.BackCommand.Execute(null);
            geo = await _session.WaitForPageAsync<GeoPositionViewModel>(x => x.GeoPosition != null);
            Assert.Equal(8.6348, geo.GeoPosition.Longitude);

            // Standing 5.6 m south of it, facing east: the second band (D2 3 m < d < D1 10 m).
            _session.WriteDeviceFile("gps.txt", "47.69505;8.6348;402.5;2\n");
            _session.WriteDeviceFile("compass.txt", "90\n");
            geo.FindCommand.Execute(null);
            var find = await _session.WaitForPageAsync<FindGeoPositionViewModel>(x => !x.IsLoading);
            Assert.Equal((10.0, 3.0, 0.5), (find.FindParameters.D1, find.FindParameters.D2, find.FindParameters.D3));
            Assert.InRange(find.Distance, 5.5, 5.6);
            Assert.Equal((AppResources.find_text_guide, (Color)Application.Current.Resources["purple"], false), (find.GuideText, find.IndicatorColor, find.IsWarning));
            // The target lies north: the needle turns a quarter left of the heading.
            Assert.Equal((90.0, 270.0), (find.CompassProp, Math.Round(find.Bearing, 3)));
            var findMap = _session.ShownPage.FindByName<CustomFindGPSMap>("GpsMap");
            await _session.WaitUntilAsync(() => findMap.Pins.Count == 2 ? findMap.Pins : null);
            Assert.Equal(new[] { FindGeoPositionViewModel.CURRENT_POSITION_LABEL, FindGeoPositionViewModel.TARGET_LABEL }, findMap.Pins.Select(x => x.Label).OrderBy(x => x));
            Assert.Equal("#702FA0", find.Pins.Single(x => x.Label == FindGeoPositionViewModel.TARGET_LABEL).IconColor);
            find.BackCommand.Execute(null);
            await _session.WaitForPageAsync<GeoPositionViewModel>();
            Assert.DoesNotContain("NullReferenceException", _session.Log);

            // Welcome's pull-to-refresh syncs: the tracking carries the position.
            await _session.Resolve<INavigationService>().NavigateAsync<WelcomeViewModel>();
            (await _session.WaitForPageAsync<WelcomeViewModel>()).RefreshCommand.Execute(null);
            await _session.AnswerAsync();
            var sent = await _session.WaitUntilAsync(() => AppSession.Server.StateAsync().Result["Trackings"].SingleOrDefault(x => (string)x["Id"] == id));
            var location = sent["Tracking"]["Geolocations"].Single();
            Assert.Equal(((int)GpsMeasurementType.Mobile, 47.6951), ((int)location["Source"], (double)location["Latitude"]));
        }

        [Fact]
        public async Task GnssReceiverPositionIsRecordedFromItsNmeaSentencesWithHeightAndAccuracy()
        {
            _session.WriteDeviceFile("gps.txt", "47.6951;8.6348;402.5;4\n");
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
            Assert.Equal((47.695167, 8.634833, 403.25, 0.02), (Math.Round(precise.Latitude, 6), Math.Round(precise.Longitude, 6), precise.Altitude, Math.Round(precise.PositionAccuracy.Value, 6)));
            gps.SubmitCommand.Execute(null);
            var stored = await StoredAsync(id, GpsMeasurementType.GnssRtk);
            Assert.Equal((403.25, 0.02), (stored.High, Math.Round(stored.HighAccuracy.Value, 6)));
            gps.BackCommand.Execute(null);
            geo = await _session.WaitForPageAsync<GeoPositionViewModel>(x => x.GeoPosition is PrecisePosition);
            Assert.Equal(403.25, ((PrecisePosition)geo.GeoPosition).Altitude);

            // The next asset opens on the phone's GPS, whose plain position is saved as such.
            (id, geo) = await OpenGeoPositionAsync();
            geo.FittingCommand.Execute(null);
            gps = await _session.WaitForPageAsync<GpsMeasurementViewModel>(x => x.GeoPosition.Model != null);
            gps.SubmitCommand.Execute(null);
            Assert.Equal(47.6951, (await StoredAsync(id, GpsMeasurementType.Mobile)).Latitude);
        }
}
}
