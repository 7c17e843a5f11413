/*
 * Passes an action whose name equals the configured name, using string Equals, which is ordinal
 * and case-sensitive.
 */
using System;

namespace MatchLogic
{
    public class CheckActionNameActionConditionalResolver : IActionConditionalResolver
    {
        public string ActionNameToMatch { get; }

        public CheckActionNameActionConditionalResolver(string actionNameToMatch)
        {
            ActionNameToMatch = actionNameToMatch;
        }

        public bool ConditionIsTrue(MatchAction matchAction)
        {
            return matchAction.actionName.Equals(ActionNameToMatch);
        }
    }
}
