/*
 * A record of a product's dimension, material and SDR as strings.
 */
namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    public class TraceabilityProduct
    {
        public string Dimension { get; set; }

        public string Material { get; set; }

        public string SDR { get; set; }
    }
}
