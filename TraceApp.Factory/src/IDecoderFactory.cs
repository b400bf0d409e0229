/*
 * Contract for getting a decoder provider from a type name and version.
 */
namespace TraceApp.Factory
{
    public interface IDecoderFactory
    {
        IDecoderProvider CreateForType(string type, int version = 1);
    }
}
