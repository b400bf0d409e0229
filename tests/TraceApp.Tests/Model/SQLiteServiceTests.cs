/*
 * Exercises SQLiteService against a real SQLite file in a new temporary folder, always through the
 * ISQLiteService interface. A lazily built shared service creates a table for each type marked
 * ShouldCreateOnInstall, and all four tests then read and write that one database, each on its own
 * keys (q1, srv-9, qa, asset and so on). The tests cover plain inserts and field updates, a
 * hand-built tracking query, key rewriting and table replacement, failures reported as false, 0 or
 * empty, and saving and loading objects with their children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.Attributes;
using TraceApp.Model.SQLTableModel;
using Xunit;

namespace TraceApp.Tests.Model
{
    public class SQLiteServiceTests
    {
        /// <summary>
        /// Sends every file operation to one folder: the static Folder is computed once per process
        /// from a new GUID, so every Files instance, including the new one the first test builds to
        /// find the database file, resolves names to the same place.
        /// </summary>
        private class Files : IFileHelper
        {
            public static readonly string Folder = Path.Combine(Path.GetTempPath(), "traceapp-db-" + Guid.NewGuid().ToString("N"));
            public string GetLocalFilePath(string fileName) => Path.Combine(Folder, fileName);
            public void DeleteFile(string fileName) => File.Delete(GetLocalFilePath(fileName));
            public void SaveText(string filename, string text) => File.WriteAllText(GetLocalFilePath(filename), text);
            public string ReadText(string filename) => File.ReadAllText(GetLocalFilePath(filename));
            public DateTime GetLastModifiedDateFile(string fileName) => File.GetLastWriteTime(GetLocalFilePath(fileName));
        }

        /// <summary>
        /// Logger that drops every message and exception, so the service can log without producing
        /// output.
        /// </summary>
        private class Logger : ILoggerService
        {
            public void Trace(LoggerLevel level, string info) { }
            public void TraceException(Exception ex) { }
        }

        // SQLiteService keeps one connection per process, so every test here shares this database.
        private static readonly Lazy<SQLiteService> Shared = new Lazy<SQLiteService>(() =>
        {
            // The folder has to exist before the service opens its database file there.
            Directory.CreateDirectory(Files.Folder);
            var service = new SQLiteService(new Files(), new Logger());
            // Only types in the model assembly whose ShouldCreateOnInstall attribute has
            // ShouldCreate true get a table; types without the attribute, or with it set to false,
            // are skipped.
            var install = typeof(User).Assembly.DefinedTypes
                .Where(t => t.GetCustomAttribute<ShouldCreateOnInstallAttribute>(false)?.ShouldCreate == true)
                .Select(t => t.AsType());
            // The Lazy factory is synchronous, so table creation is awaited with Wait; whichever
            // test touches Db first pays for it.
            service.CreateTablesAsync(install).Wait();
            return service;
        });

        /// <summary>
        /// Reading Value builds the shared service on first use.
        /// </summary>
        private static ISQLiteService Db => Shared.Value;

        [Fact]
        public async Task InstallTablesTakeInsertsUpdatesAndBuiltQueries()
        {
            // The database file is expected under the temporary folder, by the name in Constant.
            Assert.True(File.Exists(new Files().GetLocalFilePath(Constant.DATABASE_NAME)));
            Assert.True(await Db.TableExists(typeof(Scan)));
            Assert.True(await Db.TableExists(typeof(ConstructionSite)));
            // GetTracking gets no table: it only shapes the rows of the query built below.
            Assert.False(await Db.TableExists(typeof(GetTracking)));

            var date = new DateTime(2024, 5, 1, 8, 0, 0);
            Assert.True(await Db.InsertAsync(new Scan { ScanId = "q1", ArtRef = "ART", LastUpdate = date }));
            // Scan q1 gets a Print and a Job row, while q2 gets only a Print row and no Scan at
            // all, so the Exclude table will drop it.
            Assert.True(await Db.InsertAsync(new[]
            {
                new GenericData { ScanId = "q1", Type = GenericType.Print, Value = "p" },
                new GenericData { ScanId = "q1", Type = GenericType.Job, Value = "job" },
                new GenericData { ScanId = "q2", Type = GenericType.Print, Value = "only print" }
            }.AsEnumerable()));
            Assert.True(await Db.InsertAsync(new Connection { Ref = "w1", ScanId = "q1", Status = WeldingStatus.PrecommissionedAir, Date = date }));
            // Exactly one Connection has Ref w1, so one row is updated.
            Assert.Equal(1, await Db.UpdateFieldAsync<Connection, WeldingStatus>(x => x.Status, WeldingStatus.AutomaticExecuted, x => x.Ref == "w1"));
            // This holds only if these two WeldingStatus names share one underlying value, which
            // the last assertion of this test also relies on.
            Assert.Equal(WeldingStatus.WELDING_AIR_RECEIVED_PROTOCOL_SUCCEED, (await Db.FindAsync<Connection>(x => x.Ref == "w1")).Status);

            // The tracking query shape: scans joined to their unsynced rows, generic data without
            // the scans whose only row is Print (the "Exclude" derived table).
            var exclude = SQL.Select + SQL.GetSQLColumnName<GenericData>(x => x.ScanId) + ", " + SQL.GetSQLColumnName<GenericData>(x => x.Type)
                + SQL.From + nameof(GenericData) + SQL.Where + SQL.CompileExpr<GenericData>(x => x.Type == GenericType.Print)
                + SQL.And + SQL.GetSQLColumnName<GenericData>(x => x.ScanId) + SQL.In + "(" + SQL.Select + SQL.GetSQLColumnName<GenericData>(x => x.ScanId)
                + SQL.From + nameof(GenericData) + SQL.GroupBy + SQL.GetSQLColumnName<GenericData>(x => x.ScanId) + SQL.Having + " (Count (*) = 1 ))";
            // Each column is aliased to a GetTracking property so QueryAsync can map rows by name.
            // Trace: Exclude holds q2's lone Print row; the left join on it matches nothing for
            // q1's two rows, so the IS NULL filter keeps exactly those, each joined to scan q1 and
            // to the unsynced connection w1.
            var query = SQL.Select + SQL.TransformAs<Scan, GetTracking>(x => x.ScanId, x => x.Id) + ","
                + SQL.TransformAs<Scan, GetTracking>(x => x.LastUpdate, x => x.ScanLastUpdate) + ","
                + SQL.TransformAs<GenericData, GetTracking>(x => x.Type, x => x.GenericDataType) + ","
                + SQL.TransformAs<Connection, GetTracking>(x => x.Status, x => x.ConnectionStatus)
                + SQL.From + nameof(GenericData)
                + SQL.LeftJoin + "(" + exclude + ")" + SQL.As + SQL.Exclude + SQL.On
                + SQL.Exclude + "." + SQL.GetSQLColumnLightName<GenericData, string>(x => x.ScanId) + " = " + SQL.GetSQLColumnName<GenericData>(x => x.ScanId)
                + SQL.LeftJoin + nameof(Scan) + SQL.On + SQL.GetSQLColumnName<Scan>(x => x.ScanId) + " = " + SQL.GetSQLColumnName<GenericData>(x => x.ScanId)
                + SQL.LeftJoin + nameof(Connection) + SQL.On + SQL.CompileExpr<Connection>(x => !x.Synced) + SQL.And
                + SQL.GetSQLColumnName<Connection>(x => x.ScanId) + " = " + SQL.GetSQLColumnName<Scan>(x => x.ScanId)
                + SQL.Where + SQL.Exclude + "." + SQL.GetSQLColumnLightName<GenericData, string>(x => x.ScanId) + SQL.IsNULL
                + SQL.Order + SQL.GetSQLColumnName<GenericData>(x => x.Type) + SQL.Desc;

            var rows = (await Db.QueryAsync<GetTracking>(query)).ToList();

            // Sorting by Type descending puts Job first, so Job's stored value is the larger of
            // the two.
            Assert.Equal(new GenericType?[] { GenericType.Job, GenericType.Print }, rows.Select(x => x.GenericDataType));
            Assert.All(rows, x => Assert.Equal("q1", x.Id));
            Assert.All(rows, x => Assert.Equal(date, x.ScanLastUpdate));
            Assert.All(rows, x => Assert.Equal(WeldingStatus.AutomaticExecuted, x.ConnectionStatus));
        }

        [Fact]
        public async Task RenumberingRewritesKeysAndReplaceKeepsOnlyTheNewSet()
        {
            // The quote in the id checks that string values are escaped in the generated SQL.
            Assert.True(await Db.InsertAsync(new Picture { ScanId = "tmp'1", Rank = 3 }));

            // Swaps the text tmp'1 for srv-9 inside the key of the single matching row; with Rank
            // 3 the key is expected to read srv-9-3 afterwards.
            Assert.Equal(1, await Db.ReplaceFieldAsync<Picture, string>(x => x.Pk, "srv-9", "tmp'1", x => x.ScanId == "tmp'1"));
            // The key is rewritten first because its predicate still finds the row by the old
            // ScanId, which this update then changes.
            Assert.Equal(1, await Db.UpdateFieldAsync<Picture, string>(x => x.ScanId, "srv-9", x => x.ScanId == "tmp'1"));
            Assert.Equal("srv-9-3", (await Db.GetAsync<Picture>(x => x.ScanId == "srv-9")).Single().Pk);
            // No key may still start with the temporary prefix.
            Assert.Equal(0, await Db.CountAsync<Picture>(x => x.Pk.StartsWith("tmp")));

            // Two settings sharing the Name a are still accepted.
            Assert.True(await Db.ReplaceAsync(new[] { new Setting { Name = "a", Value = "1" }, new Setting { Name = "a", Value = "2" } }));
            Assert.True(await Db.ReplaceAsync(new[] { new Setting { Name = "b", Value = "3" } }));
            // Only the second set is left: ReplaceAsync leaves the table holding just the rows
            // passed to it.
            Assert.Equal(new[] { "b" }, (await Db.GetAllAsync<Setting>()).Select(x => x.Name));
        }

        [Fact]
        public async Task WritesReportFailuresAsFalseOrEmpty()
        {
            var first = new Quality { ScanId = "qa", Status = QualityCheckStatus.Approved };
            Assert.True(await Db.InsertAsync(first));
            // A second insert for the same ScanId still reports true; the row found afterwards is
            // expected to have NotApproved, not the Approved written first.
            Assert.True(await Db.InsertAsync(new Quality { ScanId = "qa", Status = QualityCheckStatus.Rejected }));
            Assert.Equal(QualityCheckStatus.NotApproved, (await Db.FindAsync<Quality>(x => x.ScanId == "qa")).Status);

            // A batch that repeats UserId 5 is expected to come back as false rather than throw.
            Assert.False(await Db.InsertAsync(new[] { new User { UserId = 5 }, new User { UserId = 5 } }.AsEnumerable()));
            // Deleting when no row matches is reported as false.
            Assert.False(await Db.DeleteAsync<User>(x => x.UserId == 404));
            // A query on a missing table yields an empty result instead of an exception.
            Assert.Empty(await Db.QueryAsync<Scan>("SELECT * FROM NoSuchTable"));
            // StartsWith is a predicate that CompileExpr rejects in SqlBuilderTests; here the
            // update is expected to return 0 without throwing.
            Assert.Equal(0, await Db.UpdateFieldAsync<Scan, string>(x => x.QR, "x", x => x.QR.StartsWith("a")));
        }

        [Fact]
        public async Task ChildrenAreSavedAndLoadedAsTheirAttributesSay()
        {
            // Region, licence and installer are saved as children of the selection and must come
            // back attached to it.
            var selection = new SelectedLoginData
            {
                Region = new TraceApp.Model.SQLTableModel.Region { id = 1, name = "EU", tracking_url = "http://localhost:5000/" },
                Licence = new Licence { id = 2, region_id = 1, enable_torque = true },
                Installer = new Installer { id = 3, licence_id = 2, name = "Ann" }
            };
            Assert.True(await Db.InsertWithChildrenAsync(selection));
            var loaded = await Db.GetFirstWithChildrenAsync<SelectedLoginData>();
            Assert.Equal("http://localhost:5000/", loaded.Region.tracking_url);
            Assert.True(loaded.Licence.enable_torque);
            Assert.Equal("Ann", loaded.Installer.name);

            // The site carries its own list of documents, two levels below the job.
            var site = new ConstructionSite { Id = 7, Name = "Site", DocumentUrls = new List<Document> { new Document { Name = "plan", Url = "http://d/plan" } } };
            Assert.True(await Db.InsertOrReplaceAllWithChildrenAsync(new[] { new Job { Id = 1, Name = "J1", ConstructionSite = site } }));
            var job = await Db.GetWithChildrenAsync<Job>(x => x.Id == 1);
            // The job's ConstructionSiteId is expected to be filled in from the child site's Id.
            Assert.Equal(7, job.ConstructionSiteId);
            Assert.Equal("Site", job.ConstructionSite.Name);
            // Loading the site on its own also brings back its documents.
            Assert.Equal("http://d/plan", (await Db.GetWithChildrenAsync<ConstructionSite>(x => x.Id == 7)).DocumentUrls.Single().Url);

            var torque = new Torque { AssetId = "asset", Measurements = new List<Measurement>
            {
                new Measurement { ToolType = "wrench", MeasurementOrderedArray = new List<double> { 1.5, 2 } },
                new Measurement { ToolType = "key" }
            } };
            Assert.True(await Db.InsertWithChildrenAsync(torque));
            var read = await Db.GetWithChildrenAsync<Torque>(x => x.AssetId == "asset");
            // Torque was inserted without an Id, so a non-zero Id means the database assigned one.
            Assert.NotEqual(0, read.Id);
            // Measurements come back in the order they were saved.
            Assert.Equal(new[] { "wrench", "key" }, read.Measurements.Select(x => x.ToolType));
            Assert.Equal(new List<double> { 1.5, 2 }, read.Measurements[0].MeasurementOrderedArray);
            // Each loaded measurement points back to the very Torque instance it was loaded with.
            Assert.Same(read, read.Measurements[0].Torque);

            // Measurement.Torque cascades nothing: saving a reading links it to its set without
            // writing the set.
            var count = await Db.CountAsync<Torque>();
            // This Torque shares the stored Id but carries a different AssetId, so an unchanged
            // count and AssetId below show the set was only linked.
            var reading = new Measurement { ToolType = "late", Torque = new Torque { Id = read.Id, AssetId = "changed" } };
            Assert.True(await Db.InsertWithChildrenAsync(reading));
            Assert.Equal(count, await Db.CountAsync<Torque>());
            Assert.Equal("asset", (await Db.FindAsync<Torque>(x => x.Id == read.Id)).AssetId);
            // The set now loads three measurements: the two saved with it plus this late one.
            Assert.Equal(3, (await Db.GetWithChildrenAsync<Torque>(x => x.Id == read.Id)).Measurements.Count);
        }
    }
}
