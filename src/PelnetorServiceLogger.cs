/*
 * Routes all log output through PelnetorServiceLogger, a static facade that hands each call to one
 * IServiceLogger. That is a no-op logger while logs are disabled, else the instance installed by
 * the first Init call. Failing both, it is a default buffered logger that keeps WARNING, ERROR and
 * INFO and prints to the console on Flush. Log puts a UTC timestamp line before every message; the
 * buffered logger keeps it and the immediate logger strips the newline. CriticalErrorLogger keeps
 * its own copy of critical errors while also logging and flushing them at once.
 */
using System;
using System.Globalization;
using System.Text;

namespace MatchLogic
{
    /// <summary>
    /// Buffers messages until Flush; messages are appended with no separator, relying on the
    /// leading newline added by PelnetorServiceLogger.Log.
    /// </summary>
    public class ClientServiceLogger : IServiceLogger
    {
        private readonly PelnetorServiceLogger.LogLevel _allowedLogLevels;
        private readonly Action<string> _flushLog;
        private readonly StringBuilder _logBuffer = new StringBuilder();

        public ClientServiceLogger( PelnetorServiceLogger.LogLevel allowedLogLevels, Action<string> flushLog )
        {
            _allowedLogLevels = allowedLogLevels;
            _flushLog = flushLog;
        }

        public void Log( string logValue, PelnetorServiceLogger.LogLevel logLevel = PelnetorServiceLogger.LogLevel.LOG )
        {
            // NONE is always dropped and ALL always kept; other levels pass only when they share a
            // bit with the mask. Example: a mask of WARNING|ERROR (6) drops LOG (6 & 1 = 0) and
            // keeps ERROR (6 & 4 = 4).
            if ( (logLevel == PelnetorServiceLogger.LogLevel.NONE || ((_allowedLogLevels & logLevel) <= 0)) && logLevel != PelnetorServiceLogger.LogLevel.ALL )
            {
                return;
            }
            
            // Levels other than LOG are prefixed with their enum name, such as "ERROR:", ahead of
            // the timestamp.
            var logAppendText = logLevel != PelnetorServiceLogger.LogLevel.LOG ? string.Format("{0}:{1}", logLevel, logValue) : logValue;

            lock (_logBuffer)
            {
                _logBuffer.Append(logAppendText);
            }
        }

        /// <summary>
        /// The whole buffer goes to the callback as one string and is then emptied. An empty buffer
        /// makes no call, and with a null callback the text is dropped.
        /// </summary>
        public void Flush()
        {
            lock (_logBuffer)
            {
                if ( _logBuffer.Length == 0 )
                {
                    return;
                }

                _flushLog?.Invoke(_logBuffer.ToString());
                _logBuffer.Clear();
            }
        }

        public void Clear()
        {
            lock (_logBuffer)
            {
                _logBuffer.Clear();
            }
        }
    }

    public static class CriticalErrorLogger
    {
        /// <summary>
        /// Kept apart from the logger buffer, so PelnetorServiceLogger.Clear does not erase it;
        /// entries are separated by a blank line.
        /// </summary>
        private static readonly StringBuilder ErrorLog = new StringBuilder();
        
        public static void LogCriticalError( string errorMessage )
        {
            if (ErrorLog.Length > 0)
            {
                ErrorLog.Append("\n\n");
            }
            
            ErrorLog.Append(errorMessage);
            PelnetorServiceLogger.Log(errorMessage, PelnetorServiceLogger.LogLevel.ERROR);
            // Flushing right away pushes the error out even through a buffered logger.
            PelnetorServiceLogger.Flush();
        }

        public static string GetAndClearCriticalLog()
        {
            if ( ErrorLog.Length == 0 )
            {
                return string.Empty;
            }

            string ret = ErrorLog.ToString();
            ErrorLog.Clear();
            return ret;
        }
    }

    public class ImmediateServiceLogger : IServiceLogger
    {
        private readonly Action<string, PelnetorServiceLogger.LogLevel> _emitLog;

        public ImmediateServiceLogger( Action<string, PelnetorServiceLogger.LogLevel> emitLog )
        {
            _emitLog = emitLog;
        }

