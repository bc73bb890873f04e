namespace Torritix.TechHub.Plugins.Tests
{
    using Google.Protobuf.WellKnownTypes;
    using Newtonsoft.Json;
    using Xunit;

    public class TimeStampContractResolverTests
    {
        public class Stamped
        {
            public Timestamp? Time { get; set; }
        }

        [Fact]
        public void TimestampRoundTripsAsPlainTime()
        {
            var settings = new JsonSerializerSettings { ContractResolver = new TimeStampContractResolver() };
            var time = Timestamp.FromDateTime(new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc));
            var json = JsonConvert.SerializeObject(new Stamped { Time = time }, settings);
            Assert.Equal("{\"Time\":\"2024-01-01T10:00:00Z\"}", json);
            Assert.Equal(time, JsonConvert.DeserializeObject<Stamped>(json, settings)!.Time);
        }
    }
}
