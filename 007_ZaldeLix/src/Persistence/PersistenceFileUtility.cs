using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace ZaldeLix.Persistence
{
    /// <summary>
    /// A static, utility class for file operations
    /// </summary>
    public static class PersistenceFileUtility
    {
        /// <summary>
        /// UTF-8 is used both to decode configs in TryReadConfig and to encode string saves in
        /// WriteSaveGame.
        /// </summary>
        private static Encoding STRING_ENCODING = Encoding.UTF8;
        private const string GAME_FOLDER = "My Games";
        private const string SAVE_FOLDER = "Saves";

        /// <summary>
        /// Returns true with an empty string when the config file doesn't exist, because
        /// TryGetConfigReadStream supplies an empty MemoryStream in that case. It returns false,
        /// with data left null, when the path can't be built, the file can't be opened or reading
        /// throws.
        /// </summary>
        public static bool TryReadConfig(string gameName, string fileName, out string data)
        {
            data = null;
            Stream configStream;
            if (TryGetConfigReadStream(gameName, fileName, out configStream))
            {
                try
                {
                    // Read the data
                    using (StreamReader reader = new StreamReader(configStream, STRING_ENCODING))
                    {
                        data = reader.ReadToEnd();
                    }
                    return true;
                }
                catch(Exception)
                {
                    LogError("Error reading config");
                }
            }
            return false;
        }

        public static bool TryGetConfigReadStream(string gameName, string fileName, out Stream stream)
        {
            stream = null;
            string path = GetConfigPath(gameName, fileName);
            if(path == null)
            {
                LogConfigPathError();
                return false;
            }

            if (!File.Exists(path))
            {
                // If file does not exist, return empty memory stream
                // NOTE: Has to return true, otherwise all Read*() methods would return false if the file is not present.
                stream = new MemoryStream();
                return true;
            }

            return TryGetFileReadStream(path, out stream);
        }

        /// <summary>
        /// The returned FileStream truncates any existing config, and the caller must dispose it.
        /// </summary>
        public static bool TryGetConfigWriteStream(string gameName, string fileName, out FileStream stream)
        {
            stream = null;
            string path = GetConfigPath(gameName, fileName);
            if(path == null)
            {
                LogConfigPathError();
                return false;
            }

            return TryGetFileWriteStream(path, out stream);
        }

        public static bool SaveGameExists(string gameName, string fileName)
        {
            string path = GetSaveGamePath(gameName, fileName);
            if(path == null)
            {
                LogSaveGamePathError(fileName);
                return false;
            }
            return File.Exists(path);
        }

        /// <summary>
        /// Overload for callers such as FileSystemSaveData that work with the base Stream type. An
        /// out argument must match the parameter type exactly, so this version goes through the
        /// FileStream overload and then widens the result.
        /// </summary>
        public static bool TryGetSaveGameReadStream(string gameName, string fileName, out Stream stream)
        {
            stream = null;
            FileStream fileStream;
            if(TryGetSaveGameReadStream(gameName, fileName, out fileStream))
            {
                stream = fileStream;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fails both when the path can't be built and when the file is missing; a missing file
        /// returns false without any log entry.
        /// </summary>
        public static bool TryGetSaveGameReadStream(string gameName, string fileName, out FileStream stream)
        {
            stream = null;
            string path = GetSaveGamePath(gameName, fileName);
            if(path == null)
            {
                LogSaveGamePathError(fileName);
                return false;
            }

            return TryGetFileReadStream(path, out stream);
        }

        public static bool TryGetSaveGameWriteStream(string gameName, string fileName, out Stream stream)
        {
            stream = null;
            FileStream fileStream;
            if (TryGetSaveGameWriteStream(gameName, fileName, out fileStream))
            {
                stream = fileStream;
                return true;
            }
            return false;
        }

        public static bool TryGetSaveGameWriteStream(string gameName, string fileName, out FileStream fileStream)
        {
            fileStream = null;
            string path = GetSaveGamePath(gameName, fileName);
            if(path == null)
            {
                LogSaveGamePathError(fileName);
                return false;
            }

            return TryGetFileWriteStream(path, out fileStream);
        }

        /// <summary>
        /// Returns bare file names, stripped of their folder by Path.GetFileName, so they can be
        /// passed back as fileName to the other save methods. A save folder that doesn't exist yet
        /// gives an empty array and true.
        /// </summary>
        public static bool TryGetSaveGameNames(string gameName, string searchPattern, out string[] saveGames)
        {
            saveGames = null;
            string path = GetSaveGamesPath(gameName);
            if(path == null)
            {
                LogPathError("save games");
                return false;
            }

            string[] filePaths;
            if(TryGetDirectoryFileNames(path, searchPattern, out filePaths))
            {
                saveGames = new string[filePaths.Length];
                for (int i = 0; i < saveGames.Length; i++)
                {
                    saveGames[i] = Path.GetFileName(filePaths[i]);
                }
                return true;
            }

            return false;
        }

        private static bool TryGetFileReadStream(string path, out Stream stream)
        {
            stream = null;
            FileStream fileStream;
            if(TryGetFileReadStream(path, out fileStream))
            {
                stream = fileStream;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the file read-only. A missing file gives false without logging, while an exception
        /// during opening, such as an access or sharing violation, is logged and also gives false.
        /// </summary>
        public static bool TryGetFileReadStream(string path, out FileStream stream)
        {
            stream = null;
            try
            {
                if (File.Exists(path))
                {
                    stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                    return true;
                }
            }
            catch (Exception)
            {
                LogError("Could not open file {0}", path);
            }
            return false;
        }

        public static bool WriteSaveGame(string gameName, string fileName, string data)
        {
            return WriteSaveGame(gameName, fileName, STRING_ENCODING.GetBytes(data));
        }

        /// <summary>
        /// Wraps the bytes in a read-only MemoryStream so that Write can copy them like any other
        /// stream.
        /// </summary>
        public static bool WriteSaveGame(string gameName, string fileName, byte[] data)
        {
            return WriteSaveGame(gameName, fileName, new MemoryStream(data, false));
        }

        public static bool WriteSaveGame(string gameName, string fileName, Stream stream)
        {
            string path = GetSaveGamePath(gameName, fileName);
            if(path == null)
            {
                LogSaveGamePathError(fileName);
                return false;
            }

            return Write(path, stream);
        }

        /// <summary>
        /// Directory.GetFiles returns full paths that match the pattern. A missing directory is
        /// reported as an empty listing with true so callers see no saves, and only an access error
        /// returns false.
        /// </summary>
        public static bool TryGetDirectoryFileNames(string directory, string searchPattern, out string[] filePaths)
        {
            filePaths = null;
            try
            {
                if (!Directory.Exists(directory))
                {
                    // If directory does not exist, return empty array
                    filePaths = new string[0];
                    return true;
                }

                filePaths = Directory.GetFiles(directory, searchPattern);
                return true;

            }
            catch (Exception)
            {
                LogError("Could not access directory {0}", directory);
            }
            return false;
        }

        /// <summary>
        /// Returns false when the write stream could not be created (that failure is logged inside
        /// TryGetFileWriteStream) or when an exception occurs during the copy.
        /// </summary>
        private static bool Write(string path, Stream stream)
        {
            try
            {
                FileStream fileStream;
                if (TryGetFileWriteStream(path, out fileStream))
                {
                    // The using block closes the file after the copy, and it still closes the file
                    // when the copy throws, before the catch logs the error.
                    using(fileStream)
                    {
                        PersistenceUtility.CopyStream(stream, fileStream);
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                LogError("Could not write file to path {0}", path);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the parent directory first, then opens the file with FileMode.Create, which
        /// truncates an existing file to zero length. The caller owns the returned stream.
        /// </summary>
        public static bool TryGetFileWriteStream(string path, out FileStream fileStream)
        {
            fileStream = null;
            if (!EnsureDirectoryExists(path))
            {
                return false;
            }

            try
            {
                fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
            }
            catch(Exception e)
            {
                LogError("Could not create file stream to path {0} ({1})", path, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps deleting after a failure because &amp;= doesn't stop the loop. The result is true
        /// only if every deletion succeeds, and true for an empty or missing folder.
        /// </summary>
        public static bool DeleteSaves(string gameName, string searchPattern)
        {
            string[] saves;
            if(!TryGetSaveGameNames(gameName, searchPattern, out saves))
            {
                return false;
            }

            bool success = true;
            foreach(string save in saves)
            {
                success &= DeleteSave(gameName, save);
            }
            return success;
        }

        public static bool DeleteSave(string gameName, string fileName)
        {
            string path = GetSaveGamePath(gameName, fileName);
            if(path == null)
            {
                LogSaveGamePathError(fileName);
                return false;
            }

            return DeleteFile(path);
        }

        public static bool DeleteConfig(string gameName, string fileName)
        {
            string path = GetConfigPath(gameName, fileName);
            if(path == null)
            {
                LogConfigPathError();
                return false;
            }

            return DeleteFile(path);
        }

        /// <summary>
        /// Returns false when the file is already absent, so from the return value alone that case
        /// looks like a logged failure.
        /// </summary>
        private static bool DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    return true;
                }
            }
            catch(Exception)
            {
                LogError("Could not delete file {0}", path);
            }
            return false;
        }

        private static bool EnsureDirectoryExists(string path)
        {
            // directoryPath starts out as the full path, so the log still names a location if
            // GetDirectoryName throws.
            string directoryPath = path;
            try
            {
                directoryPath = Path.GetDirectoryName(directoryPath);
                DirectoryInfo directory = new DirectoryInfo(directoryPath);
                if (!directory.Exists)
                {
                    // DirectoryInfo.Create also creates any missing parent folders, e.g. the whole
                    // My Games/<game>/Saves chain on the first save.
                    directory.Create();
                }
            }
            catch (Exception)
            {
                LogError("Could not create directory {0}", directoryPath);
                return false;
            }
            return true;
        }

        private static string GetSaveGamePath(string gameName, string fileName)
        {
            string saveGamesPath = GetSaveGamesPath(gameName);
            if (string.IsNullOrEmpty(saveGamesPath))
            {
                return null;
            }
            return CombinePaths(saveGamesPath, fileName);
        }

        private static string GetSaveGamesPath(string gameName)
        {
            // GetFolderPath returns an empty string when the folder is unavailable. The null
            // returned then makes each calling save or config method log an error and fail.
            string personalDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (string.IsNullOrEmpty(personalDocuments))
            {
                return null;
            }
            return CombinePaths(personalDocuments, GAME_FOLDER, gameName, SAVE_FOLDER);
        }

        private static string GetConfigPath(string gameName, string fileName)
        {
            string personalDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (string.IsNullOrEmpty(personalDocuments))
            {
                return null;
            }
            return CombinePaths(personalDocuments, GAME_FOLDER, gameName, fileName);
        }

        /// <summary>
        /// Folds Path.Combine over the segments from left to right, so (docs, "My Games", game,
        /// "Saves") becomes docs/My Games/game/Saves with the platform separator. No segments gives
        /// an empty string.
        /// </summary>
        private static string CombinePaths(params string[] paths)
        {
            if(paths.Length < 1)
            {
                return string.Empty;
            }

            string combinedPath = paths[0];
            for(int i = 1; i < paths.Length; i++)
            {
                combinedPath = Path.Combine(combinedPath, paths[i]);
            }
            return combinedPath;
        }

        private static void LogConfigPathError()
        {
            LogPathError("config");
        }

        private static void LogSaveGamePathError(string fileName)
        {
            LogPathError(string.Format("save game: \"{0}\"", fileName));
        }

        private static void LogPathError(string destination)
        {
            LogError("Could not retrieve {0} path", destination);
        }

        /// <summary>
        /// Formats the message first and passes it as a single argument, so braces inside a path or
        /// message aren't read again as format placeholders by LogErrorFormat.
        /// </summary>
        private static void LogError(string format, params object[] args)
        {
            Debug.LogErrorFormat("[PersistenceFileUtility] {0}", string.Format(format, args));
        }
    }
}
