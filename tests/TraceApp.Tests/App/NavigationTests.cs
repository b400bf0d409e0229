/*
 * Starts the real TraceApp.App under a temporary HOME, with FakePlatform registering fakes for the
 * platform services, and drives the app's INavigationService between two routed probe pages.
 * ProbeViewModel hands the parameters of its first OnNavigatingTo for each NavigationMode to
 * static TaskCompletionSources, which the test awaits. This checks that parameters given to
 * NavigateAsync reach the new page and those given to GoBackAsync reach the page returned to.
 * NavigationService.Parameters must be empty afterwards, and the routes and HOME are restored
 * whether the test passes or fails.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using InterApp.DI;
using ObdaRa.InterApp.Interface;
using TorviTra.Interfaces;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.Tests.Business;
using TraceApp.DAL;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.Forms;
using Xunit;

namespace TraceApp.Tests.App
{
    // Builds App over its own app data folder (HOME): one at a time with the other such tests.
    [Collection(AppDataFolder.Name)]
    public class NavigationTests
    {
        [Fact]
        public async Task PagesReadBackTheParametersNavigationStored()
        {
            // HOME is saved for the finally block; the fake file helper builds paths from HOME, so
            // this app's files land in the temporary folder.
            var home = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("traceapp-app-").FullName);
            try
            {
                Forms.Init(null, null);
                var app = new TraceApp.App(new FakePlatform());
                // Each route is named after its view model, the same string that is later passed
                // to NavigateAsync.
                Routing.RegisterRoute(nameof(ProbeViewModel), typeof(ProbePage));
                Routing.RegisterRoute(nameof(NextProbeViewModel), typeof(NextProbePage));
                var navigation = app.Container.Resolve<INavigationService>();

                await navigation.NavigateAsync(nameof(ProbeViewModel), new NavigationParameters("Answer", 42));
                // Waits for ProbeViewModel to be navigated to with mode New and reads the
                // parameters it got.
                var first = await ProbeViewModel.Arrived(NavigationMode.New);
                Assert.Equal(42, first["Answer"]);

                await navigation.NavigateAsync(nameof(NextProbeViewModel));
                // Going back from NextProbe carries ScanCode to ProbeViewModel, which receives it
                // with mode Back.
                await navigation.GoBackAsync(new NavigationParameters("ScanCode", "0123"));
                var back = await ProbeViewModel.Arrived(NavigationMode.Back);
                Assert.Equal("0123", back["ScanCode"]);
                // Once delivered, parameters must not remain in the service's static store.
                Assert.Empty(NavigationService.Parameters);
            }
            finally
            {
                // Routes are registered globally in Forms, so they are removed even when an
                // assertion has failed.
                Routing.UnRegisterRoute(nameof(ProbeViewModel));
                Routing.UnRegisterRoute(nameof(NextProbeViewModel));
                Environment.SetEnvironmentVariable("HOME", home);
            }
        }

        public class ProbeViewModel : ViewModelBase
        {
            /// <summary>
            /// Static and indexed by (int)NavigationMode, so the slots are shared by every
            /// instance, including NextProbeViewModel's base.
            /// </summary>
            private static TaskCompletionSource<NavigationParameters>[] _arrivals = { new(), new() };

            public ProbeViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
                IWeldingService weldingService, IProductService productService, ICommonService commonService)
                : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
            {
            }

            public static async Task<NavigationParameters> Arrived(NavigationMode mode)
            {
                // A missing navigation fails the assertion after ten seconds instead of hanging
                // the test.
                var arrival = _arrivals[(int)mode].Task;
                Assert.Same(arrival, await Task.WhenAny(arrival, Task.Delay(10000)));
                return arrival.Result;
            }

            public override Task OnNavigatingTo(NavigationParameters parameters)
            {
                // TrySetResult keeps only the first arrival per mode; later navigations leave it
                // as it was.
                _arrivals[(int)parameters.NavigationMode].TrySetResult(parameters);
                return base.OnNavigatingTo(parameters);
            }
        }

        public class NextProbeViewModel : ProbeViewModel
        {
            public NextProbeViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
                IWeldingService weldingService, IProductService productService, ICommonService commonService)
                : base(uiService, navigationService, loggerService, weldingService, productService, commonService)
            {
            }

            /// <summary>
            /// Without this override, opening NextProbe would fill the New slot through the
            /// inherited method.
            /// </summary>
            public override Task OnNavigatingTo(NavigationParameters parameters) => Task.CompletedTask;
        }

        public class ProbePage : TypedContentPageBase<ProbeViewModel>
        {
        }

        public class NextProbePage : TypedContentPageBase<NextProbeViewModel>
        {
        }

        /// <summary>
        /// The platform services an Android start registers, as fakes.
        /// </summary>
        private class FakePlatform : IPlatformInitializer
        {
            /// <summary>
            /// The localizer answers with the English culture and the file helper resolves names
            /// under the current HOME; every other platform service gets a fake that answers with
            /// defaults.
            /// </summary>
            public void Initialize(IContainer container)
            {
                var localize = Fake<ILocalize>.Create();
                localize.Answers[nameof(ILocalize.GetCurrentCultureInfo)] = _ => new CultureInfo("en");
                container.RegisterSingleton(localize.Object);
                var files = Fake<IFileHelper>.Create();
                files.Answers[nameof(IFileHelper.GetLocalFilePath)] = args => Path.Combine(Environment.GetEnvironmentVariable("HOME"), (string)args[0]);
                container.RegisterSingleton(files.Object);
                Register<INetworkService>(container);
                Register<IMessageService>(container);
                Register<IDeviceIdentifierService>(container);
                Register<IAppLinkService>(container);
                Register<ILatestVersionService>(container);
                Register<IInterApp>(container);
                Register<INativeBrowser>(container);
                Register<IIncomingUriParserSpecific>(container);
            }

            private static void Register<T>(IContainer container) where T : class => container.RegisterSingleton(Fake<T>.Create().Object);
        }
    }
}
