// Stand-in for the agent platform's SDK: item identifiers, collected items, the log and the plug-in exceptions.
namespace Torritix.TechHub.Sdk.Common.Identifiers
{
    /// <summary>
    /// Identifies one item of a collection, or All of them.
    /// </summary>
    /// <param name="Value">The identifier.</param>
    public sealed record ItemId(string Value)
    {
        /// <summary>
        /// The identifier that asks for every item.
        /// </summary>
        public static readonly ItemId All = new("All");

        /// <summary>
        /// Gets whether this identifier asks for every item.
        /// </summary>
        public bool IsAll => this == All;

        /// <inheritdoc/>
        public override string ToString() => Value;
    }
}

namespace Torritix.TechHub.Platform.Common
{
    using System;
    using Torritix.TechHub.Sdk.Common.Identifiers;

    /// <summary>
    /// One collected item handed to the agent.
    /// </summary>
    /// <typeparam name="T">The datatype of the item.</typeparam>
    public record CollectionDatatypeItem<T>(T Data, ItemId Id, DateTimeOffset CollectionTime);
}

namespace Torritix.TechHub.Sdk.Exceptions
{
    using System;

    /// <summary>
    /// Thrown when a plug-in that another one depends on is not loaded.
    /// </summary>
    /// <param name="message">What is missing.</param>
    public class UnavailablePluginDependencyException(string message) : Exception(message);
}

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers
{
    using System;

    /// <summary>
    /// A log that writes to standard error under its id.
    /// </summary>
    /// <param name="id">The log id.</param>
    public class Log(string id)
    {
        /// <summary>
        /// Writes a trace message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Trace(string message) => Console.Error.WriteLine($"{id} TRACE {message}");

        /// <summary>
        /// Writes an error message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Error(string message) => Console.Error.WriteLine($"{id} ERROR {message}");
    }
}
