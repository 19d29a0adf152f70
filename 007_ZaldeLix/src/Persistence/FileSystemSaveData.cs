/*
 * Stores save games as ".sav" files in a per-game save folder, supplying the stream and listing
 * operations that NamedStreamSaveData builds its checksummed format on. Each async entry point
 * wraps a synchronous *Work method in SemaphoreAsyncResult.Run, so a subclass can override just
 * the synchronous part. An identifier is the file name without its extension: the extension is
 * added when opening, checking or deleting a file and stripped when listing. All file access goes
 * through PersistenceFileUtility with the GameName given to the constructor.
 */
using ZaldeLix.Async;
using System;
using System.IO;
using UnityEngine;

namespace ZaldeLix.Persistence
{
    public class FileSystemSaveData : NamedStreamSaveData
    {
        private const string IDENTIFIER_FORMAT = "{0:00000}";
        private const string NAME = "FileSystemGameData";
        private const string EXTENSION = ".sav";
        private const string SEARCH_PATTERN = "*" + EXTENSION;

        public FileSystemSaveData(string gameName, int version) : base(gameName, version) { }

        protected override AsyncResult<Stream> TryGetSaveDataWriteStreamAsync(string identifier)
        {
            return SemaphoreAsyncResult<Stream>.Run(() => TryGetSaveDataWriteStreamAsyncWork(identifier));
        }

        /// <summary>
        /// Returns null instead of throwing when the path can't be built or the file can't be
        /// created, and SaveOverwriteAsyncWork treats that null as a failed save. Opening truncates
        /// an existing file with the same identifier.
        /// </summary>
        protected virtual Stream TryGetSaveDataWriteStreamAsyncWork(string identifier)
        {
            Stream writeStream;
            if (PersistenceFileUtility.TryGetSaveGameWriteStream(GameName, identifier + EXTENSION, out writeStream)){
                return writeStream;
            }
            return null;
        }

        protected override AsyncResult<Stream> TryGetSaveDataReadStreamAsync(string identifier)
        {
            return SemaphoreAsyncResult<Stream>.Run(()=> TryGetSaveDataReadStreamAsyncWork(identifier));
        }

        /// <summary>
        /// Null when the file is missing or can't be opened; NamedStreamSaveData turns that into a
        /// null load or header result.
        /// </summary>
        protected virtual Stream TryGetSaveDataReadStreamAsyncWork(string identifier)
        {
            Stream readStream;
            if (PersistenceFileUtility.TryGetSaveGameReadStream(GameName, identifier + EXTENSION, out readStream))
            {
                return readStream;
            }
            return null;
        }

        protected override AsyncResult<string[]> GetSaveDataIdentifiersAsync()
        {
            return SemaphoreAsyncResult<string[]>.Run(() => GetSaveDataIdentifiersAsyncWork());
        }

        /// <summary>
        /// PersistenceFileUtility already returns bare file names, so only the extension is removed
        /// here, e.g. "slot1.sav" becomes "slot1". A missing save folder gives an empty array; null
        /// means the folder path couldn't be built or read.
        /// </summary>
        protected virtual string[] GetSaveDataIdentifiersAsyncWork()
        {
            string[] filePaths;
            if(PersistenceFileUtility.TryGetSaveGameNames(GameName, SEARCH_PATTERN, out filePaths))
            {
                for(int i = 0; i < filePaths.Length; i++)
                {
                    filePaths[i] = Path.GetFileNameWithoutExtension(filePaths[i]);
                }
                return filePaths;
            }
            return null;
        }

        public override AsyncResult<bool> DeleteAsync(string identifier)
        {
            return SemaphoreAsyncResult<bool>.Run(()=> DeleteAsyncWork(identifier));
        }

        /// <summary>
        /// False both when deletion throws and when no such file exists.
        /// </summary>
        protected virtual bool DeleteAsyncWork(string identifier)
        {
            return PersistenceFileUtility.DeleteSave(GameName, identifier + EXTENSION);
        }

        public override AsyncResult<bool> ExistsAsync(string identfier)
        {
            return SemaphoreAsyncResult<bool>.Run(() => ExistsAsyncWork(identfier));
        }

        protected bool ExistsAsyncWork(string identifier)
        {
            return PersistenceFileUtility.SaveGameExists(GameName, identifier + EXTENSION);
        }

        protected override AsyncResult<string> GetNewIdentifierAsync()
        {
            return SemaphoreAsyncResult<string>.Run(() => GetNewIdentifierAsyncWork());
        }

        /// <summary>
        /// Uses the local time in round-trip "o" format and replaces each character from
        /// Path.GetInvalidFileNameChars with '_' (such as the ':' separators on Windows), so the
        /// text can be used directly as a file name. Two calls that read the same DateTime.Now
        /// value produce the same identifier.
        /// </summary>
        protected virtual string GetNewIdentifierAsyncWork()
        {
            string identifier = DateTime.Now.ToString("o");
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                identifier = identifier.Replace(c, '_');
            }
            return identifier;
        }

        public override string Name
        {
            get { return NAME; }
        }
    }
}
