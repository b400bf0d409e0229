/*
 * Pairs a ManufacturerType with the text to show for it; unlike GpsMeasurementSource it does not
 * override ToString.
 */
namespace TraceApp.Model
{
    public class ManufacturerItem
    {
        public ManufacturerType Manufacturer { get; set; }
        public string DisplayName { get; set; }

        public ManufacturerItem(ManufacturerType manufacturer, string displayName)
        {
            Manufacturer = manufacturer;
            DisplayName = displayName;
        }
    }
}
