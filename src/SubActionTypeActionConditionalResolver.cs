/*
 * Checks whether the sub action at a fixed index of the captured queued action has one of the
 * listed types; the action passed to ConditionIsTrue is ignored.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class SubActionTypeActionConditionalResolver : IActionConditionalResolver
    {
        public List<SubAction.SubActionType> SubActionTypesToMatch { get; }

        public QueuedAction CurrentAction { get; }
        public int SubActionIndexToCheck { get; }

        public SubActionTypeActionConditionalResolver(List<SubAction.SubActionType> subActionTypesToMatch, QueuedAction currentAction, int subActionIndexToCheck)
        {
            SubActionTypesToMatch = subActionTypesToMatch;
            CurrentAction = currentAction;
            SubActionIndexToCheck = subActionIndexToCheck;
        }

        public bool ConditionIsTrue(MatchAction matchAction)
        {
            // The first listed type that matches ends the loop, and an empty list always fails.
            // Example: with types [A, B] and a sub action of type B, the check passes on the
            // second iteration.
            var subActionTypeMatched = false;
            foreach(var type in SubActionTypesToMatch)
            {
                if(CurrentAction.GetSubActionType(SubActionIndexToCheck) == type)
                {
                    subActionTypeMatched = true;
                    break;
                }
            }

            return subActionTypeMatched;
        }
    }
}
