/*
 * Stores save games in Unity PlayerPrefs. Each payload is a Base64 string under its header
 * identifier, and an index of all headers is one Base64 binary blob under the SaveDataHeaders key.
 * Every public async method wraps a protected worker in SemaphoreAsyncResult.RunMainThread. Saves
 * and deletes change the in-memory headers dictionary and then rewrite the whole index. Lookups
 * read only the dictionary, so Initialize must run first to fill it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZaldeLix.Async;
using UnityEngine;

namespace ZaldeLix.Persistence
{
    public class PlayerPrefsSaveData : SaveData
    {
        public override string Name { get { return NAME; } }

        private const string NAME = "PlayerPrefsGameData";
        private const string SAVE_DATA_EXTENSION = ".savedata";
        private const string HEADERS = "SaveDataHeaders";

        /// <summary>
        /// In-memory index keyed by identifier; SaveHeaders serializes all of it, replacing the
        /// stored index.
        /// </summary>
        protected Dictionary<string, SaveDataHeader> headers;

        private bool loaded;

        public PlayerPrefsSaveData(string gameName, int version) : base(gameName, version)
        {
            headers = new Dictionary<string, SaveDataHeader>();
            loaded = false;
        }

        /// <summary>
        /// Fills the index from PlayerPrefs; the result is true after the read, since LoadHeaders
        /// always returns true.
        /// </summary>
        public override AsyncResult<bool> Initialize()
        {
            return SemaphoreAsyncResult<bool>.RunMainThread(LoadHeadersIfNeeded);
        }

        /// <summary>
        /// Turns Base64 text into a readable stream rewound to position 0; invalid Base64 throws
        /// FormatException.
        /// </summary>
        private static MemoryStream Decode(string data)
        {
            MemoryStream stream = new MemoryStream();
            byte[] bytes = Convert.FromBase64String(data);

            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;

            return stream;
        }

        private static string Encode(Stream data)
        {
            // A stream that is not a MemoryStream is first copied into a new one. The final call
            // binds to the MemoryStream overload by static type, so it does not recurse.
            MemoryStream memoryStream = data as MemoryStream;

            if (memoryStream == null)
            {
                memoryStream = new MemoryStream();
                PersistenceUtility.CopyStream(data, memoryStream);
                memoryStream.Flush();
            }

            return Encode(memoryStream);
        }

        private static string Encode(MemoryStream data)
        {
            // GetBuffer can be longer than the data, so only Length bytes are encoded, regardless
            // of Position. For example, a 256-byte buffer holding 100 bytes yields 136 Base64
            // characters.
            return Convert.ToBase64String(data.GetBuffer(), 0, (int)data.Length);
        }

        protected bool LoadHeadersIfNeeded()
        {
            return loaded || LoadHeaders();
        }

        private bool LoadHeaders()
        {
            // Clearing first stops entries that vanished from storage from lingering, and a
            // missing key leaves the index empty while still returning true. The blob is an Int32
            // count followed by that many headers. A header that fails TryRead is skipped, and Add
            // throws if two headers share an identifier.
            headers.Clear();

            if (PlayerPrefs.HasKey(HEADERS))
            {
                using (BinaryReader reader = new BinaryReader(Decode(PlayerPrefs.GetString(HEADERS))))
                {
                    int count = reader.ReadInt32();

                    for (int i = 0; i < count; i++)
                    {
                        SaveDataHeader header;
                        if (SaveDataHeader.TryRead(reader, out header))
                        {
                            headers.Add(header.Identifier, header);
                        }
                    }
                }
            }

            return true;
        }

        private void SaveHeaders()
        {
            string data;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);

                writer.Write(headers.Count);

                foreach (SaveDataHeader header in headers.Values)
                {
                    header.Write(writer);
                }

                // Flush pushes buffered writer output into the stream before Encode reads its
                // buffer.
                writer.Flush();

                data = Encode(stream);
            }
            PlayerPrefs.SetString(HEADERS, data);
            PlayerPrefs.Save();
        }

        public override AsyncResult<bool> SaveOverwriteAsync(SaveDataHeader header, MemoryStream stream)
        {
            return SemaphoreAsyncResult<bool>.RunMainThread(() => SaveOverwrite(header, stream));
        }

        /// <summary>
        /// The payload is written before the index, so a throw while storing it leaves the index
        /// untouched; any exception is reported as false.
        /// </summary>
        protected virtual bool SaveOverwrite(SaveDataHeader header, MemoryStream stream)
        {
            try
            {
                PlayerPrefs.SetString(header.Identifier, Encode(stream));
                PlayerPrefs.Save();

                // Indexer assignment adds a new entry or replaces the one with the same
                // identifier, which makes this an overwrite.
                headers[header.Identifier] = header;
                SaveHeaders();

            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public override AsyncResult<MemoryStream> LoadAsync(string identifier)
        {
            return SemaphoreAsyncResult<MemoryStream>.RunMainThread(() => Load(identifier));
        }

        protected virtual MemoryStream Load(string identifier)
        {
            // Needs the identifier both in the index and as a PlayerPrefs key; otherwise, or when
            // decoding fails, the result is null.
            if (LoadHeadersIfNeeded() && headers.ContainsKey(identifier) && PlayerPrefs.HasKey(identifier))
            {
                try
                {
                    return Decode(PlayerPrefs.GetString(identifier));
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces the base class's per-header deletion with one pass over the local index.
        /// </summary>
        public override AsyncResult<bool> DeleteAllAsync(string user)
        {
            return SemaphoreAsyncResult<bool>.RunMainThread(() => DeleteAll(user));
        }

        protected virtual bool DeleteAll(string user)
        {
            // Only this user's payloads and headers are removed; the other users' headers are kept.
            List<string> removed = new List<string>();
            // Identifiers are collected first, because removing from the dictionary while
            // enumerating its Values would throw InvalidOperationException.
            foreach (var header in headers.Values)
            {
                if (header.User == user)
                {
                    PlayerPrefs.DeleteKey(header.Identifier);
                    removed.Add(header.Identifier);
                }
            }

            foreach (string identifier in removed)
            {
                headers.Remove(identifier);
            }
            PlayerPrefs.Save();

            SaveHeaders();

            return true;
        }

        public override AsyncResult<bool> DeleteAsync(string identifier)
        {
            return SemaphoreAsyncResult<bool>.RunMainThread(() => Delete(identifier));
        }

        protected virtual bool Delete(string identifier)
        {
            bool deleted = false;

            // Only indexed identifiers are deleted; a PlayerPrefs key with no index entry is left
            // alone and false is returned.
            if (headers.ContainsKey(identifier))
            {
                headers.Remove(identifier);
                PlayerPrefs.DeleteKey(identifier);
                PlayerPrefs.Save();

                SaveHeaders();

                deleted = true;
            }

            return deleted;
        }

        public override AsyncResult<SaveDataHeader[]> GetHeadersAsync(string user)
        {
            return SemaphoreAsyncResult<SaveDataHeader[]>.RunMainThread(() => GetHeaders(user));
        }

        /// <summary>
        /// Filters the in-memory index by exact user match; an unknown user gives an empty array,
        /// not null.
        /// </summary>
        protected virtual SaveDataHeader[] GetHeaders(string user)
        {
            List<SaveDataHeader> list = new List<SaveDataHeader>();

            foreach (SaveDataHeader header in headers.Values)
            {
                if (header.User == user)
                {
                    list.Add(header);
                }
            }

            return list.ToArray();
        }

        public override AsyncResult<SaveDataHeader> GetHeaderAsync(string identifier)
        {
            return SemaphoreAsyncResult<SaveDataHeader>.RunMainThread(() => GetHeader(identifier));
        }

        protected SaveDataHeader GetHeader(string identifier)
        {
            foreach (SaveDataHeader header in headers.Values)
            {
                if (header.Identifier == identifier)
                {
                    return header;
                }
            }

            return null;
        }

        public override AsyncResult<bool> ExistsAsync(string identifier)
        {
            return SemaphoreAsyncResult<bool>.RunMainThread(() => Exists(identifier));
        }

        protected virtual bool Exists(string identifier)
        {
            // Checks the in-memory index only, not whether the payload key still exists in
            // PlayerPrefs.
            return headers.ContainsKey(identifier);
        }
    }
}
