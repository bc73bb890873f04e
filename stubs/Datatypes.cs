// Stand-in for the agent platform's datatypes and their metadata: the messages come from Datatypes.proto.
namespace Torritix.TechHub.Metadata
{
    /// <summary>
    /// Metadata of a collection datatype.
    /// </summary>
    public interface ICollectionDatatypeMetadata
    {
    }
}

namespace Torritix.TechHub.Sdk.Metadata
{
    /// <summary>
    /// A datatype that provides metadata of type T.
    /// </summary>
    /// <typeparam name="T">The metadata type.</typeparam>
    public interface IMetadataProvider<T>
    {
    }
}

namespace Torritix.TechHub.Datatypes
{
    using Torritix.TechHub.Metadata;
    using Torritix.TechHub.Sdk.Metadata;

    public partial class BiosIqGenericEvent : IMetadataProvider<ICollectionDatatypeMetadata> { }
    public partial class BiosIqMmioEcProchotStatus : IMetadataProvider<ICollectionDatatypeMetadata> { }
    public partial class BiosIqMmioEcPlxStatus : IMetadataProvider<ICollectionDatatypeMetadata> { }
    public partial class BiosIqMmioEcKbBacklight : IMetadataProvider<ICollectionDatatypeMetadata> { }
    public partial class BiosIqMmioEcNonTorritixBattStatus : IMetadataProvider<ICollectionDatatypeMetadata> { }
    public partial class BiosIqMmioEcBootflags : IMetadataProvider<ICollectionDatatypeMetadata> { }
    public partial class BiosIqMmioEcAcpiWakeupSource : IMetadataProvider<ICollectionDatatypeMetadata> { }
    public partial class BiosIqMmioEcPowerData : IMetadataProvider<ICollectionDatatypeMetadata> { }
    public partial class BiosIqMmioEcRtcData : IMetadataProvider<ICollectionDatatypeMetadata> { }
    public partial class BiosIqMmioEcCableOcp : IMetadataProvider<ICollectionDatatypeMetadata> { }
    public partial class BiosIqMmioEcGetTypeCTotalPortNum : IMetadataProvider<ICollectionDatatypeMetadata> { }
    public partial class BiosIqMmioEcTorritixDiagAcId : IMetadataProvider<ICollectionDatatypeMetadata> { }
}
