using System;
using TraceApp.Business;

namespace TraceApp.Utils
{
    public static class ScanUrlUtil
    {
        /// <summary>
        /// Check if url is valid
        /// </summary>
        /// <param name="text">url</param>
        /// <returns>True if is valid, false if not valid or black listed</returns>
        public static bool IsValidUrl(string text, IScanBlacklistService blacklistService)
        {
            // Null, relative or unparseable text fails here, so the blacklist is consulted only
            // for absolute URIs.
            if (Uri.TryCreate(text, UriKind.Absolute, out var uri) && !blacklistService.IsBlacklisted(uri))
            {
                return true;
            }

            return false;
        }
    }
}
