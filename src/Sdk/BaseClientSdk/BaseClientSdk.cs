using Google.Protobuf;

using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Sdk.BaseClientSdk
{
    /// <summary>
    /// Base of a client SDK plugin whose requests go through a request handler plugin that the
    /// host hands in after construction.
    /// </summary>
    /// <typeparam name="TRequestHandler">the type of the request handler.</typeparam>
    public abstract class BaseClientSdk<TRequestHandler>
        where TRequestHandler : class
    {
        private readonly TaskCompletionSource<TRequestHandler> requestHandlerSource = new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseClientSdk{TRequestHandler}" /> class.
        /// </summary>
        /// <param name="logIdentifier">the identifier of this SDK in the log.</param>
        protected BaseClientSdk(string logIdentifier)
        {
            this.LogIdentifier = logIdentifier;
        }

        /// <summary>
        /// Gets the identifier of this SDK in the log.
        /// </summary>
        protected string LogIdentifier { get; }

        /// <summary>
        /// Gets the request handler, once the host has handed it in.
        /// </summary>
        protected TRequestHandler RequestHandler { get; private set; }

        /// <summary>
        /// Called by the host to hand in the request handler it resolved for this SDK.
        /// </summary>
        /// <param name="requestHandler">the request handler.</param>
        public void SetRequestHandler(TRequestHandler requestHandler)
        {
            this.RequestHandler = requestHandler;
            this.requestHandlerSource.TrySetResult(requestHandler);
        }

        /// <summary>
        /// Waits until the request handler has been handed in.
        /// </summary>
        /// <param name="ct">the cancellation token.</param>
        protected Task EnsureReadinessAsync(CancellationToken ct)
        {
            return this.requestHandlerSource.Task.WaitAsync(ct);
        }

        /// <summary>
        /// Gets the datatype id of T, null where T provides no metadata, and its parser.
        /// </summary>
        protected (Guid? id, MessageParser<T> parser) GetIdAndParser<T>()
            where T : class, IMessage<T>, new()
        {
            var (id, parser) = this.GetIdAndParser(typeof(T));
            return (id, (MessageParser<T>)parser);
        }

        /// <summary>
        /// Gets the datatype id of a message type, null where it provides no metadata, and its parser.
        /// </summary>
        protected (Guid? id, MessageParser parser) GetIdAndParser(Type datatypeType)
        {
            var message = MessageHelper.CreateEmpty(datatypeType);
            return ((message as IMetadataProvider<IDiagnosticDatatypeMetadata>)?.Metadata?.Id, message.Descriptor.Parser);
        }
    }
}
