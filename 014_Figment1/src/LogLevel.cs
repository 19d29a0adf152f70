/// <summary>
/// Message levels, cast onto ZaldeLix.LogLevel (Release 0, Debug 10, Verbose 20).
/// </summary>
public enum LogLevel
{
    ERROR = 0,
    Warning = 10,
    Info = 20,
}
