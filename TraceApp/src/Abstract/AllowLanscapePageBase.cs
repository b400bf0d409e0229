/*
 * An abstract page type that adds no members to ContentPageBase.
 */
namespace TraceApp.Abstract
{
    public abstract class AllowLanscapePageBase :ContentPageBase
    {
    }
}
