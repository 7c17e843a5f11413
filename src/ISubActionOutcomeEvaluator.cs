/*
 * Computes the outcome of the sub-action at a given index within an action outcome.
 */
namespace MatchLogic;

public interface ISubActionOutcomeEvaluator
{
    public SubActionOutcome CalculateOutcomesForSubAction(ActionOutcome currOutcome, int currSubActionIndex);
}
