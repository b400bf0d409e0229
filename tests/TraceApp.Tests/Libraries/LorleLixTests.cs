/*
 * Checks LorleLix's JSON extension methods and its DateTimeUtcConverter on a one-property Stamp
 * type.
 */
using System;
using LorleLix;
using Newtonsoft.Json;
using Xunit;

namespace TraceApp.Tests.Libraries
{
    public class LorleLixTests
    {
        private class Stamp
        {
            [JsonConverter(typeof(DateTimeUtcConverter))]
            public DateTime At { get; set; }
        }

        [Fact]
        public void UtcConverterRelabelsWithoutShifting()
        {
            // A Local 10:00 is written as 10:00Z: the converter changes the kind to UTC without
            // moving the clock by the machine's offset.
            var json = new Stamp { At = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Local) }.ToJson(Formatting.None);

            Assert.Equal("{\"At\":\"2024-03-01T10:00:00.0000000Z\"}", json);
            Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc), json.FromJson<Stamp>().At.ToUniversalTime());
        }

        [Fact]
        public void JsonHelpersPassBadTextThrough()
        {
            Assert.Equal("{\"a\":1}", "{ \"a\" : 1 }".JsonMinifier());
            // Text that isn't JSON comes back unchanged from JsonIndented. FromJson gives null for
            // it instead of throwing.
            Assert.Equal("not json", "not json".JsonIndented());
            Assert.Null("{ broken".FromJson<Stamp>());
        }
    }
}
