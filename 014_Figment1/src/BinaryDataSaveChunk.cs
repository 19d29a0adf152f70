using System;
using System.IO;
using ZaldeLix.Persistence;

/// <summary>
/// Holds the serialized bytes of a SaveChunk and rewrites them only when the chunk's
/// InstanceDataVersion differs from the one cached.
/// </summary>
public sealed class BinaryDataSaveChunk : IDisposable
{
    public SaveChunkId Identifier { get; private set; }
    public uint InstanceDataVersion { get; private set; }

    private MemoryStream MemoryStream { get; set; }
    private BinaryWriter Writer { get; set; }
    private BinaryReader Reader { get; set; }

    public int Capacity
    {
        get
        {
            return (MemoryStream != null) ? MemoryStream.Capacity : 0;
        }
    }

    private BinaryDataSaveChunk()
    {
        MemoryStream = new MemoryStream();
        Writer = new BinaryWriter(MemoryStream);
        Reader = new BinaryReader(MemoryStream);
    }

    /// <summary>
    /// Writes the chunk to this binary data chunk only if the instance version differs between *this* and the chunk.
    /// </summary>
    /// <param name="saveChunk">The chunk to write as binary data.</param>
    /// <returns>True iff the chunk was written; otherwise false.</returns>
    public bool WriteChunkToBinaryChunkIfDirty(SaveChunk saveChunk)
    {
        // Compared for equality, not order, so any change, including a uint wrap-around, counts as
        // dirty.
        if (saveChunk.InstanceDataVersion != InstanceDataVersion)
        {
            WriteChunkToBinaryChunk(saveChunk);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Writes the chunk out to this binary data chunk without any consideration for instance versions.
    /// </summary>
    /// <param name="saveChunk">The chunk to write as binary data.</param>
    public void WriteChunkToBinaryChunk(SaveChunk saveChunk)
    {
        Identifier = saveChunk.Id;
        InstanceDataVersion = saveChunk.InstanceDataVersion;

        // Drops the previous bytes and puts the position back to 0, so a shorter chunk leaves no
        // stale tail.
        MemoryStream.SetLength(0);
        saveChunk.Write(Writer);
    }

    public void WriteBinaryChunkToStream(Stream stream)
    {
        // Writing leaves the position at the end; rewind so the whole cache is copied.
        MemoryStream.Position = 0;
        PersistenceUtility.CopyStream(MemoryStream, stream);
    }

    public static void ReadChunksFromReader(BinaryReader reader, out SaveChunk chunk, out BinaryDataSaveChunk binaryChunk)
    {
        chunk = SaveChunk.Read(reader);
        binaryChunk = BinaryDataSaveChunk.ReadBinaryChunkFromChunk(chunk);
    }

    public static BinaryDataSaveChunk ReadBinaryChunkFromChunk(SaveChunk chunk)
    {
        BinaryDataSaveChunk binaryDataChunk = new BinaryDataSaveChunk();
        // Takes the chunk's InstanceDataVersion, so the new cache stays clean until the chunk
        // changes.
        binaryDataChunk.WriteChunkToBinaryChunk(chunk);
        return binaryDataChunk;
    }

    /// <summary>
    /// Disposes of this instance's <see cref="MemoryStream"/>.
    /// </summary>
    public void Dispose()
    {
        MemoryStream.Dispose();
    }
}
