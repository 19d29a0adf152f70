/*
 * Serializable name and email pair for a commit author, filled from the Author line that GitCommit
 * parses.
 */
namespace ZaldeLix.Versioning.Git
{
    using System;

    using UnityEngine;

    /// <summary>
    /// A structure representing the author of a Git commit.
    /// </summary>
    [Serializable]
    public struct GitAuthor
    {
        [SerializeField]
        string email;

        [SerializeField]
        string name;

        public string Name => name;

        public string Email => email;

        public GitAuthor(string name, string email)
        {
            this.name = name;
            this.email = email;
        }

        public override string ToString()
        {
            // For example, name "Ann" with email "a@x" gives "Ann <a@x>".
            return $"{Name} <{Email}>";
        }
    }
}
