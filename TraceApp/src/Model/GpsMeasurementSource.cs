/*
 * Pairs a GpsMeasurementType with display text; ToString returns that text, so controls that show
 * the item through ToString display it.
 */
namespace TraceApp.Model
{
    public class GpsMeasurementSource
    {
        public GpsMeasurementType Source { get; set; }
        public string DisplayName { get; set; }

        public GpsMeasurementSource(GpsMeasurementType source, string displayName)
        {
            Source = source;
            DisplayName = displayName;
        }

        public override string ToString() => DisplayName;
    }
}
