using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using InterApp.DI;
using ObdaRa.InterApp.Interface;
using TraceApp.Tests.Business;
using Xamarin.Forms;
using Xunit;

namespace TraceApp.Tests.Pages
{
    using App = TraceApp.App;

    /// <summary>
    /// The app as App builds it (container, resources, ShellWelcome) under the Forms stand-in, the
    /// platform services answered by do-nothing fakes: every Shell route gives its page, and the
    /// page its view model.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class RouteTests
    {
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
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("traceapp-pages-").FullName);
            try
            {
                Forms.Init(null, null);
                var app = new App(new FakePlatform());
                Assert.IsType<ShellWelcome>(app.MainPage);
                Assert.IsType<Color>(app.Resources["black_white"]);
                Assert.IsType<Xamarin.Forms.Style>(app.Resources["TitleBlack"]);
                Assert.IsType<Grid>(((DataTemplate)app.Resources["ProductItemTemplate"]).CreateContent());
                var shell = new AppShell();
                Assert.Equal(6, shell.Items.Count);
                Assert.NotNull(shell.FlyoutHeader);

                var routes = ((IDictionary)typeof(Routing).GetField("s_routes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                    .Keys.Cast<string>().ToList();
                Assert.Equal(61, routes.Count);
                foreach (var route in routes)
                {
                    var page = Assert.IsAssignableFrom<Page>(Routing.GetOrCreateContent(route));
                    Assert.True(page.BindingContext != null, $"{route}: {page.GetType().Name} has no view model: {WhyNot(app, route)}");
                    Assert.Equal(route.TrimStart('/'), page.BindingContext.GetType().Name);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", oldHome);
            }
        }

        // The container's own account of why a view model can't be made.
        private static string WhyNot(App app, string route)
        {
            var type = typeof(App).Assembly.GetType("TraceApp.ViewModels." + route.TrimStart('/'));
            try
            {
                typeof(IContainer).GetMethod(nameof(IContainer.Resolve), Type.EmptyTypes).MakeGenericMethod(type).Invoke(app.Container, null);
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
                var register = typeof(IContainer).GetMethods().Single(m => m.Name == nameof(IContainer.RegisterSingleton) && m.GetGenericArguments().Length == 1);
                var services = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.FullName.StartsWith("TraceApp") || a.FullName.StartsWith("TorviTra"))
                    .SelectMany(a => a.GetTypes()).Where(t => t.IsInterface && s_platformServices.Contains(t.Name)).ToList();
                Assert.Equal(s_platformServices.Length, services.Count);
                foreach (var service in services)
                {
                    register.MakeGenericMethod(service).Invoke(container, new[] { DispatchProxy.Create(service, typeof(DoNothing)) });
                }
            }
        }

        /// <summary>Answers every call with the default value (a finished task for async members).</summary>
        public class DoNothing : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                var type = method.ReturnType;
                if (type == typeof(Task))
                {
                    return Task.CompletedTask;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    var result = type.GetGenericArguments()[0];
                    return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                        .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
                }
                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }
}
