/*
 * Checks both sharing paths against the test server: drawings (ABD data) and worksharing assets of
 * other installers. A drawing saved locally as not synced is pushed by SyncAll, after which the
 * local list must match the server's sketches, and searches by installer or by sketch number find
 * the right drawing. The worksharing test reads the filter lists, finds an asset this device
 * uploaded by its sketch number, pages through site 1's seeded assets and fetches one in full into
 * local storage, where the scan, generic data and quality services can read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRIRETO.TT.ABD.Common.DTO.Data;
using TraceApp.Business;
using TraceApp.Model;
using TraceApp.Model.RestModel;
using Xunit;
using Installer = BRIRETO.TT.ABD.Common.DTO.Data.Installer;

namespace TraceApp.Tests.Server
{
    public class SharingTests : ServerTest
    {
        [Fact]
        public async Task ADrawingIsPostedFoundBySearchAndTheServersDrawingsSynced()
        {
            var selection = await SignInAsync();
            var abd = Get<IABDService>();
            // A new id and a sketch number built from a fresh scan id make this drawing distinct
            // from the seeded one.
            var drawing = new Data { DataId = Guid.NewGuid().ToString(), Name = "Quay branch", SketchNumber = "SK-" + NewScanId(), Status = AbdStatus.NoSynced, LastModificationTime = DateTime.UtcNow };
            // Installer 100 is the one SignInAsync selects by default, which the search by
            // installer below relies on.
            drawing.Measurements.Installer = new Installer { Id = "100", Name = "North Crew" };
            await abd.SaveABD(drawing);

            // SyncAll both posts the new drawing and brings the server's drawings into local
            // storage.
            await abd.SyncAll();

            var sketches = (await Server.StateAsync())["Sketches"];
            var posted = sketches.Single(x => (string)x["DataId"] == drawing.DataId);
            Assert.Equal(("Quay branch", "North Crew"), ((string)posted["Name"], (string)posted["Measurements"]["Installer"]["Name"]));
            // The server's drawings, the seeded one and those other tests posted, are all here.
            Assert.Equal(sketches.Select(x => (string)x["DataId"]).OrderBy(x => x, StringComparer.Ordinal), (await abd.GetAllABD()).Select(x => x.DataId).OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal("Trench along the quay", (await abd.GetAllABD()).Single(x => x.DataId == "sketch-0001").Measurements.InstallerNotes);
            // The search by the signed-in installer is expected to match exactly this one drawing.
            var found = await abd.SearchAbds(new AbdRequest { Installer = selection.Installer });
            Assert.Equal(drawing.SketchNumber, found.Single().SketchNumber);
            Assert.Equal("sketch-0001", (await abd.SearchAbds(new AbdRequest { SketchNumber = "SK-001" })).Single().DataId);
        }

        [Fact]
        public async Task WorksharingFiltersSearchAndFetchAssetsOfOtherInstallers()
        {
            await SignInAsync();
            var worksharing = Get<IWorksharingService>();
            var filters = await worksharing.GetFilteringDataFromServer();
            // The server's filter lists are expected in exactly this order.
            Assert.Equal(new[] { "Alex Martin", "Sam Keller" }, filters.Installers.Select(x => x.Name));
            Assert.Equal(new[] { 1, 2 }, filters.ConstructionSites.Select(x => x.Id));
            Assert.Equal(1, filters.Jobs.Single(x => x.Id == 503).ConstructionSiteId);

            // An asset this device sent is found by its sketch number, with its job.
            var id = await UploadTrackingAsync();
            var mine = await worksharing.FetchAssets(new AssetFilterParameters { SketchNumber = "SK-" + id, PageNumber = 1, PerPageItems = 20 });
            // GPS is true because UploadTrackingAsync recorded a geolocation; the job id and name
            // come from its generic data.
            Assert.Equal((id, 502, "NP-502 Water line", true), (mine.Assets.Single().Id, mine.Assets.Single().JobId, mine.Assets.Single().JobName, mine.Assets.Single().GPS));

            // The seeded assets of site 1, one per page.
            var site = new AssetFilterParameters { ConstructionSiteId = 1, PageNumber = 1, PerPageItems = 1 };
            var first = await worksharing.FetchAssets(site);
            // With one asset per page, two assets give a next page of 2; the second page has none.
            Assert.Equal((2, (int?)2), (first.Pagination.TotalAssets, first.Pagination.NextPage));
            site.PageNumber = 2;
            var second = await worksharing.FetchAssets(site);
            Assert.Null(second.Pagination.NextPage);
            // Exactly one of the two seeded assets carries welding code 600.
            var welded = first.Assets.Concat(second.Assets).Single(x => x.WeldingCode == 600);
            Assert.Equal(("GF000000000000A01", true, true), (welded.Id, welded.NDT, welded.Has_Torque));

            // FetchFull stores the asset locally, so the scan, generic data and quality lookups
            // below can read it.
            await worksharing.FetchDetailedAssets(new FetchDetailedAssetParameter { Ids = new List<string> { welded.Id }, FetchFull = true });
            Assert.Equal("753911106", (await Get<IScanService>().GetScanByIdAsync(welded.Id)).ArtRef);
            Assert.Equal("503", await Get<IGenericDataService>().GetGenericDataAsync(welded.Id, GenericType.JobId));
            Assert.Equal(QualityCheckStatus.Approved, (await Get<IQualityCheckService>().GetQuality(welded.Id)).Status);
        }
    }
}
