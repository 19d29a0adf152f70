/*
 * Repairs renderer on/off flags in level save chunks so they agree with the saved position of
 * cycle relays. Each fix first checks the chunk id and writes false to a fixed list of renderer
 * ids. It then reads each listed relay's cycle index through the version 4 reader and writes the
 * matching renderer flags. All writes go through WriteRenderer, which logs and swallows failures,
 * so one bad id does not abort the rest.
 */
using ZaldeLix.State;
using System;
using UnityEngine;

public static class SaveVersion6Utility
{
    /// <summary>
    /// Links one relay's save id to the single renderer it drives.
    /// </summary>
    private struct RelayRenderer1
    {
        public short id;
        public short renderer;

        public RelayRenderer1(short id, short renderer)
        {
            this.id = id;
            this.renderer = renderer;
        }
    }
    /// <summary>
    /// Links one relay to two renderers whose flags are set either as opposites or as one-of-two.
    /// </summary>
    private struct RelayRenderer2
    {
        public short id;
        public short renderer1;
        public short renderer2;

        public RelayRenderer2(short id, short renderer1, short renderer2)
        {
            this.id = id;
            this.renderer1 = renderer1;
            this.renderer2 = renderer2;
        }
    }

    /// <summary>
    /// Delegates to the version 3 reader; each fix uses it to read a relay's stored bytes by id.
    /// </summary>
    public static SingleReadLimitedMemoryStreamReader GetReader(SaveChunk saveChunk, short id) => SaveVersion3Utility.GetReader(saveChunk, id);

    public static bool FixW03_L01Relays(SaveChunk saveChunk)
    {
        // A null chunk or a chunk for any other level is left untouched and reported as false.
        if (saveChunk == null || saveChunk.Id != SaveChunkId.Level1)
            return false;

        short[] rendererIds = new short[]
        {
            5036,5031,5034
        };

        RelayRenderer1[] relayRendererIds = new RelayRenderer1[]
        {
            new RelayRenderer1(2417, 5032),
            new RelayRenderer1(2612, 5035),
            new RelayRenderer1(2367, 5033),
        };

        for (int i = 0, length = rendererIds.Length; i < length; i++)
            WriteRenderer(saveChunk, rendererIds[i], false);

        for (int i = 0, length = relayRendererIds.Length; i < length; i++)
        {
            RelayRenderer1 rendererId = relayRendererIds[i];

            // Relays absent from the chunk are skipped instead of being read.
            if (!saveChunk.TryGetValue(rendererId.id, out StateLimit stateLimit))
                continue;

            SaveVersion4Utility.CycleRelayPingableInfo cycleRelayPingableInfo =
                SaveVersion4Utility.CycleRelayPingableInfo.Read(SaveVersion6Utility.GetReader(saveChunk, rendererId.id));

            // Index 0 writes false and index 1 writes true to the paired renderer; any other index
            // leaves it as it was. For example, relay 2612 at index 1 sets 5035 to true.
            switch (cycleRelayPingableInfo.Index)
            {
                case 0:
                    WriteRenderer(saveChunk, rendererId.renderer, false);
                    break;
                case 1:
                    WriteRenderer(saveChunk, rendererId.renderer, true);
                    break;
                default:
                    continue;
            }
        }


        // True means the chunk matched, not that any write succeeded, since WriteRenderer swallows
        // errors.
        return true;
    }

    public static bool FixW03_L02Relays(SaveChunk saveChunk)
    {
        if (saveChunk == null || saveChunk.Id != SaveChunkId.Level2)
            return false;

        bool value = FixW03_L02StoneBridge(saveChunk);
        // The |= operator does not short-circuit, so the light bridge fix runs even when the stone
        // bridge fix returned true.
        value |= FixW03_L02LightBridgePuzzle(saveChunk);

        return value;
    }

    private static bool FixW03_L02StoneBridge(SaveChunk saveChunk)
    {
        if (saveChunk == null || saveChunk.Id != SaveChunkId.Level2)
            return false;

        short[] rendererIds = new short[]
        {
            4380,4465,4468
        };

        RelayRenderer2[] relayRendererIds = new RelayRenderer2[]
        {
            new RelayRenderer2(1455, 4381,4382),
            new RelayRenderer2(2199, 4467,4466)
        };

        for (int i = 0, length = rendererIds.Length; i < length; i++)
            WriteRenderer(saveChunk, rendererIds[i], false);

        for (int i = 0, length = relayRendererIds.Length; i < length; i++)
        {
            RelayRenderer2 rendererId = relayRendererIds[i];

            SaveVersion4Utility.CycleRelayPingableInfo cycleRelayPingableInfo =
                SaveVersion4Utility.CycleRelayPingableInfo.Read(SaveVersion6Utility.GetReader(saveChunk, rendererId.id));

            // The two renderers get opposite flags: relay 1455 at index 1 gives 4381 true and 4382
            // false, and index 0 reverses that.
            switch (cycleRelayPingableInfo.Index)
            {
                case 0:
                    WriteRenderer(saveChunk, rendererId.renderer1, false);
                    WriteRenderer(saveChunk, rendererId.renderer2, true);
                    break;
                case 1:
                    WriteRenderer(saveChunk, rendererId.renderer1, true);
                    WriteRenderer(saveChunk, rendererId.renderer2, false);
                    break;
                default:
                    continue;
            }
        }

        return true;
    }

    private static bool FixW03_L02LightBridgePuzzle(SaveChunk saveChunk)
    {
        if (saveChunk == null || saveChunk.Id != SaveChunkId.Level2)
            return false;

        short[] rendererIds = new short[]
        {
            4480,4476,4473,4477,4471,4472,4478,4474,4470,4479,4469,4475
        };

        RelayRenderer2[] relayRendererIds = new RelayRenderer2[]
        {
            new RelayRenderer2(2063,4476, 4473),
            new RelayRenderer2(1998, 4471,4472),
            new RelayRenderer2(1288, 4474,4470),
            new RelayRenderer2(1529, 4469,4475),
        };

        // Every renderer in the pairs below is in this list, so afterwards each pair has exactly
        // one true flag when its relay index is 0 or 1, and both stay false otherwise.
        for (int i = 0, length = rendererIds.Length; i < length; i++)
            WriteRenderer(saveChunk, rendererIds[i], false);

        for (int i = 0, length = relayRendererIds.Length; i < length; i++)
        {
            RelayRenderer2 rendererId = relayRendererIds[i];
            SaveVersion4Utility.CycleRelayPingableInfo cycleRelayPingableInfo =
                SaveVersion4Utility.CycleRelayPingableInfo.Read(SaveVersion6Utility.GetReader(saveChunk, rendererId.id));

            // Only the chosen renderer is set; for example, relay 2063 at index 0 makes 4476 true
            // while 4473 keeps the false from the reset.
            switch (cycleRelayPingableInfo.Index)
            {
                case 0:
                    WriteRenderer(saveChunk, rendererId.renderer1, true);
                    break;
                case 1:
                    WriteRenderer(saveChunk, rendererId.renderer2, true);
                    break;
                default:
                    continue;
            }
        }

        return true;
    }

    private static void WriteRenderer(SaveChunk saveChunk, short id, bool state)
    {
        try
        {
            using SingleWriteMemoryStreamWriter writer = new SingleWriteMemoryStreamWriter(saveChunk, id, true);
            Debug.Log($"Writing renderer with ID {id} with state {state}");
            writer.Write(state);
        }
        catch (Exception)
        {
            // Any exception, not only a missing id, is reported with this message, and the method
            // returns normally.
            Debug.LogWarning($"Failed to find Renderer with ID: {id}");
        }
    }
}
