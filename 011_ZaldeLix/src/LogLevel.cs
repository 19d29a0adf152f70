/*
 * Log verbosity levels, where higher values let more messages through.
 */
namespace ZaldeLix
{
    public enum LogLevel
    {
        Release = 0,
        Debug = 10,
        Verbose = 20,
    }
}
