/*
 * Pairs a name with a URL string; both start as null.
 */
namespace TraceApp.Model
{
    public class Document
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
