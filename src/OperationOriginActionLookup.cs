/*
 * Yields the match operation's operationSelectedAction, or nothing when none is set; the value is
 * read when enumeration starts, not when the lookup is constructed.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class OperationOriginActionLookup : IActionLookup
    {
        private MatchOperation _matchOperation;

        public OperationOriginActionLookup(MatchOperation matchOperation)
        {
            _matchOperation = matchOperation;
        }

        public IEnumerable<MatchAction> GetMatchingActions()
        {
            var matchAction = _matchOperation.operationSelectedAction;
            if (matchAction != null)
            {
                yield return matchAction;
            }

            yield break;
        }
    }
}
