/*
 * Reports whether a selection meets its minimum constraints.
 */
namespace MatchLogic;

public interface ISelectionConstraintEvaluator
{
    public bool AreMinimumConstraintsSatisfied();
}
