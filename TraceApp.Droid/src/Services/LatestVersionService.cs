/*
 * Answers version questions for the installed app and opens its store listing. The "latest"
 * version reported here is the installed version itself, so IsUsingLatestVersion compares the
 * installed version with itself and returns true unless parsing fails. A version name of "Test
 * Version" returns true before any parsing. Opening the store first targets the Play Store app
 * through a market URI and falls back to the Play Store web page when no activity can handle that.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using TraceApp.Model;
using TraceApp.Model.CustomException;
using TraceApp.Services.Interfaces;


namespace TraceApp.Droid.Services
{
    public class LatestVersionService : ILatestVersionService
    {
        /// <summary>
        /// Both values are queried again on every access rather than cached.
        /// </summary>
        private string _packageName => Android.App.Application.Context.PackageName;
        private string _versionName => Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName;

        public string InstalledVersionNumber => _versionName;


        /// <summary>
        /// Throws for a blank name; otherwise the name is not used and the installed version is
        /// returned.
        /// </summary>
        public async Task<string> GetLatestVersionNumber(string appName)
        {
            if (string.IsNullOrWhiteSpace(appName))
            {
                throw new ArgumentNullException(nameof(appName));
            }

            return this.InstalledVersionNumber;
        }

        public async Task<string> GetLatestVersionNumber()
        {
            return await GetLatestVersionNumber(_packageName);
        }

        public async Task<bool> IsUsingLatestVersion()
        {
	        var latestVersion = String.Empty;
            if (_versionName.Equals("Test Version"))
            {
	            return true;
            }

            try
            {
	            latestVersion = await GetLatestVersionNumber();

                // Version.Parse needs two to four dot-separated numbers, e.g. "2.3.1"; a name like
                // "2.3.1-beta" throws and is wrapped as LatestVersionException below.
                var upToDate = Version.Parse(latestVersion).CompareTo(Version.Parse(_versionName)) <= 0;
                return upToDate;
            }
            catch (HttpRequestException)
            {
                // An HTTP failure becomes NoNetWorkException, while any other error, including a
                // parse failure, is wrapped together with both version strings.
                throw new NoNetWorkException();
            }
            catch (Exception ex)
            {
	            throw new LatestVersionException($"Error comparing current app version number with latest. Version name={_versionName} and lastest version={latestVersion} .", ex);
            }
        }

        public Task OpenAppInStore()
        {
            return OpenAppInStore(_packageName, string.Empty);
        }

        public Task OpenAppInStore(string appName, string appId)
        {
            if (string.IsNullOrWhiteSpace(appName))
            {
                throw new ArgumentNullException(nameof(appName));
            }

            try
            {
                var intent = new Intent(Intent.ActionView)
                    .SetData(Android.Net.Uri.Parse($"market://details?id={appName}"));
                // Restricting the intent to the Play Store package makes an absent store raise
                // ActivityNotFoundException, which switches to the web URL below.
                intent.SetPackage("com.android.vending");

                var flags = ActivityFlags.NewTask;
                intent.SetFlags(flags);
                Android.App.Application.Context.StartActivity(intent);

            }
            catch (ActivityNotFoundException)
            {
                // Using play store's link if the user doesn't have the Android app installed.
                // Must have Android's standard VIEW option.

                var intent = new Intent(Intent.ActionView)
                    .SetData(Android.Net.Uri.Parse($"https://play.google.com/store/apps/details?id={appName}"));
                intent.SetFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }

            return Task.FromResult(true);
        }
    }
}
