/*
 * Yields the parent of the operation's current queued action, or nothing when there is no current
 * action or it has no parent; the current action itself is never yielded.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class ActivelyExecutingActionLookup : IActionLookup
    {
        private MatchOperation _matchOperation;

        public ActivelyExecutingActionLookup(MatchOperation matchOperation)
        {
            _matchOperation = matchOperation;
        }

        public IEnumerable<MatchAction> GetMatchingActions()
        {
            var currentAction = _matchOperation.GetCurrentAction();
            if(currentAction != null && currentAction.parentAction != null)
            {
                yield return currentAction.parentAction;
            }

            yield break;
        }
    }
}
