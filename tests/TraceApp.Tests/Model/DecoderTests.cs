/*
 * Builds NEWISO2 traceability codes from one fixed template and decodes them with the decoder that
 * DecoderFactory returns for the type constant. The tests check the fields read from regions 1 to
 * 4, the component fallback, and the refusal of bad input: a truncated code, an unreadable region
 * 2 and a decoder type the factory does not serve.
 */
using System;
using System.Threading.Tasks;
using InterApp.DI;
using TraceApp.Factory;
using TraceApp.Model;
using Xunit;

namespace TraceApp.Tests.Model
{
    public class DecoderTests
    {
        // A NEWISO2 code: a 4-character head (revision at 1-2), then ']'-separated fields:
        // region 1 (type, unit system, maker, component, particularity, dimension, SDR, material),
        // region 2 (electrofusion phases), region 3 (batch ... serial), region 4 (item, ASTM,
        // website, extras) and the checksum last.
        private static string Code(string type, string component, string region2) => string.Join("]",
            "N01-" + type, "0", "GF", component, "B", "110", "11", "12", region2,
            "A12345", "PE100X", "1", "0", "7", "6000", "SN1",
            "ITEM123", "F2897", "www.example", "", "extra", "99");

        /// <summary>
        /// Each call builds a new factory over an empty DIContainer; CreateForType picks the
        /// decoder by the type constant.
        /// </summary>
        private static IDecoderProvider Decoder(string type)
        {
            return new DecoderFactory(new DIContainer()).CreateForType(type);
        }

        [Fact]
        public async Task FactoryFindsTheNewIso2DecoderWhichReadsTheRegions()
        {
            var decoder = Decoder(Constant.DecoderType.TRACEABILITY_NEWISO2);
            // Type 2 with component "03" and a region 2 made of three tilde-separated parts. The
            // test expects component "03" to read as "Socket".
            var code = Code("2", "03", "1~0396A~10040002012");

            var whole = await decoder.DecodeWholeAsync(code);

            Assert.Equal("GF", whole.Manufacturer);
            Assert.Equal("Socket", whole.Component);
            Assert.Equal("110", whole.Dimension);
            Assert.Equal("11", whole.SDR);
            Assert.Equal("Virgin material/PE 100", whole.Material);
            Assert.Equal("A12345", whole.BatchNumber);
            Assert.Equal("ITEM123", whole.ItemCode);
            // The decoded result keeps the whole input string as its TraceabilityCode.
            Assert.Equal(code, whole.TraceabilityCode);
        }

        [Fact]
        public async Task UnknownComponentFallsBackToParticularityAndPipesSkipRegion2()
        {
            // Component "99" is unknown, so the expected "Bifilar" comes from the particularity
            // field "B". Type 1 decodes even though region 2 is plain text with no tildes.
            var light = await Decoder(Constant.DecoderType.TRACEABILITY_NEWISO2).DecodeLightAsync(Code("1", "99", "not electrofusion"));

            Assert.Equal("Bifilar", light.Component);
            Assert.Equal("GF", light.Manufacturer);
        }

        [Fact]
        public async Task MalformedCodesAndUnknownFormatsAreRefused()
        {
            var decoder = Decoder(Constant.DecoderType.TRACEABILITY_NEWISO2);

            // The code is cut off after the component field, so regions 2 to 4 and the checksum
            // are missing.
            await Assert.ThrowsAnyAsync<Exception>(() => decoder.DecodeAsync("N01-2]0]GF]03"));
            // The same type-2 code as above, except that region 2 starts with "3" instead of "1",
            // must be refused.
            await Assert.ThrowsAnyAsync<Exception>(() => decoder.DecodeAsync(Code("2", "03", "3~0396A~10040002012")));
            // This factory has no decoder for the ISO type and throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Decoder(Constant.DecoderType.TRACEABILITY_ISO));
        }
    }
}
