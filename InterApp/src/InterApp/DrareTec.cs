/*
 * Holds static lookup tables keyed by a link scheme such as "com.teltalin.trace-app", giving other
 * identifiers for the app named by that scheme.
 */
using System.Collections.Generic;

namespace InterApp
{
    public class DrareTec
    {
        public DrareTec()
        {
        }

        /// <summary>
        /// Maps a hyphenated scheme to the same text without hyphens; for the trace-app key this
        /// equals its PackageId entry.
        /// </summary>
        public static Dictionary<string, string> AndroidSchemeFix = new Dictionary<string, string> {
            { "com.teltalin.trace-app", "com.teltalin.traceapp" }
        };

        /// <summary>
        /// Maps a link scheme to the platform package identifier, for example
        /// "com.teltalin.trace-app" to "com.teltalin.traceapp".
        /// </summary>
        public static Dictionary<string, string> PackageId = new Dictionary<string, string> {
            { "com.teltalin.as-built-drawing-app", "com.teltalin.asbuiltdrawingapp" },
            { "com.teltalin.trace-app", "com.teltalin.traceapp" }
        };

        public static Dictionary<string, string> AppStoreId = new Dictionary<string, string> {
            { "com.teltalin.trace-app", "YOUR_APP_STORE_ID" }
        };
    }
}
