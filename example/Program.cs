// Example host: does the agent's part of loading the plug-in and calling its collection methods.
// Usage: BiosIqExample <device folder> [itemId]
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Plugins.CommonPlatformServices;
using Torritix.TechHub.Sdk.Common.Identifiers;

// Builds the collector on a platform-services plug-in that reads the device folder named by the
// first argument. It then calls, by reflection, every non-public instance method marked with
// CollectionMethodAttribute, passing the item id and no cancellation. It prints each returned
// item's Id and Data, or the method's exception message.
var plugin = new BiosIqCollectorPlugin(new Agent(new CommonPlatformServicesPlugin(args[0])));
// With no second argument, every item is requested through ItemId.All.
var itemId = args.Length > 1 ? new ItemId(args[1]) : ItemId.All;

foreach (var method in typeof(BiosIqCollectorPlugin).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
    .Where(a => a.GetCustomAttribute<CollectionMethodAttribute>() != null))
{
    try
    {
        // DoNotWrapExceptions lets the collector's own exception reach the catch instead of a
        // TargetInvocationException, so its real message is printed.
        var items = (IEnumerable)method.Invoke(plugin, BindingFlags.DoNotWrapExceptions, null, new object[] { itemId, CancellationToken.None }, null);
        foreach (dynamic item in items)
        {
            Console.WriteLine($"{method.Name} {item.Id}: {item.Data}");
        }
    }
    catch (Exception e)
    {
        Console.WriteLine($"{method.Name}: {e.Message}");
    }
}
