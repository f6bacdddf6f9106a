using Google.Protobuf;

using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.BaseClientSdk
{
    /// <summary>
    /// A datatype value stamped with its time, item and the plugin that produced it.
    /// </summary>
    /// <typeparam name="T">the type of the value.</typeparam>
    public record StampedDatatypeItem<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StampedDatatypeItem{T}" /> record.
        /// </summary>
        public StampedDatatypeItem(DateTimeOffset timestamp, ItemId itemId, T value, Guid pluginId, Version pluginVersion)
        {
            this.Timestamp = timestamp;
            this.ItemId = itemId;
            this.Value = value;
            this.PluginId = pluginId;
            this.PluginVersion = pluginVersion;
        }

        /// <summary>
        /// Gets when the value was taken.
        /// </summary>
        public DateTimeOffset Timestamp { get; init; }

        /// <summary>
        /// Gets the item the value is of.
        /// </summary>
        public ItemId ItemId { get; init; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public T Value { get; init; }

        /// <summary>
        /// Gets the id of the plugin that produced the value.
        /// </summary>
        public Guid PluginId { get; init; }

        /// <summary>
        /// Gets the version of the plugin that produced the value.
        /// </summary>
        public Version PluginVersion { get; init; }
    }

    /// <summary>
    /// A stamped datatype value whose message type is known only at run time.
    /// </summary>
    public record StampedDatatypeItem : StampedDatatypeItem<IMessage>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StampedDatatypeItem" /> record.
        /// </summary>
        public StampedDatatypeItem(DateTimeOffset timestamp, ItemId itemId, IMessage value, Guid pluginId, Version pluginVersion)
            : base(timestamp, itemId, value, pluginId, pluginVersion)
        {
        }
    }
}
