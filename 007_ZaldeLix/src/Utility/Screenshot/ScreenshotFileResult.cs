/*
 * Yield instruction that keeps a coroutine waiting until a named file exists with a non-zero
 * length. Once it has seen that, it stays done and stops checking the disk.
 */
using System;
using System.IO;
using UnityEngine;

namespace ZaldeLix.Utility.Screenshot
{
    public class ScreenshotFileResult : CustomYieldInstruction
    {
        override public bool keepWaiting
        {
            get
            {
                if (isDone)
                {
                    return false;
                }

                // FileInfo caches what it reads from the disk, so it must be refreshed before
                // Exists and Length can show new data.
                fileInfo.Refresh();
                isDone = fileInfo.Exists && fileInfo.Length > 0L;
                return !isDone;
            }
        }

        public string FileName { get; private set; }

        private FileInfo fileInfo;
        private bool isDone;

        /// <summary>
        /// Throws ArgumentException for a null, empty or whitespace-only name.
        /// </summary>
        public ScreenshotFileResult(string fileName)
        {
            if (fileName.IsNullOrWhiteSpace())
            {
                throw new ArgumentException("Name can not be empty", nameof(fileName));
            }

            FileName = fileName;
            fileInfo = new FileInfo(FileName);
            isDone = false;
        }
    }
}
