/*
 * Supplies the base web address by reading the property stored under Constant.WEB_URL_BASE through
 * IUiService, deserialized as a Uri.
 */
using System;
using TraceApp.Business;
using TraceApp.Model;
using TraceApp.Services.Interfaces;

namespace TraceApp.Services
{
    public class UriProvider : IUriProvider
    {
        public readonly IUiService _uiService = null;

        public UriProvider(IUiService uiService)
        {
            _uiService = uiService ?? throw new ArgumentNullException(nameof(uiService));
        }

        /// <summary>
        /// With UiService this gives null when the key is in neither property store.
        /// </summary>
        public Uri GetUri()
        {
            return _uiService.GetProperty<Uri>(Constant.WEB_URL_BASE);
        }
    }
}
