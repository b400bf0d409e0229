/*
 * Signs in through the ServerTest base and checks what the sign-in saved: the region, licence,
 * installer and user. It then makes every server token unknown, so the next certificate download
 * is first answered with a 401. That call has to refresh and retry before the certificates can
 * arrive. Reading the stored credential before and after shows that both tokens were replaced.
 */
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business;
using Xunit;

namespace TraceApp.Tests.Server
{
    public class SignInTests : ServerTest
    {
        [Fact]
        public async Task SignInDataIsKeptAndA401IsAnsweredByARefreshAndARetry()
        {
            // Licence 10 and installer 101 are the ids in the path that the fixture's
            // PatchTrackingsAsync sends to.
            var selection = await SignInAsync(10, 101);

            // The region's tracking_url is the server itself; the licence keeps its flags.
            Assert.Equal(Server.Url, selection.Region.tracking_url);
            Assert.Equal(("Pipeworks Full", true, "South Crew"), (selection.Licence.name, selection.Licence.enable_torque, selection.Installer.name));
            var user = await Get<IUserService>().GetAndSaveUserAsync();
            // The login is looked up in upper case while the lower-case login is expected back, so
            // the check must not depend on case.
            Assert.Equal((42, "amartin"), (user.UserId, (await Get<IUserService>().CheckUserAsync("AMARTIN", true)).Login));

            var store = Get<IAccountStoreService>();
            // Read before the tokens are expired so that it can be compared with the credential
            // after the refresh.
            var before = await store.GetCredential();
            await Server.ExpireTokensAsync();
            // The stored token is now unknown to the server, so the certificates below can only
            // arrive after a refresh and a repeated request.
            await Get<IUserService>().GetAndSaveCertificatesAsync();

            var certificates = await Get<IUserService>().GetCurrentCertificatesAsync(42);
            Assert.Equal(new[] { "BF/2021/00042", "EF/2024/00042", "SF/2023/00042" }, certificates.Select(x => x.Number).OrderBy(x => x));
            // Of the three certificates, only the 2021 one is expected to be flagged expired.
            Assert.Equal(new[] { "BF/2021/00042" }, certificates.Where(x => x.Expired).Select(x => x.Number));
            // The refresh replaced both tokens.
            var after = await store.GetCredential();
            Assert.StartsWith("Bearer ", after.TokenValue);
            Assert.NotEqual(before.TokenValue, after.TokenValue);
            Assert.NotEqual(before.RefreshTokenValue, after.RefreshTokenValue);
        }
    }
}
