/*
 * Yields the action behind the current trigger, or nothing when there is no trigger event.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class ActionThatTriggeredCurrentActionLookup : IActionLookup
    {
        private StateInformation _stateInformation;

        public ActionThatTriggeredCurrentActionLookup(StateInformation stateInformation)
        {
            _stateInformation = stateInformation;
        }

        public IEnumerable<MatchAction> GetMatchingActions()
        {
            if (_stateInformation.triggerEvent != null)
            {
                // A non-null currentEffectCheck takes precedence over looking up the trigger
                // event's triggerActionID on the working board; if the result is null, nothing is
                // yielded.
                var matchAction = _stateInformation.currentEffectCheck != null ? _stateInformation.currentEffectCheck : _stateInformation.matchOperation.workingBoard.GetActionByGUID(_stateInformation.triggerEvent.triggerActionID);
                
                if (matchAction != null)
                {
                    yield return matchAction;
                }
            }

            yield break;
        }
    }
}
