namespace Torritix.TechHub.Sdk.Metadata
{
    /// <summary>
    /// Implemented by a datatype to give its metadata.
    /// </summary>
    /// <typeparam name="TMetadata">the type of the metadata.</typeparam>
    public interface IMetadataProvider<out TMetadata>
    {
        /// <summary>
        /// Gets the metadata of the datatype.
        /// </summary>
        TMetadata Metadata { get; }
    }
}
