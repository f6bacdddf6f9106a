using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Diagnostics;
using Torritix.TechHub.Diagnostics.TelemetryCollector.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Metadata;

using Google.Protobuf;

namespace Torritix.TechHub.Client.Diagnostics
{
    /// <summary>
    /// Diagnostic client SDK as a Torritix Client Framework plugin
    /// </summary>
    [Plugin("{093215d0-955c-427f-a6b7-f2cb06bf032a}", "DTP Diagnostic Client SDK", Version = "1.0.0.0", Description = "DTP Diagnostic Software Development Kit")]
    [Publisher(Name = "Torritix Technologies", Support = "PluginSupport", Website = "https://www.vendor.example")]
    [PluginRequires(Id = "{df67dc9e-bb40-41f2-8e21-438db362a968}", Version = "1.0.0.0", AllowDynamicResolving = true)]
    [DependencyKnownTypes(typeof(IClientRequestHandler))]
    public sealed class DiagnosticsClientSdk : BaseClientSdk<IClientRequestHandler>
    {
        /// <summary>
        /// These values match the Plugin attribute arguments above, so a change must be made in
        /// both places.
        /// </summary>
        private const string Id = "{093215d0-955c-427f-a6b7-f2cb06bf032a}";
        private const string Name = "DTP Diagnostic Client SDK";
        private const string Version = "1.0.0.0";
        /// <summary>
        /// This value is passed to the base constructor as its log identifier.
        /// </summary>
        private const string LogId = "DIAG_SDK";

        // ReSharper disable once UnusedMember.Local
        private const string Description = "DTP Diagnostic Software Development Kit";

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticsClientSdk" /> class.
        /// </summary>
        /// <param name="agent">the DCF agent</param>
        public DiagnosticsClientSdk(IAgent agent)
            : base(LogId)
        {
        }

        /// <summary>
        /// Gets the metadata for the specified type of diagnostic.
        /// </summary>
        /// <typeparam name="T">the type of diagnostic data be returned with calls using the provided metadata.</typeparam>
        /// <param name="ct">the cancellation token.</param>
        /// <returns>the metadata.</returns>
        public async Task<IDiagnosticDatatypeMetadata> GetMetadataAsync<T>(CancellationToken ct)
            where T : class, IMessage<T>, IMetadataProvider<IDiagnosticDatatypeMetadata>, new()
        {
            // Every public entry point waits for readiness before it touches RequestHandler. If
            // this wait were removed, calls could reach a service that is not ready yet.
            await this.EnsureReadinessAsync(ct);

            // Only the id is needed for a metadata lookup, so the parser is discarded. The id is
            // nullable, and .Value throws if no id is known for T.
            var (id, _) = this.GetIdAndParser<T>();

            return await RequestHandler.GetMetadataAsync(id.Value, ct);
        }

        /// <summary>
        /// Gets the metadata for the specified type of diagnostic.
        /// </summary>
        /// <param name="datatypeType">the type of diagnostic data be returned with calls using the provided metadata.</param>
        /// <param name="ct">the cancellation token.</param>
        /// <returns>the metadata.</returns>
        public async Task<IDiagnosticDatatypeMetadata> GetMetadataAsync(Type datatypeType, CancellationToken ct)
        {
            await this.EnsureReadinessAsync(ct);

            // The runtime type takes the same path as the generic overload. A type with no known
            // id makes .Value throw.
            var (id, _) = this.GetIdAndParser(datatypeType);

            return await RequestHandler.GetMetadataAsync(id.Value, ct);
        }

        /// <summary>
        /// Gets the metadata for all datatypes asynchronously.
        /// </summary>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// An asynchronous enumerable of datatype metadata.
        /// </returns>
        public async IAsyncEnumerable<IDiagnosticDatatypeMetadata> GetAllMetadataAsync([EnumeratorCancellation] CancellationToken ct)
        {
            await this.EnsureReadinessAsync(ct);

            // In an async iterator, this readiness wait and the request do not start when the
            // method is called. They start only when the caller begins enumerating, and they run
            // again on every new enumeration.
            await foreach (var metadata in this.RequestHandler.GetAllMetadataAsync(ct))
            {
                yield return metadata;
            }
        }

