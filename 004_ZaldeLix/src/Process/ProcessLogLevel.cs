using System.Diagnostics;

namespace ZaldeLix.Process
{
    /// <summary>
    /// Flags combine with |. RunProcess tests each bit independently.
    /// </summary>
    [System.Flags]
    public enum ProcessLogLevel : int
    {
        /// <summary>
        /// Logs nothing for invoked <see cref="ProcessStartInfo"/>s.
        /// </summary>
        None = 0,

        /// <summary>
        /// Causes <see cref="UnityEngine.Debug.Log"/> (and similiar methods) to show 
        /// for invoked <see cref="ProcessStartInfo"/>s.
        /// </summary>
        StandardOutput = 1 << 0,

        /// <summary>
        /// Causes <see cref="UnityEngine.Debug.LogError"/> (and similiar methods) 
        /// to show for invoked <see cref="ProcessStartInfo"/>s.
        /// </summary>
        ErrorOutput = 1 << 1,

        /// <summary>
        /// Causes <see cref="UnityEngine.Debug.LogError"/> (and similiar methods) 
        /// to include the process' exit code.
        /// </summary>
        ErrorExitCode = 1 << 2,

        /// <summary>
        /// Logs all possible output for the invoked <see cref="ProcessStartInfo"/>s.
        /// </summary>
        Everything = StandardOutput | ErrorOutput | ErrorExitCode
    }
}
