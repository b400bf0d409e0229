/*
 * Opens the ABD app through a URI built from a route, carrying a data object as JSON that is
 * gzip-compressed, Base64-encoded and URL-encoded into one query argument. NavigateAsync first
 * checks, by the route's URI scheme, that the target app is installed. If it is not, it asks the
 * store to open and returns false. Subclasses supply the platform-specific drawing folder.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using TorviTra.Interfaces;
using LorleLix;
using LanriVex;
using LanriVex.Extensions;
using BRIRETO.TT.ABD.Common.DTO.Data;
using ObdaRa.InterApp.Interface;
using TraceApp.DAL;
using TraceApp.Services.Interfaces;
using Xamarin.Essentials;

namespace TraceApp.Services
{
    /// <summary>
    /// Provide features to open ABD and provide drawings
    /// </summary>
    public abstract class ABDAppLinkServiceAbstract :  IABDAppLinkService
    {
        private readonly IUriHandler _uriHandler;
        private readonly IUriRoute _uriRoute;
        private readonly IUriFix _uriFix;
        private readonly IInterApp _interApp;
        private readonly ILoggerService _logger;
        protected ABDAppLinkServiceAbstract(IUriHandler uriHandler, IUriRoute uriRoute, IUriFix uriFix, IInterApp interApp, ILoggerService logger)
        {
            _uriHandler = uriHandler;
            _uriRoute = uriRoute;
            _uriFix = uriFix;
            _interApp = interApp;
            _logger = logger;
        }
        public async Task<bool> NavigateAsync(Data dataDto)
        {
            _logger.TraceInfo($"Open ABD: {dataDto}");

            var uri = _uriRoute.UriABDSketchOpen;
       
            // The scheme alone identifies the target app, both for the install check and for
            // opening the store.
            var schemePage = new Uri(uri).Scheme;
            if (await _interApp.IsAppInstall(schemePage).ConfigureAwait(false))
            {
                // URL-encoding keeps characters such as '+', '/' and '=' from being read as query
                // syntax.
                var dataSerial = WebUtility.UrlEncode(JsonHelper.ToJson(dataDto).CompressGZip().ToBase64());
                uri = uri.AddArguments(_uriRoute.ArgData, dataSerial);
                _logger.TraceInfo("Open uri for ABD: " + uri);
                // Exceeding the limit only logs a warning; the open is still attempted.
                if (uri.Length > _uriFix.LocalUriMaxLength)
                {
                    _logger.TraceWarning("Uri is probably too long for the platform, it will fail");
                }

                // A failure to open is logged and falls through to return false, so callers get
                // false rather than an exception.
                try
                {
                    return await _uriHandler.OpenUri(uri).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _logger.TraceError("Could not open uri:");
                    _logger.TraceException(e);
                }
            }
            else
            {
                _logger.TraceError("ABD is not installed, open store if possible.");
                await _interApp.OpenAppStore(schemePage);
            }
            return false;

        }

        /// <summary>
        /// Each platform subclass decides where drawings for ABD are stored.
        /// </summary>
        public abstract Task<string> GetFolderForABDDrawing();
    }
}
