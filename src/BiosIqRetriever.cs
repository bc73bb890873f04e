namespace Torritix.TechHub.Plugins
{
    using Google.Protobuf;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Torritix.TechHub.Datatypes;
    using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
    using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

    /// <summary>
    /// Retrieves Bios IQ data through the common platform services.
    /// </summary>
    public class BiosIqRetriever : IBiosIqRetriever
    {
        /// <summary>
        /// Scenario of the BIOS preboot events.
        /// </summary>
        private const string PrebootScenario = "BIOSIQ_Preboot";

        /// <summary>
        /// EC scenario of each Mmio datatype.
        /// </summary>
        private static readonly Dictionary<Type, string> EcMmioScenarios = new()
        {
            [typeof(BiosIqMmioEcProchotStatus)] = "BIOSIQ_MMIO_EC_Prochot_Status",
            [typeof(BiosIqMmioEcPlxStatus)] = "BIOSIQ_MMIO_EC_PLX_Status",
            [typeof(BiosIqMmioEcKbBacklight)] = "BIOSIQ_MMIO_EC_Kb_Backlight",
            [typeof(BiosIqMmioEcNonTorritixBattStatus)] = "BIOSIQ_MMIO_EC_NonTorritixBattState",
            [typeof(BiosIqMmioEcBootflags)] = "BIOSIQ_MMIO_ECBootflags",
            [typeof(BiosIqMmioEcAcpiWakeupSource)] = "BIOSIQ_MMIO_EC_ACPI_WakeupSource",
            [typeof(BiosIqMmioEcPowerData)] = "BIOSIQ_MMIO_EC_PowerData",
            [typeof(BiosIqMmioEcRtcData)] = "BIOSIQ_MMIO_EC_Rtc_Data",
            [typeof(BiosIqMmioEcCableOcp)] = "BIOSIQ_MMIO_EC_Cable_Ocp",
            [typeof(BiosIqMmioEcGetTypeCTotalPortNum)] = "BIOSIQ_MMIO_EC_TypeC_TotalPortNum",
            [typeof(BiosIqMmioEcTorritixDiagAcId)] = "BIOSIQ_MMIO_EC_TorritixDiag_AcId",
        };

        /// <summary>
        /// Settings that read the Timestamp properties of the records.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new() { ContractResolver = new TimeStampContractResolver() };

        /// <summary>
        /// Log of the plugin.
        /// </summary>
        private readonly Log _log;

        /// <summary>
        /// Common platform services that read the BIOS and the EC.
        /// </summary>
        private readonly ICommonPlatformServices _cps;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="log">Log of the plugin.</param>
        /// <param name="cps">Common platform services that read the BIOS and the EC.</param>
        public BiosIqRetriever(Log log, ICommonPlatformServices cps)
        {
            _log = log;
            _cps = cps;
        }

        /// <inheritdoc/>
        public List<BiosIqEx>? GetPrebootBiosIq(DateTime? lastCollectionTime)
        {
            var collectionTime = DateTimeOffset.UtcNow;
            return Read(PrebootScenario, typeof(BiosIqGenericEvent))?.Cast<BiosIqGenericEvent>()
                .Where(a => lastCollectionTime == null || a.EventTime?.ToDateTime() > lastCollectionTime)
                .Select(a => new BiosIqEx { InstanceId = a.ScenarioId, CollectionTime = collectionTime, Data = a }).ToList();
        }

        /// <inheritdoc/>
        public List<BiosIqEx>? GetEcMmioBiosIq(Type type)
        {
            var collectionTime = DateTimeOffset.UtcNow;
            var scenario = EcMmioScenarios[type];
            return Read(scenario, type)?.Cast<IMessage>()
                .Select(a => new BiosIqEx { InstanceId = scenario, CollectionTime = collectionTime, Data = a }).ToList();
        }

        /// <summary>
        /// Reads the records that the platform holds for a scenario.
        /// </summary>
        /// <param name="scenario">The scenario name.</param>
        /// <param name="type">The datatype of the records.</param>
        /// <returns>The records, or null when the platform holds none.</returns>
        private IList? Read(string scenario, Type type)
        {
            var json = _cps.GetBiosIqData(scenario);
            if (json == null)
            {
                _log.Trace($"BiosIqRetriever: no data for {scenario}");
                return null;
            }

            return (IList?)JsonConvert.DeserializeObject(json, typeof(List<>).MakeGenericType(type), SerializerSettings);
        }
    }
}
