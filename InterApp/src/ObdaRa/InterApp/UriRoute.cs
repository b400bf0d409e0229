/*
 * Supplies fixed strings: argument keys "file", "data" and "remaining", and two URIs whose schemes
 * match keys in DrareTec's tables.
 */
using ObdaRa.InterApp.Interface;

namespace ObdaRa.InterApp
{
    public class UriRoute : IUriRoute
    {
        public string ArgFile => "file";
        public string ArgData => "data";
        public string ArgRemainingSize => "remaining";

        public string UriABDSketchOpen => "com.teltalin.as-built-drawing-app://sketch";
        public string UriTrackAndTraceSketchResult => "com.teltalin.trace-app://ABD/sketch";
    }
}
