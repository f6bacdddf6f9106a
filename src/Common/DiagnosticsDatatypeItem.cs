using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common
{
    /// <summary>
    /// A stored diagnostic result.
    /// </summary>
    public class DiagnosticsDatatypeItem : IDiagnosticsDatatypeItem
    {
        /// <inheritdoc />
        public DateTimeOffset Timestamp { get; set; }

        /// <inheritdoc />
        public ItemId ItemId { get; set; }

        /// <inheritdoc />
        public byte[] SerializedBlob { get; set; }

        /// <inheritdoc />
        public Guid PluginId { get; set; }

        /// <inheritdoc />
        public Version PluginVersion { get; set; }
    }
}
