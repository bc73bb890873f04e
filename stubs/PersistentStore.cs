// Stand-in for the agent platform's persistent store: the agent keeps its values in the registry, this keeps each in a file under the system temp directory, so that it lasts from run to run.
namespace Torritix.TechHub.Common.Utilities.Helpers
{
    using System;
    using System.Globalization;
    using System.IO;
    using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

    /// <summary>
    /// Keeps string values by key.
    /// </summary>
    /// <param name="log">The log.</param>
    public class PersistentStore(Log log)
    {
        /// <summary>
        /// The folder that holds one file a key: one folder for each host program.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "TorritixAgentStore", AppDomain.CurrentDomain.FriendlyName);

        /// <summary>
        /// Reads the value kept under a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The value, or null when none was kept.</returns>
        public string? Get(string key)
        {
            var path = Path.Combine(_folder, key);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>
        /// Keeps a value under a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Set(string key, string value)
        {
            log.Trace($"PersistentStore: {key} = {value}");
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, key), value);
        }
    }

    /// <summary>
    /// Keeps times by key in a persistent store.
    /// </summary>
    /// <param name="log">The log.</param>
    /// <param name="store">The store that keeps the values.</param>
    public class DateTimePersistentStore(Log log, PersistentStore store)
    {
        /// <summary>
        /// Reads the time kept under a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The time, or null when none was kept.</returns>
        public DateTime? GetTimeInfo(string key)
        {
            var value = store.Get(key);
            log.Trace($"DateTimePersistentStore: {key} was saved at {value}");
            return value == null ? null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// Keeps a time under a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="time">The time.</param>
        public void SetTimeInfo(string key, DateTime time) => store.Set(key, time.ToString("o", CultureInfo.InvariantCulture));
    }
}
