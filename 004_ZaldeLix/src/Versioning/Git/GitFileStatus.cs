/*
 * Turns single lines of Git status output into path and FileStatus records, mapping status symbols
 * through the SYMBOLS array. That array's order matches the FileStatus enum, so a value's index in
 * the array is its number in the enum. Parse throws ParseException on any line the regex rejects.
 */
namespace ZaldeLix.Versioning.Git
{
    using System;
    using System.Text.RegularExpressions;

    public struct GitFileStatusRecord
    {
        public class ParseException : Exception
        {
            const string FORMAT = "Could not parse line: '{0}'";

            public ParseException(string value) : base(string.Format(FORMAT, value))
            {
            }
        }

        const string SYMBOL_NAME = "SYMBOL";
        const string FILE_NAME = "FILE";
        /// <summary>
        /// Optional leading whitespace, then a run of letters or question marks, whitespace, and a
        /// path that may contain spaces. For example, " M src/a.cs" yields symbol "M" and file
        /// "src/a.cs".
        /// </summary>
        const string REGEX_PATTERN = @"^\s*(?<" + SYMBOL_NAME + @">[a-z\?]+)\s+(?<" + FILE_NAME + @">[\S ]+)\s*$";

        static readonly Regex REGEX = new Regex(REGEX_PATTERN, RegexOptions.IgnoreCase);

        public string FilePath { get; private set; }
        public FileStatus Status { get; private set; }

        public GitFileStatusRecord(string filePath, FileStatus status)
        {
            FilePath = filePath;
            Status = status;
        }

        public FileRecord ToFileRecord()
        {
            return new FileRecord(FilePath, Status);
        }

        public override string ToString()
        {
            return $"{Status.ToSymbol(),-2} {FilePath}";
        }

        public static GitFileStatusRecord Parse(string line)
        {
            Match match = REGEX.Match(line);

            if (!match.Success)
            {
                // The exception message includes the line that could not be parsed.
                throw new ParseException(line);
            }

            GroupCollection groups = match.Groups;

            var filePath = groups[FILE_NAME].Value;

            // The regex matches case-insensitively, but the symbol lookup is exact. A lowercase
            // "m" or a two-letter symbol such as "AM" therefore maps to Unknown.
            var status = GitFileStatusUtility.FromSymbol(groups[SYMBOL_NAME].Value);

            return new GitFileStatusRecord(filePath, status);
        }
    }

    public static class GitFileStatusUtility
    {
        public readonly static string[] SYMBOLS;

        static GitFileStatusUtility()
        {
            // Entries must stay in FileStatus order: "??" at index 6 maps to Untracked.
            SYMBOLS = new string[]
            {
                "±", // Unknown
                "M", // Modified
                "A", // Added
                "D", // Deleted
                "R", // Renamed
                "C", // Copied
                "??" // Untracked
            };
        }

        public static string ToSymbol(this FileStatus status)
        {
            int index = (int)status;
            // Values outside the array return null, which the -2 alignment in ToString pads to two
            // spaces.
            return index >= 0 && index < SYMBOLS.Length ? SYMBOLS[index] : null;
        }

        public static FileStatus FromSymbol(string symbol)
        {
            var index = Array.IndexOf(SYMBOLS, symbol);

            return index >= 0 ? (FileStatus)index : FileStatus.Unknown;
        }
    }
}
