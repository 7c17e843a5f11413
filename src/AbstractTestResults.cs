/*
 * Holds a diagnostic logger and an objectsAreEqual flag that starts true, for comparison code to
 * record results into.
 */
using ZenviNix;

namespace MatchLogic
{
    public class AbstractTestResults
    {
        public LogCache logger;
        public bool objectsAreEqual = true;

        public AbstractTestResults(LogCache logger)
        {
            this.logger = logger;
        }

        public AbstractTestResults()
        {
            logger = new LogCache();
        }

        public void Log(string message)
        {
            logger.Log(LogCacheLevel.Diag,
                message);
        }
    }
}
