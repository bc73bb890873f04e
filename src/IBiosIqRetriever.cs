namespace Torritix.TechHub.Plugins
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Retrieves Bios IQ data from the BIOS and the EC.
    /// </summary>
    public interface IBiosIqRetriever
    {
        /// <summary>
        /// Gets the Bios IQ Preboot Scenario events newer than the last collection.
        /// </summary>
        /// <param name="lastCollectionTime">Time of the last collection, or null for every event.</param>
        /// <returns>The events, or null when the BIOS holds none.</returns>
        List<BiosIqEx>? GetPrebootBiosIq(DateTime? lastCollectionTime);

        /// <summary>
        /// Gets the current Mmio Bios IQ readings of one datatype from the EC.
        /// </summary>
        /// <param name="type">The datatype of the readings.</param>
        /// <returns>The readings, or null when the EC holds none.</returns>
        List<BiosIqEx>? GetEcMmioBiosIq(Type type);
    }
}
