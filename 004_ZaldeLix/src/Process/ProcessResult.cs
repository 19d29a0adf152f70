namespace ZaldeLix.Process
{

    /// <summary>
    /// Contains the result of an invoked process.
    /// </summary>
    public struct ProcessResult
    {
        /// <summary>
        /// A plain value holder for the exit code and captured text of a finished process.
        /// </summary>
        public int ExitCode { get; private set; }
        public string Output { get; private set; }
        public string Error { get; private set; }

        /// <summary>
        /// Constructs a new <see cref="ProcessResult"/>.
        /// </summary>
        /// <param name="exitCode"></param>
        /// <param name="output"></param>
        /// <param name="error"></param>
        public ProcessResult(int exitCode, string output, string error)
        {
            ExitCode = exitCode;
            Output = output;
            Error = error;
        }

        public override string ToString()
        {
            // Null streams print as empty text, so a process with no output still formats cleanly.
            return $"Code: {ExitCode}\nOutput: {Output ?? string.Empty}\nError: {Error ?? string.Empty}";
        }
    }
}
