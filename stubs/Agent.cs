// Stand-in for the agent platform: the agent, which holds the loaded plug-ins, and the collector plug-ins' base class and attributes.
namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// How many plug-ins a lookup resolves to.
    /// </summary>
    public enum PluginResolution
    {
        /// <summary>
        /// The first plug-in found.
        /// </summary>
        First,
    }
}

namespace Torritix.Client.Framework.Interfaces
{
    using System.Collections.Generic;
    using System.Linq;
    using Torritix.Client.Framework.Common;

    /// <summary>
    /// The agent that owns the plug-ins.
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// Gets the manager of the loaded plug-ins.
        /// </summary>
        PluginManager PluginManager { get; }
    }

    /// <summary>
    /// Holds the loaded plug-ins.
    /// </summary>
    /// <param name="plugins">The loaded plug-in objects.</param>
    public class PluginManager(IEnumerable<object> plugins)
    {
        /// <summary>
        /// Finds the loaded plug-ins of type T.
        /// </summary>
        /// <typeparam name="T">The plug-in type.</typeparam>
        /// <param name="resolution">How many to return.</param>
        /// <returns>The plug-ins found.</returns>
        public IEnumerable<T> FindPluginsByType<T>(PluginResolution resolution) => plugins.OfType<T>().Take(1);
    }

    /// <summary>
    /// An agent holding the given plug-ins.
    /// </summary>
    /// <param name="plugins">The loaded plug-in objects.</param>
    public class Agent(params object[] plugins) : IAgent
    {
        /// <inheritdoc/>
        public PluginManager PluginManager { get; } = new(plugins);
    }
}

namespace Torritix.TechHub.Common.Attributes
{
    using System;

    /// <summary>
    /// Marks a class as a plug-in of the agent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DtpPluginAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">The plug-in id.</param>
        /// <param name="name">The plug-in name.</param>
        /// <param name="description">The plug-in description.</param>
        public DtpPluginAttribute(string id, string name, string description)
        {
        }
    }

    /// <summary>
    /// Names a plug-in that this plug-in requires.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PluginRequiresAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the required plug-in id.
        /// </summary>
        public string Id { get; set; } = "";

        /// <summary>
        /// Gets or sets the required plug-in version.
        /// </summary>
        public string Version { get; set; } = "";
    }

    /// <summary>
    /// Marks a method that the agent calls to collect data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CollectionMethodAttribute : Attribute;
}

namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    using Torritix.Client.Framework.Interfaces;
    using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

    /// <summary>
    /// Base class of collector plug-ins.
    /// </summary>
    /// <param name="logId">The id the plug-in logs under.</param>
    /// <param name="agent">The agent that owns the plug-in.</param>
    public abstract class BaseCollectorPlugin(string logId, IAgent agent)
    {
        /// <summary>
        /// The plug-in's log.
        /// </summary>
        protected readonly Log _log = new(logId);

        /// <summary>
        /// The agent that owns the plug-in.
        /// </summary>
        protected readonly IAgent _agent = agent;
    }
}
