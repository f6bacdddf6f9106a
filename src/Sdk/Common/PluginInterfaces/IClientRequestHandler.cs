using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Diagnostics;
using Torritix.TechHub.Diagnostics.TelemetryCollector.Interfaces;
using Torritix.TechHub.Metadata;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces
{
    /// <summary>
    /// The request handler plugin that forwards the SDK's requests to the diagnostics service.
    /// </summary>
    public interface IClientRequestHandler
    {
        /// <summary>
        /// Gets the metadata of the datatype with the given id.
        /// </summary>
        Task<IDiagnosticDatatypeMetadata> GetMetadataAsync(Guid id, CancellationToken ct);

        /// <summary>
        /// Gets the metadata of all datatypes.
        /// </summary>
        IAsyncEnumerable<IDiagnosticDatatypeMetadata> GetAllMetadataAsync(CancellationToken ct);

        /// <summary>
        /// Gets the metadata of the datatypes of a commodity.
        /// </summary>
        IAsyncEnumerable<IDiagnosticDatatypeMetadata> GetMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct);

        /// <summary>
        /// Gets the metadata of the datatypes of a commodity with their (item id, diagnostic type names) pairs.
        /// </summary>
        IAsyncEnumerable<(IDiagnosticDatatypeMetadata metadata, (string, string[])[] supportedItemIds)> GetMetadataAndItemIdsByCommodityAsync(CommodityType commodityType, CancellationToken ct);

        /// <summary>
        /// Gets the telemetry data of the given plugins for the given device groups.
        /// </summary>
        Task<(List<CommodityDataCommonFormat>, List<CommodityDataCommonFormat>, string, string)> GetTelemetryDataAsync(List<Guid> pluginIDs, List<SearchParam> searchParams, CancellationToken cancellationToken);

        /// <summary>
        /// Runs the diagnostic of the datatype with the given id on the given items, or returns their
        /// cached results where those are no older than maxAge.
        /// </summary>
        Task<IEnumerable<IDiagnosticsDatatypeItem>> RunDiagnosticAsync(Guid id, List<string> itemIDs, IDiagnosticArguments arguments, TimeSpan? maxAge, IProgress<ProgressUpdate> progress, CancellationToken cancellationToken);
    }
}
