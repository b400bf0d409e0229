/*
 * Sets up the shared application object: it builds the dependency container, chooses a light or
 * dark theme, merges resource dictionaries, registers services and Shell routes, and then shows
 * the welcome shell. The constructor runs these steps in a fixed order. Services are registered
 * first, then the platform initializer receives the same container, then resources are applied,
 * and only then does OnInitialized resolve services and read any incoming link. The static url
 * field connects startup with later resumes: OnInitialized and ManageUrl both fill it from the
 * HandleURL callback, and ManageUrl hands it to the registered IIncomingUriParser.
 */
using System;
using System.Threading.Tasks;
using TorviTra.Interfaces;
using InterApp.DI;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.Business.Services;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model.Helper;
using TraceApp.Services;
using TraceApp.Services.Interfaces;
using TraceApp.Style;
using TraceApp.Utils;
using TraceApp.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRIRETO.TT.ABD.Common.ImportExportServices.Interface;
using BRIRETO.TT.ABD.Common.ImportExportServices;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Sharpnado.Shades;
using Syncfusion.Licensing;
using Xamarin.Forms.Internals;
using ObdaRa.InterApp.Interface;
using ObdaRa.InterApp;
using InterApp;
using TorviTra;
using TraceApp.Resources;

namespace TraceApp
{
    public partial class App : Application
    {

        public static double DisplayScreenWidth;
        public static double DisplayScreenHeight;
        public static double DisplayScaleFactor;
        public static string AppTheme;
        public static string url;
        /// <summary>
        /// Set in the constructor and exposed through CurrentApp, so static members such as
        /// ManageUrl can reach the container of the most recently constructed App.
        /// </summary>
        private static App _app;
        private IContainer _container = new DIContainer();

        public IContainer Container
        {
            get => _container;
            set
            {
                // If the same instance is assigned again, the setter returns early and raises no
                // property change; any other value, including null, replaces the container and
                // notifies listeners.
                if (Equals(_container, value))
                    return;
                _container = value;
                OnPropertyChanged();
            }
        }

        public static App CurrentApp => _app;
        public static string _variableTest { get; set; }

        public INavigationService Nav => null;

        /// <summary>
        /// Because the Obsolete flag is set to error, code that calls this constructor does not
        /// compile. It forwards a null platform initializer.
        /// </summary>
        [Obsolete("In case app is recreated by the system", true)]
        public App() : this(null)
        {
        }

        /// <summary>
        /// Platform code can set this callback, but only this class can read it. When it is set, it
        /// is awaited synchronously at startup and in ManageUrl to get the latest incoming link
        /// text.
        /// </summary>
        public static Func<Task<string>> HandleURL { private get; set; }

        public App(IPlatformInitializer platformInitializer, bool fromAbd = false)
        {
            // Preserve android crash :/
            LinkerDump.Link();

            // This replaces the container created by the field initializer, so all registrations
            // below go into this new instance.
            Container = new DIContainer();

            _app = this;
            try
            {
                StartAppCenter();

                ResourceDictionary theme;
                // Only a dark system theme selects the dark dictionary; a light or unspecified
                // theme falls through to the light one.
                theme = AppInfo.RequestedTheme switch
                {
                    Xamarin.Essentials.AppTheme.Dark => new DarkThemeTraceApp(),
                    _ => new LightThemeTraceApp()
                };


                // Registration has to happen before the platform initializer and OnInitialized
                // run, because both use or resolve services from this container.
                RegisterTypes();

                // Platform code gets the container after the shared registrations are in place.
                // When the parameterless constructor passes null, this call throws, and the catch
                // below logs and rethrows the exception.
                platformInitializer.Initialize(Container);


                var resource = new ResourceDictionary();
                resource.MergedDictionaries.Add(new TraceApp.Resources.Icons());
                resource.MergedDictionaries.Add(new TraceApp.Resources.MainResources());
                resource.MergedDictionaries.Add(theme);
                // The icon, main and theme dictionaries are installed before OnInitialized, so
                // resources are available when InitializeComponent loads the XAML.
                Current.Resources = resource;


                // Any exception inside OnInitialized is swallowed there, so a failure in
                // licensing, language setup or link reading does not stop the welcome shell from
                // being shown.
                OnInitialized();

                Current.Resources = resource;
                // fromAbd is passed through to the welcome shell unchanged; it is false unless the
                // caller supplies it.
                MainPage = new ShellWelcome(fromAbd);
            }
            catch (Exception e)
            {
                // The exception is written to the console and then rethrown, so a failed
                // constructor still fails app creation.
                Console.WriteLine(e);
                throw;
            }
        }

