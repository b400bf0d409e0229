/*
 * Drives the app's sign-in, session start, settings and user-flyout flows end to end, through an
 * AppSession that runs the app against the test server shared as AppSession.Server. Each test
 * fires view-model commands and waits for pages or property changes with WaitUntilAsync and
 * WaitForPageAsync. It answers dialogs with AnswerAsync, then checks the result through resolved
 * services, device logs, the session log and the server's StateAsync counters. Server behaviour is
 * switched by POSTs to /test/ endpoints, and the sign-in and reachability switches are undone in
 * finally blocks so a failed assertion cannot leave them set for later tests. Every class is in
 * the AppDataFolder collection, so xUnit runs them one after another, never in parallel.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Tests.Business;
using TraceApp.Tests.Server;
using TraceApp.Utils;
using TraceApp.ViewModels;
using TraceApp.Views;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TraceApp.Tests.Jobs
{
    /// <summary>
    /// Sign in: EntryPointView's Login through the browser stand-in, the server's choices, Next.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class SignInJobTests
    {
        /// <summary>
        /// All tests here talk to the one static server held by AppSession, so any server switch a
        /// test sets is seen by the tests after it.
        /// </summary>
        private static TraceServerFixture Server => AppSession.Server;

        [Fact]
        public async Task SignInOffersTheChoicesByRegionAndLicenceNextKeepsThemAndASecondStartSignsInSilently()
        {
            // A fresh session per test, disposed at the end; LaunchAsync stops on the entry page,
            // so the login has to be driven by hand.
            using (var session = new AppSession())
            {
                var entry = await session.LaunchAsync();
                // Login opens the browser and returns with the server's choices;
                // EnableSelectionPanel turning true marks that they are loaded.
                entry.LoginCommand.Execute(null);
                await session.WaitUntilAsync(() => entry, x => x.EnableSelectionPanel);
                // Single also proves the browser was opened exactly once, which the later check
                // after the restart builds on.
                Assert.StartsWith(Server.Url + "/oauth/authorize?client_id=", Assert.Single(session.DeviceLog("browser.log")));
                // The sign-in leaves a stored credential with an access token.
                var credential = await session.Resolve<IAccountStoreService>().GetCredential();
                Assert.NotEmpty(credential.TokenValue);

                // Two regions: the first region's licences and the first licence's installers.
                Assert.Equal(new[] { "Europe", "Nordics" }, entry.RegionsItems.Select(x => x.name));
                // With nothing chosen yet, licences follow the first region and installers follow
                // the first licence.
                Assert.Equal(new[] { "Pipeworks Full", "Pipeworks Basic" }, entry.LicencesItems.Select(x => x.name));
                Assert.Equal(new[] { "North Crew", "South Crew" }, entry.InstallersItems.Select(x => x.name));
                // The combo boxes set the choices.
                entry.SelectedRegion = entry.RegionsItems[1];
                // Picking the second region reloads both lists to that region's single licence and
                // single installer.
                Assert.Equal(("Fjord Pipes", "Fjord Crew"), (Assert.Single(entry.LicencesItems).name, Assert.Single(entry.InstallersItems).name));
                // Back to the first region, then its second licence narrows the installers to that
                // licence's one crew.
                entry.SelectedRegion = entry.RegionsItems[0];
                entry.SelectedLicence = entry.LicencesItems[1];
                Assert.Equal("Basic Crew", Assert.Single(entry.InstallersItems).name);

                // Next stores the selection shown on the page.
                await session.NextAsync(entry);
                var selection = await session.Resolve<ILoginService>().GetSelectedLoginDataAsync();
                // 1, 11 and 110 are the ids of the region, licence and installer picked above, and
                // the stored selection is marked valid.
                Assert.Equal((1, 11, 110, true), (selection.RegionId, selection.LicenceId, selection.InstallerId, selection.IsValid));
                // BypassLogin lets the next start skip the entry page.
                Assert.True(session.Resolve<IUiService>().GetProperty<bool>("BypassLogin"));

                // Started again: the stored token is refreshed once, no browser.
                var refreshTokens = (int)(await Server.StateAsync())["RefreshTokens"];
                session.Restart();
                await session.WelcomeAsync();
                // Exactly one refresh during the restarted start: 5 before would have to read 6
                // after.
                Assert.Equal(refreshTokens + 1, (int)(await Server.StateAsync())["RefreshTokens"]);
                // Still one browser line from the first sign-in, so the restart opened no browser.
                Assert.Single(session.DeviceLog("browser.log"));
                var refreshed = await session.Resolve<IAccountStoreService>().GetCredential();
                // Both the access token and the refresh token have been replaced.
                Assert.NotEqual((credential.TokenValue, credential.RefreshTokenValue), (refreshed.TokenValue, refreshed.RefreshTokenValue));
                // The chosen licence survives the restart.
                Assert.Equal(11, (await session.Resolve<ILoginService>().GetSelectedLoginDataAsync()).LicenceId);
            }
        }

        /// <summary>
        /// One user with one choice skips the selection panel, and a licence switch drops the
        /// previous licence's local data.
        /// </summary>
        [Fact]
        public async Task AUserWithOneChoiceGoesOnAtOnceAndTheOtherLicencesDataIsCleared()
        {
            using (var session = new AppSession())
            {
                // InitializeAsync signs in on the default account, so there is a licence whose
                // local data can be dropped later.
                await session.InitializeAsync();
                // A scan of the current licence that must disappear once another licence is
                // chosen.
                await session.Resolve<IScanService>().AddNewScanAsync(42, "device-1", "GF00000000000S001", "753911106", null, "GF00000000000S001", null);
                Assert.True(session.Resolve<IUiService>().GetProperty<bool>("BulkDownloadCompleted"));
                // Split gives occurrences + 1; if the first download logged 3 "GFProduct : db:"
                // lines, bulk is 4.
                var bulk = session.Log.Split("GFProduct : db:").Length;
                ((AppShell)session.App.MainPage).LogoutCommand.Execute(null);
                // Logout leads back to the entry page; the login button turning on means it can be
                // used.
                var entry = await session.WaitUntilAsync(() => (session.ShownPage as EntryPointView)?.Model, x => x.EnableLoginButton);

                // The next sign-in on the server will be as "rberg", who has a single choice.
                await Server.Http.PostAsync(Server.Url + "/test/sign-in?login=rberg", null);
                try
                {
                    await session.SignInAsync();
                }
                finally
                {
                    // Back to the server's default login, even if the sign-in failed.
                    await Server.Http.PostAsync(Server.Url + "/test/sign-in", null);
                }
                // The panel was never offered, because the only choice was taken at once.
                Assert.False(entry.EnableSelectionPanel);
                // The single user's name, licence 11 and installer 110 are set without any
                // selection.
                Assert.Equal(("Robin Berg", 11, 110), (session.Resolve<IUiService>().GetProperty<User>("UserProperty").Name,
                    entry.SelectedLicence.id, (await session.Resolve<ILoginService>().GetSelectedLoginDataAsync()).InstallerId));
                // The licence changed: its assets are gone and the catalogue came whole again.
                Assert.Null(await session.Resolve<IScanService>().GetScanByIdAsync("GF00000000000S001"));
                // A second full download doubles the line count: with bulk 4 the log must split
                // into 7 parts, that is 3 more lines.
                Assert.Equal(2 * bulk - 1, session.Log.Split("GFProduct : db:").Length);
            }
        }

        /// <summary>
        /// A refused login returns to the login button without a message, and Next with no region
        /// is blocked by a dialog.
        /// </summary>
        [Fact]
        public async Task AFailedSignInOffersTheLoginAgainAndNextWithoutARegionIsRefused()
        {
            using (var session = new AppSession())
            {
                var entry = await session.LaunchAsync();
                // "nobody" makes the server refuse the sign-in.
                await Server.Http.PostAsync(Server.Url + "/test/sign-in?login=nobody", null);
                try
                {
                    entry.LoginCommand.Execute(null);
                    // Waits until the browser was opened, so the failure comes from the server's
                    // answer.
                    await session.WaitUntilAsync(() => session.DeviceLog("browser.log").FirstOrDefault());
                    // The login button turning on again means the app gave up on this sign-in.
                    await session.WaitUntilAsync(() => entry, x => x.EnableLoginButton);
                }
                finally
                {
                    // Reset so the second login further down succeeds with the default user.
                    await Server.Http.PostAsync(Server.Url + "/test/sign-in", null);
                }
                // The code shows no message for it: the login is offered again, nothing is kept.
                Assert.Empty(Dialogs.Pending);
                Assert.False(entry.EnableSelectionPanel);
                // No credential is stored after the refusal.
                Assert.False(await session.Resolve<IAccountStoreService>().CheckCredentialAvailableAsync());

                // This login uses the default account and reaches the selection panel.
                entry.LoginCommand.Execute(null);
                await session.WaitUntilAsync(() => entry, x => x.EnableSelectionPanel);
                entry.SelectedRegion = null;
                entry.NextCommand.Execute(null);
                // AnswerAsync answers the pending dialog and returns it for inspection.
                var refused = await session.AnswerAsync();
                Assert.Equal($"{AppResources.please_select} {AppResources.region_login}", refused.Message);
                // The refusal keeps the entry page shown and stores no selection.
                Assert.IsType<EntryPointView>(session.ShownPage);
                Assert.Null(await session.Resolve<ILoginService>().GetSelectedLoginDataAsync());
            }
        }
    }

    /// <summary>
    /// Session start: DownloadWaiterViewModel's checks and downloads, then Welcome.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class SessionStartJobTests : IClassFixture<AppSession>
    {
        /// <summary>
        /// One AppSession shared by the tests of this class; xUnit creates it before the first test
        /// and disposes it after the last.
        /// </summary>
        private readonly AppSession _session;

        public SessionStartJobTests(AppSession session)
        {
            _session = session;
        }

        [Fact]
        public async Task TheFirstSessionDownloadsEverythingAndTheNextOnlyWhatChanged()
        {
            // The session start logs this line once the version check passes.
            Assert.Contains("[Version] validated.", _session.Log);
            var sql = _session.Resolve<ISQLiteService>();
            var products = _session.Resolve<IProductService>();
            // Product, product-reference and other-product totals from the first full download.
            Assert.Equal((3, 4, 3), (await products.GetTotalProductAsync(), await products.GetTotalProductRefAsync(), await products.GetTotalOtherProductAsync()));
            // The order of jobs is not checked, so ids are sorted before the comparison.
            Assert.Equal(new int?[] { 501, 502 }, (await _session.Resolve<IConstructionSiteService>().GetAllJobsAsync()).Select(x => x.Id).OrderBy(x => x));
            Assert.Equal(2, await sql.CountAsync<QcList>());
            var torque = _session.Resolve<ITorqueService>();
            // Bolt count of flange FL-D160 and reference torque of gasket GK-D160, both stored by
            // the torque catalogue download.
            Assert.Equal((8, 50), (await torque.GetBoltNumberAsync("FL-D160"), await torque.GetReferenceTorqueAsync("GK-D160")));
            // D3 of the find parameters comes back as the server sent it.
            Assert.Equal(0.5, _session.Resolve<IFindParametersService>().GetSQLFindParameters().D3);
            Assert.Equal(8, (await _session.Resolve<IFlowSequenceService>().GetAll()).Count);
            Assert.Equal(3, (await _session.Resolve<IUserService>().GetCurrentCertificatesAsync(42)).Count());
            // The flag set once the whole first download has finished.
            Assert.True(_session.Resolve<IUiService>().GetProperty<bool>("BulkDownloadCompleted"));

            // Next start: each catalogue asked from its newest row on, the licence data whole again.
            _session.Restart();
            // WelcomeAsync waits for the restarted session start to reach Welcome.
            await _session.WelcomeAsync();
            // The products request is logged URL-encoded ("?" as %3F), with a since value taken
            // from the newest stored row instead of a full download.
            Assert.Contains("products%3Flimit=&offset=0&since=2024-03-05", _session.Log);
            // The service is resolved again after Restart instead of reusing the instance from the
            // earlier run.
            torque = _session.Resolve<ITorqueService>();
            Assert.Equal((8, 50), (await torque.GetBoltNumberAsync("FL-D160"), await torque.GetReferenceTorqueAsync("GK-D160")));
            Assert.Equal(3, await _session.Resolve<IProductService>().GetTotalProductAsync());
        }
    }

    /// <summary>
    /// The session start's error paths, in a session of their own: they refuse every session's tokens.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class SessionStartErrorJobTests
    {
        /// <summary>
        /// The same shared server; these tests expire tokens on it.
        /// </summary>
        private static TraceServerFixture Server => AppSession.Server;

        [Fact]
        public async Task A401IsAnsweredByARefreshARefusedOneByItsMessageAndAnUnreachableServerTakesTheOfflineBranch()
        {
            // StartAsync yields a session already signed in and at Welcome.
            using (var session = await AppSession.StartAsync())
            {
                // The session starts again (as after an Unauthorized error) with every access token expired.
                var store = session.Resolve<IAccountStoreService>();
                // The token before the expiry, to show afterwards that a refresh replaced it.
                var before = (await store.GetCredential()).TokenValue;
                await Server.ExpireTokensAsync();
                // Navigating to DownloadWaiterViewModel runs the session start's checks and
                // downloads again.
                await session.Resolve<INavigationService>().NavigateAsync<DownloadWaiterViewModel>();
                await session.WelcomeAsync();
                // A new access token proves the 401 was met by a refresh.
                Assert.NotEqual(before, (await store.GetCredential()).TokenValue);

                // The refresh refused too: the session says so, then goes on with what is kept.
                await Server.Http.PostAsync(Server.Url + "/test/expire-tokens?refresh=true", null);
                await session.Resolve<INavigationService>().NavigateAsync<DownloadWaiterViewModel>();
                // The refused refresh is reported with the wrong_login message.
                Assert.Equal(AppResources.wrong_login, (await session.AnswerAsync()).Message);
                // After the message the start still reaches Welcome with what is kept.
                await session.WelcomeAsync();

                await Server.Http.PostAsync(Server.Url + "/test/unreachable", null);
                try
                {
                    // A valid selection and credential: Welcome with what is kept, nothing downloaded.
                    var asked = session.Log.Split("/api/v1/me").Length;
                    await session.Resolve<INavigationService>().NavigateAsync<DownloadWaiterViewModel>();
                    await session.WaitForPageAsync<WelcomeViewModel>();
                    // The same count afterwards: no user request was logged on the offline branch.
                    Assert.Equal(asked, session.Log.Split("/api/v1/me").Length);
                    Assert.Contains("Validate serveur connection error", session.Log);
                    // The user kept from the earlier start is still the current user.
                    Assert.Equal("amartin", session.Resolve<IUiService>().GetProperty<User>("UserProperty").Login);
                    // Without a valid selection: EntryPoint.
                    await session.Resolve<ILoginService>().InvalidateSelectedLoginDataAsync();
                    await session.Resolve<INavigationService>().NavigateAsync<DownloadWaiterViewModel>();
                    await session.WaitUntilAsync(() => session.ShownPage as EntryPointView);
                    // The entry page is reached without any dialog.
                    Assert.Empty(Dialogs.Pending);
                }
                finally
                {
                    // Reachability is restored for the tests that follow.
                    await Server.Http.PostAsync(Server.Url + "/test/unreachable?on=false", null);
                }
            }
        }
    }

    /// <summary>
    /// Settings: language and full reset, from the flyout's Settings.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class SettingsJobTests
    {
        /// <summary>
        /// Choosing French applies the culture through ILocalize, reopens Settings, rebuilds the
        /// shell, and is kept across a restart.
        /// </summary>
        [Fact]
        public async Task ALanguageChangeSetsTheCultureThroughLocalizeAndThePagesAreBuiltAgain()
        {
            // The process-wide cultures and the resource culture are saved because a language
            // change sets them and would leak into other tests; the finally block puts them back.
            var culture = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture, AppResources.Culture);
            try
            {
                using (var session = await AppSession.StartAsync())
                {
                    // The current shell, kept so its replacement can be detected after Welcome.
                    var shell = (AppShell)session.App.MainPage;
                    shell.SettingCommand.Execute(null);
                    var settings = await session.WaitForPageAsync<SettingViewModel>();
                    settings.SelectedLanguage = settings.LanguageSource.Single(x => x.LanguageEnum == Lang.FR);
                    // Settings is opened again in French.
                    var again = await session.WaitForPageAsync<SettingViewModel>(x => x != settings);
                    Assert.Equal(("fr", "fr"), (session.Resolve<ILocalize>().GetCurrentCultureInfo().Name, AppResources.Culture.Name));
                    // The texts are the French ones.
                    Assert.Equal("Aide", AppResources.help);
                    Assert.Equal(Lang.FR, session.Resolve<IUiService>().GetProperty<Lang>("CurrentLang"));
                    // Welcome heard of it: the shell and its pages are made again.
                    again.GoToWelcomeCommand.Execute(null);
                    // Welcome replaces MainPage with a new AppShell instance.
                    await session.WaitUntilAsync(() => session.App.MainPage as AppShell, x => x != shell);
                    await session.WaitForPageAsync<WelcomeViewModel>();

                    // Cultures are forced to invariant before the restart, so the French read
                    // afterwards can only come from the stored language.
                    CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
                    session.Restart();
                    await session.WelcomeAsync();
                    // The stored language is applied again during the start.
                    Assert.Equal(("fr", "fr"), (CultureInfo.CurrentCulture.Name, AppResources.Culture.Name));
                    // The server's distances are read back as stored, whatever the language.
                    Assert.Equal(0.5, session.Resolve<IFindParametersService>().GetSQLFindParameters().D3);
                }
            }
            finally
            {
                (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture, AppResources.Culture) = culture;
            }
        }

        /// <summary>
        /// The full reset asks first; "no" keeps everything, "yes" empties the local data and
        /// returns to the login.
        /// </summary>
        [Fact]
        public async Task TheFullResetAsksThenEmptiesTheLocalDataAndAsksForTheLogin()
        {
            using (var session = await AppSession.StartAsync())
            {
                // A scan, plus a picture file named after it below, so the reset has data and
                // files to remove.
                await session.Resolve<IScanService>().AddNewScanAsync(42, "device-1", "GF00000000000R001", "753911106", null, "GF00000000000R001", null);
                // Pictures lives in the app data folder; the directory is created because a new
                // session may not have it yet.
                var picture = Path.Combine(session.AppData, "Pictures", "GF00000000000R001_picture_1.jpg");
                Directory.CreateDirectory(Path.GetDirectoryName(picture));
                File.WriteAllBytes(picture, new byte[] { 1 });
                ((AppShell)session.App.MainPage).SettingCommand.Execute(null);
                var settings = await session.WaitForPageAsync<SettingViewModel>();

                settings.ResetCommand.Execute(null);
                // Answering "no" to the confirmation leaves everything in place.
                Assert.Equal(AppResources.are_you_sure, (await session.AnswerAsync(AppResources.no)).Message);
                settings.ResetCommand.Execute(null);
                // This time the dialog is waited for but not answered yet.
                var sure = await session.WaitUntilAsync(() => Dialogs.Pending.FirstOrDefault());
                // Nothing has been deleted while the confirmation is still open.
                Assert.NotNull(await session.Resolve<IScanService>().GetScanByIdAsync("GF00000000000R001"));
                sure.Answer(AppResources.yes);
                // After "yes" the entry page comes up with its login button enabled.
                await session.WaitUntilAsync(() => (session.ShownPage as EntryPointView)?.Model, x => x.EnableLoginButton);
                Assert.False(await session.Resolve<IAccountStoreService>().CheckCredentialAvailableAsync());
                Assert.Null(await session.Resolve<IScanService>().GetScanByIdAsync("GF00000000000R001"));
                // The product catalogue is emptied too, not only the scans.
                Assert.Equal(0, await session.Resolve<IProductService>().GetTotalProductAsync());
                Assert.Null(await session.Resolve<ILoginService>().GetSelectedLoginDataAsync());
                Assert.False(session.Resolve<IUiService>().GetProperty<bool>("BulkDownloadCompleted"));
                // The picture file is deleted with the rest of the local data.
                Assert.False(File.Exists(picture));
            }
        }
    }

    /// <summary>
    /// User info, from the flyout's user header; logout, from the flyout.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class UserJobTests
    {
        /// <summary>
        /// The same shared server; its Logouts list records the tokens logged out.
        /// </summary>
        private static TraceServerFixture Server => AppSession.Server;

        [Fact]
        public async Task UserInfoShowsTheUserAndTheirCertificatesAsFlaggedAndWelcomeWarnedOfThem()
        {
            using (var session = await AppSession.StartAsync())
            {
                // The certificate warning shown at Welcome during the start, captured by the
                // session.
                var warning = session.CertificateWarning.Message;
                // Expired and expiring-soon certificates are each named with their state; a
                // certificate in neither state is left out.
                Assert.Contains($"{AppResources.certificate_butt} {AppResources.certificate_expired}", warning);
                Assert.Contains($"{AppResources.certificate_socket} {AppResources.certificate_expiringsoon}", warning);
                Assert.DoesNotContain(AppResources.certificate_electro, warning);

                ((AppShell)session.App.MainPage).UserInfoCommand.Execute(null);
                // The user header opens the installer page.
                var info = await session.WaitForPageAsync<InstallerPageViewModel>();
                // Login, name, installer and customer of the signed-in account.
                Assert.Equal(("amartin", "Alex Martin", "North Crew", "Pipeworks Full"), (info.Login, info.UserName, info.InstallerName, info.CustomerName));
                // Sorted by number; the tuples give (Expired, ExpiringSoon), so one certificate is
                // expired, one expiring soon and one neither.
                Assert.Equal(new[] { ("BF/2021/00042", true, false), ("EF/2024/00042", false, false), ("SF/2023/00042", false, true) },
                    info.Certificates.Select(x => (x.Number, x.Expired, x.ExpiringSoon)).OrderBy(x => x.Number));
            }
        }

        [Fact]
        public async Task LogoutFromTheFlyoutDeletesTheCredentialInvalidatesTheSelectionAndShowsEntryPoint()
        {
            using (var session = await AppSession.StartAsync())
            {
                // The token is read before logout so the server's record of it can be checked.
                var token = (await session.Resolve<IAccountStoreService>().GetCredential()).TokenValue;
                ((AppShell)session.App.MainPage).LogoutCommand.Execute(null);
                await session.WaitUntilAsync(() => (session.ShownPage as EntryPointView)?.Model, x => x.EnableLoginButton);
                // Logout swaps the main page to ShellWelcome.
                Assert.IsType<ShellWelcome>(session.App.MainPage);
                // The logout was sent to the server with this access token.
                Assert.Contains(token, (await Server.StateAsync())["Logouts"].Select(x => (string)x));
                Assert.False(await session.Resolve<IAccountStoreService>().CheckCredentialAvailableAsync());
                var selection = await session.Resolve<ILoginService>().GetSelectedLoginDataAsync();
                // The selection is kept, still on licence 10, but marked invalid, so the next
                // start must ask again.
                Assert.Equal((10, false), (selection.LicenceId, selection.IsValid));

                // The next start asks for the login.
                session.Restart();
                // With no credential and an invalid selection, the restarted app waits on the
                // entry page.
                var entry = await session.WaitUntilAsync(() => (session.ShownPage as EntryPointView)?.Model, x => x.EnableLoginButton);
                // The panel stays hidden until a new login loads the choices.
                Assert.False(entry.EnableSelectionPanel);
            }
        }
    }
}
