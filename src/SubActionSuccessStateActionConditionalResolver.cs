/*
 * Reports whether the sub action at a fixed index of the queued action captured at construction
 * succeeded; the action passed in is ignored, so every tested action gets the same answer.
 */
namespace MatchLogic
{
    public class SubActionSuccessStateActionConditionalResolver : IActionConditionalResolver
    {
        public QueuedAction CurrentAction { get; }
        public int SubActionIndexToCheck { get; }

        public SubActionSuccessStateActionConditionalResolver(QueuedAction currentAction, int subActionIndexToCheck)
        {
            CurrentAction = currentAction;
            SubActionIndexToCheck = subActionIndexToCheck;
        }

        public bool ConditionIsTrue(MatchAction matchAction)
        {
            return CurrentAction.GetSubActionSuccess(SubActionIndexToCheck);
        }
    }
}
