/*
 * Runs external command-line programs to completion and collects their output. The string overload
 * builds a ProcessStartInfo that captures both output streams as UTF-8 and passes it to the
 * ProcessStartInfo overload, which does the work. Output arrives line by line through event
 * handlers into lazily created builders. After the process exits, the collected text is logged
 * according to the ProcessLogLevel flags and returned with the exit code as a ProcessResult. Each
 * call blocks the calling thread until the child process ends.
 */
namespace ZaldeLix.Process
{
    using System.Diagnostics;
    using System.Text;
    using UnityEngine;
    using Debug = UnityEngine.Debug;

    /// <summary>
    /// Utility class for running command-line applications.
    /// </summary>
    public static class ProcessUtility
    {
        /// <summary>
        /// Runs a process, awaits its completion, and returns the result.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="arguments"></param>
        /// <param name="workingDirectory"></param>
        /// <param name="logLevel"></param>
        /// <returns></returns>
        public static ProcessResult RunProcess(string fileName, string arguments, string workingDirectory = null, ProcessLogLevel logLevel = ProcessLogLevel.ErrorOutput)
        {
            // Redirection only works with UseShellExecute set to false, so these settings must
            // stay together; CreateNoWindow keeps a console window from appearing.
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                StandardErrorEncoding = Encoding.UTF8,
                StandardOutputEncoding = Encoding.UTF8
            };

            // A null directory leaves the ProcessStartInfo default in place.
            if (workingDirectory != null)
            {
                startInfo.WorkingDirectory = workingDirectory;
            }

            return RunProcess(startInfo, logLevel);
        }

        /// <summary>
        /// Runs a process based on the supplied <see cref="ProcessStartInfo"/>, 
        /// awaits its completion, and returns the result.
        /// </summary>
        /// <param name="startInfo"></param>
        /// <param name="logLevel"></param>
        /// <returns></returns>
        public static ProcessResult RunProcess(ProcessStartInfo startInfo, ProcessLogLevel logLevel = ProcessLogLevel.ErrorOutput)
        {
            var process = new Process() { StartInfo = startInfo };

            // Both builders stay null until the first non-empty line arrives, so a silent stream
            // yields a null string, not an empty one.
            StringBuilder output = null;
            StringBuilder error = null;

            if (startInfo.RedirectStandardOutput)
            {
                // The lambda captures the local variable itself, so when SafeWrite creates the
                // builder through ref, the new builder is visible here after the process exits.
                process.OutputDataReceived += (sender, args) => SafeWrite(ref output, args.Data);
            }

            if (startInfo.RedirectStandardError)
            {
                process.ErrorDataReceived += (sender, args) => SafeWrite(ref error, args.Data);
            }

            // The process must be started before BeginOutputReadLine or BeginErrorReadLine may be
            // called.
            process.Start();

            if (startInfo.RedirectStandardOutput)
            {
                process.BeginOutputReadLine();
            }

            if (startInfo.RedirectStandardError)
            {
                process.BeginErrorReadLine(); 
            }

            // This blocks the caller with no timeout.
            process.WaitForExit();

            // Cancelling the reads stops further data events once the process has exited.
            if (startInfo.RedirectStandardOutput)
            {
                process.CancelOutputRead();
            }

            if (startInfo.RedirectStandardError)
            {
                process.CancelErrorRead();
            }

            string outputString = output?.ToString();
            string errorString = error?.ToString();

            // Each flag is tested separately. With the default ErrorOutput (2), only stderr is
            // logged; with Everything (7), stdout, stderr and a non-zero exit code are all logged.
            if ((logLevel & ProcessLogLevel.StandardOutput) != 0 && !string.IsNullOrEmpty(outputString))
            {
                Debug.Log(outputString);
            }

            if ((logLevel & ProcessLogLevel.ErrorOutput) != 0 && !string.IsNullOrEmpty(errorString))
            {
                Debug.LogError(errorString);
            }

            if ((logLevel & ProcessLogLevel.ErrorExitCode) != 0 && process.ExitCode != 0)
            {
                Debug.LogErrorFormat("ExitCode: {0}", process.ExitCode);
            }
            
            // ExitCode can be read here because WaitForExit has already returned.
            return new ProcessResult(process.ExitCode, outputString, errorString);
        }

        /// <remarks>
        /// Skips values of <see cref="DataReceivedEventArgs.Data"/> that are <c>null</c> or <c>string.Empty</c>.
        /// </remarks>
        static void SafeWrite(ref StringBuilder builder, string value)
        {
            // Blank lines are dropped and a null Data value is ignored. For incoming lines "a", ""
            // and "b", the builder ends up holding "a" and "b", each followed by a line break.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            if (builder == null)
            {
                builder = new StringBuilder();
            }

            builder.AppendLine(value);
        }
    }
}