        /// <summary>
        /// Drops the single leading newline that PelnetorServiceLogger.Log inserts after its
        /// timestamp; all levels are emitted with no filtering.
        /// </summary>
        public void Log( string logValue, PelnetorServiceLogger.LogLevel logLevel = PelnetorServiceLogger.LogLevel.LOG )
        {
            if (logValue.StartsWith("\n"))
            {
                logValue = logValue.Remove(0,1);
            }
            _emitLog.Invoke(logValue, logLevel);
        }

        public void Flush() {}

        public void Clear() {}
    }

    public class NullServiceLogger : IServiceLogger
    {
        public void Log(string logValue, PelnetorServiceLogger.LogLevel logLevel = PelnetorServiceLogger.LogLevel.LOG)
        {
        }

        public void Flush()
        {
        }

        public void Clear()
        {
        }
    }

    public static class PelnetorServiceLogger
    {
        /// <summary>
        /// Each value is a single bit so levels can be combined into a mask; ALL is -1, which has
        /// every bit set.
        /// </summary>
        [Flags]
        public enum LogLevel
        {
            NONE = 0,
            LOG = 1,
            WARNING = 2,
            ERROR = 4,
            AIBOT = 32,
            PERF_DASH = 64,
            MATCH_DIAGNOSTICS= 128,
            INFO = 256, 
            ALL = -1
        }

        private static IServiceLogger _default = new ClientServiceLogger(LogLevel.WARNING | LogLevel.ERROR | LogLevel.INFO, Console.WriteLine);
        private static IServiceLogger _instance;
        private static IServiceLogger _disabledLogger = new NullServiceLogger();
        private static bool _logsEnabled = true;

        /// <summary>
        /// Disabled logging takes precedence over any installed instance, which in turn replaces
        /// the default.
        /// </summary>
        public static IServiceLogger Logger
        {
            get
            {
                if (!_logsEnabled)
                {
                    return _disabledLogger;
                }

                if (_instance == null)
                {
                    return _default;
                }

                return _instance;
            }
        }

        public static void InitClientLogging( LogLevel logLevel, Action<string> flushLog )
        {
            // The first Init call wins; a later call of any Init method only logs a warning
            // through the current logger and flushes it.
            if ( _instance != null )
            {
                PelnetorServiceLogger.Log( "InitClientLogging called but logging is already initialized", LogLevel.WARNING );
                Flush();
                return;
            }

            _instance = new ClientServiceLogger(logLevel, flushLog);
            
        }

        public static void InitImmediateLogging( Action<string, LogLevel> emitLog )
        {
            if ( _instance != null )
            {
                PelnetorServiceLogger.Log( "InitImmediateLogging called but logging is already initialized", LogLevel.WARNING );
                Flush();
                return;
            }
            
            _instance = new ImmediateServiceLogger(emitLog);
            
        }

        public static void InitConsoleLogging(LogLevel logLevel)
        {
            if (_instance != null)
            {
                PelnetorServiceLogger.Log("InitConsoleLogging called but logging is already initialized", LogLevel.WARNING);
                Flush();
                return;
            }

            _instance = new ClientServiceLogger(logLevel, Console.WriteLine);
        }
        
        /// <summary>
        /// Nothing here reassigns _default or _disabledLogger, so afterwards Logger yields null
        /// unless an Init method installs a new instance.
        /// </summary>
        public static void Dispose()
        {
            _instance = null;
            _default = null;
            _disabledLogger = null;
        }

        public static void Log( string logValue, LogLevel logLevel = LogLevel.LOG )
        {
            // The "G" format with the invariant culture gives a fixed date-time layout, and the
            // newline puts the message on its own line under the timestamp.
            Logger.Log("[UTC: " + DateTime.UtcNow.ToString("G", CultureInfo.InvariantCulture) + "]\n" + logValue, logLevel);
        }

        public static void Flush()
        {
            Logger.Flush();
        }

        public static void Clear()
        {
            Logger.Clear();
        }
        
        public static void SetLogsEnabled(bool state)
        {
            // While false, calls reach the no-op logger; text already buffered in the real logger
            // stays there until logging is re-enabled and flushed.
            _logsEnabled = state;
        }

        internal static void Reset()
        {
            // Clearing only the instance brings the default logger back and lets an Init method
            // run again.
            _instance = null;
        }
    }
}
