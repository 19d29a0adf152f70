/*
 * Serializable pair of a file path and its FileStatus, created by
 * GitFileStatusRecord.ToFileRecord.
 */
namespace ZaldeLix.Versioning
{
    using System;

    using UnityEngine;

    [Serializable]
    public class FileRecord
    {
        [SerializeField]
        string file;

        [SerializeField]
        FileStatus fileStatus;

        public string File => file;

        public FileStatus FileStatus => fileStatus;

        public FileRecord(string file, FileStatus fileStatus)
        {
            this.file = file;
            this.fileStatus = fileStatus;
        }
    }
}
