/*
 * Reports whether a URI's host matches, ignoring case, any entry in a fixed list of blocked hosts.
 */
using System;
using System.Collections.Generic;

namespace TraceApp.Business
{
    public class ScanBlacklistService : IScanBlacklistService
    {
        private readonly List<string> _blackList = new List<string>(new string[] {
            "qr-ut.com"
        });

        private const string QR_UT_HOST = "qr-ut.com";

        /// <summary>
        /// Any exception while reading the host, such as a null or relative Uri, is printed to the
        /// console and treated as not blacklisted.
        /// </summary>
        public bool IsBlacklisted(Uri uri)
        {
            try
            {
                foreach (var item in _blackList)
                {
                    if (uri.Host.Equals(item, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
            }
            return false;
        }
    }
}
