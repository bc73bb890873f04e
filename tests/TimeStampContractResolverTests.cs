/*
 * Checks that TimeStampContractResolver makes Newtonsoft.Json write a protobuf Timestamp as an ISO
 * UTC time string and read it back as an equal Timestamp, and that an unset one stays null.
 */
namespace Torritix.TechHub.Plugins.Tests
{
    using Google.Protobuf.WellKnownTypes;
    using Newtonsoft.Json;
    using Xunit;

    public class TimeStampContractResolverTests
    {
        public class Stamped
        {
            /// <summary>
            /// Nullable so the unset case can be serialized and compared.
            /// </summary>
            public Timestamp? Time { get; set; }
        }

        [Fact]
        public void TimestampRoundTripsAsPlainTime()
        {
            var settings = new JsonSerializerSettings { ContractResolver = new TimeStampContractResolver() };
            // The 500 milliseconds appear as ".5" in the JSON, with the trailing zeros trimmed.
            var time = Timestamp.FromDateTime(new DateTime(2024, 1, 1, 10, 0, 0, 500, DateTimeKind.Utc));
            var json = JsonConvert.SerializeObject(new Stamped { Time = time }, settings);
            Assert.Equal("{\"Time\":\"2024-01-01T10:00:00.5Z\"}", json);
            Assert.Equal(time, JsonConvert.DeserializeObject<Stamped>(json, settings)!.Time);

            // An unset Timestamp is written as null and read back as null.
            Assert.Null(JsonConvert.DeserializeObject<Stamped>(JsonConvert.SerializeObject(new Stamped(), settings), settings)!.Time);
        }
    }
}
