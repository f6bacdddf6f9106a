using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common.PluginInterfaces
{
    /// <summary>
    /// A stored diagnostic result: a serialized datatype message with its stamp.
    /// </summary>
    public interface IDiagnosticsDatatypeItem
    {
        /// <summary>
        /// Gets when the result was taken.
        /// </summary>
        DateTimeOffset Timestamp { get; }

        /// <summary>
        /// Gets the item the result is of.
        /// </summary>
        ItemId ItemId { get; }

        /// <summary>
        /// Gets the serialized datatype message.
        /// </summary>
        byte[] SerializedBlob { get; }

        /// <summary>
        /// Gets the id of the plugin that produced the result.
        /// </summary>
        Guid PluginId { get; }

        /// <summary>
        /// Gets the version of the plugin that produced the result.
        /// </summary>
        Version PluginVersion { get; }
    }
}
