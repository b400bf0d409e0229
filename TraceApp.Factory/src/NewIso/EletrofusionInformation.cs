/*
 * Holds an electrofusion fitting's resistance details as text: nominal value, tolerance and
 * variation.
 */
namespace TraceApp.Factory.NewIso
{
    public class EletrofusionInformation
    {
        public string NominalResistance { get; set; }

        public string Tolerance { get; set; }

        public string VariationNominalResistance { get; set; }
    }
}
