namespace Torritix.TechHub.Diagnostics.TelemetryCollector.Interfaces
{
    /// <summary>
    /// A device group to search for telemetry.
    /// </summary>
    /// <param name="DeviceGroup">the device group.</param>
    public record SearchParam(string DeviceGroup);

    /// <summary>
    /// One plugin's collected data for a device group.
    /// </summary>
    /// <param name="DeviceGroup">the device group.</param>
    /// <param name="PluginId">the plugin id.</param>
    /// <param name="ItemIds">the items data was collected of.</param>
    public record CommodityDataCommonFormat(string DeviceGroup, Guid PluginId, string[] ItemIds);
}
