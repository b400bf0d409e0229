/*
 * Runs the whole app on the Android host against the test server through an AppSession, in the
 * AppDataFolder collection. The first test builds a drawing in the form and reads back the link
 * the app launches. It adds points to that drawing, then opens the app's own sketch link the way
 * the drawing app would. From there it checks the list, the server state, the toast, the chart,
 * the point list and the map, and then deletes a server drawing and retrieves it again by search.
 * The second test covers form validation, the missing drawing app and a link that starts a closed
 * app. The third covers a licence without the ABD flag.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.Content;
using AndroidHost;
using BRIRETO.TT.ABD.Common.DTO.Common;
using BRIRETO.TT.ABD.Common.DTO.Data;
using BRIRETO.TT.ABD.Common.ImportExportServices;
using LanriVex.Extensions;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.Business.Services;
using TraceApp.Droid;
using TraceApp.Resx;
using TraceApp.Tests.Business;
using TraceApp.Utils;
using TraceApp.ViewModels;
using TraceApp.Views;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xunit;

namespace TraceApp.Tests.Jobs
{
    /// <summary>
    /// As-built drawings: the list, a new drawing handed to the drawing app and back, its points,
    /// the server's drawings searched and retrieved.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class AbdTests
    {
        /// <summary>
        /// Listing this package in packages.txt makes the app find the drawing app; the second test
        /// leaves the file out and gets the store link for it.
        /// </summary>
        private const string DrawingApp = "com.teltalin.asbuiltdrawingapp";

        [Fact]
        public async Task ANewDrawingGoesToTheDrawingAppComesBackWithItsPointsAndIsShownPostedAndSearchable()
        {
            // Each test has its own signed-in session, because it writes device files and changes
            // local and server drawings.
            using (var session = await AppSession.StartAsync())
            {
                session.WriteDeviceFile("packages.txt", DrawingApp + "\n");
                ((AppShell)session.App.MainPage).AbdCommand.Execute(null);
                // sketch-0001 is there from the start; the same drawing is later found on the
                // server by SK-001.
                var list = await session.WaitForPageAsync<ABDViewModel>(x => !x.IsRefreshing);
                Assert.Equal("Harbour Road main line", list.ABDItemList.Single(x => x.Id == "sketch-0001").DrawingName);
                // The count before adding lets the test check one drawing added and, later, one
                // removed.
                var count = list.ABDItemList.Count;

                list.GoToNewABDCommand.Execute(null);
                var form = await session.WaitForPageAsync<NewABDViewModel>();
                form.JobName.Model = form.JobList.First().Name;
                form.DrawingName.Model = "Quay branch";
                form.SketchNumber.Model = "SK-900";
                form.NextCommand.Execute(null);
                // SingleOrDefault gives null while launches.log has no line, so polling goes on; a
                // second line makes it throw.
                var launch = await session.WaitUntilAsync(() => session.DeviceLog("launches.log").SingleOrDefault());
                Assert.StartsWith("com.teltalin.as-built-drawing-app://sketch?data=", launch);
                // The link is undone step by step: the data query argument, from base64, gunzip,
                // UTF-8, then deserialized with the same options that SketchLink exports with.
                var drawing = new DataImportExportOptions().ImportDeserialization(new Uri(launch).DecodeInfo().QueryArgs["data"].FromBase64Bytes().DecompressGZip().ToUTF8());
                // The construction site name comes from the form's SiteName.
                Assert.Equal(("Quay branch", "SK-900", form.SiteName), (drawing.Name, drawing.SketchNumber, drawing.Measurements.ConstructionSite.Name));

                // The drawing app measured three points and opens the app with the drawing.
                drawing.Measurements.POIs.Add(new AssetPoint { Id = "A1", AssetId = "GF1", LocalPosition = new Vector3 { X = 1, Z = 2 }, WorldPosition = new LatitudeLongitudeAltitude { Latitude = 47.5, Longitude = 8.7 } });
                // One point of each kind: A1 is an asset point, R1 a reference point and P1 a
                // plain point with no world position, so only A1 and R1 get map pins later.
                drawing.Measurements.POIs.Add(new ReferencePoint { Id = "R1", LocalPosition = new Vector3 { X = 3, Z = 4 }, WorldPosition = new LatitudeLongitudeAltitude { Latitude = 47.6, Longitude = 8.8 } });
                drawing.Measurements.POIs.Add(new PointOfInterest { Id = "P1", LocalPosition = new Vector3 { X = 5, Z = 6 } });
                // This is the same link SketchLink builds, opened through an Android intent.
                Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(SketchLink(drawing))));
                // x != list waits for a new list view model, not the one shown before the
                // hand-off.
                var shown = await session.WaitForPageAsync<ABDViewModel>(x => x != list && !x.IsRefreshing);
                var item = shown.ABDItemList.Single(x => x.Id == drawing.DataId);
                Assert.Equal(("Quay branch", count + 1), (item.DrawingName, shown.ABDItemList.Count));
                // The server state holds posted drawings under "Sketches"; this one must carry all
                // three points.
                var posted = (await AppSession.Server.StateAsync())["Sketches"].Single(x => (string)x["DataId"] == drawing.DataId);
                Assert.Equal(3, posted["Measurements"]["POIs"].Count());
                // Each toasts.log line is the length, a tab, then the message.
                Assert.Contains("Short\t" + AppResources.abddrawing_sent_to_server, session.DeviceLog("toasts.log"));

                // Its sketch (local X against Z), its points by kind, its pins.
                item.PlanABDCommand.Execute(null);
                var sketch = await session.WaitForPageAsync<ABDSketchViewModel>();
                // The chart sits in the grid that is the first child of the page's root grid.
                var chart = ((Grid)((Grid)((ContentPage)session.ShownPage).Content).Children[0]).Children.OfType<SfChart>().Single();
                // Each point is read as "text x y" through its series' binding paths; A1 with X=1,
                // Z=2 gives "A1 1 2", and the series come out as P1, R1, A1.
                Assert.Equal(new[] { "P1 5 6", "R1 3 4", "A1 1 2" }, chart.Series.SelectMany(s => s.ItemsSource.Cast<ChartData>().Select(x => $"{x.Text} {Value(x, s.XBindingPath)} {Value(x, s.YBindingPath)}")));
                sketch.GoBackCommand.Execute(null);
                await session.WaitForPageAsync<ABDViewModel>();
                item.AssetListABDCommand.Execute(null);
                var points = await session.WaitForPageAsync<ABDItemListViewModel>(x => !x.ViewLoading && !x.ListEmpty);
                // The list gives A1, P1, R1, not the order the points were added in (A1, R1, P1).
                Assert.Equal(new[] { "A1", "P1", "R1" }, points.ABDAssets.Cast<PointOfInterest>().Select(x => x.Id));
                // Turning ShowAssets off drops the asset point A1.
                points.ShowAssets = false;
                Assert.Equal(new[] { "P1", "R1" }, points.ABDAssets.Cast<PointOfInterest>().Select(x => x.Id));
                points.GoBackCommand.Execute(null);
                await session.WaitForPageAsync<ABDViewModel>();
                item.MapCommand.Execute(null);
                var map = await session.WaitForPageAsync<AssetMapViewModel>();
                // Pins are labelled by kind, carry the point id as Address, and take the latitude
                // of the world position.
                Assert.Equal(new[] { "Asset Point A1 47.5", "Reference Point R1 47.6" }, map.CustomPins.Select(x => $"{x.Label} {x.Address} {x.Position.Latitude}"));
                map.BackCommand.Execute(null);

                // The server's drawing, deleted here, is found by its sketch number and retrieved.
                await session.WaitForPageAsync<ABDViewModel>();
                shown.ABDItemList.Single(x => x.Id == "sketch-0001").DeleteCommand.Execute(null);
                // Delete asks first; AnswerAsync accepts, and the list drops back to the starting
                // count.
                await session.AnswerAsync();
                await session.WaitUntilAsync(() => shown, x => x.ABDItemList.Count == count);
                shown.RetrieveAbdCommand.Execute(null);
                var search = await session.WaitForPageAsync<ABDSearchViewModel>();
                // The search by sketch number SK-001 finds the drawing that was just deleted.
                search.SearchRequest.SketchNumber = "SK-001";
                search.SearchCommand.Execute(null);
                var results = await session.WaitForPageAsync<ABDSearchResultViewModel>(x => !x.IsSearching);
                Assert.Equal("Harbour Road main line", Assert.Single(results.Results).DrawingName);
                results.Results[0].ClickCommand.Execute(null);
                // Choosing the result and adding it brings back the same list instance with one
                // more drawing, and the service's local store agrees.
                results.AddCommand.Execute(null);
                await session.WaitForPageAsync<ABDViewModel>(x => x == shown && x.ABDItemList.Count == count + 1);
                Assert.Equal(count + 1, (await session.Resolve<IABDService>().GetAllABD()).Count);
            }
        }

        [Fact]
        public async Task TheHandOffNeedsEveryFieldAndTheDrawingAppWhoseLinkStartsTheClosedAppAgain()
        {
            // A session of its own, because the test stops the device and launches another.
            using (var session = await AppSession.StartAsync())
            {
                ((AppShell)session.App.MainPage).AbdCommand.Execute(null);
                (await session.WaitForPageAsync<ABDViewModel>(x => !x.IsRefreshing)).GoToNewABDCommand.Execute(null);
                var form = await session.WaitForPageAsync<NewABDViewModel>();
                form.NextCommand.Execute(null);
                // With every field empty, Next gives the missing-fields dialog, which AnswerAsync
                // accepts.
                Assert.Equal(AppResources.newABDMissingFields, (await session.AnswerAsync()).Message);
                // The name alone will not do; with every field filled, the drawing app is not
                // installed: its store page.
                form.DrawingName.Model = "Night shift";
                form.NextCommand.Execute(null);
                Assert.Equal(AppResources.newABDMissingFields, (await session.AnswerAsync()).Message);
                form.JobName.Model = form.JobList.First().Name;
                form.SketchNumber.Model = "SK-901";
                form.NextCommand.Execute(null);
                Assert.Equal(AppResources.abdapp_is_missing, (await session.AnswerAsync()).Message);
                // The drawing app was never listed in packages.txt, so the app opens its store
                // page instead.
                Assert.Equal(new[] { "market://details?id=" + DrawingApp }, session.DeviceLog("launches.log"));

                // The app was closed meanwhile: the drawing app's link starts it, signed in again.
                var drawing = new Data { DataId = Guid.NewGuid().ToString(), Name = "Night shift" };
                session.Device.Stop();
                session.Resolve<ILocalDataBase>().Dispose();
                // This closes the app as Restart does, but the new launch starts with the sketch
                // link.
                var device = AndroidDevice.Launch(typeof(MainActivity).Assembly, SketchLink(drawing));
                try
                {
                    // The first dialog after the relaunch has the caution title; it is accepted.
                    Assert.Equal(AppResources.caution, (await session.AnswerAsync()).Title);
                    // The lambda gives null until the shell is the main page and the list is
                    // shown, so polling waits until then and until the drawing is listed.
                    await session.WaitUntilAsync(() => session.App.MainPage is AppShell ? (session.ShownPage as ContentPageBase)?.Model as ABDViewModel : null,
                        x => !x.IsRefreshing && x.ABDItemList.Any(y => y.Id == drawing.DataId));
                    Assert.Contains((await AppSession.Server.StateAsync())["Sketches"], x => (string)x["DataId"] == drawing.DataId);
                }
                finally
                {
                    // The session's own Dispose stops only session.Device, which was already
                    // stopped above, so this launched device is stopped here even when an
                    // assertion fails.
                    device.Stop();
                }
            }
        }

        [Fact]
        public async Task WithoutTheLicencesAbdFlagTheDrawingsStayShut()
        {
            // LaunchAsync alone leaves the app unsigned, so the test picks the licence itself.
            using (var session = new AppSession())
            {
                var entry = await session.LaunchAsync();
                entry.LoginCommand.Execute(null);
                await session.WaitUntilAsync(() => entry, x => x.EnableSelectionPanel);
                // Single takes the one licence without enable_abd and throws if there is none or
                // more than one.
                entry.SelectedLicence = entry.LicencesItems.Single(x => !x.enable_abd);
                // Without the flag, the Welcome page's AcceptGoToABD stays false.
                Assert.False((await session.NextAsync(entry)).AcceptGoToABD);
                ((AppShell)session.App.MainPage).AbdCommand.Execute(null);
                Assert.Equal(AppResources.disabled_feature, (await session.AnswerAsync()).Message);
                // The disabled-feature dialog is shown and the app stays on Welcome.
                Assert.IsType<WelcomeView>(session.ShownPage);
            }
        }

        // The link the drawing app opens the app with: the drawing as gzip-compressed JSON in base64.
        private static string SketchLink(Data drawing) =>
            "com.teltalin.traceapp://ABD/sketch?data=" + WebUtility.UrlEncode(new DataImportExportOptions().ExportSerialization(drawing).CompressGZip().ToBase64());

        /// <summary>
        /// Reads the property named by path through reflection; the chart check uses it with each
        /// series' X and Y binding paths.
        /// </summary>
        private static object Value(object item, string path) => item.GetType().GetProperty(path).GetValue(item);
    }
}
