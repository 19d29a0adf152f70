using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace ZaldeLix.Persistence
{
    /// <summary>
    /// Settings kept as an INI file, one file per locality, in the game's config folder (see
    /// PersistenceFileUtility). The file is read on Initialize or first use; Save writes it back.
    /// Platforms override GetReadStream/GetWriteStream to keep the same file elsewhere.
    /// </summary>
    public class FileSystemStorage : Storage
    {
        private const string EXTENSION = ".ini";

        private readonly string productName;
        private INI ini;

        public FileSystemStorage(string productName, DataLocality locality)
        {
            this.productName = productName;
            FileName = locality + EXTENSION;
        }

        public string FileName { get; private set; }

        public override bool Initialize()
        {
            ini = null;
            return Load();
        }

        /// <summary>
        /// Returns null when there is nothing to read.
        /// </summary>
        protected virtual Stream GetReadStream()
        {
            Stream stream;
            return PersistenceFileUtility.TryGetConfigReadStream(productName, FileName, out stream) ? stream : null;
        }

        protected virtual Stream GetWriteStream()
        {
            FileStream stream;
            return PersistenceFileUtility.TryGetConfigWriteStream(productName, FileName, out stream) ? stream : null;
        }

        /// <summary>
        /// A missing or unreadable file leaves the storage empty; only a read error returns false.
        /// </summary>
        private bool Load()
        {
            if (ini != null)
            {
                return true;
            }
            ini = new INI();
            try
            {
                Stream stream = GetReadStream();
                if (stream == null)
                {
                    return true;
                }
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    ini.ParseINI(reader);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("[FileSystemStorage] Could not read {0} ({1})", FileName, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The INI file lists its own keys, so no key list is stored beside them.
        /// </summary>
        public override IEnumerable<string> GetKeys()
        {
            Load();
            return ini.GetKeys();
        }

        public override bool SetKeyStoreKey(string key)
        {
            return true;
        }

        public override bool RemoveKeyStoreKey(string key)
        {
            return true;
        }

        protected override bool SetStringInternal(string key, string value)
        {
            Load();
            return ini.SetKey(key, value);
        }

        protected override bool TryGetStringInternal(string key, out string value)
        {
            Load();
            return ini.TryGetValue(key, out value);
        }

        protected override bool HasKeyInternal(string key)
        {
            Load();
            return ini.HasKey(key);
        }

        protected override bool TryDeleteKeyInternal(string key)
        {
            Load();
            return ini.Delete(key);
        }

        /// <summary>
        /// Empties the storage and writes the empty file.
        /// </summary>
        protected override bool DeleteAllInternal()
        {
            ini = new INI();
            return SaveInternal();
        }

        protected override bool SaveInternal()
        {
            Load();
            try
            {
                Stream stream = GetWriteStream();
                if (stream == null)
                {
                    return false;
                }
                using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    ini.Write(writer);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("[FileSystemStorage] Could not write {0} ({1})", FileName, e.Message);
                return false;
            }
        }
    }
}
