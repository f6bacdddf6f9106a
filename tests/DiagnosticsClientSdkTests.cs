/*
 * Checks DiagnosticsClientSdk against the in-memory ClientRequestHandler. xUnit makes a new
 * instance for each test, so before every test the constructor registers a battery diagnostic and
 * a storage diagnostic on a fresh handler and hands that handler to the SDK. The tests cover
 * metadata lookup, filtering by commodity, parsing of diagnostic type names into enum members,
 * telemetry, and runs by type argument and by Type. They also cover waiting for a late handler
 * under cancellation, and the errors for a datatype without metadata and for a wrongly cased
 * diagnostic type.
 */
using Google.Protobuf.WellKnownTypes;

using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Client.Diagnostics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Diagnostics.TelemetryCollector.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Stubs;

using Xunit;

namespace Torritix.TechHub.Tests
{
    public class DiagnosticsClientSdkTests
    {
        /// <summary>
        /// Static, so all tests share it. The battery diagnostic is registered under it, and the
        /// telemetry and run tests compare against it.
        /// </summary>
        private static readonly Guid PluginId = Guid.NewGuid();
        private static readonly DiagnosticDatatypeMetadata StorageMetadata = new(Guid.NewGuid(), typeof(BatteryDiagnosticType));
        private readonly ClientRequestHandler handler = new();
        private readonly DiagnosticsClientSdk sdk = new(new Agent());
        /// <summary>
        /// One per instance, so a test that changes a charge does not affect the next test.
        /// </summary>
        private readonly Dictionary<string, int> charges = new() { ["BAT0"] = 87, ["BAT1"] = 42 };

        public DiagnosticsClientSdkTests()
        {
            this.handler.Register(BatteryHealth.DatatypeMetadata, CommodityType.Battery, PluginId, new Version(1, 2), [("BAT0", ["Health", "Charge"]), ("BAT1", ["Health"])], (itemId, _) => new BatteryHealth { ItemId = itemId, ChargePercent = this.charges[itemId] });
            // The storage diagnostic reuses the BatteryHealth message and enum and gets a fresh
            // plugin id. Telemetry under PluginId therefore finds only BAT0 and BAT1.
            this.handler.Register(StorageMetadata, CommodityType.Storage, Guid.NewGuid(), new Version(2, 0), [("SSD0", ["Health"])], (itemId, _) => new BatteryHealth { ItemId = itemId });
            this.sdk.SetRequestHandler(this.handler);
        }

        [Fact]
        public async Task GetsMetadataByTypeArgumentAndByType()
        {
            // Assert.Same shows the SDK returns the registered metadata object itself.
            Assert.Same(BatteryHealth.DatatypeMetadata, await this.sdk.GetMetadataAsync<BatteryHealth>(default));
            Assert.Same(BatteryHealth.DatatypeMetadata, await this.sdk.GetMetadataAsync(typeof(BatteryHealth), default));
        }

        [Fact]
        public async Task GetsAllMetadataAndThatOfOneCommodity()
        {
            // The expected order is registration order, because the stub yields its list in order.
            Assert.Equal([BatteryHealth.DatatypeMetadata, StorageMetadata], await this.sdk.GetAllMetadataAsync(default).ToListAsync());
            Assert.Equal([StorageMetadata], await this.sdk.GetMetadataByCommodityAsync(CommodityType.Storage, default).ToListAsync());
        }

        [Fact]
        public async Task GetsSupportedItemsWithParsedDiagnosticTypes()
        {
            var (metadata, supported) = Assert.Single(await this.sdk.GetMetadataAndItemIdsByCommodityAsync(CommodityType.Battery, default).ToListAsync());

            Assert.Same(BatteryHealth.DatatypeMetadata, metadata);
            Assert.Equal(["BAT0", "BAT1"], supported.Select(s => s.ItemId));
            // The strings Health and Charge registered for BAT0 come back as enum members in the
            // same order.
            Assert.Equal([BatteryDiagnosticType.Health, BatteryDiagnosticType.Charge], supported[0].DiagnosticTypes);
        }

        [Fact]
        public async Task GetsTelemetryOfRegisteredPluginsPerDeviceGroup()
        {
            var (collected, missing, status, errors) = await this.sdk.GetTelemetryDataAsync([PluginId, Guid.Empty], [new SearchParam("lab")], default);

            Assert.Equal(["BAT0", "BAT1"], Assert.Single(collected).ItemIds);
            var gap = Assert.Single(missing);
            Assert.Equal(("lab", Guid.Empty, 0), (gap.DeviceGroup, gap.PluginId, gap.ItemIds.Length));
            // One device group times two plugins gives two entries, and one of them is collected.
            Assert.Equal("1 of 2 collected", status);
            Assert.Equal($"lab: no diagnostic of plugin {Guid.Empty}", errors);
        }

