using System;
using System.Collections.Generic;
using System.IO;
using ZaldeLix.Persistence;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// Binary data and state limit information for a save chunk.
/// </summary>
public sealed class SaveChunk : IDisposable
{
    private const int DEFAULT_MEMORY_CAPACITY = 0;

    private SortedDictionary<short, StateLimit> idToLimit;

    //--------------------------------------------------------------------------------
    // Public Members
    //--------------------------------------------------------------------------------
    /// <summary>
    /// Version assigned to this chunk.
    /// </summary>
    public int Version { get; set; }

    /// <summary>
    /// Used to determine whether this chunk has changed. 
    /// This value is incremented whenever <see cref="GetWriteMemoryStream"/> is called.
    /// </summary>
    public uint InstanceDataVersion { get; set; }

    /// <summary>
    /// The save chunk category.
    /// </summary>
    public SaveChunkId Id { get; private set; }

    /// <summary>
    /// The raw binary data of this chunk.
    /// </summary>
    public MemoryStream MemoryStream { get; private set; }

    /// <summary>
    /// The number of limits defined in this chunk.
    /// </summary>
    public int LimitCount
    {
        get { return idToLimit.Count; }
    }

    /// <summary>
    /// The current capacity of the memory stream.
    /// </summary>
    public int Capacity
    {
        get
        {
            return (MemoryStream != null) ? MemoryStream.Capacity : 0;
        }
    }

    /// <summary>
    /// Prepares the memory stream for writing by clearing all cached data, 
    /// and increases the version of this instance data by one.
    /// </summary>
    /// <returns>The memory stream to write to.</returns>
    public MemoryStream GetWriteMemoryStream()
    {
        Clear();
        // Any request for the write stream counts as a change, even if the same bytes are written
        // again.
        InstanceDataVersion++;
        return MemoryStream;
    }

    /// <summary>
    /// Gets the internal limit map for all state files in this chunk.
    /// </summary>
    public IEnumerable<KeyValuePair<short, StateLimit>> IdToLimit
    {
        get { return idToLimit; }
    }

    /// <summary>
    /// Used to copy the state file data from one chunk to another. The existing limits and data
    /// of this instance are cleared before the limits and data of the other chunk are copied.
    /// </summary>
    /// <param name="other">Source chunk containing pre-written data.</param>
    public void SetChunkData(SaveChunk other)
    {
        // Clears this chunk and bumps InstanceDataVersion, so a cached BinaryDataSaveChunk sees it
        // as dirty; the clear also keeps Add from throwing on keys already present.
        MemoryStream stream = GetWriteMemoryStream();

        foreach (KeyValuePair<short, StateLimit> limit in other.idToLimit)
        {
            idToLimit.Add(limit.Key, limit.Value);
        }

        // Rewind so the copy takes the source's data from its start.
        other.ResetPosition();
        PersistenceUtility.CopyStream(other.MemoryStream, stream);
    }

    public SaveChunk(SaveChunkId id, int version) : this(id, version, DEFAULT_MEMORY_CAPACITY) {}

    public SaveChunk(SaveChunkId id, int version, int capacity) : this(id, version, new SortedDictionary<short, StateLimit>(), new MemoryStream(capacity)) {}

    public SaveChunk(SaveChunkId id, int version, SortedDictionary<short, StateLimit> idToLimit, MemoryStream memoryStream)
    {
        this.Id = id;
        this.Version = version;
        this.InstanceDataVersion = 0;
        this.MemoryStream = memoryStream;
        this.idToLimit = idToLimit;
    }

    public bool HasId(short id)
    {
        return idToLimit.ContainsKey(id);
    }

    public StateLimit this[short id]
    {
        get { return idToLimit[id]; }
    }

    public bool TryGetValue(short id, out StateLimit limit)
    {
        return idToLimit.TryGetValue(id, out limit);
    }

    public void SetLimit(short identifier, long index, long count)
    {
        // StateLimit stores the index as uint and the count as ushort; values outside those ranges
        // are logged before the casts below.
        if (index < 0 || index > uint.MaxValue)
        {
            Log.ErrorNoContext("Index is not valid: {0}", index);
        }

        if (count < 0 || count > ushort.MaxValue)
        {
            Log.ErrorNoContext("Count is too large: {0}", count);
        }

        idToLimit[identifier] = new StateLimit((uint)index, (ushort)count);
    }

    /// <summary>
    /// Clears all cached limits and resets the memory stream.
    /// </summary>
    public void Clear()
    {
        idToLimit.Clear();
        MemoryStream.SetLength(0);
        ResetPosition();
    }

    /// <summary>
    /// Resets the memory stream position to 0.
    /// </summary>
    public void ResetPosition()
    {
        MemoryStream.Position = 0;
    }

