/*
 * Holds the third region of a decoded trace code as text: batch, compound name, MFR range,
 * material type, production site, length and serial number.
 */
namespace TraceApp.Factory.NewIso
{
    public class Region3
    {
        public string BatchNumber { get; set; }

        public string NameOfCompound { get; set; }

        public string MfrType { get; set; }

        public string TypeOfMaterial { get; set; }

        public string ProductionSite { get; set; }

        public string LengthOfComponents { get; set; }

        public string SerialNumber { get; set; }
    }
}
