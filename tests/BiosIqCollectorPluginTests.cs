/*
 * Each test drives the collector the way the host does. The platform-services plug-in reads from a
 * temp folder, and each test writes one JSON file per scenario into it. The test then invokes the
 * non-public collection methods by reflection with an item id and a cancellation token. Results
 * are read into lists of dynamic items so that Id and Data can be checked. The preboot tests also
 * depend on a saved last-collection time, which carries over from one collect call to the next
 * within a test.
 */
namespace Torritix.TechHub.Plugins.Tests
{
    using System.Collections;
    using System.Reflection;
    using Torritix.Client.Framework.Interfaces;
    using Torritix.TechHub.Common.Utilities.Helpers;
    using Torritix.TechHub.Datatypes;
    using Torritix.TechHub.Plugins.CommonPlatformServices;
    using Torritix.TechHub.Sdk.Common.Identifiers;
    using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
    using Torritix.TechHub.Sdk.Exceptions;
    using Xunit;

    /// <summary>
    /// Calls the plug-in's collection methods as the host does, on data written to a temp folder.
    /// </summary>
    public class BiosIqCollectorPluginTests : IDisposable
    {
        private const string Preboot = "BIOSIQ_Preboot";
        private const string CollectPreboot = "CollectPrebootBiosIqScenarios";

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own empty
        /// folder, and Dispose removes it recursively.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Not readonly because the dependency test swaps in a plug-in whose agent starts without
        /// platform services.
        /// </summary>
        private BiosIqCollectorPlugin _plugin;

