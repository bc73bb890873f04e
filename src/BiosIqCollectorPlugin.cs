namespace Torritix.TechHub.Plugins
{
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.Interfaces;
    using Torritix.TechHub.Common;
    using Torritix.TechHub.Common.Attributes;
    using Torritix.TechHub.Common.Utilities.BaseClasses;
    using Torritix.TechHub.Common.Utilities.Helpers;
    using Torritix.TechHub.Datatypes;
    using Torritix.TechHub.Platform.Common;
    using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
    using Torritix.TechHub.Sdk.Common.Identifiers;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using IAgent = Torritix.Client.Framework.Interfaces.IAgent;
    using System;
    using Torritix.TechHub.Sdk.Exceptions;
    using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

    /// <summary>
    /// This plugin is an external controller for Bios IQ data provider.
    /// </summary>
    [DtpPlugin("{2661A0F8-80AF-4253-9ECC-2CB09B8628A8}", "Bios IQ Collector Plugin", "Collect Bios IQ data")]
    [PluginRequires(Id = "{e61d6670-ae2c-4219-b2e8-d7aca45a8efe}", Version = "1.0.0.0")]
    public class BiosIqCollectorPlugin : BaseCollectorPlugin
    {
        /// <summary>
        /// Plugin ID.
        /// </summary>
        private const string Id = "{2661A0F8-80AF-4253-9ECC-2CB09B8628A8}";

        /// <summary>
        /// Plugin name.
        /// </summary>
        private const string Name = "Bios IQ Collector Plugin";

        /// <summary>
        /// LogID of BiosIQ.
        /// </summary>
        private const string LogId = "BIOSIQ";

        /// <summary>
        /// Description of BiosIQ.
        /// </summary>
        private const string Description = "Collect Bios IQ data";

        /// <summary>
        /// Holds a retriever that will be lazily initialized when it is first needed.
        /// </summary>
        private readonly Lazy<IBiosIqRetriever> _retriever;

        /// <summary>
        /// Error message for a failed collection.
        /// </summary>
        internal const string ErrorMessage = "Failure during the collection of Bios IQ data.";

        /// <summary>
        /// Registry key name used to store the last time we collected.
        /// </summary>
        private const string RegistryKeyName = "BiosIqGenericEventLastCollectionTime";

        /// <summary>
        /// Holds a helper to manage the local store for last collection time persistence.
        /// </summary>
        private readonly DateTimePersistentStore _dateTimePersistentStore;

        /// <summary>
        /// Constructor. A BiosIqCollectorPlugin must be constructed with an Agent to support logging.
        /// </summary>
        /// <param name="agent">The Agent to own this plugin.</param>
        public BiosIqCollectorPlugin(IAgent agent) : base(LogId, agent)
        {
            _log.Trace($"BiosIqCollectorPlugin constructor");

            // The retriever is built on first use rather than here, so the plug-in can be
            // constructed before the common platform services plug-in is loaded; a missing
            // dependency surfaces only when a collection method runs.
            _retriever = new (() =>
            {
                var cps = _agent.PluginManager.FindPluginsByType<ICommonPlatformServices>(PluginResolution.First).FirstOrDefault();

                // Lazy does not cache a thrown exception in PublicationOnly mode, so a collection
                // that runs once the services plug-in is loaded builds the retriever then.
                if (cps == null)
                {
                    throw new UnavailablePluginDependencyException("CollectData is not ready - the CPS cannot be resolved.");
                }

                return new BiosIqRetriever(_log, cps);
            }, LazyThreadSafetyMode.PublicationOnly);

            // The persistent store is created eagerly because the last collection time is read on
            // every preboot collection.
            _dateTimePersistentStore = new DateTimePersistentStore(_log, new PersistentStore(_log));
        }

        /// <summary>
        /// Collects Preboot Bios IQ Scenario data.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenarios.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BiosIqGenericEvent>> CollectPrebootBiosIqScenarios(ItemId itemId, CancellationToken cancellationToken)
        {
            // Read the last collection time from Registry
            var lastCollectionTime = _dateTimePersistentStore.GetTimeInfo(RegistryKeyName);

            // Get the Bios IQ Preboot Scenarios
            var datas = _retriever.Value.GetPrebootBiosIq(lastCollectionTime);

            // The cancellation check sits after the retrieval but before the timestamp is saved,
            // so a canceled run returns nothing and leaves the stored time untouched; the next run
            // then asks again for the same events instead of skipping them.
            if (cancellationToken.IsCancellationRequested)
            {
                _log.Error($"BiosIqGenericEvent: The current collection task has been canceled");
                return new List<CollectionDatatypeItem<BiosIqGenericEvent>>();
            }

            // "Save" last collection time into Registry, only when every fetched event is returned,
            // so events left out by an item id are fetched again on the next run
            if (datas == null || itemId.IsAll)
            {
                _dateTimePersistentStore.SetTimeInfo(RegistryKeyName, DateTime.UtcNow);
            }

            // Nothing found and nothing collected
            if (datas == null)
            {
                // A null result still comes after the timestamp has been saved, so an empty window
                // is never queried again.
                return new List<CollectionDatatypeItem<BiosIqGenericEvent>>();
            }

            // "All" returns everything
            if (itemId.IsAll)
            {
                // Every record is returned unfiltered, and the cast assumes the retriever places
                // only BiosIqGenericEvent messages in Data; any other message type throws
                // InvalidCastException here.
                return datas.Select(a => new CollectionDatatypeItem<BiosIqGenericEvent>((BiosIqGenericEvent)a.Data, new ItemId(a.InstanceId), a.CollectionTime)).ToList();
            }

            // Return just the particular one with that id.
            var output = datas.Select(a => new
            {
                a,
                instanceItemId = new ItemId(a.InstanceId),
            }).Where(a => a.instanceItemId == itemId).Select(a => new CollectionDatatypeItem<BiosIqGenericEvent>((BiosIqGenericEvent)a.a.Data, a.instanceItemId, a.a.CollectionTime)).ToList();

            // An unknown identifier is reported as an exception rather than an empty list, so
            // callers can tell "no such item" apart from "nothing collected".
            if (!output.Any())
            {
                // The timestamp is not saved for an item id, so the events fetched by this call are
                // requested again on the next run.
                throw new ArgumentOutOfRangeException("itemId", $"This itemId {itemId} does not exist");
            }

            // More than one record can be returned if several share the same instance id.
            return output;
        }

        /// <summary>
        /// Collects Mmio Bios IQ Scenario data from EC - BIOSIQ_MMIO_EC_Prochot_Status.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenarios.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BiosIqMmioEcProchotStatus>> CollectEcMmioBiosIqProchotStatus(ItemId itemId, CancellationToken cancellationToken)
        {
            // Each EC reading type uses the shared generic path; the type argument selects which
            // reading the retriever fetches.
            return this.CollectEcMmioBiosIqScenario<BiosIqMmioEcProchotStatus>(itemId, cancellationToken);
        }

        /// <summary>
        /// Collects Mmio Bios IQ Scenario data from EC - BIOSIQ_MMIO_EC_PLX_Status.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenarios.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BiosIqMmioEcPlxStatus>> CollectEcMmioBiosIqPlxStatus(ItemId itemId, CancellationToken cancellationToken)
        {
           return this.CollectEcMmioBiosIqScenario<BiosIqMmioEcPlxStatus>(itemId, cancellationToken);
        }

        /// <summary>
        /// Collects Mmio Bios IQ Scenario data from EC - BIOSIQ_MMIO_EC_Kb_Backlight.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenarios.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BiosIqMmioEcKbBacklight>> CollectEcMmioBiosIqKbBacklight(ItemId itemId, CancellationToken cancellationToken)
        {
            return this.CollectEcMmioBiosIqScenario<BiosIqMmioEcKbBacklight>(itemId, cancellationToken);
        }

        /// <summary>
        /// Collects Mmio Bios IQ Scenario data from EC - BIOSIQ_MMIO_EC_NonTorritixBattState.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenarios.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BiosIqMmioEcNonTorritixBattStatus>> CollectEcMmioBiosIqNonTorritixBattStatus(ItemId itemId, CancellationToken cancellationToken)
        {
            return this.CollectEcMmioBiosIqScenario<BiosIqMmioEcNonTorritixBattStatus>(itemId, cancellationToken);
        }

        /// <summary>
        /// Collects Mmio Bios IQ Scenario data from EC - BIOSIQ_MMIO_ECBootflags.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenarios.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BiosIqMmioEcBootflags>> CollectEcMmioBiosIqEcBootflags(ItemId itemId, CancellationToken cancellationToken)
        {
            return this.CollectEcMmioBiosIqScenario<BiosIqMmioEcBootflags>(itemId, cancellationToken);
        }

        /// <summary>
        /// Collects Mmio Bios IQ Scenario data from EC - BIOSIQ_MMIO_EC_ACPI_WakeupSource.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenarios.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BiosIqMmioEcAcpiWakeupSource>> CollectEcMmioBiosIqAcpiWakeupSource(ItemId itemId, CancellationToken cancellationToken)
        {
            return this.CollectEcMmioBiosIqScenario<BiosIqMmioEcAcpiWakeupSource>(itemId, cancellationToken);
        }

        /// <summary>
        /// Collects Mmio Power Data from EC - BIOSIQ_MMIO_EC_PowerData.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenarios.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BiosIqMmioEcPowerData>> CollectEcMmioBiosIqMmioEcPowerData(ItemId itemId, CancellationToken cancellationToken)
        {
           return this.CollectEcMmioBiosIqScenario<BiosIqMmioEcPowerData>(itemId, cancellationToken);
        }

        /// <summary>
        /// Collects Mmio RTC Data from EC - BIOSIQ_MMIO_EC_Rtc_Data.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenarios.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BiosIqMmioEcRtcData>> CollectEcMmioBiosIqRtcData(ItemId itemId, CancellationToken cancellationToken)
        {
            return this.CollectEcMmioBiosIqScenario<BiosIqMmioEcRtcData>(itemId, cancellationToken);
        }
        /// <summary>
        /// Collects Mmio cable OCP data from EC.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenarios.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BiosIqMmioEcCableOcp>> CollectEcMmioBiosIqMmioEcCableOcp(ItemId itemId, CancellationToken cancellationToken)
        {
           return this.CollectEcMmioBiosIqScenario<BiosIqMmioEcCableOcp>(itemId, cancellationToken);
        }
        /// <summary>
        /// Collects the Mmio Type-C total port number from EC.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenarios.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BiosIqMmioEcGetTypeCTotalPortNum>> CollectEcMmioBiosIqMmioEcGetTypeCTotalPortNum(ItemId itemId, CancellationToken cancellationToken)
        {
           return this.CollectEcMmioBiosIqScenario<BiosIqMmioEcGetTypeCTotalPortNum>(itemId, cancellationToken);
        }
        /// <summary>
        /// Collects the Mmio diagnostic AC id from EC.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenario.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<BiosIqMmioEcTorritixDiagAcId>> CollectEcMmioBiosIqMmioEcTorritixDiagAcId(ItemId itemId, CancellationToken cancellationToken)
        {
           return this.CollectEcMmioBiosIqScenario<BiosIqMmioEcTorritixDiagAcId>(itemId, cancellationToken);
        }
        /// <summary>
        /// Collects Mmio Bios IQ Scenario data.
        /// </summary>
        /// <param name="itemId">Unique identifier for the Bios IQ Scenarios, or All for all Bios IQ Scenario.</param>
        /// <param name="cancellationToken">Cancellation token to "gracefully exit" ongoing collection.</param>
        /// <returns>Collection of Bios IQ Scenario data.</returns>
        private List<CollectionDatatypeItem<T>> CollectEcMmioBiosIqScenario<T>(ItemId itemId, CancellationToken cancellationToken) where T : class, Google.Protobuf.IMessage<T>, Torritix.TechHub.Sdk.Metadata.IMetadataProvider<Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>, new()
        {
            // Get the Mmio Bios IQ Scenarios
            var ecMmioDatas = _retriever.Value.GetEcMmioBiosIq(typeof(T));

            // Nothing found and nothing collected
            if (ecMmioDatas == null)
            {
                // Unlike the preboot path, EC readings keep no collection time, so repeating a
                // call fetches current values without any state change.
                return new List<CollectionDatatypeItem<T>>();
            }

            // "All" returns everything
            if (itemId.IsAll)
            {
                // The cast to T relies on the retriever returning only messages of the requested
                // type.
                return ecMmioDatas.Select(a => new CollectionDatatypeItem<T>((T)a.Data, new ItemId(a.InstanceId), a.CollectionTime)).ToList();
            }

            // Return just the particular one with that id.
            var output = ecMmioDatas.Select(a => new
            {
                a,
                instanceItemId = new ItemId(a.InstanceId),
            }).Where(a => a.instanceItemId == itemId).Select(a => new CollectionDatatypeItem<T>((T)a.a.Data, a.instanceItemId, a.a.CollectionTime)).ToList();

            // An unknown identifier throws instead of returning an empty list, matching the
            // preboot collection.
            if (!output.Any())
            {
                throw new ArgumentOutOfRangeException("itemId", $"This itemId {itemId} does not exist");
            }

            return output;
        }

        /// <summary>
        /// Ensures the retriever is available. Throws an exception otherwise.
        /// </summary>
        /// <returns>The retriever if there is one.</returns>
        private IBiosIqRetriever GetRetriever()
        {
            // This repeats the lookup in the lazy factory but creates a new retriever on every
            // call, with no caching.
            var cps = _agent.PluginManager.FindPluginsByType<ICommonPlatformServices>(PluginResolution.First).FirstOrDefault();

            if (cps == null)
            {
                throw new UnavailablePluginDependencyException("CollectData is not ready - the CPS cannot be resolved.");
            }

            return new BiosIqRetriever(_log, cps);
        }
    }
}
