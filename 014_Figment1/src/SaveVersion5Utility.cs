/*
 * For a chunk with id SaveChunkId.SCENE_15, reads the cycle relay record 1690, resets its Index to
 * 0 and writes it back, keeping Transmit. Readers and writers pass through to SaveVersion4Utility.
 */
using ZaldeLix.State;
using UnityEngine;

public static class SaveVersion5Utility
{
    public static SingleReadLimitedMemoryStreamReader GetReader(SaveChunk saveChunk, short id)
    {
        return SaveVersion4Utility.GetReader(saveChunk, id);
    }

    public static SingleWriteMemoryStreamWriter GetWriter(SaveChunk saveChunk, short id)
    {
        return SaveVersion4Utility.GetWriter(saveChunk, id);
    }

    /// <summary>
    /// Returns false without touching anything for a null chunk or any other chunk id, and true
    /// after rewriting the record.
    /// </summary>
    public static bool FixFallingAcidState(SaveChunk saveChunk)
    {
        if (saveChunk == null || saveChunk.Id != SaveChunkId.SCENE_15)
        {
            return false;
        }
        // Transmit is read first so it is written back unchanged along with the new Index.
        SaveVersion4Utility.CycleRelayPingableInfo cycleRelayPingableInfo = SaveVersion4Utility.CycleRelayPingableInfo.Read(GetReader(saveChunk, 1690));
        cycleRelayPingableInfo.Index = 0;
        using (SingleWriteMemoryStreamWriter writer = GetWriter(saveChunk, 1690))
        {
            cycleRelayPingableInfo.Write(writer);
        }
        return true;
    }
}