        public BiosIqCollectorPluginTests()
        {
            _plugin = new BiosIqCollectorPlugin(new Agent(new CommonPlatformServicesPlugin(_folder)));
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void PrebootCollectsAllEventsThenOnlyThoseNewerThanTheLastCollection()
        {
            var now = DateTime.UtcNow;
            // Both events are in the future, so they count as newer than whatever collection time
            // was saved before this test.
            Write(Preboot, Events(("A", now.AddHours(1)), ("B", now.AddHours(2))));
            Assert.Equal(new[] { "A", "B" }, Collect(CollectPreboot, ItemId.All).Select(a => (string)a.Id.ToString()));

            // A is now an hour in the past, older than the time saved by the first collect.
            // Replacing the opening bracket prepends an entry with no eventTime. Only B is left,
            // so neither A nor the untimed entry is returned.
            Write(Preboot, Events(("A", now.AddHours(-1)), ("B", now.AddHours(2))).Replace("[", "[{ \"scenarioId\": \"NoTime\" },"));
            var item = Assert.Single(Collect(CollectPreboot, ItemId.All));
            Assert.Equal("B", ((BiosIqGenericEvent)item.Data).ScenarioId);
        }

        [Fact]
        public void EachEcMethodReturnsItsOwnDatatypeFromItsOwnScenario()
        {
            // Each tuple holds the method name, the scenario file it must read, and the JSON
            // fields of that file's single entry.
            var jobs = new[]
            {
                ("CollectEcMmioBiosIqProchotStatus", "BIOSIQ_MMIO_EC_Prochot_Status", "\"prochotStatus\": 1"),
                ("CollectEcMmioBiosIqPlxStatus", "BIOSIQ_MMIO_EC_PLX_Status", "\"plxStatus\": 2"),
                ("CollectEcMmioBiosIqKbBacklight", "BIOSIQ_MMIO_EC_Kb_Backlight", "\"kbBacklightLevel\": 3"),
                ("CollectEcMmioBiosIqNonTorritixBattStatus", "BIOSIQ_MMIO_EC_NonTorritixBattState", "\"nonTorritixBattStatus\": 4"),
                ("CollectEcMmioBiosIqEcBootflags", "BIOSIQ_MMIO_ECBootflags", "\"bootflags\": 5"),
                ("CollectEcMmioBiosIqAcpiWakeupSource", "BIOSIQ_MMIO_EC_ACPI_WakeupSource", "\"acpiWakeupSource\": 6"),
                ("CollectEcMmioBiosIqMmioEcPowerData", "BIOSIQ_MMIO_EC_PowerData", "\"acPowerMw\": 7, \"batteryPowerMw\": 8"),
                ("CollectEcMmioBiosIqRtcData", "BIOSIQ_MMIO_EC_Rtc_Data", "\"rtcTime\": \"2024-01-01T10:00:09Z\""),
                ("CollectEcMmioBiosIqMmioEcCableOcp", "BIOSIQ_MMIO_EC_Cable_Ocp", "\"cableOcpCount\": 10"),
                ("CollectEcMmioBiosIqMmioEcGetTypeCTotalPortNum", "BIOSIQ_MMIO_EC_TypeC_TotalPortNum", "\"typeCTotalPortNum\": 11"),
                ("CollectEcMmioBiosIqMmioEcTorritixDiagAcId", "BIOSIQ_MMIO_EC_TorritixDiag_AcId", "\"torritixDiagAcId\": 12"),
            };
            // All files are written before any collect call, so each method has to pick its own
            // scenario out of eleven.
            foreach (var (_, scenario, fields) in jobs)
            {
                Write(scenario, $"[{{ {fields} }}]");
            }

            foreach (var (method, scenario, fields) in jobs)
            {
                var item = Assert.Single(Collect(method, ItemId.All));
                Assert.Equal(scenario, (string)item.Id.ToString());
                // For example, the Prochot method returns Id BIOSIQ_MMIO_EC_Prochot_Status, and
                // its Data prints as { "prochotStatus": 1 }.
                Assert.Equal($"{{ {fields} }}", (string)item.Data.ToString());
            }
        }

        [Fact]
        public void UnknownItemIdThrows()
        {
            Write(Preboot, Events(("A", DateTime.UtcNow.AddHours(1))));
            Write("BIOSIQ_MMIO_EC_Prochot_Status", "[{ \"prochotStatus\": 1 }]");
            // With data present, an id that matches nothing throws on both the preboot path and
            // the EC path.
            Assert.Throws<ArgumentOutOfRangeException>(() => Collect(CollectPreboot, new ItemId("Z")));
            Assert.Throws<ArgumentOutOfRangeException>(() => Collect("CollectEcMmioBiosIqProchotStatus", new ItemId("Z")));
        }

        [Fact]
        public void CanceledCollectionReturnsNothingAndSavesNoTime()
        {
            // Reads the time under the key BiosIqGenericEventLastCollectionTime before and after
            // the call, to show that a canceled collection leaves it as it was.
            var store = new DateTimePersistentStore(new Log("TEST"), new PersistentStore(new Log("TEST")));
            var saved = store.GetTimeInfo("BiosIqGenericEventLastCollectionTime");
            Write(Preboot, Events(("A", DateTime.UtcNow.AddHours(1))));
            // A token that is already canceled yields an empty list rather than an exception.
            Assert.Empty(Collect(CollectPreboot, ItemId.All, new CancellationToken(true)));
            Assert.Equal(saved, store.GetTimeInfo("BiosIqGenericEventLastCollectionTime"));
        }

        [Fact]
        public void EventsSharingOneScenarioIdComeBackTogether()
        {
            // This first collect moves the saved time to about now. The timestamp "earlier" is
            // taken after it, so only the three events written next count as new.
            Collect(CollectPreboot, ItemId.All);
            var earlier = DateTime.UtcNow;
            Write(Preboot, Events(("A", earlier), ("B", earlier), ("A", earlier.AddMinutes(1))));
            // Both A events come back despite their different times, and B is left out.
            var items = Collect(CollectPreboot, new ItemId("A"));
            Assert.Equal(2, items.Count);
            Assert.All(items, a => Assert.Equal("A", ((BiosIqGenericEvent)a.Data).ScenarioId));

            // The event left out by the item id comes with the next collection.
            Assert.Equal(3, Collect(CollectPreboot, ItemId.All).Count);
        }

        [Fact]
        public void NothingHeldGivesAnEmptyList()
        {
            // With no files, the preboot and RTC methods both return empty lists. Even an unknown
            // id does not throw when nothing is held.
            Assert.Empty(Collect(CollectPreboot, ItemId.All));
            Assert.Empty(Collect("CollectEcMmioBiosIqRtcData", new ItemId("Z")));
        }

        [Fact]
        public void MissingPlatformServicesThrowUnavailablePluginDependency()
        {
            // The agent gets a single empty slot, so the services plug-in is missing. Filling the
            // slot later shows that the dependency is looked up on each call, not only at
            // construction.
            var plugins = new object[1];
            _plugin = new BiosIqCollectorPlugin(new Agent(plugins));
            Assert.Throws<UnavailablePluginDependencyException>(() => Collect("CollectEcMmioBiosIqPlxStatus", ItemId.All));

            // Once the services plug-in is loaded, the same plug-in collects.
            plugins[0] = new CommonPlatformServicesPlugin(_folder);
            // Empty because no PLX scenario file was written.
            Assert.Empty(Collect("CollectEcMmioBiosIqPlxStatus", ItemId.All));
        }

        /// <summary>
        /// Writes each event with scenarioId and an eventTime in the round-trip "o" format, joined
        /// into one JSON array.
        /// </summary>
        private static string Events(params (string Id, DateTime Time)[] events) =>
            "[" + string.Join(",", events.Select(a => $"{{ \"scenarioId\": \"{a.Id}\", \"eventTime\": \"{a.Time:o}\" }}")) + "]";

        /// <summary>
        /// The file is named after the scenario plus .json, for example BIOSIQ_Preboot.json for
        /// preboot events.
        /// </summary>
        private void Write(string scenario, string json) => File.WriteAllText(Path.Combine(_folder, scenario + ".json"), json);

        /// <summary>
        /// DoNotWrapExceptions lets Assert.Throws see the collector's own exception type. ToList
        /// enumerates the result inside the call, so a lazily built sequence runs at once.
        /// </summary>
        private List<dynamic> Collect(string method, ItemId itemId, CancellationToken cancellationToken = default) =>
            ((IEnumerable)typeof(BiosIqCollectorPlugin).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(_plugin, BindingFlags.DoNotWrapExceptions, null, new object[] { itemId, cancellationToken }, null)!).Cast<dynamic>().ToList();
    }
}
