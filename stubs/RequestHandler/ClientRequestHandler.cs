// Stand-in for the client request handler plugin {df67dc9e-bb40-41f2-8e21-438db362a968} and the
// diagnostics service behind it: diagnostics are registered in memory and run in this process,
// their last result per item is cached, and telemetry is gathered from what is registered
// instead of from other machines.
using Google.Protobuf;

using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Diagnostics;
using Torritix.TechHub.Diagnostics.TelemetryCollector.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Stubs
{
    /// <summary>
    /// Request handler over the diagnostics registered with it.
    /// </summary>
    [Plugin("{df67dc9e-bb40-41f2-8e21-438db362a968}", "Client Request Handler", Version = "1.0.0.0")]
    public sealed class ClientRequestHandler : IClientRequestHandler
    {
        private readonly List<Diagnostic> diagnostics = new();
        private readonly Dictionary<(Guid, string), IDiagnosticsDatatypeItem> cache = new();

        /// <summary>
        /// Registers a diagnostic with its supported (item id, diagnostic type names) pairs and the
        /// code that runs it on one item.
        /// </summary>
        public void Register(IDiagnosticDatatypeMetadata metadata, CommodityType commodityType, Guid pluginId, Version pluginVersion, (string, string[])[] items, Func<string, IDiagnosticArguments, IMessage> run)
        {
            this.diagnostics.Add(new Diagnostic(metadata, commodityType, pluginId, pluginVersion, items, run));
        }

        /// <inheritdoc />
        public Task<IDiagnosticDatatypeMetadata> GetMetadataAsync(Guid id, CancellationToken ct)
        {
            return Task.FromResult(this.Find(id).Metadata);
        }

        /// <inheritdoc />
        public IAsyncEnumerable<IDiagnosticDatatypeMetadata> GetAllMetadataAsync(CancellationToken ct)
        {
            return this.diagnostics.Select(d => d.Metadata).ToAsyncEnumerable();
        }

        /// <inheritdoc />
        public IAsyncEnumerable<IDiagnosticDatatypeMetadata> GetMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct)
        {
            return this.GetMetadataAndItemIdsByCommodityAsync(commodityType, ct).Select(d => d.metadata);
        }

        /// <inheritdoc />
        public IAsyncEnumerable<(IDiagnosticDatatypeMetadata metadata, (string, string[])[] supportedItemIds)> GetMetadataAndItemIdsByCommodityAsync(CommodityType commodityType, CancellationToken ct)
        {
            return this.diagnostics.Where(d => d.CommodityType == commodityType).Select(d => (d.Metadata, d.Items)).ToAsyncEnumerable();
        }

        /// <inheritdoc />
        public Task<(List<CommodityDataCommonFormat>, List<CommodityDataCommonFormat>, string, string)> GetTelemetryDataAsync(List<Guid> pluginIDs, List<SearchParam> searchParams, CancellationToken cancellationToken)
        {
            var collected = new List<CommodityDataCommonFormat>();
            var missing = new List<CommodityDataCommonFormat>();
            foreach (var searchParam in searchParams)
            {
                foreach (var pluginId in pluginIDs)
                {
                    var itemIds = this.diagnostics.Where(d => d.PluginId == pluginId).SelectMany(d => d.Items.Select(i => i.Item1)).ToArray();
                    (itemIds.Length > 0 ? collected : missing).Add(new CommodityDataCommonFormat(searchParam.DeviceGroup, pluginId, itemIds));
                }
            }

            var status = $"{collected.Count} of {collected.Count + missing.Count} collected";
            var errors = string.Join("; ", missing.Select(m => $"{m.DeviceGroup}: no diagnostic of plugin {m.PluginId}"));
            return Task.FromResult((collected, missing, status, errors));
        }

        /// <inheritdoc />
        public Task<IEnumerable<IDiagnosticsDatatypeItem>> RunDiagnosticAsync(Guid id, List<string> itemIDs, IDiagnosticArguments arguments, TimeSpan? maxAge, IProgress<ProgressUpdate> progress, CancellationToken cancellationToken)
        {
            var diagnostic = this.Find(id);
            var ids = itemIDs ?? diagnostic.Items.Select(i => i.Item1).ToList();
            var results = new List<IDiagnosticsDatatypeItem>();
            foreach (var itemId in ids)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // A cached result is reused unless it is older than maxAge; without maxAge any age is accepted.
                if (!this.cache.TryGetValue((id, itemId), out var result) || DateTimeOffset.Now - result.Timestamp > maxAge)
                {
                    this.cache[(id, itemId)] = result = new DiagnosticsDatatypeItem
                    {
                        Timestamp = DateTimeOffset.Now,
                        ItemId = new ItemId(itemId),
                        SerializedBlob = diagnostic.Run(itemId, arguments).ToByteArray(),
                        PluginId = diagnostic.PluginId,
                        PluginVersion = diagnostic.PluginVersion,
                    };
                }

                results.Add(result);
                progress?.Report(new ProgressUpdate(results.Count, ids.Count));
            }

            return Task.FromResult<IEnumerable<IDiagnosticsDatatypeItem>>(results);
        }

        private Diagnostic Find(Guid id)
        {
            return this.diagnostics.Single(d => d.Metadata.Id == id);
        }

        private sealed record Diagnostic(IDiagnosticDatatypeMetadata Metadata, CommodityType CommodityType, Guid PluginId, Version PluginVersion, (string, string[])[] Items, Func<string, IDiagnosticArguments, IMessage> Run);
    }
}
