namespace Torritix.TechHub.Metadata
{
    /// <summary>
    /// Metadata of a diagnostic datatype.
    /// </summary>
    public interface IDiagnosticDatatypeMetadata
    {
        /// <summary>
        /// Gets the id that names the datatype to the request handler.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the enum type whose members are the diagnostic types of the datatype.
        /// </summary>
        Type DiagnosticTypeType { get; }
    }
}
