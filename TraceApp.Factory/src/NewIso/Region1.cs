/*
 * Holds the first region of a decoded trace code as text: revision, component kind, unit system,
 * manufacturer, component type and particularity, dimension, SDR and manufacturing material.
 */
namespace TraceApp.Factory.NewIso
{
    public class Region1
    {
        public string Revision { get; set; }

        public string TypeComponent { get; set; }

        public string DimensionalUnitSystem { get; set; }

        public string Manufacturer { get; set; }

        public string ComponentType { get; set; }

        public string TempComponentParticularity { get; set; }

        public string Dimension { get; set; }

        public string DesignSDR { get; set; }

        public string MaterialsManufacturing { get; set; }
    }
}
