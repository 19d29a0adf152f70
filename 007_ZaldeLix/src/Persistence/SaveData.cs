/*
 * Abstract base for save-game storage; subclasses implement saving, loading, deleting and header
 * queries, all returning AsyncResult. The public convenience methods fill in defaults for
 * identifier, name, user and description, build a SaveDataHeader and delegate to the abstract
 * header-based SaveOverwriteAsync. SaveNewAsync and DeleteAllAsync run their work through
 * SemaphoreAsyncResult.Run and block inside it on the subclass's results with WaitOne.
 * SaveDataHeader carries each save's metadata and reads and writes itself in a fixed binary field
 * order.
 */
using System;
using System.IO;
using ZaldeLix.Async;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZaldeLix.Persistence
{
    public abstract class SaveData
    {
        public abstract string Name { get; }
        public virtual int Version { get { return version; } }
        public string GameName { get { return gameName; } }
        /// <summary>
        /// AutoSaveIdentifier defaults to "autosave" and DefaultUser to "default_user". Both are
        /// virtual, and SaveNewAsync, SaveOverwriteAsync, LoadAsync and DeleteAllAsync read these
        /// properties, not the constants.
        /// </summary>
        public virtual string AutoSaveIdentifier { get { return AUTOSAVE_IDENTIFIER; } }
        public virtual string DefaultUser { get { return DEFAULT_USER; } }

        private const string DEFAULT_USER = "default_user";
        private const string AUTOSAVE_IDENTIFIER = "autosave";

        private string gameName;
        private int version;

        /// <summary>
        /// Base initialization has nothing to do and completes immediately with true.
        /// </summary>
        public virtual AsyncResult<bool> Initialize()
        {
            return new InstantAsyncResult<bool>(true);
        }

        public SaveData(string gameName, int version)
        {
            this.gameName = gameName;
            this.version = version;
        }

        /// <summary>
        /// Name is not defaulted here; it falls back to the generated identifier inside
        /// SaveNewAsyncWork, once that identifier exists.
        /// </summary>
        public AsyncResult<bool> SaveNewAsync(MemoryStream stream, string name = null, string user = null, string description = null)
        {
            if (user == null)
            {
                user = DefaultUser;
            }

            if(description == null)
            {
                description = string.Empty;
            }

            return SemaphoreAsyncResult<bool>.Run(() =>
                                                                SaveNewAsyncWork(stream, name, user, description));
        }

        /// <summary>
        /// Fetches a fresh identifier and returns false if it is null. It then saves with a header
        /// stamped with the current Version and gameName. For example, a null name with a new GUID
        /// string makes the name equal that string.
        /// </summary>
        protected bool SaveNewAsyncWork(MemoryStream stream, string name, string user, string description)
        {
            AsyncResult<string> identifierResult = GetNewIdentifierAsync();
            
            identifierResult.WaitOne();

            if (identifierResult.Result == null)
            {
                return false;
            }

            if (name == null)
            {
                name = identifierResult.Result;
            }

            AsyncResult<bool> saveResult = SaveOverwriteAsync(new SaveDataHeader(identifierResult.Result, name, gameName, user, Version, description), stream);
            
            saveResult.WaitOne();

            return saveResult.Result;
        }

        /// <summary>
        /// With every optional argument null, the header becomes identifier "autosave", name
        /// "autosave", user "default_user" and an empty description.
        /// </summary>
        public AsyncResult<bool> SaveOverwriteAsync(MemoryStream stream, string identifier = null, string name = null, string user = null, string description = null)
        {
            if (identifier == null)
            {
                identifier = AutoSaveIdentifier;
            }

            if (name == null)
            {
                name = identifier;
            }

            if (user == null)
            {
                user = DefaultUser;
            }

            if(description == null)
            {
                description = string.Empty;
            }

            return SaveOverwriteAsync(new SaveDataHeader(identifier, name, gameName, user, Version, description), stream);
        }

        public abstract AsyncResult<bool> SaveOverwriteAsync(SaveDataHeader header, MemoryStream stream);

        /// <summary>
        /// Loads the save stored under AutoSaveIdentifier.
        /// </summary>
        public AsyncResult<MemoryStream> LoadAsync()
        {
            return LoadAsync(AutoSaveIdentifier);
        }

        public abstract AsyncResult<MemoryStream> LoadAsync(string identifier);

        public virtual AsyncResult<bool> DeleteAllAsync(string user = null)
        {
            if (user == null)
            {
                user = DefaultUser;
            }

            return SemaphoreAsyncResult<bool>.Run(() => DeleteAllAsyncWork(user));
        }

        /// <summary>
        /// A null header array means failure; an empty one means success with nothing to do. All
        /// deletes start before any is awaited, and the results are ANDed. Every delete is
        /// attempted, and one failure makes the whole result false, so results of true, false, true
        /// give false.
        /// </summary>
        protected virtual bool DeleteAllAsyncWork(string user)
        {
            var result = GetHeadersAsync(user);
            result.WaitOne();

            SaveDataHeader[] headers = result.Result;

            if (headers == null)
            {
                return false;
            }

            if(headers.Length < 1)
            {
                return true;
            }

            bool deleted = true;

            AsyncResult<bool>[] results = new AsyncResult<bool>[headers.Length];

            for(int i = 0; i < headers.Length; i++)
            {
                results[i] = DeleteAsync(headers[i].Identifier);
            }

            for (int i = 0; i < results.Length; i++)
            {
                AsyncResult<bool> deleteResult = results[i];
                deleteResult.WaitOne();
                deleted &= deleteResult.Result;
            }

            return deleted;
        }

        public abstract AsyncResult<bool> DeleteAsync(string identifier);

        public AsyncResult<SaveDataHeader[]> GetHeadersAsync()
        {
            // Passes the DEFAULT_USER constant rather than the virtual DefaultUser property, so an
            // overriding DefaultUser does not change which headers this lists.
            return GetHeadersAsync(DEFAULT_USER);
        }

        public abstract AsyncResult<SaveDataHeader> GetHeaderAsync(string identifier);

        public abstract AsyncResult<SaveDataHeader[]> GetHeadersAsync(string user);

        public abstract AsyncResult<bool> ExistsAsync(string identfier);

        protected virtual AsyncResult<string> GetNewIdentifierAsync()
        {
            // Default identifiers are new GUID strings in an already completed result; subclasses
            // may override this.
            return new InstantAsyncResult<string>(Guid.NewGuid().ToString());
        }

        
        protected void LogSaveError(Exception exception = null)
        {
            if (exception == null)
            {
                LogError("Could not save data");
            }
            else
            {
                LogError("Could not save data ({0})", exception.Message);
            }
        }

        protected void LogLoadError(Exception exception = null)
        {
            if (exception == null)
            {
                LogError("Could not load save game");
            }
            else
            {
                LogError("Could not load save game ({0})", exception.Message);
            }
        }

        protected void LogLoadHeaderError()
        {
            LogError("Could not load header");
        }

        protected void Log(string format, params object[] args)
        {
            // Messages are formatted first and then prefixed with Name in brackets, e.g.
            // "[PlayerPrefsGameData] Could not save data"; braces produced by the inner format are
            // not reinterpreted.
            Debug.LogFormat("[{0}] {1}", Name, string.Format(format, args));
        }

        protected void LogError(string format, params object[] args)
        {
            Debug.LogErrorFormat("[{0}] {1}", Name, String.Format(format, args));
        }

        protected void LogWarning(string format, params object[] args)
        {
            Debug.LogWarningFormat("[{0}] {1}", Name, String.Format(format, args));
        }
    }

    /// <summary>
    /// Metadata for one save. Write and TryRead share one field order: Identifier, Name, GameName,
    /// User, Version, Description, then TimeCreated as Ticks. Changing one requires changing the
    /// other.
    /// </summary>
    public class SaveDataHeader
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string GameName { get; set; }
        public string User { get; set; }
        public int Version { get; set; }
        public string Description { get; set; }
        public DateTime TimeCreated { get; set; }          

        /// <summary>
        /// Copies every field except Identifier, which is replaced.
        /// </summary>
        public SaveDataHeader(string identifier, SaveDataHeader header) 
            : this(identifier, header.Name, header.GameName, header.User, header.Version, header.Description, header.TimeCreated)
        {

        }

        /// <summary>
        /// Stamps TimeCreated with the local DateTime.Now.
        /// </summary>
        public SaveDataHeader(string identifier, string name, string gameName, string user, int version, string description) 
            : this(identifier, name, gameName, user, version, description, DateTime.Now)
        {

        }

        public SaveDataHeader(string identifier, string name, string gameName, string user, int version, string description, DateTime timeCreated)
        {
            Identifier = identifier;
            Name = name;
            GameName = gameName;
            User = user;
            Version = version;
            Description = description;
            TimeCreated = timeCreated;
        }

        /// <summary>
        /// Used only by TryRead's object initializer.
        /// </summary>
        private SaveDataHeader()
        {
            
        }

        public override string ToString()
        {
            // TimeCreated is shown as day, abbreviated month, year and 24-hour time.
            return string.Format("{0} - {1} ({2})", Identifier, Name, TimeCreated.ToString("d MMM yyyy HH:mm"));
        }

        public static bool TryRead(Stream stream, out SaveDataHeader header)
        {
            // The BinaryReader is not disposed, so the stream stays open.
            return TryRead(new BinaryReader(stream), out header);
        }

        public static bool TryRead(BinaryReader reader, out SaveDataHeader header)
        {
            header = null;

            try
            {
                // The object initializer assigns header only after all reads succeed. Any
                // exception, including running past the end of the stream, leaves header null and
                // returns false. Ticks come back with DateTimeKind Unspecified.
                header = new SaveDataHeader()
                {
                    Identifier = reader.ReadString(),
                    Name = reader.ReadString(),
                    GameName = reader.ReadString(),
                    User = reader.ReadString(),
                    Version = reader.ReadInt32(),
                    Description = reader.ReadString(),
                    TimeCreated = new DateTime(reader.ReadInt64()),
                };
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }

        public void Write(Stream stream)
        {
            Write(new BinaryWriter(stream));
        }

        public void Write(BinaryWriter writer)
        {
            // BinaryWriter.Write(string) writes a length prefix and throws ArgumentNullException
            // on null, so every string field must be non-null; SaveData's convenience methods
            // default user and description before building headers.
            writer.Write(Identifier);
            writer.Write(Name);
            writer.Write(GameName);
            writer.Write(User);
            writer.Write(Version);
            writer.Write(Description);
            writer.Write(TimeCreated.Ticks);
        }
    }
}
