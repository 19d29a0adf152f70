/*
 * Reports only whether an operation has finished, which CompletableYieldInstruction polls each
 * frame.
 */
using UnityEngine;

namespace ZaldeLix.Async
{
    public interface ICompletable
    {
        bool IsCompleted { get; }
    }
}
