/*
 * Leaves the outcome untouched and moves it to the next sub-action index without creating new
 * outcomes.
 */
namespace MatchLogic
{
    public class NullSubActionOutcomeEvaluator : ISubActionOutcomeEvaluator
    {
        public SubActionOutcome CalculateOutcomesForSubAction(ActionOutcome currOutcome, int currSubActionIndex)
        {
            return new SubActionOutcome(currOutcome, currSubActionIndex);
        }
    }
}
