/*
 * Levels run from 1 to 4, so default(LogCacheLevel) is 0, which names no member.
 */
namespace ZenviNix;

public enum LogCacheLevel
{
    Error = 1,
    Warn = 2,
    Info = 3,
    Diag = 4
}
