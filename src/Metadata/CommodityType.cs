namespace Torritix.TechHub.Metadata
{
    /// <summary>
    /// The kind of device part that a diagnostic examines.
    /// </summary>
    public enum CommodityType
    {
        Battery,
        Memory,
        Storage,
        Processor,
        Network,
    }
}
