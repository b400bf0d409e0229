/*
 * Supplies the base for business tests. Each test instance points HOME at a new subfolder of one
 * temporary root and registers the business services in its own DIContainer, with local classes
 * for the file helper, network and logger. Through xUnit's IAsyncLifetime it drops and re-creates
 * all tables before a test, and after it disposes the local database and restores HOME.
 * AppDataFolder names the collection that runs every HOME-changing test one after another, and
 * Selection builds the login choice that tests save to set the current licence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BRIRETO.TT.ABD.Common.ImportExportServices;
using BRIRETO.TT.ABD.Common.ImportExportServices.Interface;
using InterApp.DI;
using TraceApp.Business;
using TraceApp.Business.Services;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using Xunit;
using Region = TraceApp.Model.SQLTableModel.Region;

namespace TraceApp.Tests.Business
{
    /// <summary>
    /// Tests that set HOME run alone, since the app data folder is read from the process environment.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class AppDataFolder
    {
        /// <summary>
        /// The same constant names the collection in the Collection attributes on NavigationTests
        /// and BusinessTest, so both run in one queue.
        /// </summary>
        public const string Name = "AppDataFolder";
    }

    /// <summary>
    /// The business services registered as App.RegisterTypes does, with small stand-ins for the
    /// platform services (file helper, network, logger), over a fresh app data folder and emptied
    /// databases. SQLiteService keeps one connection per process, so each test empties it by
    /// dropping and creating the tables rather than opening a file of its own.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public abstract class BusinessTest : IAsyncLifetime
    {
        /// <summary>
        /// Created once per process, as the parent of every test's own folder.
        /// </summary>
        private static readonly string s_root = Directory.CreateTempSubdirectory("traceapp-business-").FullName;

        /// <summary>
        /// A field initializer, so it runs before the constructor changes HOME and DisposeAsync can
        /// put the old value back.
        /// </summary>
        private readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");

        protected readonly IContainer Container = new DIContainer();

        /// <summary>
        /// A GUID folder per test instance, so one test's files never meet another's.
        /// </summary>
        private readonly string _home = Directory.CreateDirectory(Path.Combine(s_root, Guid.NewGuid().ToString("N"))).FullName;

        protected BusinessTest()
        {
            // Set first, because the app data folder every service uses is read from HOME.
            Environment.SetEnvironmentVariable("HOME", _home);

            Container.RegisterSingleton<IFileHelper, AppDataFileHelper>();
            Container.RegisterSingleton<INetworkService, Network>();
            Container.RegisterSingleton<ILoggerService, Logger>();

            Container.RegisterSingleton<IFlowSequenceService, FlowSequenceService>();
            Container.RegisterSingleton<ILoginService, LoginService>();
            Container.RegisterSingleton<IInitializationService, InitializationService>();
            Container.RegisterSingleton<ISettingService, SettingService>();
            Container.RegisterSingleton<IUserService, UserService>();
            Container.RegisterSingleton<IAccountStoreService, AccountStoreService>();
            Container.RegisterSingleton<IProductService, ProductService>();
            Container.RegisterSingleton<IGenericDataService, GenericDataService>();
            Container.RegisterSingleton<IScanService, ScanService>();
            Container.RegisterSingleton<IConstructionSiteService, ConstructionSiteService>();
            Container.RegisterSingleton<ILinkedProductService, LinkedProductService>();
            Container.RegisterSingleton<IGeoLocationService, GeoLocationService>();
            Container.RegisterSingleton<IWeldingService, WeldingService>();
            Container.RegisterSingleton<IQualityCheckService, QualityCheckService>();
            Container.RegisterSingleton<IPicturesService, PicturesService>();
            Container.RegisterSingleton<ITorqueService, TorqueService>();
            Container.RegisterSingleton<IUploadService, UploadService>();
            Container.RegisterSingleton<INotificationService, NotificationService>();
            Container.RegisterSingleton<IFindParametersService, FindParametersService>();
            Container.RegisterSingleton<IWorksharingService, WorksharingService>();
            Container.RegisterSingleton<ILocalDataBase, LocalDataBase>();
            Container.RegisterSingleton<IABDService, ABDService>();
            Container.RegisterSingleton<ISQLiteService, SQLiteService>();
            // Transient, so each resolve yields a new instance, unlike the singletons above.
            Container.RegisterTransient<IRestHttpRequest, RestHttpRequest>();
            Container.RegisterTransient<IRestHttpHelper, TraceApp.Business.Utilities.RestHttpHelper>();
            Container.RegisterSingleton<IDataImporter, DataImporter>();
        }

        /// <summary>
        /// The app data folder, as the app's file helper and the stand-ins find it.
        /// </summary>
        protected static string AppData => Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);

        /// <summary>
        /// Resolves from this test's own container, so singletons are shared within one test and
        /// never between tests.
        /// </summary>
        protected T Get<T>() where T : class => Container.Resolve<T>();

        protected ISQLiteService Sql => Get<ISQLiteService>();

        /// <summary>
        /// Dropping and then creating every table empties the one shared connection's database
        /// before each test.
        /// </summary>
        public async Task InitializeAsync()
        {
            var initialization = Get<IInitializationService>();
            await initialization.DeleteAllTable();
            await initialization.CreateAllTable();
        }

        public Task DisposeAsync()
        {
            // Only LocalDataBase is disposed; HOME then returns to the value read when the
            // instance was built.
            Get<ILocalDataBase>().Dispose();
            Environment.SetEnvironmentVariable("HOME", _oldHome);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A complete region, licence and installer choice, as the sign-in screen saves it.
        /// </summary>
        protected static SelectedLoginData Selection(Licence licence)
        {
            // The ids repeat those of the objects they sit beside (RegionId 1, LicenceId =
            // licence.id, InstallerId 100), and the installer's licence_id points at the same
            // licence.
            return new SelectedLoginData
            {
                Region = new Region { id = 1, name = "Europe", tracking_url = "http://127.0.0.1:1/" },
                RegionId = 1,
                Licence = licence,
                LicenceId = licence.id,
                Installer = new Installer { id = 100, licence_id = licence.id, name = "North Crew" },
                InstallerId = 100
            };
        }

        private class AppDataFileHelper : IFileHelper
        {
            /// <summary>
            /// On Unix .NET takes SpecialFolder.Personal from HOME, so names resolve into the
            /// current test's folder.
            /// </summary>
            public string GetLocalFilePath(string fileName) => Path.Combine(AppData, fileName);

            public void DeleteFile(string fileName) => File.Delete(GetLocalFilePath(fileName));

            public void SaveText(string filename, string text) => File.WriteAllText(GetLocalFilePath(filename), text);

            public string ReadText(string filename) => File.ReadAllText(GetLocalFilePath(filename));

            /// <summary>
            /// Unlike the other members, uses the path as given instead of joining it to the app
            /// data folder.
            /// </summary>
            public DateTime GetLastModifiedDateFile(string fileName) => File.GetLastWriteTime(fileName);
        }

        private class Network : INetworkService
        {
            /// <summary>
            /// Every call reports a connection.
            /// </summary>
            public bool IsConnected() => true;
        }

        private class Logger : ILoggerService
        {
            /// <summary>
            /// Log calls are discarded.
            /// </summary>
            public void Trace(LoggerLevel level, string info)
            {
            }

            public void TraceException(Exception ex)
            {
            }
        }
    }
}
