/*
 * Tests the scan, generic-data and linked-product services against the database that BusinessTest
 * empties before each test. Scan and Data add a scan, or one typed value, under user 42 on
 * "device". The tests check which scans the paged product list and the job badge include, that
 * generic data keeps the latest value per scan and type, and that a delete turns the value into a
 * null row still to be sent. They also check that a print mark alone, or data loaded from the
 * server, counts as nothing to synchronize.
 */
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.Model;
using TraceApp.Model.RestModel;
using TraceApp.Model.SQLTableModel;
using Xunit;

namespace TraceApp.Tests.Business
{
    public class AssetListTests : BusinessTest
    {
        /// <summary>
        /// Passes scanId in the third and sixth positions; every scan shares the article 753911106.
        /// </summary>
        private Task Scan(string scanId) => Get<IScanService>().AddNewScanAsync(42, "device", scanId, "753911106", null, scanId, null);

        private Task Data(string scanId, GenericType type, string value) => Get<IGenericDataService>().AddGenericDataAsync(42, "device", scanId, type, value);

        [Fact]
        public async Task TheListPagesScansThatHoldDataNewestFirst()
        {
            var scans = Get<IScanService>();
            foreach (var id in new[] { "A", "B", "C", "D" })
            {
                await Scan(id);
            }
            await Data("A", GenericType.IdentJob, "ID-1");
            await Data("B", GenericType.Job, "HR-501");
            await Data("B", GenericType.SketchNumber, "SK-1");
            await Get<ILinkedProductService>().AddProductListAsync(new LinkedProduct { ScanId = "C", Rank = 1, Ref = "753911108" });
            await Data("C", GenericType.Print, "1");

            // The first argument is an offset: scans with data, newest first, are C, B, A, so
            // (0,2) gives C and B and (2,2) gives A. The list holds one row per value, hence
            // Distinct.
            var firstPage = (await scans.GetProductListAsync(0, 2)).ToList();
            Assert.Equal(new[] { "C", "B" }, firstPage.Select(x => x.ScanId).Distinct());
            Assert.Equal(new[] { "HR-501", "SK-1" }, firstPage.Where(x => x.ScanId == "B").Select(x => x.Value).OrderBy(x => x));
            // D holds nothing, so the list ends with A.
            Assert.Equal(new[] { "A" }, (await scans.GetProductListAsync(2, 2)).Select(x => x.ScanId).Distinct());

            // The job badge: an ident or PTV job, or a linked product.
            Assert.Equal(new[] { "A", "C" }, (await scans.GetAllScanJobDataBadgeAsync(0, 10)).OrderBy(x => x));
        }

        [Fact]
        public async Task GenericDataKeepsOneValuePerTypeAndClearsOnDelete()
        {
            var data = Get<IGenericDataService>();
            await Scan("A");
            // A value never set reads as an empty string; a cleared one reads as null below.
            Assert.Equal(string.Empty, await data.GetGenericDataAsync("A", GenericType.Job));

            await Data("A", GenericType.Job, "HR-501");
            await Data("A", GenericType.Job, "HR-502");
            await Data("A", GenericType.SketchNumber, "SK-1");
            // The second Job write replaces the first, so A holds two rows, Job and SketchNumber.
            Assert.Equal("HR-502", await data.GetGenericDataAsync("A", GenericType.Job));
            Assert.Equal(2, (await Sql.GetAllAsync<GenericData>()).Count());

            // Cleared by a different user and device, 43 and device-2, which the stored row then
            // carries.
            await data.DeleteGenericDataAsync(43, "device-2", "A", GenericType.Job);
            Assert.Null(await data.GetGenericDataAsync("A", GenericType.Job));
            Assert.Equal(0, await data.GetCountNonNullGenericDataAsync("A", GenericType.Job));
            // The cleared value stays as a row to send, stamped by who cleared it.
            var cleared = (await Sql.GetAsync<GenericData>(x => x.ScanId == "A" && x.Type == GenericType.Job)).Single();
            Assert.Equal((43, false), (cleared.UserId, cleared.Synced));

            await Scan("B");
            await Data("B", GenericType.SketchNumber, "SK-1");
            // A and B both hold SK-1 but it is listed once; Job yields nothing, since A's value is
            // null and B's is empty.
            await Data("B", GenericType.Job, "");
            Assert.Equal(new[] { "SK-1" }, await data.GetAllGenericDataAsync(GenericType.SketchNumber));
            Assert.Empty(await data.GetAllGenericDataAsync(GenericType.Job));
        }

        [Fact]
        public async Task APrintAloneIsNothingToSend()
        {
            var scans = Get<IScanService>();
            await Scan("PrintOnly");
            await Data("PrintOnly", GenericType.Print, "1");
            await Scan("PrintAndJob");
            await Data("PrintAndJob", GenericType.Print, "1");
            await Data("PrintAndJob", GenericType.Job, "HR-501");
            // Data that came from the server is stored as synced.
            await scans.ReplaceScanData(new Tracking
            {
                Id = "FromServer",
                Scan = new Scan { ArtRef = "753911106" },
                Data = new[] { new GenericData { Type = GenericType.Job, Value = "HR-503" } }.ToList()
            });

            // Only PrintAndJob counts: PrintOnly holds a print mark alone and FromServer's data is
            // stored as synced.
            Assert.Equal(1, await scans.GetTrackingCountAsync());
            Assert.Equal(new[] { "PrintAndJob" }, (await scans.GetTrackingScanIDAsync()).Select(x => x.ScanId));
            Assert.Equal(new[] { "PrintAndJob" }, await scans.GetAllNotsyncDataAsync(0, 10));
            Assert.False(await scans.HasUnsyncedDataAsync("PrintOnly"));
            Assert.True(await scans.HasUnsyncedDataAsync("PrintAndJob"));
            Assert.False(await scans.HasUnsyncedDataAsync("FromServer"));
        }
    }
}
