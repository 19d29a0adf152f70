/*
 * Serializable pair of the two abbreviated parent hashes that GitCommit reads from a "Merge:"
 * line. It is created only when both hashes are present.
 */
namespace ZaldeLix.Versioning.Git
{
    using System;

    using UnityEngine;

    /// <summary>
    /// Immutable structure containing information about a Git merge.
    /// </summary>
    [Serializable]
    public struct GitMerge
    {
        [SerializeField]
        string hashA;

        [SerializeField]
        string hashB;

        public GitMerge(string hashA, string hashB)
        {
            this.hashA = hashA;
            this.hashB = hashB;
        }

        public string HashB => hashB;

        public string HashA => hashA;

        public override string ToString()
        {
            // The output is the two hashes in A, B order, separated by one space, as on the Merge
            // line.
            return $"{HashA} {HashB}";
        }
    }
}
