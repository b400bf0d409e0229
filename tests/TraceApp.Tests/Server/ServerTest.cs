using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TraceApp.Business;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Tests.Business;
using Xunit;
using Region = TraceApp.Model.SQLTableModel.Region;

namespace TraceApp.Tests.Server
{
    /// <summary>
    /// The business services as App.RegisterTypes registers them, talking to the server the
    /// fixture started. The sign-in mirrors the app's: the browser and the Authenticator get a
    /// code and exchange it, the credential is stored and the region, licence and installer saved.
    /// </summary>
    public abstract class ServerTest : BusinessTest
    {
        protected static TraceServerFixture Server => TraceServerFixture.Instance;

        protected async Task<SelectedLoginData> SignInAsync(int licenceId = 10, int installerId = 100)
        {
            var redirect = Uri.EscapeDataString(Constant.OAuth.RedirectUrl);
            var authorize = await Server.Http.GetAsync($"{Constant.OAuth.host}{Constant.OAuth.AuthorizeUrl}?client_id={Constant.OAuth.ClientId}&response_type=code&scope=&state=s&redirect_uri={redirect}");
            Assert.Equal(HttpStatusCode.Redirect, authorize.StatusCode);
            var location = authorize.Headers.Location.OriginalString;
            var code = location.Substring(location.IndexOf("code=", StringComparison.Ordinal) + 5).Split('&')[0];
            var answer = await Server.Http.PostAsync(Constant.OAuth.host + Constant.OAuth.AccessTokenUrl, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = Uri.UnescapeDataString(code),
                ["redirect_uri"] = Constant.OAuth.RedirectUrl,
                ["client_id"] = Constant.OAuth.ClientId,
                ["client_secret"] = Constant.OAuth.ClientSecret
            }));
            var token = JObject.Parse(await answer.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
            await Get<IAccountStoreService>().SaveCredentialAsync(new Credential
            {
                TokenKey = "Authorized",
                TokenValue = (string)token["access_token"],
                RefreshTokenKey = "refresh_token",
                RefreshTokenValue = (string)token["refresh_token"]
            });

            var login = Get<ILoginService>();
            var data = await login.GetLoginData();
            var licence = data.licences.Single(x => x.id == licenceId);
            var region = data.regions.Single(x => x.id == licence.region_id);
            var installer = data.installers.Single(x => x.id == installerId && x.licence_id == licenceId);
            await login.SaveSelectedLoginDataAsync(new SelectedLoginData
            {
                Region = region,
                RegionId = region.id,
                Licence = licence,
                LicenceId = licence.id,
                Installer = installer,
                InstallerId = installer.id
            });
            return await login.GetSelectedLoginDataAsync();
        }

        /// <summary>
        /// A scan id of the kind printed on the QR codes, new for each call.
        /// </summary>
        protected static string NewScanId() => "GF" + Guid.NewGuid().ToString("N").Substring(0, 15).ToUpperInvariant();

        /// <summary>
        /// An asset scanned on this device, with its job, sketch number and position, sent to the
        /// server as the sync sends trackings.
        /// </summary>
        protected async Task<string> UploadTrackingAsync()
        {
            var id = NewScanId();
            await Get<IScanService>().AddNewScanAsync(42, "device-1", id, "753911106", null, id, null);
            var data = Get<IGenericDataService>();
            await data.AddGenericDataAsync(42, "device-1", id, GenericType.JobId, "502");
            await data.AddGenericDataAsync(42, "device-1", id, GenericType.JobName, "NP-502 Water line");
            await data.AddGenericDataAsync(42, "device-1", id, GenericType.SketchNumber, "SK-" + id);
            await Get<IGeoLocationService>().AddGeolocationAsync(42, "device-1", id, GpsMeasurementType.Mobile, 8.6348, 47.6951, 402.5, 3.0, 5.0);
            Assert.Equal(1, await Get<IScanService>().SendTrackingDataByScanIdAsync(id));
            return id;
        }

        /// <summary>
        /// What the server keeps of one tracking.
        /// </summary>
        protected async Task<JObject> ServerTrackingAsync(string id) =>
            (JObject)(await Server.StateAsync())["Trackings"].Single(x => (string)x["Id"] == id)["Tracking"];
    }
}
