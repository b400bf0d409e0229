using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.Content;
using BRIRETO.TT.ABD.Common.DTO.Common;
using BRIRETO.TT.ABD.Common.DTO.Data;
using BRIRETO.TT.ABD.Common.ImportExportServices;
using LanriVex.Extensions;
using TraceApp.Business;
using TraceApp.Resx;
using TraceApp.Tests.Business;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xunit;

namespace TraceApp.Tests.Jobs
{
    /// <summary>
    /// J15 as-built drawings: the list, a new drawing handed to the drawing app and back, its points,
    /// the server's drawings searched and retrieved.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class AbdTests
    {
        private const string DrawingApp = "com.teltalin.asbuiltdrawingapp";

        [Fact]
        public async Task ANewDrawingGoesToTheDrawingAppComesBackWithItsPointsAndIsShownPostedAndSearchable()
        {
            using (var session = await AppSession.StartAsync())
            {
                session.WriteDeviceFile("packages.txt", DrawingApp + "\n");
                ((AppShell)session.App.MainPage).AbdCommand.Execute(null);
                var list = await session.WaitForPageAsync<ABDViewModel>(x => !x.IsRefreshing);
                Assert.Equal("Harbour Road main line", Assert.Single(list.ABDItemList).DrawingName);

                list.GoToNewABDCommand.Execute(null);
                var form = await session.WaitForPageAsync<NewABDViewModel>();
                form.JobName.Model = form.JobList.First().Name;
                form.DrawingName.Model = "Quay branch";
                form.SketchNumber.Model = "SK-900";
                form.NextCommand.Execute(null);
                var launch = await session.WaitUntilAsync(() => session.DeviceLog("launches.log").SingleOrDefault());
                Assert.StartsWith("com.teltalin.as-built-drawing-app://sketch?data=", launch);
                var drawing = new DataImportExportOptions().ImportDeserialization(new Uri(launch).DecodeInfo().QueryArgs["data"].FromBase64Bytes().DecompressGZip().ToUTF8());
                Assert.Equal(("Quay branch", "SK-900", form.SiteName), (drawing.Name, drawing.SketchNumber, drawing.Measurements.ConstructionSite.Name));

                // The drawing app measured three points and opens the app with the drawing.
                drawing.Measurements.POIs.Add(new AssetPoint { Id = "A1", AssetId = "GF1", LocalPosition = new Vector3 { X = 1, Z = 2 }, WorldPosition = new LatitudeLongitudeAltitude { Latitude = 47.5, Longitude = 8.7 } });
                drawing.Measurements.POIs.Add(new ReferencePoint { Id = "R1", LocalPosition = new Vector3 { X = 3, Z = 4 }, WorldPosition = new LatitudeLongitudeAltitude { Latitude = 47.6, Longitude = 8.8 } });
                drawing.Measurements.POIs.Add(new PointOfInterest { Id = "P1", LocalPosition = new Vector3 { X = 5, Z = 6 } });
                var data = WebUtility.UrlEncode(new DataImportExportOptions().ExportSerialization(drawing).CompressGZip().ToBase64());
                Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("com.teltalin.traceapp://ABD/sketch?data=" + data)));
                var shown = await session.WaitForPageAsync<ABDViewModel>(x => x != list && !x.IsRefreshing);
                var item = shown.ABDItemList.Single(x => x.Id == drawing.DataId);
                Assert.Equal(("Quay branch", 2), (item.DrawingName, shown.ABDItemList.Count));
                var posted = (await AppSession.Server.StateAsync())["Sketches"].Single(x => (string)x["DataId"] == drawing.DataId);
                Assert.Equal(3, posted["Measurements"]["POIs"].Count());
                Assert.Contains("Short\t" + AppResources.abddrawing_sent_to_server, session.DeviceLog("toasts.log"));

                // Its sketch (local X against Z), its points by kind, its pins.
                item.PlanABDCommand.Execute(null);
                var sketch = await session.WaitForPageAsync<ABDSketchViewModel>();
                var chart = ((Grid)((Grid)((ContentPage)session.ShownPage).Content).Children[0]).Children.OfType<SfChart>().Single();
                Assert.Equal(new[] { "P1 5 6", "R1 3 4", "A1 1 2" }, chart.Series.SelectMany(s => s.ItemsSource.Cast<ChartData>().Select(x => $"{x.Text} {Value(x, s.XBindingPath)} {Value(x, s.YBindingPath)}")));
                sketch.GoBackCommand.Execute(null);
                await session.WaitForPageAsync<ABDViewModel>();
                item.AssetListABDCommand.Execute(null);
                var points = await session.WaitForPageAsync<ABDItemListViewModel>(x => !x.ViewLoading && !x.ListEmpty);
                Assert.Equal(new[] { "A1", "P1", "R1" }, points.ABDAssets.Cast<PointOfInterest>().Select(x => x.Id));
                points.ShowAssets = false;
                Assert.Equal(new[] { "P1", "R1" }, points.ABDAssets.Cast<PointOfInterest>().Select(x => x.Id));
                points.GoBackCommand.Execute(null);
                await session.WaitForPageAsync<ABDViewModel>();
                item.MapCommand.Execute(null);
                var map = await session.WaitForPageAsync<AssetMapViewModel>();
                Assert.Equal(new[] { "Asset Point A1 47.5", "Reference Point R1 47.6" }, map.CustomPins.Select(x => $"{x.Label} {x.Address} {x.Position.Latitude}"));
                map.BackCommand.Execute(null);

                // The server's drawing, deleted here, is found by its sketch number and retrieved.
                await session.WaitForPageAsync<ABDViewModel>();
                shown.ABDItemList.Single(x => x.Id == "sketch-0001").DeleteCommand.Execute(null);
                await session.AnswerAsync();
                await session.WaitUntilAsync(() => shown, x => x.ABDItemList.Count == 1);
                shown.RetrieveAbdCommand.Execute(null);
                var search = await session.WaitForPageAsync<ABDSearchViewModel>();
                search.SearchRequest.SketchNumber = "SK-001";
                search.SearchCommand.Execute(null);
                var results = await session.WaitForPageAsync<ABDSearchResultViewModel>(x => !x.IsSearching);
                Assert.Equal("Harbour Road main line", Assert.Single(results.Results).DrawingName);
                results.Results[0].ClickCommand.Execute(null);
                results.AddCommand.Execute(null);
                await session.WaitForPageAsync<ABDViewModel>(x => x == shown && x.ABDItemList.Count == 2);
                Assert.Equal(2, (await session.Resolve<IABDService>().GetAllABD()).Count);
            }
        }

        private static object Value(object item, string path) => item.GetType().GetProperty(path).GetValue(item);
    }
}
