/*
 * Runs the battery diagnostic end to end against the in-memory request handler and prints each
 * answer. One metadata call is started before the handler is handed in. After that, each SDK query
 * is made once: metadata by type argument and by Type, all metadata, Battery metadata with its
 * supported items, telemetry, and two diagnostic runs.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Client.Diagnostics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Diagnostics.TelemetryCollector.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Stubs;

// The host's part: construct the SDK with an agent, then hand it the request handler it requires.
var sdk = new DiagnosticsClientSdk(new Agent());
var handler = new ClientRequestHandler();
var pluginId = Guid.Parse("8e0b7c41-2f5d-4a93-b6e8-1d7f0a9c3e25");
// The run delegate reads charges by item id, so BAT0 reports 87 and BAT1 reports 42. An id missing
// from this dictionary would throw KeyNotFoundException when run.
var charges = new Dictionary<string, int> { ["BAT0"] = 87, ["BAT1"] = 42 };
// BAT0 supports both diagnostic types and BAT1 only Health. The names are plain strings here, and
// the by-commodity query returns them as BatteryDiagnosticType members.
handler.Register(BatteryHealth.DatatypeMetadata, CommodityType.Battery, pluginId, new Version(1, 2), [("BAT0", ["Health", "Charge"]), ("BAT1", ["Health"])], (itemId, _) => new BatteryHealth { ItemId = itemId, ChargePercent = charges[itemId] });

var pending = sdk.GetMetadataAsync<BatteryHealth>(CancellationToken.None);
Console.WriteLine($"before the handler is handed in, the call has finished: {pending.IsCompleted}");
sdk.SetRequestHandler(handler);
Console.WriteLine($"metadata by T: {await pending}");
Console.WriteLine($"metadata by Type: {await sdk.GetMetadataAsync(typeof(BatteryHealth), CancellationToken.None)}");
await foreach (var metadata in sdk.GetAllMetadataAsync(CancellationToken.None))
{
    Console.WriteLine($"all metadata: {metadata}");
}

await foreach (var metadata in sdk.GetMetadataByCommodityAsync(CommodityType.Battery, CancellationToken.None))
{
    Console.WriteLine($"battery metadata: {metadata}");
}

await foreach (var (metadata, supported) in sdk.GetMetadataAndItemIdsByCommodityAsync(CommodityType.Battery, CancellationToken.None))
{
    Console.WriteLine($"supported by {metadata.Id}: {string.Join(", ", supported.Select(s => $"{s.ItemId} [{string.Join(" ", s.DiagnosticTypes)}]"))}");
}

// Guid.Empty has no registered diagnostic, so the stub puts it under missing and the status reads
// "1 of 2 collected".
var (collected, missing, status, errors) = await sdk.GetTelemetryDataAsync([pluginId, Guid.Empty], [new SearchParam("lab")], CancellationToken.None);
Console.WriteLine($"telemetry: {status}; collected {string.Join(", ", collected.SelectMany(c => c.ItemIds))}; missing {missing.Count}; {errors}");

// In a console program no synchronization context is captured, so Progress<T> posts each report to
// the thread pool. Progress lines may therefore print after or between the items they count.
var progress = new Progress<ProgressUpdate>(p => Console.WriteLine($"progress: {p.Completed}/{p.Total}"));
await foreach (var item in sdk.RunDiagnosticAsync<BatteryHealth>(["BAT0", "BAT1"], null, null, progress, CancellationToken.None))
{
    Console.WriteLine($"by T: {item}");
}

// No maxAge is given, so the stub returns the BAT1 result cached by the previous run, with the
// same Timestamp.
await foreach (var item in sdk.RunDiagnosticAsync(typeof(BatteryHealth), ["BAT1"], null, null, progress, CancellationToken.None))
{
    Console.WriteLine($"by Type: {item}");
}