        [Fact]
        public async Task RunsDiagnosticByTypeArgumentOnRequestedItems()
        {
            var progress = new ProgressLog();

            var item = Assert.Single(await this.sdk.RunDiagnosticAsync<BatteryHealth>(["BAT1"], null, null, progress, default).ToListAsync());

            Assert.Equal(("BAT1", 42, PluginId, new Version(1, 2)), (item.ItemId.Id, item.Value.ChargePercent, item.PluginId, item.PluginVersion));
            Assert.Equal([new ProgressUpdate(1, 1)], progress);
            this.charges["BAT1"] = 40;
            // With TimeSpan.Zero, no cached result counts as fresh once any time has passed, so
            // the run reads the changed charge of 40.
            Assert.Equal(40, (await this.sdk.RunDiagnosticAsync<BatteryHealth>(["BAT1"], null, TimeSpan.Zero, null, default).SingleAsync()).Value.ChargePercent);
        }

        [Fact]
        public async Task RunsDiagnosticByTypeOnAllItemsWhenNoneAreNamed()
        {
            // No item ids are named, so the stub runs all registered items in registration order,
            // which the expected list follows.
            var items = await this.sdk.RunDiagnosticAsync(typeof(BatteryHealth), default).ToListAsync();

            Assert.Equal([new BatteryHealth { ItemId = "BAT0", ChargePercent = 87 }, new BatteryHealth { ItemId = "BAT1", ChargePercent = 42 }], items.Select(i => i.Value));
            this.charges["BAT0"] = 80;
            Assert.Equal(80, ((BatteryHealth)(await this.sdk.RunDiagnosticAsync(typeof(BatteryHealth), ["BAT0"], null, TimeSpan.Zero, null, default).SingleAsync()).Value).ChargePercent);
        }

        [Fact]
        public async Task CallWaitsForTheHandlerAndHonoursCancellationMeanwhile()
        {
            var waiting = new DiagnosticsClientSdk(new Agent());
            using var cancellation = new CancellationTokenSource();
            var cancelled = waiting.GetMetadataAsync<BatteryHealth>(cancellation.Token);
            var pending = waiting.GetMetadataAsync<BatteryHealth>(default);

            cancellation.Cancel();
            // WaitAsync cancels with TaskCanceledException, a subclass of
            // OperationCanceledException, hence ThrowsAnyAsync. Only the call holding the
            // cancelled token ends.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
            Assert.False(pending.IsCompleted);
            // Handing in the handler completes the readiness wait that the pending call is blocked
            // on.
            waiting.SetRequestHandler(this.handler);
            Assert.Same(BatteryHealth.DatatypeMetadata, await pending);
        }

        [Fact]
        public async Task DatatypeWithoutMetadataThrows()
        {
            // Duration does not implement IMetadataProvider, so the SDK finds no datatype id. The
            // test expects InvalidOperationException from both a metadata lookup and a run.
            await Assert.ThrowsAsync<InvalidOperationException>(() => this.sdk.GetMetadataAsync(typeof(Duration), default));
            // ToListAsync returns a ValueTask, and AsTask turns it into the Task that ThrowsAsync
            // awaits.
            await Assert.ThrowsAsync<InvalidOperationException>(() => this.sdk.RunDiagnosticAsync(typeof(Duration), default).ToListAsync().AsTask());
        }

        [Fact]
        public async Task DiagnosticTypeNameOfAnotherCaseStopsEnumerationAfterEarlierEntries()
        {
            // Registered after StorageMetadata, so the handler yields this lowercase "health"
            // entry second.
            this.handler.Register(StorageMetadata with { Id = Guid.NewGuid() }, CommodityType.Storage, Guid.NewGuid(), new Version(1, 0), [("SSD1", ["health"])], (itemId, _) => new BatteryHealth());
            var seen = new List<Guid>();

            await Assert.ThrowsAsync<ArgumentException>(async () =>
            {
                await foreach (var (metadata, _) in this.sdk.GetMetadataAndItemIdsByCommodityAsync(CommodityType.Storage, default))
                {
                    seen.Add(metadata.Id);
                }
            });
            // Only the first storage entry was yielded before the second entry's name threw.
            Assert.Equal([StorageMetadata.Id], seen);
        }

        /// <summary>
        /// Records reports synchronously, unlike Progress&lt;T&gt;, so the assertion right after a
        /// run already sees them. Being a List, it is compared with the expected list element by
        /// element.
        /// </summary>
        private sealed class ProgressLog : List<ProgressUpdate>, IProgress<ProgressUpdate>
        {
            public void Report(ProgressUpdate value) => this.Add(value);
        }
    }
}
