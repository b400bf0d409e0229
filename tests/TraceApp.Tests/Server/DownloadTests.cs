/*
 * Downloads the product catalogue and the quality check data from the test server after signing
 * in, then checks what the services return from what they stored. DownloadAsync replays the
 * download screen's count-then-page loop, so each kind of product is first counted and then
 * fetched at offsets spaced perPage apart. Later lookups by EAN or article ref, and the totals,
 * read what those pages saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using Xunit;
using GFProduct = TraceApp.Model.GFProduct;
using OtherProduct = TraceApp.Model.OtherProduct;

namespace TraceApp.Tests.Server
{
    public class DownloadTests : ServerTest
    {
        /// <summary>
        /// As the download screen does: count what changed since, then fetch it page by page.
        /// </summary>
        private static async Task<int> DownloadAsync(Func<DateTime?, Task<int>> count, Func<int, int?, DateTime?, Task> page, DateTime? since, int perPage)
        {
            // Pages are requested while the offset stays below the total: 3 items at 2 per page
            // fetch offsets 0 and 2, and a total of 0 fetches nothing.
            var total = await count(since);
            for (int i = 0; i * perPage < total; i++)
            {
                await page(i * perPage, perPage, since);
            }
            return total;
        }

        [Fact]
        public async Task ProductsAndReferencesComeInPagesOfWhatChangedSince()
        {
            await SignInAsync();
            var products = Get<IProductService>();

            // Three products at two per page take two requests.
            Assert.Equal(3, await DownloadAsync(products.GetProductCountAsync, products.GetAndSaveProductAsync, null, 2));
            Assert.Equal(3, await DownloadAsync(products.GetOtherProductCountAsync, products.GetAndSaveOtherProductAsync, null, 2));
            var lastProduct = await products.GetTheLastModifiedGFProductDateAsync();
            Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0), lastProduct);
            // Counting since the newest product date finds nothing, so a product stamped exactly
            // at that date is not counted again.
            Assert.Equal(0, await products.GetProductCountAsync(lastProduct));
            // References changed after 20 February: two of the four, one per page.
            Assert.Equal(2, await DownloadAsync(products.GetProductRefCountAsync, products.GetAndSaveProductRefAsync, new DateTime(2024, 2, 20, 10, 0, 0, DateTimeKind.Utc), 1));

            // The two references held are the two downloaded above.
            Assert.Equal((3, 2, 3), (await products.GetTotalProductAsync(), await products.GetTotalProductRefAsync(), await products.GetTotalOtherProductAsync()));
            // The lookup works with no article ref, by EAN alone.
            Assert.Equal("Manchon electrosoudable d160", (await products.GetProductByArticleRefOrEANAsync<GFProduct>(null, "7611520000024", Lang.FR)).Name);
            Assert.Equal("753990110", await products.GeArticleRefByEANAsync("7611520000055"));
            Assert.Equal("Gate valve DN150", (await products.GetProductByArticleRefOrEANAsync<OtherProduct>("OP-1002", null, Lang.EN)).Description);
            // The special product is not in the catalogue: it is asked for by its EAN.
            await products.GetMissingGFProductAsync(null, "7611520000048", lastProduct);
            // After the targeted fetch, the missing product's EAN resolves to an article ref.
            Assert.Equal("753970160", await products.GeArticleRefByEANAsync("7611520000048"));
        }

        [Fact]
        public async Task QualityCheckListsStepsAndReferencePhotosAreDownloaded()
        {
            await SignInAsync();
            var qc = Get<IQualityCheckService>();

            var lists = (await qc.GetAllQcListAsync()).ToList();
            Assert.Equal(new[] { "Electrofusion joint", "Flange joint" }, lists.Select(x => x.Name));
            // Steps are sorted by Rank before indexing, so steps[1] is the second by rank.
            var steps = (await qc.GetAllQcStepsByListAsync(lists[1])).OrderBy(x => x.Rank).ToList();
            Assert.Equal(new[] { "Gasket seated", "Bolts tightened crosswise" }, steps.Select(x => x.Name));
            Assert.Equal("Torque in three passes", (await qc.GetAllQcIntructionsByStepAsync(steps[1])).Single().Name);

            // Reference photos are saved in the Pictures folder under AppData, named by each
            // step's PhotoName.
            await Get<IUploadService>().DownloadQualityCheckStepsPictures();
            var photo = Path.Combine(AppData, "Pictures", steps[0].PhotoName);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(photo).Take(2));
            // Five files matching the qc_ref_ pattern are expected after the download.
            Assert.Equal(5, Directory.GetFiles(Path.Combine(AppData, "Pictures"), "qc_ref_*.jpg").Length);
        }
    }
}
