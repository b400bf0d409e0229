/*
 * Holds a description and a welding flag in static properties, shared across all uses of the
 * class.
 */
namespace TraceApp.StatiClass
{
    public class ArtId
    {
        private static string _Description;

        private static bool _fromWelding;
        public static string Description { get { return _Description; } set { _Description = value; } }

        public static bool FromWelding { get => _fromWelding; set => _fromWelding = value; }
    }
}
