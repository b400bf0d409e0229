/*
 * Groups the four regions of a decoded trace code; region 2 lists one entry per fusion phase.
 */
using System.Collections.Generic;

namespace TraceApp.Factory.NewIso
{
    public class ISO
    {
        public Region1 Region1 { get; set; }

        public List<Region2> Region2 { get; set; }

        public Region3 Region3 { get; set; }

        public Region4 Region4 { get; set; }
    }
}
