/*
 * Statuses for a work button: none, completed, or a special status.
 */
namespace TraceApp.ViewBindingAggregators
{
    public enum WorkButtonStatus
    {
        None,
        Completed,
        SpecialStatus
    }
}
