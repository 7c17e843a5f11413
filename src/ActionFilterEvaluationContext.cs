/*
 * Bundles the inputs for evaluating an action filter into one object whose get-only properties are
 * set once by the constructor: the actions, state, self entity, action type, comparison string and
 * MeetsAny flag.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class ActionFilterEvaluationContext
    {
        public MatchEntity SelfEntity { get; }
        public StateInformation StateInformation { get; }
        /// <summary>
        /// Stores the caller's list by reference, so later changes to that list show through here;
        /// get-only blocks only reassignment.
        /// </summary>
        public List<MatchAction> AllActions { get; }
        public ActionType TypeToFilterBy { get; }
        public bool MeetsAny { get; }
        public string ComparisonValue { get; }

        public ActionFilterEvaluationContext(
            List<MatchAction> allActions,
            StateInformation stateInformation,
            MatchEntity selfEntity,
            bool meetsAny,
            ActionType typeToFilterBy,
            string comparisonValue
            )
        {
            AllActions = allActions;
            StateInformation = stateInformation;
            SelfEntity = selfEntity;
            MeetsAny = meetsAny;
            TypeToFilterBy = typeToFilterBy;
            ComparisonValue = comparisonValue;
        }
    }
}
