/*
 * Exposes fixed argument-name strings and two app-link URIs, so callers can depend on the
 * interface instead of UriRoute.
 */
namespace ObdaRa.InterApp.Interface
{
    public interface IUriRoute
    {
        string ArgFile { get; }
        string ArgData { get; }
        string ArgRemainingSize { get; }
        string UriABDSketchOpen { get; }
        string UriTrackAndTraceSketchResult { get; }
    }
}
