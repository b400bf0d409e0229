/*
 * Reports whether the app tied to a domain is installed on Android and tries to open its store
 * page. Both methods first turn the domain into a package id through the injected IUriFix. The
 * store request goes through the injected IUriHandler, so its outcome is whatever that handler
 * reports, or false if anything throws.
 */
using TorviTra.Interfaces;
using System;
using System.Threading.Tasks;

namespace TorviTra
{
    public class InterAppAndroid : IInterApp
    {
        protected IUriHandler UriHandler;
        protected IUriFix UriFix;

        public InterAppAndroid(IUriHandler uriHandler, IUriFix uriFix)
        {
            UriHandler = uriHandler;
            UriFix = uriFix;
        }

        public Task<bool> IsAppInstall(string applicationDomain)
        {
            try
            {
                var packageId = UriFix.DomainToPackageId(applicationDomain);
                // GetPackageInfo throws when the package is not installed, so a missing app ends
                // in the catch and returns false.
                var out_ = global::Android.App.Application.Context.PackageManager.GetPackageInfo(packageId, global::Android.Content.PM.PackageInfoFlags.MetaData);
                return Task.FromResult(out_ != null);
            }
            catch (Exception)
            {
            }
            return Task.FromResult(false);
        }

        public async Task<bool> OpenAppStore(string applicationDomain)
        {
            bool out_;
            try
            {
                var packageId = UriFix.DomainToPackageId(applicationDomain);
                out_ = await UriHandler.OpenUri("market://details?id=" + packageId, "").ConfigureAwait(false);
            }
            catch (System.Exception)
            {
                out_ = false;
            }
            return out_;
        }
    }
}
