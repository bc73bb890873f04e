using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Google.Protobuf.WellKnownTypes;
using System;
using System.Reflection;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// This class uses Newtonsoft.Json to create a JsonProperty serializer for Google.Protobuf.WellKnownTypes.Timestamps fields.
    /// </summary>
    public class TimeStampContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// This is the class that instructs Newtonsoft.Json how to serialize a Google.Protobuf.WellKnownTypes.Timestamp, it will use the DateTime object as the serialize value.
        /// </summary>
        public class TimeStampConverter : DateTimeConverterBase
        {
            /// <summary>
            /// This overrides Newtonsoft.Json.Converters.DateTimeConverterBase.ReadJson() for the Timestamp. 
            /// </summary>
            /// <param name="reader">Newtonsoft.Json.JsonReader that provides a current Token and Value for serialization.</param>
            /// <param name="objectType">Type that the object must be converted to.</param>
            /// <param name="existingValue">Pre-existing value of the object.</param>
            /// <param name="serializer">Newtonsoft serializer object.</param>
            /// <returns>C# Datetime value that was parssed.</returns>
            public override object? ReadJson(JsonReader reader, System.Type objectType, object? existingValue, JsonSerializer serializer)
            {
                // The parsed time is marked UTC without converting it, because
                // Timestamp.FromDateTime accepts only UTC values. For example,
                // "2024-01-01T10:00:00" becomes 10:00 UTC even if the text meant local time. A
                // time that the reader has already parsed is taken as it is, keeping its fraction of
                // a second; a null token value gives null.
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }

                return Timestamp.FromDateTime(DateTime.SpecifyKind(reader.Value is DateTime time ? time : DateTime.Parse(reader.Value!.ToString()!), DateTimeKind.Utc));
            }

            /// <summary>
            /// Overrides the WriteJson method to convert the Timestap to a Json time stamp.
            /// </summary>
            /// <param name="writer"> The Newtonsoft.Json writer object.</param>
            /// <param name="value">The Google.Protobuf.WellKnownTypes.Timestamp object value to be written.</param>
            /// <param name="serializer">The Newtonsoft.Json serializer.</param>
            public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
            {
                // The Timestamp is written as its UTC DateTime, which Newtonsoft.Json writes as a
                // plain ISO 8601 string ending in Z, such as "2024-01-01T10:00:00Z", that ReadJson
                // reads back.
                writer.WriteValue(((Timestamp)value!).ToDateTime());
            }
        }
        /// <summary>
        /// Overrides Newtonsoft.Json.Serialization.DefaultContractResolver.CreateProperty for the Google.Protobuf.WellKnownTypes.Timestamp
        /// which will check the type of the property being serialized, during the deserialization, and will call the Timestamp time stamp
        /// converter.
        /// </summary>
        /// <param name="member">Newtonsoft.Json.Serialization.JsonProperty to override.</param>
        /// <param name="memberSerialization">Override for Newtonsoft.Json.MemberSerialization.</param>
        /// <returns>The Memeber that is handling serialization of a Timestamp.</returns>
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            // Only properties declared exactly as Timestamp get the converter; properties of
            // derived or nullable wrapper types keep the default contract.
            if (property.PropertyType == typeof(Timestamp)) //if the JsonProperty is in Timestamp format.
            {
                // A new converter is attached to each matching property; it holds no state, so
                // sharing one instance would also work.
                property.Converter = new TimeStampConverter();
            }

            return property;
        }
    }
}
