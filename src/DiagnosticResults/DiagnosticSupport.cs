namespace Torritix.TechHub.DiagnosticResults
{
    /// <summary>
    /// An item that a diagnostic supports, with the diagnostic types it supports on it.
    /// </summary>
    /// <param name="ItemId">the item id.</param>
    /// <param name="DiagnosticTypes">the supported members of the metadata's DiagnosticTypeType.</param>
    public record DiagnosticSupport(string ItemId, Enum[] DiagnosticTypes);
}
