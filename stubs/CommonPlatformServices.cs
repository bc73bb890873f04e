// Stand-in for the agent platform's common platform services plug-in, which reads the BIOS and EC: this reads a folder instead.
namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces
{
    /// <summary>
    /// Access to the BIOS and the embedded controller.
    /// </summary>
    public interface ICommonPlatformServices
    {
        /// <summary>
        /// Reads the Bios IQ records held for a scenario.
        /// </summary>
        /// <param name="scenario">The scenario name.</param>
        /// <returns>The records as a JSON array, or null when none are held.</returns>
        string? GetBiosIqData(string scenario);
    }
}

namespace Torritix.TechHub.Plugins.CommonPlatformServices
{
    using System.IO;
    using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

    /// <summary>
    /// Common platform services whose device is a folder holding a file &lt;scenario&gt;.json a scenario.
    /// </summary>
    /// <param name="folder">The folder.</param>
    public class CommonPlatformServicesPlugin(string folder) : ICommonPlatformServices
    {
        /// <inheritdoc/>
        public string? GetBiosIqData(string scenario)
        {
            var path = Path.Combine(folder, scenario + ".json");
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
    }
}
