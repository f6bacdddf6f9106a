using Google.Protobuf;

using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.Utilities.Helpers;

namespace Torritix.TechHub.Common.Utilities.Extensions
{
    /// <summary>
    /// Decodes the payload of stored diagnostic results.
    /// </summary>
    public static class DiagnosticsDatatypeItemExtensions
    {
        /// <summary>
        /// Decodes the serialized blob as a message of type T.
        /// </summary>
        public static T Deserialize<T>(this IDiagnosticsDatatypeItem item)
            where T : IMessage
        {
            return (T)item.Deserialize(typeof(T));
        }

        /// <summary>
        /// Decodes the serialized blob as a message of the given type.
        /// </summary>
        public static IMessage Deserialize(this IDiagnosticsDatatypeItem item, Type messageType)
        {
            return MessageHelper.CreateEmpty(messageType).Descriptor.Parser.ParseFrom(item.SerializedBlob);
        }
    }
}
