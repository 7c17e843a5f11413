/*
 * Action filter evaluator that passes when any action's GetName result exactly equals
 * ComparisonName, compared case-sensitively. The sequence is enumerated on every call, and an
 * empty sequence gives false.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    public class HasActionWithNameActionFilterEvaluator : IActionFilterEvaluator
    {
        public IEnumerable<IAction> ComparisonActions { get; }

        public string ComparisonName { get; }

        public HasActionWithNameActionFilterEvaluator(IEnumerable<IAction> comparisonActions, string comparisonName)
        {
            ComparisonName = comparisonName;
            ComparisonActions = comparisonActions;
        }

        public bool ContainedInFilter()
        {
            return ComparisonActions.Any(action => action.GetName().Equals(ComparisonName));
        }
    }
}
