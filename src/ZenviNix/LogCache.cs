using System;
using System.Collections.Generic;

namespace ZenviNix
{
    /// <summary>
    /// Immutable log entry; instances come only from CreateTrace, which stamps local time at
    /// creation.
    /// </summary>
    public class LogTrace
    {
        public LogCacheLevel Level { get; private set; }
        public string Message { get; private set; }
        public DateTime LogTime { get; private set; }
        private LogTrace() {}

        public static LogTrace CreateTrace(LogCacheLevel level, string message)
        {
            return new LogTrace()
            {
                Level = level,
                Message = message,
                LogTime = DateTime.Now
            };
        }

        /// <summary>
        /// Hides rather than overrides object.ToString, so a LogTrace typed as object prints the
        /// default type name instead of this format.
        /// </summary>
        public new string ToString()
        {
            // Format "u" prints the local time with a trailing Z, although the value is not
            // converted to UTC.
            return string.Format("[{0}:{1}]: {2}", LogTime.ToString("u"), Level, Message);
        }
    }

    /// <summary>
    /// Collects traces and tagged timings; State tracks the lowest level seen, starting from Info.
    /// </summary>
    public class LogCache
    {
        private List<LogTrace> Traces;
        public LogCacheLevel State { get; private set; }
        private Dictionary<string, long> Durations;
        private DateTime Create;
        private DateTime LastWrite;

        public LogCache()
        {
            Traces = new List<LogTrace>();
            State = LogCacheLevel.Info;
            Durations = new Dictionary<string, long>();
            LastWrite = Create = DateTime.Now;
        }

        /// <summary>
        /// Updates the last write time to the current time.
        /// </summary>
        public void SetEndTime()
        {
            LastWrite = DateTime.Now;
        }

        /// <summary>
        /// Adds the specified amount of time associated with a Tag.
        /// </summary>
        /// <param name="milliseconds">a number of milliseconds, where positive values add time, and negative values subtract time.</param>
        /// <param name="tag">The key that is used to tag time.</param>
        public void AddTimeInMilliseconds(long milliseconds, string tag = "Unassigned")
        {
            if (Durations.ContainsKey(tag))
            {
                Durations[tag] += milliseconds;
            }
            else
            {
                Durations.Add(tag, milliseconds);
            }
        }

        /// <summary>
        /// Gets a value indicating the length of time associated with a particular key.
        /// </summary>
        /// <param name="tag">The key that is used to tag time.</param>
        /// <returns>A <see cref="TimeSpan"/> indicating the sum of the time added to the specified tag; will be negative if subtracted more than added.</returns>
        public TimeSpan GetTaggedDuration(string tag)
        {
            // An unknown tag reads as zero rather than throwing.
            if (!Durations.ContainsKey(tag))
            {
                return TimeSpan.Zero;
            }

            return TimeSpan.FromMilliseconds(Durations[tag]);
        }

        /// <summary>
        /// Sums all tags; tags that cancel out give zero, which GetDuration treats as no timing.
        /// </summary>
        private long GetTotalTaggedDuration()
        {
            long duration = 0;
            foreach (var timer in Durations)
            {
                duration += timer.Value;
            }

            return duration;
        }

        public void Log(LogCacheLevel level, string message)
        {
            Traces.Add(LogTrace.CreateTrace(level, message));
            // Keeps the smallest level value logged so far, so State never rises back once a lower
            // level is recorded.
            State = level < State ? level : State;
            SetEndTime();
        }

        /// <summary>
        /// Same bookkeeping as Log, but keeps the trace's own timestamp instead of stamping now.
        /// </summary>
        public void AddTrace(LogTrace trace)
        {
            Traces.Add(trace);
            State = trace.Level < State ? trace.Level : State;
            SetEndTime();
        }

        /// <summary>
        /// Tagged time wins when any is non-zero; otherwise the span runs from construction to the
        /// last write, e.g. created 10:00:00, last log 10:00:05 gives 5 seconds.
        /// </summary>
        public TimeSpan GetDuration()
        {
            long duration = GetTotalTaggedDuration();
            return duration == 0 ? LastWrite - Create : TimeSpan.FromMilliseconds(duration);
        }

        /// <summary>
        /// Includes every trace whose level value is at most maxTraceLevel, so lower values pass
        /// more strictly filtered calls.
        /// </summary>
        public List<LogTrace> GetTraces( LogCacheLevel maxTraceLevel )
        {
            List<LogTrace> Result = new List<LogTrace>();
            foreach (LogTrace trace in Traces)
            {
                if (trace.Level <= maxTraceLevel)
                    Result.Add(trace);
            }
            return Result;
        }

        /// <summary>
        /// Only messages are joined, without time or level; no matching trace gives an empty
        /// string.
        /// </summary>
        public string GetRawText( LogCacheLevel maxTraceLevel, string separator = "\n" )
        {
            List< string > TextLines = new List< string >();
            foreach (LogTrace trace in Traces)
            {
                if (trace.Level <= maxTraceLevel)
                    TextLines.Add( trace.Message );
            }

            return string.Join( separator, TextLines );
        }

        public void PrintTracesToConsole(LogCacheLevel maxTraceLevel)
        {
            string resultText = GetRawText( maxTraceLevel, "\n" );

            // Nothing is printed when every matching message is blank.
            if ( !string.IsNullOrWhiteSpace( resultText ) )
            {
                System.Console.WriteLine( resultText );
            }
        }
    }
}
