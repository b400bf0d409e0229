/*
 * Pairs a NotificationFrequency value with a display name; ToString returns only the display name.
 */
namespace TraceApp.Model
{
    public class NotificationFrequencySource
    {
        public NotificationFrequencySource(NotificationFrequency source, string displayName)
        {
            Source = source;
            DisplayName = displayName;
        }

        public NotificationFrequency Source { get; set; }

        public string DisplayName { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
