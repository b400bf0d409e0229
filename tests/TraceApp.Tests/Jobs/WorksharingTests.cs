/*
 * Drives the app's worksharing flow end to end, each test in its own AppSession. In the first
 * test, assets seeded on the server as another device's trackings are searched from the welcome
 * page's filter, paged on the selection page and fetched into the asset list. A second search then
 * shows that fetched assets are left out. In the second test, the filter's toasts are checked for
 * a reversed date range and for a search that matches nothing. Pages are awaited through their
 * view models with predicates, not with fixed delays.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TraceApp.Business;
using TraceApp.Resx;
using TraceApp.Tests.Business;
using TraceApp.ViewModels;
using TraceApp.Views;
using Xunit;

namespace TraceApp.Tests.Jobs
{
    /// <summary>
    /// Worksharing: the server's filters, a search paged by the selection page, the chosen assets
    /// fetched into the asset list.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class WorksharingTests
    {
        [Fact]
        public async Task AnotherCrewsAssetsAreFoundPagedFetchedIntoTheAssetListAndNotOfferedAgain()
        {
            using (var session = await AppSession.StartAsync())
            {
                var welcome = await session.WaitForPageAsync<WelcomeViewModel>();
                // Another crew's device sent 21 assets of one batch.
                var batch = "WS" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
                // A batch number new for each run makes the batch filter match exactly these 21
                // trackings, with ids ending 01 to 21.
                var trackings = new JArray(Enumerable.Range(1, 21).Select(i => new JObject
                {
                    ["Id"] = $"{batch}{i:00}",
                    ["Scan"] = new JObject { ["ArtRef"] = "753911108", ["UserId"] = 43, ["QR"] = $"{batch}{i:00}", ["Date"] = "2024-06-01T08:00:00Z", ["DeviceId"] = "device-south-1" },
                    ["Traceability"] = new JObject { ["BatchNumber"] = batch },
                    ["Data"] = new JArray(new JObject { ["Type"] = "SketchItemNumber", ["Value"] = i.ToString(), ["Date"] = "2024-06-01T08:00:00Z", ["UserId"] = 43, ["DeviceId"] = "device-south-1" })
                }));
                // Sent with this session's stored access token straight to the server, as another
                // device would, bypassing the app.
                await AppSession.Server.PatchTrackingsAsync((await session.Resolve<IAccountStoreService>().GetCredential()).TokenValue, trackings);

                welcome.FilterAssetsCommand.Execute(null);
                var filter = await session.WaitForPageAsync<WorksharingFilterAssetViewModel>(x => !x.IsLoading);
                Assert.Equal(new[] { "Alex Martin", "Sam Keller", " " }, filter.FirstInstallers.Select(x => x.Name));
                // Padded with spaces on purpose: the 21 results below show the padding does not
                // stop the match.
                filter.BatchNumber = " " + batch + " ";
                filter.NextCommand.Execute(null);
                var selection = await session.WaitForPageAsync<WorksharingAssetSelectionViewModel>(x => !x.IsLoading);
                // 21 matches with a first page of 20 leaves one behind, so load-more is offered;
                // loading it brings the count to 21 and clears the flag.
                Assert.Equal((21, 20, true), (selection.TotalAssetCount, selection.AssetList.Count, selection.HasLoadMore));
                selection.LoadMoreCommand.Execute(null);
                // Polls the same selection model until the second page has arrived.
                await session.WaitUntilAsync(() => selection, x => x.AssetList.Count == 21 && !x.HasLoadMore);
                // One of each page.
                var chosen = new[] { selection.AssetList[0].Id, selection.AssetList[20].Id };
                // Selects one asset from each page, to show a selection spans pages.
                selection.ProductClickCommand.Execute(selection.AssetList[0]);
                selection.ProductClickCommand.Execute(selection.AssetList[20]);
                selection.NextCommand.Execute(null);

                welcome = await session.WaitForPageAsync<WelcomeViewModel>(x => x.ProductList.Count == 2);
                // Ordering by "is the second id" puts false before true, so the comparison holds
                // whatever order the welcome list keeps.
                Assert.Equal(chosen, welcome.ProductList.Select(x => x.Id).OrderBy(x => x == chosen[1]));
                // The fetched asset is stored as a local scan with the server's article reference.
                Assert.Equal("753911108", (await session.Resolve<IScanService>().GetScanByIdAsync(chosen[1])).ArtRef);

                // Searched again, the assets already listed are left out.
                welcome.FilterAssetsCommand.Execute(null);
                filter = await session.WaitForPageAsync<WorksharingFilterAssetViewModel>(x => !x.IsLoading && x.FirstInstallers.Count > 0);
                filter.BatchNumber = batch;
                filter.NextCommand.Execute(null);
                selection = await session.WaitForPageAsync<WorksharingAssetSelectionViewModel>(x => !x.IsLoading);
                // 21 matches minus the 2 already listed leaves 19, all on one page.
                Assert.Equal((19, 19), (selection.TotalAssetCount, selection.AssetList.Count));
                Assert.DoesNotContain(selection.AssetList, x => chosen.Contains(x.Id));
            }
        }

        [Fact]
        public async Task TheFilterRefusesAReversedDateRangeAndSaysWhenNothingMatches()
        {
            using (var session = await AppSession.StartAsync())
            {
                (await session.WaitForPageAsync<WelcomeViewModel>()).FilterAssetsCommand.Execute(null);
                var filter = await session.WaitForPageAsync<WorksharingFilterAssetViewModel>(x => !x.IsLoading);
                // Counting existing toasts first lets the check below see only this test's toasts.
                var toasts = session.DeviceLog("toasts.log").Length;
                filter.DateFrom = new DateTime(2024, 6, 2);
                filter.DateTo = new DateTime(2024, 6, 1);
                // DateFrom after DateTo: this attempt must be refused with the invalid-date toast.
                filter.NextCommand.Execute(null);
                filter.DateTo = null;
                filter.BatchNumber = "NO-SUCH-BATCH";
                // With the range fixed, an unknown batch gives the nothing-returned toast.
                filter.NextCommand.Execute(null);
                // Each toast log line is tab-separated; field 1 is the message.
                Assert.Equal(new[] { AppResources.worksharing_filter_InvalidDate, AppResources.worksharing_filter_zeroReturned },
                    (await session.WaitUntilAsync(() => session.DeviceLog("toasts.log"), x => x.Length == toasts + 2)).Skip(toasts).Select(x => x.Split('\t')[1]));
                // Neither attempt left the filter page.
                Assert.IsType<WorksharingFilterAssetView>(session.ShownPage);
            }
        }
    }
}
