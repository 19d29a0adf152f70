/*
 * Frames save games in a binary layout on top of streams a subclass provides: an Int32 payload
 * offset, the serialized SaveDataHeader, the caller's data, then a CRC32 of all preceding bytes. A
 * subclass supplies only the three abstract operations for opening a read stream, opening a write
 * stream and listing identifiers. Saving, loading and header reading run as synchronous *Work
 * methods inside SemaphoreAsyncResult.Run, and these block on the subclass's own async results.
 * Save, Load and ReadHeader are public statics, so the same format can be applied to any stream.
 * Header listing reads each save's prefix and header in batches and filters the results by user.
 */
using ZaldeLix.Async;
using ZaldeLix.LegacyManagers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ZaldeLix.Persistence
{
    public abstract class NamedStreamSaveData : SaveData
    {
        /// <summary>
        /// Size of the CRC in bytes
        /// </summary>
        private const int CRC_SIZE = 4;

        protected abstract AsyncResult<Stream> TryGetSaveDataWriteStreamAsync(string identifier);
        protected abstract AsyncResult<Stream> TryGetSaveDataReadStreamAsync(string identifier);
        protected abstract AsyncResult<string[]> GetSaveDataIdentifiersAsync();

        #region AddNewSave
        public NamedStreamSaveData(string gameName, int version) : base(gameName, version) { }

        public override AsyncResult<bool> SaveOverwriteAsync(SaveDataHeader header, MemoryStream stream)
        {
            return SemaphoreAsyncResult<bool>.Run(() => SaveOverwriteAsyncWork(header, stream));
        }

        // SaveOverwriteAsync
        protected virtual bool SaveOverwriteAsyncWork(SaveDataHeader header, MemoryStream dataStream)
        {
            // Blocks this worker until the subclass has opened the destination. A null stream
            // means the file couldn't be created, so the save reports false and nothing is
            // written.
            AsyncResult<Stream> writeAsyncResult = TryGetSaveDataWriteStreamAsync(header.Identifier);
            writeAsyncResult.WaitOne();

            Stream outStream = writeAsyncResult.Result;
            if (outStream == null)
            {
                LogSaveError(null);
                return false;
            }

            return Save(header, dataStream, outStream);
        }
        #endregion

        #region Save
        /// <summary>
        /// Writes the whole layout in one pass through a CRC-computing wrapper, so the checksum
        /// covers the offset prefix, the header and the data, but not itself. The header is
        /// serialized into a temporary MemoryStream first because its length must be known before
        /// the prefix can be written. Any exception is logged and turned into false.
        /// </summary>
        public static bool Save(SaveDataHeader header, MemoryStream dataStream, Stream destinationStream)
        {
            try
            {
                using (Crc32WriteStream crcStream = new Crc32WriteStream(destinationStream))
                {
                    BinaryWriter binaryWriter = new BinaryWriter(crcStream);
                    using (MemoryStream headerStream = new MemoryStream())
                    {
                        header.Write(headerStream);
                        headerStream.Flush();
                        headerStream.Position = 0;

                        // The prefix is the byte offset of the payload: the 4-byte Int32 itself
                        // plus the header, with CRC_SIZE supplying that 4. A 20-byte header stores
                        // 24, and Load later seeks to byte 24 to reach the data.
                        binaryWriter.Write((int)headerStream.Length + CRC_SIZE);

                        PersistenceUtility.CopyStream(headerStream, crcStream);
                    }
                    PersistenceUtility.CopyStream(dataStream, crcStream);
                    crcStream.Flush();

                    // Value is read after the flush so it reflects every byte written so far; the
                    // checksum is then written through the same wrapper as the final four bytes.
                    binaryWriter.Write(crcStream.Value);
                    return true;
                }
            }
            catch(Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }
        #endregion

        // LoadAsync
        public override AsyncResult<MemoryStream> LoadAsync(string identifier)
        {
            return SemaphoreAsyncResult<MemoryStream>.Run(() => LoadAsyncWork(identifier));
        }

        protected MemoryStream LoadAsyncWork(string identifier)
        {
            AsyncResult<Stream> readAsyncResult = TryGetSaveDataReadStreamAsync(identifier);
            readAsyncResult.WaitOne();

            Stream inStream = readAsyncResult.Result;
            if (inStream == null)
            {
                return null;
            }

            return Load(inStream);
        }

        /// <summary>
        /// Buffers the whole input in memory, checks the trailing CRC32 against all preceding
        /// bytes, and returns the buffer positioned at the payload offset. It returns null on a
        /// stream that is too short, on a checksum mismatch or on any exception. The using block
        /// disposes the input stream. The returned stream still holds the prefix and header before
        /// Position and the four CRC bytes at its end.
        /// </summary>
        public static MemoryStream Load(Stream inStream)
        {
            MemoryStream outStream = null;
            try
            {
                using (inStream)
                {
                    outStream = new MemoryStream();

                    PersistenceUtility.CopyStream(inStream, outStream);
                    outStream.Flush();

                    long length = outStream.Length;
                    // Fewer than four bytes can't hold a checksum, so an empty save file is
                    // rejected here.
                    if (length < CRC_SIZE)
                    {
                        // Unexpected structure
                        Debug.LogErrorFormat("Stream did not contain CRC ({0} bytes)", outStream.Length);
                        outStream.Dispose();
                        return null;
                    }

                    outStream.Position = 0;
                    // Checksums everything except the trailing CRC: for a 40-byte stream that is
                    // bytes 0 to 35, compared below with the UInt32 stored in bytes 36 to 39.
                    uint dataCRC = PersistenceUtility.CRC32.GetCheckSum(outStream, (int)length - CRC_SIZE);

                    outStream.Position = 0;
                    BinaryReader reader = new BinaryReader(outStream);
                    int dataOffset = reader.ReadInt32();

                    outStream.Position = outStream.Length - CRC_SIZE;
                    uint readCRC = reader.ReadUInt32();

                    if (readCRC != dataCRC)
                    {
                        // CRC mismatch
                        Debug.LogErrorFormat("Stream CRC did not match [Saved: {0:X8}] != [Data: {1:X8}]", readCRC, dataCRC);
                        outStream.Dispose();
                        return null;
                    }

                    // Reading then starts at the data written by Save instead of at the prefix or
                    // header.
                    outStream.Position = dataOffset;
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Could not load data: {0}", e);
                return null;
            }
            return outStream;
        }

        // GetHeadersAsync
        public override AsyncResult<SaveDataHeader[]> GetHeadersAsync(string user)
        {
            return SemaphoreAsyncResult<SaveDataHeader[]>.Run(() => GetHeadersAsyncWorkMultiple(user));
        }

        /// <summary>
        /// Reads headers in batches of twice the processor count. It starts one GetHeaderAsync per
        /// identifier in the batch, then waits on each of them in order before the next batch
        /// starts. With a batch size of 8 and 19 saves, the array has min(8, 19) = 8 slots and the
        /// rounds cover 8, 8 and 3 files. Unreadable headers are skipped and only headers whose
        /// User equals the argument are kept. No saves gives an empty array; a failed listing gives
        /// null.
        /// </summary>
        protected virtual SaveDataHeader[] GetHeadersAsyncWorkMultiple(string user)
        {
            int batchSize = ThreadManager.ProcessorCount * 2;

            AsyncResult<string[]> filenamesResult = GetSaveDataIdentifiersAsync();

            filenamesResult.WaitOne();
            string[] filenames = filenamesResult.Result;
            if(filenames == null)
            {
                LogLoadHeaderError();
                return null;
            }

            List<SaveDataHeader> headerResults = new List<SaveDataHeader>(filenames.Length);

            AsyncResult<SaveDataHeader>[] asyncResults = new AsyncResult<SaveDataHeader>[Mathf.Min(batchSize, filenames.Length)];
            for (int i = 0; i < filenames.Length;)
            {
                // On the last round, end shrinks to the number of files left.
                int end = Mathf.Min(asyncResults.Length, filenames.Length - i);
                for(int j = 0; j < end; j++)
                {
                    asyncResults[j] = GetHeaderAsync(filenames[i + j]);
                }

                for (int j = 0; j < end; j++)
                {
                    AsyncResult<SaveDataHeader> result = asyncResults[j];
                    result.WaitOne();
                    if(result.Result != null && result.Result.User == user)
                    {
                        headerResults.Add(result.Result);
                    }
                }
                i += end;
            }

            return headerResults.ToArray();
        }

        // GetHeaderAsync
        public override AsyncResult<SaveDataHeader> GetHeaderAsync(string identifier)
        {
            return SemaphoreAsyncResult<SaveDataHeader>.Run(() => GetHeaderAsyncWork(identifier));
        }

        /// <summary>
        /// Opens the save only to read its header; ReadHeader closes the stream. Null when the file
        /// can't be opened.
        /// </summary>
        private SaveDataHeader GetHeaderAsyncWork(string identifier)
        {
            AsyncResult<Stream> readAsyncResult = TryGetSaveDataReadStreamAsync(identifier);
            readAsyncResult.WaitOne();

            Stream inStream = readAsyncResult.Result;
            if (inStream == null)
            {
                return null;
            }

            return ReadHeader(inStream);
        }

        /// <summary>
        /// Skips the Int32 payload offset and parses the header that follows it, returning null
        /// when SaveDataHeader.TryRead fails. Disposing the BinaryReader also closes the stream
        /// passed in, so each call consumes its stream.
        /// </summary>
        public static SaveDataHeader ReadHeader(Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                reader.ReadInt32();

                SaveDataHeader header;
                if (SaveDataHeader.TryRead(reader, out header))
                {
                    return header;
                }
            }
            return null;
        }
    }
}
