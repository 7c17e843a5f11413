/*
 * Decides whether a condition holds for a given match action.
 */
namespace MatchLogic;

public interface IActionConditionalResolver
{
    public bool ConditionIsTrue(MatchAction matchAction);
}
