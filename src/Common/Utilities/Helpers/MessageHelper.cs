using Google.Protobuf;

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    /// <summary>
    /// Helpers for protobuf message types known at run time.
    /// </summary>
    public static class MessageHelper
    {
        /// <summary>
        /// Creates an empty message of the given message type.
        /// </summary>
        /// <param name="messageType">the message type.</param>
        /// <returns>the empty message.</returns>
        public static IMessage CreateEmpty(Type messageType)
        {
            return (IMessage)Activator.CreateInstance(messageType);
        }
    }
}
