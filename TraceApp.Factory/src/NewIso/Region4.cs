/*
 * Holds the fourth region: item code, ASTM F2897 traceability text, website, extra information
 * segments and the trailing checksum segment.
 */
using System.Collections.Generic;

namespace TraceApp.Factory.NewIso
{
    public class Region4
    {
        public string ItemCode { get; set; }

        public string TraceabilityASTMF2897 { get; set; }

        public string Website { get; set; }

        public List<string> AdditionalInformation { get; set; }

        public string CalculatedChecksum { get; set; }
    }
}
