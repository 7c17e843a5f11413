/*
 * Passes an action when any of its actionProperties appears in the set given at construction; an
 * empty set, or an action with no properties, fails.
 */
using System.Linq;

namespace MatchLogic
{
    public class ActionContainsAnyPropertyActionConditionalResolver : IActionConditionalResolver
    {
        public ActionProperties[] PropertiesToCheckFor { get; }

        public ActionContainsAnyPropertyActionConditionalResolver(params ActionProperties[] propertiesToCheckFor)
        {
            PropertiesToCheckFor = propertiesToCheckFor;
        }

        public bool ConditionIsTrue(MatchAction matchAction)
        {
            return matchAction.actionProperties.Any(property => PropertiesToCheckFor.Contains(property));
        }
    }
}
