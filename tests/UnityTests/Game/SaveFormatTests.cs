/*
 * Checks the binary save layout by writing values to a memory stream and reading them back: a save
 * chunk with keyed and positional limits plus raw data, the casts of stored shorts onto reserved
 * identifiers, and bools packed into a byte. The round-trip helper hands out the written byte
 * count, so a test can check the exact size of the layout.
 */
using System.IO;
using Xunit;
using ZaldeLix.State;

namespace UnityTests.Game
{
    public class SaveFormatTests
    {
        private static SaveChunk RoundTrip(SaveChunk chunk, out long length)
        {
            var stream = new MemoryStream();
            chunk.Write(new BinaryWriter(stream));
            length = stream.Length;
            // Writing leaves the stream at its end; without the rewind, Read would start past the
            // data.
            stream.Position = 0;
            return SaveChunk.Read(new BinaryReader(stream));
        }

        [Fact]
        public void SaveChunk_RoundTripsKeyedAndPositionalLimits_WithEightByteFillers()
        {
            var chunk = new SaveChunk(SaveChunkId.Global, 7);
            chunk.GetWriteMemoryStream().Write(new byte[] { 1, 2, 3, 4, 5, 6 }, 0, 6);
            chunk.SetLimit(Identifier.GlobalInventory, 0, 2);
            chunk.SetLimit(0, 2, 1);
            chunk.SetLimit(3, 3, 3);

            SaveChunk read = RoundTrip(chunk, out long length);

            // id + version + count, two keyed entries, positional entries 1..3 (1 and 2 are
            // fillers), data length + data.
            Assert.Equal(1 + 4 + 2 + 2 * (2 + 8) + 3 * 8 + 2 + 6, length);
            Assert.Equal(SaveChunkId.Global, read.Id);
            Assert.Equal(7, read.Version);
            Assert.True(read.TryGetValue(Identifier.GlobalInventory, out StateLimit inventory));
            Assert.Equal((0u, 2u), (inventory.index, inventory.count));
            Assert.Equal((3u, 3u), (read[3].index, read[3].count));
            // Position 1 was never set, so it reads back as a zero filler entry.
            Assert.Equal((0u, 0u), (read[1].index, read[1].count));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, read.MemoryStream.ToArray());
        }

        [Fact]
        public void Identifier_CastFromStoredShort_MatchesReservedIds()
        {
            Assert.True((Identifier)short.MinValue == Identifier.Error);
            Assert.True((Identifier)(short)-1 == Identifier.Ignore);
            Assert.Equal(-100, (short)(Identifier)Identifier.SceneAudioManager);
            string Kind(short id)
            {
                // Stored shorts map to the enum by cast: short.MinValue and 0 count as errors, -1
                // is skipped and any other value, such as 607, is registered.
                switch ((Identifier)id)
                {
                    case Identifier.Error:
                    case Identifier.EmptyIdentifier: return "error";
                    case Identifier.Ignore: return "ignore";
                    default: return "register";
                }
            }
            Assert.Equal(new[] { "error", "error", "ignore", "register" }, new[] { Kind(short.MinValue), Kind(0), Kind(-1), Kind(607) });
        }

        [Fact]
        public void PackedBools_AsByteExtensions()
        {
            byte packed = 0;
            // Set returns the changed byte instead of changing it in place, so each result is
            // assigned back; bit 1 alone gives 2.
            packed = packed.Set(1, true);
            packed = packed.Set(0, false);
            Assert.Equal(2, packed);
            Assert.True(packed.Get(1));
            Assert.False(packed.Get(0));
        }
    }
}