    /// <summary>
    /// Counts the entries Write emits, including filler entries. Example: keys -3, -1, 0, 2, 5 give
    /// two negative keyed entries, then 0, one filler for 1, then 2, fillers for 3 and 4, then 5,
    /// for 8 in all.
    /// </summary>
    private static int CountLimits(SortedDictionary<short, StateLimit> idToLimit)
    {
        // We must count the number of limits that we will write, including dummy limits.

        int count = 0;
        int dummyCount = 0;
        int realCount = 0;

        short previousKey = short.MinValue;
        bool realSection = false;

        var pair = idToLimit.GetEnumerator();

        // Stops right after the first non-negative key; Write emits every key up to there together
        // with its value.
        while (!realSection && pair.MoveNext())
        {
            previousKey = pair.Current.Key;

            realSection = previousKey >= 0;

            if (!realSection)
            {
                ++dummyCount;
            }
            else
            {
                // Second half of limits.
                ++realCount;
            }
        }

        while (pair.MoveNext())
        {
            // Each missing key between two consecutive non-negative keys costs one filler entry.
            for (++previousKey; previousKey < pair.Current.Key; ++previousKey)
            {
                ++count;
            }

            ++realCount;
        }

        return dummyCount + count + realCount;
    }

    /// <summary>
    /// Writes all binary data and state file limits to the given binary writer.
    /// </summary>
    /// <param name="writer">Binary stream.</param>
    public void Write(BinaryWriter writer)
    {
        // Read takes this back with ReadSByte, so SaveChunkId values must fit a signed byte.
        writer.WriteSByte((sbyte)Id);
        writer.Write(Version);

        int numCount = CountLimits(idToLimit);

        // Must match the number of entries written below; Read reads it as a ushort and stops
        // after that many.
        writer.WriteUInt16(numCount);

        var pair = idToLimit.GetEnumerator();
        bool realSection = false;

        // Do dummy writes as required to fill the gaps between the keys of the second half of limits.
        short previousKey = short.MinValue;
        // Every entry up to and including the first non-negative key is written with its key, so
        // negative keys may be sparse.
        while (!realSection && pair.MoveNext())
        {
            previousKey = pair.Current.Key;

            writer.Write(previousKey);
            pair.Current.Value.Write(writer);

            realSection = previousKey >= 0;
        }

        // After the first non-negative key, keys are implied by position and Read rebuilds them by
        // incrementing, so each gap needs a filler or later keys would shift.
        while (pair.MoveNext())
        {
            // Second half of limits.
            for (++previousKey; previousKey < pair.Current.Key; ++previousKey)
            {
                WriteDummyLimit(writer);
            }

            pair.Current.Value.Write(writer);
        }

        long length = MemoryStream.Length;

        // Read takes the length back as a ushort, so the data must stay within 65535 bytes to
        // round-trip.
        writer.WriteUInt16(length);
        // Writing to the data leaves the position at its end; rewind so the whole data is copied.
        ResetPosition();
        PersistenceUtility.CopyStream(MemoryStream, writer.BaseStream);
    }

    /// <summary>
    /// Reads binary data and limits based on the given binary reader.
    /// </summary>
    /// <param name="reader">Binary stream.</param>
    /// <returns>A <see cref="SaveChunk"/> with binary data and limits from the reader.</returns>
    public static SaveChunk Read(BinaryReader reader)
    {
        SaveChunkId Id = (SaveChunkId)reader.ReadSByte();
        int version = reader.ReadInt32();

        ushort limitCount = reader.ReadUInt16();
        var idToLimit = new SortedDictionary<short, StateLimit>();

        bool realSection = false;
        int readCount = 0;
        short currentKey = short.MinValue;

        // Keyed entries end at the first non-negative key; if every key is negative, this loop
        // reads them all and the next loop never runs.
        while (!realSection && readCount < limitCount)
        {
            currentKey = reader.ReadInt16();
            StateLimit limit = StateLimit.Read(reader);
            idToLimit.Add(currentKey, limit);

            realSection = currentKey >= 0;
            ++readCount;
        }

        while (readCount < limitCount)
        {
            // Fillers come back as ordinary entries, so after a round trip the keys from the first
            // non-negative key onwards are contiguous.
            ++currentKey;
            StateLimit limit = StateLimit.Read(reader);
            idToLimit.Add(currentKey, limit);
            ++readCount;
        }

        ushort length = reader.ReadUInt16();
        byte[] data = reader.ReadBytes(length);
        // Copied into a new expandable stream and rewound so callers read from the start.
        MemoryStream memoryStream = new MemoryStream();
        memoryStream.Write(data, 0, data.Length);
        memoryStream.Position = 0;

        return new SaveChunk(Id, version, idToLimit, memoryStream);
    }

    /// <summary>
    /// A filler must take exactly the bytes StateLimit.Read consumes, otherwise Read misaligns
    /// every following entry.
    /// </summary>
    private static void WriteDummyLimit(BinaryWriter writer)
    {
        writer.Write(0u); // Index
        writer.Write(0u); // Count
    }

    public void Dispose()
    {
        if (MemoryStream != null)
        {
            MemoryStream.Dispose();
        }
    }
}
