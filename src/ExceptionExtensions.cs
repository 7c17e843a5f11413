using System;
using System.Collections.Generic;

namespace MatchLogic
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Enumerates an exception followed by its chain of inner exceptions.
        /// </summary>
        public static IEnumerable<Exception> InnerExceptionsAndSelf(this Exception ex)
        {
            // A null exception yields an empty sequence. The chain is walked lazily as the caller
            // enumerates.
            while (ex != null)
            {
                yield return ex;
                ex = ex.InnerException;
            }
        }
    }
}