        /// <summary>
        /// Gets the metadata for an asynchronous commodity.
        /// </summary>
        /// <param name="commodityType">Type of the commodity.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// An asynchronous enumerable of datatype metadata.
        /// </returns>
        public async IAsyncEnumerable<IDiagnosticDatatypeMetadata> GetMetadataByCommodityAsync(CommodityType commodityType, [EnumeratorCancellation] CancellationToken ct)
        {
            // Readiness is checked on the first MoveNextAsync, not at the call. The cancellation
            // token can come from the call or from WithCancellation, because of
            // EnumeratorCancellation.
            await this.EnsureReadinessAsync(ct);

            await foreach (var metadata in this.RequestHandler.GetMetadataByCommodityAsync(commodityType, ct))
            {
                yield return metadata;
            }
        }

        /// <summary>
        /// Gets the metadata asynchronous and item identifiers asynchronous by commodity asynchronous.
        /// </summary>
        /// <param name="commodityType">Type of the commodity.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// An asynchronous enumerable containing the datatype metadata and the supported itemIds.
        /// </returns>
        public async IAsyncEnumerable<(IDiagnosticDatatypeMetadata metadata, DiagnosticSupport[] supportedItemIds)> GetMetadataAndItemIdsByCommodityAsync(CommodityType commodityType, [EnumeratorCancellation] CancellationToken ct)
        {
            // Readiness is awaited lazily, the same way as in the other streaming methods.
            await this.EnsureReadinessAsync(ct);

            await foreach ((IDiagnosticDatatypeMetadata metadata, (string, string[])[] supportedItemIds) in this.RequestHandler.GetMetadataAndItemIdsByCommodityAsync(commodityType, ct))
            {
                // Each returned pair of strings becomes one DiagnosticSupport: the first string is
                // kept as is, and every string in the second array is parsed as a member of the
                // metadata's DiagnosticTypeType enum. Enum.Parse is case-sensitive here and throws
                // if a name does not match a member, which stops the whole enumeration at that
                // entry. Because the throw happens during iteration, entries already yielded stay
                // with the caller.
                yield return (metadata, supportedItemIds.Select(item => new DiagnosticSupport(item.Item1, item.Item2.Select(e => (Enum)Enum.Parse(metadata.DiagnosticTypeType, e)).ToArray())).ToArray());
            }
        }

        /// <summary>
        /// Gets the telemetry data requested by the operation.
        /// </summary>
        /// <param name="pluginIDs">The Ids of the diagnostics to collect.</param>
        /// <param name="searchParams">The list of device groups containing elements with the other search parameters</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The telemetry data requested</returns>
        public async Task<(List<CommodityDataCommonFormat>, List<CommodityDataCommonFormat>, string, string)> GetTelemetryDataAsync(List<Guid> pluginIDs, List<SearchParam> searchParams, CancellationToken cancellationToken)
        {
            // The caller gets the handler's four-part tuple unchanged. This method only adds the
            // readiness wait in front of it.
            await this.EnsureReadinessAsync(cancellationToken);

            return await this.RequestHandler.GetTelemetryDataAsync(pluginIDs, searchParams, cancellationToken);
        }

        /// <summary>
        /// Runs the diagnostic for the specified type of data
        /// </summary>
        /// <typeparam name="T">the type of diagnostic data to be returned</typeparam>
        /// <param name="cancellationToken">the cancellation token</param>
        /// <returns>the response with the diagnostic data</returns>
        public IAsyncEnumerable<StampedDiagnosticsDatatypeItem<T>> RunDiagnosticAsync<T>(CancellationToken cancellationToken)
            where T : class, IMessage<T>, IMetadataProvider<IDiagnosticDatatypeMetadata>, new()
        {
            // Passing null for itemIDs, arguments, maxAge and progress hands those defaults to the
            // full overload. What null means for itemIDs is up to the request handler.
            return this.RunDiagnosticAsync<T>(null, null, null, null, cancellationToken);
        }

        /// <summary>
        /// Runs the diagnostic for the specified type of data with the specified item identifiers.
        /// </summary>
        /// <typeparam name="T">the type of diagnostic data to be returned.</typeparam>
        /// <param name="itemIDs">the diagnostic item identifiers.</param>
        /// <param name="cancellationToken">the cancellation token.</param>
        /// <returns>the response with the diagnostic data.</returns>
        public IAsyncEnumerable<StampedDiagnosticsDatatypeItem<T>> RunDiagnosticAsync<T>(List<string> itemIDs, CancellationToken cancellationToken)
            where T : class, IMessage<T>, IMetadataProvider<IDiagnosticDatatypeMetadata>, new()
        {
            return this.RunDiagnosticAsync<T>(itemIDs, null, null, null, cancellationToken);
        }

