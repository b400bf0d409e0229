/*
 * A record pairing a batch number with a component name.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public class TraceabilityAsset
    {
        public string BatchNumber { get; set; }

        public string Component { get; set; }
    }
}
