using System;
using UnityEngine;

namespace ZaldeLix.Versioning
{
    /// <summary>
    /// Immutable structure containing details about a repository's revision.
    /// Can be persisted.
    /// </summary>
    [Serializable]
    public class Revision
    {
        /// <summary>
        /// Fields are written only by the constructor. Unity serialization can still fill them on
        /// load.
        /// </summary>
        [SerializeField]
        string identifier;

        [SerializeField]
        string index;

        [SerializeField]
        string shortIdentifier;

        /// <summary>
        /// Unity's serializer does not serialize DateTime fields, so this value does not survive a
        /// serialize round trip. UnityDateTime exists for that purpose.
        /// </summary>
        [SerializeField]
        DateTime date;

        [SerializeField]
        string author;

        [SerializeField]
        string message;

        /// <summary>
        /// The complete identifier.
        /// </summary>
        public string Identifier
        {
            get
            {
                return identifier;
            }
        }

        /// <summary>
        /// The index, or 0-based chronological order of the revision. Only applicable if 
        /// VCS supports such indexing.
        /// </summary>
        public string Index
        {
            get
            {
                return index;
            }
        }

        /// <summary>
        /// The abbreviated identifier.
        /// </summary>
        public string ShortIdentifier
        {
            get
            {
                return shortIdentifier;
            }
        }

        /// <summary>
        /// Date of the commit.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return date;
            }
        }

        /// <summary>
        /// Name of the author of the commit.
        /// </summary>
        public string Author
        {
            get
            {
                return author;
            }
        }

        /// <summary>
        /// Message of the commit.
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
        }
        
        public Revision(string identifier, string index, string shortIdentifier, DateTime date, 
            string author, string message)
        {
            this.identifier = identifier;
            this.index = index;
            this.shortIdentifier = shortIdentifier;
            this.date = date;
            this.author = author;
            this.message = message;
        }

        public override string ToString()
        {
            // The date is written in the sortable "s" format. Index and message may be null and
            // then print as empty lines.
            return $"{Identifier}\r\n{Index}\r\n{Date:s}\r\n{Author}\r\n{Message}";
        }
    }
}