        /// <summary>
        /// Runs the diagnostic for the specified type of data
        /// </summary>
        /// <param name="datatypeType">type of the datatype.</param>
        /// <param name="cancellationToken">the cancellation token</param>
        /// <returns>the response with the diagnostic data</returns>
        public IAsyncEnumerable<StampedDiagnosticsDatatypeItem> RunDiagnosticAsync(Type datatypeType, CancellationToken cancellationToken)
        {
            return this.RunDiagnosticAsync(datatypeType, null, null, null, null, cancellationToken);
        }

        /// <summary>
        /// Runs the diagnostic for the specified type of data with the specified item identifiers.
        /// </summary>
        /// <param name="datatypeType">type of the datatype.</param>
        /// <param name="itemIDs">the diagnostic item identifiers.</param>
        /// <param name="cancellationToken">the cancellation token.</param>
        /// <returns>the response with the diagnostic data.</returns>
        public IAsyncEnumerable<StampedDiagnosticsDatatypeItem> RunDiagnosticAsync(Type datatypeType, List<string> itemIDs, CancellationToken cancellationToken)
        {
            return this.RunDiagnosticAsync(datatypeType, itemIDs, null, null, null, cancellationToken);
        }

        /// <summary>
        /// Runs the diagnostic for the specified type of data
        /// </summary>
        /// <typeparam name="T">the type of diagnostic data to be returned</typeparam>
        /// <param name="itemIDs">the diagnostic item identifiers.</param>
        /// <param name="arguments">the diagnostic item arguments (description of Arguments attribute).</param>
        /// <param name="maxAge">The maximum acceptable age of the diagnostic data for a non-cached response.</param>
        /// <param name="progress">progress reporter</param>
        /// <param name="cancellationToken">the cancellation token</param>
        /// <returns>the response with the diagnostic data</returns>
        public async IAsyncEnumerable<StampedDiagnosticsDatatypeItem<T>> RunDiagnosticAsync<T>(List<string> itemIDs, IDiagnosticArguments arguments, TimeSpan? maxAge, IProgress<ProgressUpdate> progress, [EnumeratorCancellation] CancellationToken cancellationToken)
            where T : class, IMessage<T>, IMetadataProvider<IDiagnosticDatatypeMetadata>, new()
        {
            // Readiness is awaited on the first enumeration step, so an exception from it surfaces
            // when iteration starts, not when the method is called.
            await this.EnsureReadinessAsync(cancellationToken);

            var (id, parser) = this.GetIdAndParser<T>();

            // The whole result set is awaited before the first item is yielded, so a caller sees
            // nothing until the handler returns everything.
            var items = await this.RequestHandler.RunDiagnosticAsync(id.Value, itemIDs, arguments, maxAge, progress, cancellationToken);

            foreach (var item in items)
            {
                // The blob is parsed with the protobuf parser that GetIdAndParser returned for T,
                // so the blob must hold a serialized T. A blob that cannot be parsed throws here,
                // partway through the loop, after earlier items have already been yielded.
                yield return new StampedDiagnosticsDatatypeItem<T>(item.Timestamp, item.ItemId, parser.ParseFrom(item.SerializedBlob), item.PluginId, item.PluginVersion);
            }
        }

        /// <summary>
        /// Runs the diagnostic for the specified type of data
        /// </summary>
        /// <param name="datatypeType">type of the datatype.</param>
        /// <param name="itemIDs">the diagnostic item identifiers.</param>
        /// <param name="arguments">the diagnostic item arguments (description of Arguments attribute).</param>
        /// <param name="maxAge">The maximum acceptable age of the diagnostic data for a non-cached response.</param>
        /// <param name="progress">progress reporter</param>
        /// <param name="cancellationToken">the cancellation token</param>
        /// <returns>the response with the diagnostic data</returns>
        public async IAsyncEnumerable<StampedDiagnosticsDatatypeItem> RunDiagnosticAsync(Type datatypeType, List<string> itemIDs, IDiagnosticArguments arguments, TimeSpan? maxAge, IProgress<ProgressUpdate> progress, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            await this.EnsureReadinessAsync(cancellationToken);

            var (id, parser) = this.GetIdAndParser(datatypeType);

            // As in the generic overload, all items arrive before the first one is yielded.
            var items = await this.RequestHandler.RunDiagnosticAsync(id.Value, itemIDs, arguments, maxAge, progress, cancellationToken);

            foreach (var item in items)
            {
                // This is the non-generic counterpart of the typed overload. The parser for
                // datatypeType is used, and the parsed message is stored without a compile-time
                // type, so callers must cast it themselves.
                yield return new StampedDiagnosticsDatatypeItem(item.Timestamp, item.ItemId, parser.ParseFrom(item.SerializedBlob), item.PluginId, item.PluginVersion);
            }
        }
    }
}
