/*
 * Filters on conditions rather than on the tested entity: the result depends only on whether all
 * conditionalVariables pass for selfEntity and the state, and comparisonEntity is never read
 * directly. Its parameters are collected by asking each variable in turn.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    [System.Serializable]
    public class ConditionFilter : EntityFilter
    {
        [JsonProperty]
        public List<ConditionalVariable> conditionalVariables = new List<ConditionalVariable>();

        public override bool ContainedInFilter(MatchEntity comparisonEntity, MatchEntity selfEntity,
            StateInformation stateInformation)
        {
            return MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, conditionalVariables);
        }

        public override void GetEntityFiltersForConditionalParameters(ConditionParameters result)
        {
            foreach (var conditionalVariable in conditionalVariables)
            {
                conditionalVariable.PopulateConditionalsForParameters(result);
            }
        }
    }
}
