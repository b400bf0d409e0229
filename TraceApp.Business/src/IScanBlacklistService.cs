using System;

namespace TraceApp.Business
{
    /// <summary>
    /// Service that checks that a scan (product) can not be used on application.
    /// </summary>
    public interface IScanBlacklistService
    {
        /// <summary>
        /// Determines whether a specified scan is black listed.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>
        ///   <c>true</c> if the specified URL is blacklisted; otherwise, <c>false</c>.
        /// </returns>
        bool IsBlacklisted(Uri url);
    }
}
