/*
 * Contract for decoders that turn a trace code string, asynchronously, into light, extract or full
 * traceability models.
 */
using System.Threading.Tasks;
using TraceApp.Model;

namespace TraceApp.Factory
{
    public interface IDecoderProvider
    {
        Task<ExtractTraceabilityLightModel> DecodeLightAsync(string traceCode);
        Task<ExtractTraceabilityModel> DecodeAsync(string traceCode);
        Task<TraceabilityModel> DecodeWholeAsync(string traceCode);
    }
}
