namespace Torritix.TechHub.Plugins
{
    using Google.Protobuf;
    using System;
    
    /// <summary>
    /// This class contains data collected during the Bios IQ Scenarios
    /// </summary>
    public class BiosIqEx
    {
        /// <summary>
        /// Gets or sets the instance id
        /// </summary>
        public string InstanceId { get; set; }
        /// <summary>
        /// Gets or sets the time the data was collected
        /// </summary>
        public DateTimeOffset CollectionTime { get; set; }
        /// <summary>
        /// Gets or sets the protobuf message
        /// </summary>
        public IMessage Data { get; set; }
    }
}
