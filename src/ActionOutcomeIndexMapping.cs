/*
 * Pairs an action outcome with the sub-action index it continues from and a boolean flag carried
 * next to that index, all set once in the constructor and read-only afterwards.
 */
namespace MatchLogic
{
    public class ActionOutcomeIndexMapping
    {
        public ActionOutcome ActionOutcome { get; }
        public int NextSubActionIndex { get; }
        public bool AdjustForSubActionOffset { get; }

        public ActionOutcomeIndexMapping(ActionOutcome actionOutcome, int nextSubActionIndex, bool adjustForSubActionOffset)
        {
            ActionOutcome = actionOutcome;
            NextSubActionIndex = nextSubActionIndex;
            AdjustForSubActionOffset = adjustForSubActionOffset;
        }
    }
}
