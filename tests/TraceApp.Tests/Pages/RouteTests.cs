/*
 * Boots the whole app under Forms.Init, with each listed platform interface registered as a
 * dispatch proxy, then walks the routes the app registered with Shell. It checks the start page, a
 * few resources and AppShell, then reads Shell's route table by reflection, keeps only routes
 * whose name matches a type in TraceApp.ViewModels, and creates the page for each, requiring its
 * binding context to be that view model. When a page has none, WhyNot asks the container to
 * resolve the view model directly and puts its error in the failure message. HOME points at a new
 * temporary folder during the run and is restored afterwards.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using InterApp.DI;
using ObdaRa.InterApp.Interface;
using TraceApp.Tests.App;
using TraceApp.Tests.Business;
using TraceApp.Views;
using Xamarin.Forms;
using Xunit;

namespace TraceApp.Tests.Pages
{
    /// <summary>
    /// The app as App builds it (container, resources, ShellWelcome) under the Forms stand-in, the
    /// platform services answered by fakes (empty results): every Shell route gives its page, and the
    /// page its view model.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class RouteTests
    {
        /// <summary>
        /// Interfaces the fake platform registers; FakePlatform requires the number of interfaces
        /// it finds by these names to equal this list's length.
        /// </summary>
        private static readonly string[] s_platformServices =
        {
            "ILatestVersionService", "IMessageService", "ILocationService", "IBluetoothLeicaService", "IAudioService",
            "IWakeDeviceService", "IDeviceIdentifierService", "IAppLinkService", "IABDAppLinkService", "IAppLauncher",
            "IBluetoothPermission", "ILocalize", "IFileHelper", "INetworkService", "INativeBrowser", "IKeyboardService",
            "IScreenPaddingService", "IInterApp", "IIncomingUriParserSpecific",
        };

        [Fact]
        public void EachRouteCreatesItsPageWithItsViewModel()
        {
            var oldHome = Environment.GetEnvironmentVariable("HOME");
            // A new temporary HOME means anything the app writes under HOME lands in an empty
            // folder.
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("traceapp-pages-").FullName);
            try
            {
                Forms.Init(null, null);
                var app = new TraceApp.App(new FakePlatform(), fromAbd: true);
                // Goes down ShellWelcome's current item, section and content, creating the content
                // to reach the entry page.
                var entry = ((IShellContentController)Assert.IsType<ShellWelcome>(app.MainPage).CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
                // Starting with fromAbd true is expected to reach the entry view model as
                // OpenAbdAfter.
                Assert.True(Assert.IsType<EntryPointView>(entry).Model.OpenAbdAfter);
                Assert.IsType<Color>(app.Resources["black_white"]);
                Assert.IsType<Xamarin.Forms.Style>(app.Resources["TitleBlack"]);
                Assert.IsType<Grid>(((DataTemplate)app.Resources["ProductItemTemplate"]).CreateContent());
                var shell = new AppShell();
                Assert.Equal(6, shell.Items.Count);
                Assert.NotNull(shell.FlyoutHeader);

                // App's routes (other tests add routes of their own).
                var routes = ((IDictionary)typeof(Routing).GetField("s_routes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                    .Keys.Cast<string>().Where(r => ViewModelType(r) != null).ToList();
                // The count pins the app's route set, so adding or removing a page route means
                // changing it.
                Assert.Equal(61, routes.Count);
                foreach (var route in routes)
                {
                    var page = Assert.IsAssignableFrom<Page>(Routing.GetOrCreateContent(route));
                    Assert.True(page.BindingContext != null, $"{route}: {page.GetType().Name} has no view model: {WhyNot(app, route)}");
                    // A page's view model must be named exactly like its route, minus any leading
                    // slash.
                    Assert.Equal(route.TrimStart('/'), page.BindingContext.GetType().Name);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", oldHome);
            }
        }

        /// <summary>
        /// Returns null when no view model type carries the route's name.
        /// </summary>
        private static Type ViewModelType(string route) => typeof(TraceApp.App).Assembly.GetType("TraceApp.ViewModels." + route.TrimStart('/'));

        // The container's own account of why a view model can't be made.
        private static string WhyNot(TraceApp.App app, string route)
        {
            try
            {
                // Calls the parameterless generic Resolve for the route's view model; reflection
                // wraps anything it throws in TargetInvocationException.
                typeof(IContainer).GetMethod(nameof(IContainer.Resolve), Type.EmptyTypes).MakeGenericMethod(ViewModelType(route)).Invoke(app.Container, null);
                return "it resolves";
            }
            catch (TargetInvocationException e)
            {
                return e.InnerException.Message;
            }
        }

        private sealed class FakePlatform : IPlatformInitializer
        {
            public void Initialize(IContainer container)
            {
                // Picks the RegisterSingleton overload with one generic argument, so each proxy
                // can be registered under its interface.
                var register = typeof(IContainer).GetMethods().Single(m => m.Name == nameof(IContainer.RegisterSingleton) && m.GetGenericArguments().Length == 1);
                var services = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.FullName.StartsWith("TraceApp") || a.FullName.StartsWith("TorviTra"))
                    .SelectMany(a => a.GetTypes()).Where(t => t.IsInterface && s_platformServices.Contains(t.Name)).ToList();
                Assert.Equal(s_platformServices.Length, services.Count);
                foreach (var service in services)
                {
                    // Each interface gets a proxy whose calls go to Fake of that interface,
                    // registered as its singleton.
                    register.MakeGenericMethod(service).Invoke(container, new[] { DispatchProxy.Create(service, typeof(Fake<>).MakeGenericType(service)) });
                }
            }
        }
    }
}