        private void StartAppCenter()
        {
            AppCenter.Start(
                "ios=<APPCENTER_IOS_SECRET>;android=<APPCENTER_ANDROID_SECRET>;",
                typeof(Analytics), typeof(Crashes));
        }

        /// <summary>
        /// Runs after registration and resource setup. Each step depends on earlier state:
        /// InitializeComponent needs the merged resources, and the service lookups need
        /// RegisterTypes to have run. A failure at any step skips every step after it, including
        /// the page appear and disappear logging hooks.
        /// </summary>
        private void OnInitialized()
        {
            try
            {
                SyncfusionLicenseProvider.RegisterLicense(
                    "<SYNCFUSION_LICENSE_KEY>");
                Initializer.Initialize(false, false);
                // The validation message returned in msg is not used afterward, so a failed
                // validation does not change the startup path.
                SyncfusionLicenseProvider.ValidateLicense(Syncfusion.Licensing.Platform.Android, out string msg);
                InitializeComponent();
                TaskScheduler.UnobservedTaskException += (sender, e) =>
                {
                };

                // ILanguageService is resolved as the registered singleton, so the same instance
                // is used later by the rest of the app.
                Container.Resolve<ILanguageService>().ManageLanguage();

                var uri = Container.Resolve<IUriFix>();
                // The package and store identifiers are registered on the IUriFix singleton here,
                // before any later code resolves it.
                uri.RegisterPackageId(DrareTec.PackageId);
                uri.RegisterAppStoreId(DrareTec.AppStoreId);

                if(App.HandleURL != null)
                {
                    // GetResult blocks this thread until the callback's task completes. The result
                    // is stored in the static url field for ManageUrl to read.
                    url = App.HandleURL.Invoke().GetAwaiter().GetResult();
                }


                // These hooks write the type of every page that appears or disappears to the
                // console, as a simple navigation trace.
                Current.PageAppearing += OnPageAppearing;
                Current.PageDisappearing += OnPageDisappearing;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void OnPageDisappearing(object sender, Page e)
        {
            System.Console.WriteLine($"[NAV] Page disappear: {e.GetType()}");
        }

        private void OnPageAppearing(object sender, Page e)
        {
            System.Console.WriteLine($"[NAV] Page appear: {e.GetType()}");
        }

        /// <summary>
        /// Nearly every service is registered as a singleton, so each resolve returns one shared
        /// instance for the app's lifetime. The REST request and helper types are the only
        /// transient registrations here. The two private helpers at the end add the import/export
        /// types and the Shell routes.
        /// </summary>
        protected void RegisterTypes()
        {
            Container.RegisterSingleton<IViewModelNameResolver, ViewModelNameResolver>();
            Container.RegisterSingleton<INavigationService, NavigationService>();
            Container.RegisterSingleton<IUiService, UiService>();
            Container.RegisterSingleton<IDelay, Delay>();
            Container.RegisterSingleton<ILanguageService, LanguageService>();
            Container.RegisterSingleton<ICommonService, CommonService>();
            Container.RegisterSingleton<IMeasurementService, MeasurementService>();
            Container.RegisterSingleton<IUnpersistDataService, UnpersistDataService>();
            Container.RegisterSingleton<IConnectionMonitorService, ConnectionMonitorService>();
            Container.RegisterSingleton<IIncomingUriParser, IncomingUriParser>();

            /*Services*/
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
            Container.RegisterSingleton<IWeldinAirSerializer, WeldinAirSerializer>();
            Container.RegisterSingleton<ICSVReader, CSVReader>();
            Container.RegisterSingleton<IQualityCheckService, QualityCheckService>();
            Container.RegisterSingleton<IPictureService, PictureService>();
            Container.RegisterSingleton<IPicturesService, PicturesService>();
            Container.RegisterSingleton<ITorqueService, TorqueService>();
            Container.RegisterSingleton<IUploadService, UploadService>();
            Container.RegisterSingleton<INotificationService, NotificationService>();
            Container.RegisterSingleton<IFindParametersService, FindParametersService>();
            Container.RegisterSingleton<IWorksharingService, WorksharingService>();
            Container.RegisterSingleton<ILocalDataBase, LocalDataBase>();
            Container.RegisterSingleton<IFlowPageModelLinker, FlowPageModelLinker>();
            Container.RegisterSingleton<IFlowModel, FlowModel>();
            Container.RegisterSingleton<IProductImageService, ProductImageService>();
            Container.RegisterSingleton<IABDService, ABDService>();

            /*DecoderFactory*/
            Container.RegisterSingleton<IDecoderFactory>(new DecoderFactory(this.Container));

            Container.RegisterSingleton<IUriProvider, UriProvider>();
            Container.RegisterSingleton<ILoggerService, LoggerService>();
            Container.RegisterSingleton<ISQLiteService, SQLiteService>();

            // Registered as transient, unlike the services around them, so callers are not handed
            // a single shared request object.
            Container.RegisterTransient<IRestHttpRequest, RestHttpRequest>();
            Container.RegisterTransient<IRestHttpHelper, Business.Utilities.RestHttpHelper>();

            Container.RegisterSingleton<IUriRoute, UriRoute>();
            Container.RegisterSingleton<IUriHandler, UriHandlerXamarin>();
            Container.RegisterSingleton<IUriFix, UriFix>();

            Container.RegisterSingleton<TinyMessenger.ITinyMessengerHub, TinyMessenger.TinyMessengerHub>();
            Container.RegisterSingleton<IScanBlacklistService, ScanBlacklistService>();

            // The import/export registrations and route table are added after every service
            // registration above.
            RegisterABDType();
            RegisterTypeForNavigation();
        }

        private void RegisterABDType()
        {
            Container.RegisterSingleton<IDataExporter, DataExporter>();
            Container.RegisterSingleton<IDataImporter, DataImporter>();
        }

        /// <summary>
        /// Each route name is a view-model name mapped to the view type that Shell creates when it
        /// navigates to that route.
        /// </summary>
        private void RegisterTypeForNavigation()
        {
            Routing.RegisterRoute("DownloadWaiterViewModel", typeof(DownloadWaiterView));
            Routing.RegisterRoute("EntryPointViewModel", typeof(EntryPointView));
            Routing.RegisterRoute("WelcomeViewModel", typeof(WelcomeView));
            Routing.RegisterRoute("WorkViewModel", typeof(WorkView));
            Routing.RegisterRoute("NewScanAllViewModel", typeof(NewScanAllView));
            Routing.RegisterRoute("SettingViewModel", typeof(SettingView));
            Routing.RegisterRoute("ProductInfoViewModel", typeof(ProductInfoView));
            Routing.RegisterRoute("JobDataViewModel", typeof(JobDataView));
            Routing.RegisterRoute("WeldingViewModel", typeof(WeldingView));
            Routing.RegisterRoute("DemoViewModel", typeof(DemoView));
            Routing.RegisterRoute("FindGeoPositionViewModel", typeof(FindGeoPositionView));
            Routing.RegisterRoute("GeoPositionViewModel", typeof(GeoPositionView));
            Routing.RegisterRoute("GpsMeasurementViewModel", typeof(GpsMeasurementView));
            Routing.RegisterRoute("CommentsViewModel", typeof(CommentsView));
            Routing.RegisterRoute("NMBoltViewModel", typeof(NMBoltView));
            Routing.RegisterRoute("NMOverviewViewModel", typeof(NMOverviewView));
            Routing.RegisterRoute("NMManualTorqueViewModel", typeof(NMManualTorqueView));
            Routing.RegisterRoute("NMInfoViewModel", typeof(NMInfoView));
            Routing.RegisterRoute("NMSettingsViewModel", typeof(NMSettingsView));
            Routing.RegisterRoute("NMToolPictureViewModel", typeof(NMToolPictureView));
            Routing.RegisterRoute("NMHistoryViewModel", typeof(NMHistoryView));
            Routing.RegisterRoute("HelpViewModel", typeof(HelpView));
            Routing.RegisterRoute("InstallerPageViewModel", typeof(InstallerPageView));
            Routing.RegisterRoute("JobDataViewModel", typeof(JobDataView));
            Routing.RegisterRoute("LinkProductViewModel", typeof(LinkProductView));
            Routing.RegisterRoute("DownloadWaiterViewModel", typeof(DownloadWaiterView));
            Routing.RegisterRoute("NDTViewModel", typeof(NDTView));
            Routing.RegisterRoute("NewScanAllViewModel", typeof(NewScanAllView));
            Routing.RegisterRoute("NotificationViewModel", typeof(NotificationView));
            Routing.RegisterRoute("PictureNotificationViewModel", typeof(PictureNotificationView));
            Routing.RegisterRoute("PictureRefViewModel", typeof(PictureRefView));
            Routing.RegisterRoute("PictureViewModel", typeof(PictureView));
            Routing.RegisterRoute("ProductPictureViewModel", typeof(ProductPictureView));
            Routing.RegisterRoute("QCListViewModel", typeof(QCListView));
            Routing.RegisterRoute("QCStepListViewModel", typeof(QCStepListView));
            Routing.RegisterRoute("QualityCheckStepViewModel", typeof(QualityCheckStepView));
            Routing.RegisterRoute("QualityCheckViewModel", typeof(QualityCheckView));
            Routing.RegisterRoute("ScanEANAndTraceabilityViewModel", typeof(ScanEANAndTraceabilityView));
            Routing.RegisterRoute("ScanEANViewModel", typeof(ScanEANView));
            Routing.RegisterRoute("ScanFusionBarcodeViewModel", typeof(ScanFusionBarcodeView));
            Routing.RegisterRoute("ScanJobQrViewModel", typeof(ScanJobQrView));
            Routing.RegisterRoute("ScanLinkedViewModel", typeof(ScanLinkedView));
            Routing.RegisterRoute("ScanUnavailableViewModel", typeof(ScanUnavailableView));
            Routing.RegisterRoute("SettingViewModel", typeof(SettingView));
            Routing.RegisterRoute("TraceabilityViewModel", typeof(TraceabilityView));
            Routing.RegisterRoute("WelcomeViewModel", typeof(WelcomeView));
            Routing.RegisterRoute("WeldingAutoInProgressViewModel", typeof(WeldingAutoInProgressView));
            Routing.RegisterRoute("WeldingManualInProgessViewModel", typeof(WeldingManualInProgessView));
            Routing.RegisterRoute("WeldingManualSetupViewModel", typeof(WeldingManualSetupView));
            Routing.RegisterRoute("WeldingButtFusionViewModel", typeof(WeldingButtFusionView));
            Routing.RegisterRoute("WeldingButtFusionInProgressViewModel", typeof(WeldingButtFusionInProgressView));
            Routing.RegisterRoute("WeldingAutoSetupViewModel", typeof(WeldingAutoSetupView));
            Routing.RegisterRoute("ABDViewModel", typeof(ABDView));
            Routing.RegisterRoute("NewABDViewModel", typeof(NewABDView));
            Routing.RegisterRoute("WorksharingFilterAssetViewModel", typeof(WorksharingFilterAssetView));
            Routing.RegisterRoute("WorksharingAssetSelectionViewModel", typeof(WorksharingAssetSelectionView));
            Routing.RegisterRoute("HelpSettingViewModel", typeof(HelpSettingView));
            Routing.RegisterRoute("AssetDocViewModel", typeof(AssetDocView));
            Routing.RegisterRoute("AssetMapViewModel", typeof(AssetMapView));
            Routing.RegisterRoute("ABDItemListViewModel", typeof(ABDItemListView));
            Routing.RegisterRoute("ABDSearchViewModel", typeof(ABDSearchView));
            Routing.RegisterRoute("ABDSearchResultViewModel", typeof(ABDSearchResultView));
            Routing.RegisterRoute("ABDSketchViewModel", typeof(ABDSketchView));
            Routing.RegisterRoute("SyncViewModel", typeof(SyncView));

            // Hidden pages
            Routing.RegisterRoute("//WelcomeViewModel", typeof(WelcomeView));
            Routing.RegisterRoute("///WelcomeViewModel", typeof(WelcomeView));
        }


        protected override void OnResume()
        {
            base.OnResume();
            // On Android, resuming does not re-read the incoming link here; every other platform
            // does.
            if (Xamarin.Forms.Device.RuntimePlatform != "Android")
            {
                ManageUrl();
            }

        }

        /// <summary>
        /// Turns the current url text into a Uri for IIncomingUriParser. Text that starts with "?"
        /// is treated as query text only and appended to the app's fixed scheme base; for example,
        /// "?id=5" becomes that base followed by "?id=5". Any other non-empty text is parsed as a
        /// complete URI, and an empty string does nothing.
        /// </summary>
        public static void ManageUrl()
        {
            if (HandleURL != null)
            {
                // A new value from the callback replaces the url read earlier. If no callback is
                // set, the value from the last read is handled again.
                url = HandleURL.Invoke().GetAwaiter().GetResult();
            }

             try
            {
                // If url is still null, StartsWith throws here; the empty catch below also absorbs
                // malformed URI text, so the method returns without handling anything.
                if (url.StartsWith("?"))
                {
                    CurrentApp.Container.Resolve<IIncomingUriParser>().HandleUri(new Uri($"tracktracescheme://com.teltalin.trace-app" + url));
                }
                else if (url.Length > 0)
                {
                    CurrentApp.Container.Resolve<IIncomingUriParser>().HandleUri(new Uri(url));
                }
            }
             catch (Exception)
             {
              
             }

           
        }

        public void ManageKill()
        {
        }

        /// <summary>
        /// The null-conditional call means nothing happens if the container returns null for the
        /// local database service.
        /// </summary>
        public void DisposeDataBase()
        {
            CurrentApp.Container.Resolve<ILocalDataBase>()?.DisposeDataBase();
        }
    }
}
