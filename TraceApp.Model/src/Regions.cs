/*
 * Lists two fixed server regions, each a name with a URI, and reports that custom URLs are not
 * allowed.
 */
using System;
using System.Collections.Generic;

namespace TraceApp.Model
{
    public class Regions
    {
        public static bool AllowCustomUrl => false;

        public ICollection<Region> Region { get; private set; }

        /// <summary>
        /// Each instance builds a new list; the setter is private, but the list still accepts Add.
        /// </summary>
        public Regions()
        {
            Region = new List<Region>()
            {
                new Region("US Server", new Uri("https://tts-us.vendor.example")),
                new Region("EU Server", new Uri("https://tts-eu.vendor.example"))
            };
        }
    }
}
