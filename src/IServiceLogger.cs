/*
 * Logs a message at a level, LOG by default, and can flush or clear the log.
 */
namespace MatchLogic;

public interface IServiceLogger
{
    void Log(string logValue, PelnetorServiceLogger.LogLevel logLevel = PelnetorServiceLogger.LogLevel.LOG);
    void Flush();
    void Clear();
}
