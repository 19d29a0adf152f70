namespace ZaldeLix.Versioning
{
    using System;

    using UnityEngine;

    /// <summary>
    /// Wrapper for details of a revision and relevant changes for a local 
    /// repository.
    /// </summary>
    [Serializable]
    public class RepositoryRevision
    {
        const string UNKNOWN_NAME = "Unknown Repository";
        const string UNKNOWN_VERSION = "Unknown Version";
        public const string UNKNOWN_REVISION = "Unknown Revision";

        [SerializeField]
        string name;

        [SerializeField]
        string version;

        [SerializeField]
        Revision revision;

        [SerializeField]
        FileRecord[] fileChanges;

        /// <summary>
        /// The name of the repository containing <see cref="Revision"/>.
        /// </summary>
        public string Name
        {
            get
            {
                // Whitespace-only names count as missing, the same as null.
                return string.IsNullOrWhiteSpace(name) ? UNKNOWN_NAME : name;
            }
        }

        /// <summary>
        /// The version associated with the repository.
        /// </summary>
        public string Version
        {
            get
            {
                return string.IsNullOrWhiteSpace(version) ? UNKNOWN_VERSION : version;
            }
        }

        /// <summary>
        /// The current revision of the local repository. Will include a 
        /// <c>+</c> after the revision if any changes.
        /// </summary>
        public string DecoratedRevision
        {
            get
            {
                // A missing revision or a blank short identifier reduces the whole string to the
                // unknown placeholder. Index and version are then ignored.
                if (revision == null || string.IsNullOrWhiteSpace(revision.ShortIdentifier))
                {
                    return UNKNOWN_REVISION;
                }

                // Example: index "42", short id "abc1234", one change, version "1.2" gives "R:42
                // SHA:abc1234+ (1.2)".
                string decoratedRevisionIndex = 
                    string.IsNullOrWhiteSpace(revision.Index) 
                    ? string.Empty
                    : $"R:{revision.Index} ";

                string decoratedIsChanged = HasFileChanges ? "+" : string.Empty;

                string decoratedVersion = 
                    string.IsNullOrWhiteSpace(version) 
                    ? string.Empty
                    : $" ({version})";

                return $"{decoratedRevisionIndex}SHA:{revision.ShortIdentifier}{decoratedIsChanged}{decoratedVersion}";
            }
        }

        /// <summary>
        /// Returns <see cref="DecoratedRevision"/> prefixed with <see cref="Name"/>.
        /// </summary>
        public string NamedDecoratedRevision
        {
            get
            {
                return $"{Name}: {DecoratedRevision}";
            }
        }

        /// <summary>
        /// Indicates whether any files differs between the local repository and
        /// the current <see cref="Revision"/>.
        /// </summary>
        public bool HasFileChanges
        {
            get
            {
                // Both a null array and an empty array count as no changes.
                return FileChanges != null && FileChanges.Length != 0;
            }
        }

        /// <summary>
        /// The revision.
        /// </summary>
        public Revision Revision => revision;

        /// <summary>
        /// An array of <see cref="FileRecord"/>s for every file changed.
        /// </summary>
        public FileRecord[] FileChanges => fileChanges;

        public RepositoryRevision(string name, string version, Revision revision, FileRecord[] fileChanges)
        {
            this.name = name;
            this.version = version;
            this.revision = revision;
            this.fileChanges = fileChanges;
        }

        public override string ToString()
        {
            // Revision is cast to object so the ?? operator can fall back to a string.
            return $"{Name}\r\n{Version}\r\n{Revision ?? (object)UNKNOWN_REVISION}";
        }
    }
}
