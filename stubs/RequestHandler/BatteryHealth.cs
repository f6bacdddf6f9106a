// Stand-in datatype of the battery diagnostic that the stand-in service runs: its metadata and the
// enum of its diagnostic types.
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Stubs
{
    /// <summary>
    /// The diagnostic types of the battery diagnostic.
    /// </summary>
    public enum BatteryDiagnosticType
    {
        Health,
        Charge,
    }

    /// <summary>
    /// Metadata of a diagnostic datatype.
    /// </summary>
    public record DiagnosticDatatypeMetadata(Guid Id, Type DiagnosticTypeType) : IDiagnosticDatatypeMetadata;

    /// <summary>
    /// The battery diagnostic's datatype, giving its metadata.
    /// </summary>
    public sealed partial class BatteryHealth : IMetadataProvider<IDiagnosticDatatypeMetadata>
    {
        /// <summary>
        /// The metadata of the battery datatype.
        /// </summary>
        public static readonly IDiagnosticDatatypeMetadata DatatypeMetadata = new DiagnosticDatatypeMetadata(new Guid("5b1f3c2e-7d4a-4e8b-9a61-0c2d8e4f7a13"), typeof(BatteryDiagnosticType));

        /// <inheritdoc />
        public IDiagnosticDatatypeMetadata Metadata => DatatypeMetadata;
    }
}
