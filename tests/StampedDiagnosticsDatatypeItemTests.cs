/*
 * Checks that StampedDiagnosticsDatatypeItem converts to the stored form and back, in both typed
 * and untyped shape. It also checks that both shapes print the same text, and that items compare
 * by value while a typed item never equals an untyped one.
 */
using Google.Protobuf.WellKnownTypes;

using Torritix.TechHub.Diagnostics;
using Torritix.TechHub.Sdk.Common.Identifiers;

using Xunit;

namespace Torritix.TechHub.Tests
{
    public class StampedDiagnosticsDatatypeItemTests
    {
        /// <summary>
        /// A Duration of 90 seconds, which protobuf's JSON form prints as "90s" in the expected
        /// string.
        /// </summary>
        private static readonly StampedDiagnosticsDatatypeItem<Duration> Typed = new(DateTimeOffset.UnixEpoch, new ItemId("BAT0"), Duration.FromTimeSpan(TimeSpan.FromSeconds(90)), Guid.NewGuid(), new Version(1, 2));

        private static readonly StampedDiagnosticsDatatypeItem Untyped = new(Typed.Timestamp, Typed.ItemId, Typed.Value, Typed.PluginId, Typed.PluginVersion);

        [Fact]
        public void StoredItemDecodesBackWithValueAndStamp()
        {
            var stored = Typed.ToCollectionDatatypeItem();

            Assert.Equal(Typed, new StampedDiagnosticsDatatypeItem<Duration>(stored));
            Assert.Equal(Untyped, new StampedDiagnosticsDatatypeItem(stored, typeof(Duration)));
            // The untyped item also round-trips through its own stored form, decoded with the
            // message Type.
            Assert.Equal(Untyped, new StampedDiagnosticsDatatypeItem(Untyped.ToDiagnosticsDatatypeItem(), typeof(Duration)));
            Assert.Equal(Typed, new StampedDiagnosticsDatatypeItem<Duration>(Untyped));
        }

        [Fact]
        public void TypedAndUntypedPrintTheSameForm()
        {
            var expected = $"StampedDiagnosticsDatatypeItem {{ Timestamp = {Typed.Timestamp}, ItemId = ItemId {{ Id = BAT0 }}, Value = \"90s\", PluginId = {Typed.PluginId}, PluginVersion = 1.2 }}";

            Assert.Equal(expected, Typed.ToString());
            Assert.Equal(expected, Untyped.ToString());
        }

        [Fact]
        public void EqualFieldsAreEqualButTypedNeverEqualsUntyped()
        {
            // Clone and the new ItemId and Version instances make each field a separate object, so
            // this equality is by value.
            var copy = new StampedDiagnosticsDatatypeItem<Duration>(Typed.Timestamp, new ItemId("BAT0"), Typed.Value.Clone(), Typed.PluginId, new Version(1, 2));

            Assert.Equal(Typed, copy);
            Assert.Equal(Typed.GetHashCode(), copy.GetHashCode());
            Assert.NotEqual(Typed, Typed with { ItemId = new ItemId("BAT1") });
            // Checked both ways round, because each side's Equals is called in turn.
            Assert.False(Typed.Equals((object)Untyped));
            Assert.False(Untyped.Equals((object)Typed));
        }
    }
}
