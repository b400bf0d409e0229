/*
 * Decodes a Uri into its host, its path segments and its query arguments, all in the constructor,
 * so the three properties are fixed once it is built. A relative Uri has no host, and its path and
 * query are cut out of the original string at the first '?'.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanriVex.Extensions
{
    /// <summary>
    /// Splits a Uri into its host, its unescaped path segments and its unescaped query arguments.
    /// </summary>
    public class UriDecoder
    {
        public UriDecoder(Uri input)
        {
            Host = input.IsAbsoluteUri ? input.Host : string.Empty;
            // e.g. the relative "a/b%20c?x=1" gives the path "a/b%20c", segments "a" and "b c",
            // and the query "?x=1".
            var path = input.IsAbsoluteUri ? input.AbsolutePath : input.OriginalString.Split('?')[0];
            Paths = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
            QueryArgs = new Dictionary<string, string>();
            var query = input.IsAbsoluteUri ? input.Query : input.OriginalString.Substring(path.Length);
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(separator < 0 ? pair : pair.Substring(0, separator));
                // A key without '=' maps to an empty string, and a repeated key keeps its last
                // value; e.g. "?a=1&b&a=2" gives a=2 and b="". '+' is not turned into a space.
                QueryArgs[key] = separator < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(separator + 1));
            }
        }

        public string Host { get; }

        public List<string> Paths { get; }

        public Dictionary<string, string> QueryArgs { get; }
    }
}
