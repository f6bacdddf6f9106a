namespace Torritix.TechHub.Sdk.Common.Identifiers
{
    /// <summary>
    /// Identifies an item that a diagnostic runs on.
    /// </summary>
    /// <param name="Id">the item id.</param>
    public record ItemId(string Id);
}
