/*
 * Kinds of output a logger can be built with.
 */
namespace Utility
{
    public enum LogType
    {
        Unknown,
        CrashLog,
        RollingLog,
        ConsoleLog
    }
}
