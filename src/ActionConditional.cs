/*
 * Evaluates a data-driven condition about one or more match actions for the conditional-variable
 * system. EvaluateConditionalVariable gets the actions to test from
 * ActionConditionalActionLookupFactory and gets a resolver, chosen by conditionalType, from
 * ActionConditionalResolverFactory. It then runs each action through that resolver. The JSON
 * fields configure both steps: which action source is used and which check is applied. The
 * combined outcome is inverted when conditionalResult is not TRUE.
 */
using System.Linq;

namespace MatchLogic
{
    /// <summary>
    /// Avaialble types of conditionals that can be executed
    /// </summary>
    public class ActionConditional : ConditionalVariable
    {
        /// <summary>
        /// Values are explicit and not in declaration order, so a new member needs a number not
        /// already taken rather than the next one in line.
        /// </summary>
        public enum ConditionalType
        {
            NONE = 0, 
            IsAttackGx = 1,
            MeetsEnergy = 3,
            IsNormalAttack = 4,
            IsNormalAbility = 18,
            IsAttack = 5,
            IsAbility = 6,
            IsTrainer = 7,
            WorksWhileAsleep = 8,
            WorksWhileParalyzed = 9,
            CanBeUsedOnTheBench = 19,
            ActionType = 10,
            SubActionSuccessState = 11,
            SubActionType = 12,
            WorksOnGameFirstTurn = 13,
            CheckActionName = 14,

            /// <summary>
            /// Is Attack VStar
            /// </summary>
            IsAttackVStar = 15,

            /// <summary>
            /// Is Ability VStar
            /// </summary>
            IsAbilityVStar = 16,

            /// <summary>
            /// Is either Attack or Ability VStar
            /// </summary>
            IsVStarPower = 17,

            /// <summary>
            /// Use to check if the current action is unable to be used because of condition
            /// </summary>
            IsUsableCardAction = 20
        }
        
        /// <summary>
        /// Selects the resolver in ActionConditionalResolverFactory; types with no case there get a
        /// resolver that logs an error and returns false.
        /// </summary>
        [System.ComponentModel.DefaultValue(ConditionalType.MeetsEnergy)]
        [Newtonsoft.Json.JsonProperty]
        public ConditionalType conditionalType;
        /// <summary>
        /// The lookup factory consults this only after a non-empty stringVariableTotal and the
        /// currentOperationAction path have both been passed over.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public bool originOperationAction = false;

        /// <summary>
        /// Lowest-priority lookup source; it yields the parent of the operation's currently
        /// executing queued action.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        [Newtonsoft.Json.JsonProperty]
        public bool useActivelyExecutingAction = false;
        
        /// <summary>
        /// Defaults to true, so whenever a trigger event exists the triggering action takes
        /// precedence over originOperationAction and useActivelyExecutingAction.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        [Newtonsoft.Json.JsonProperty]
        public bool currentOperationAction = true;

        /// <summary>
        /// Uses the current sub action as the matched action for the check
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public bool useCurrentSubAction = false;

        /// <summary>
        /// Used for checking JSON variables steming from actions that have a subActionType
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public int comparedIndex = 0;

        /// <summary>
        /// When this evaluates to a non-empty string, the string is read as semicolon-separated
        /// action GUIDs and overrides every other lookup option.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public StringVariableTotal stringVariableTotal = new StringVariableTotal();

        /// <summary>
        /// Evaluated once, when the resolver is built, to get the name that the CheckActionName
        /// type compares against.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public StringVariableTotal comparisonVariableTotal = new StringVariableTotal();

        /// <summary>
        /// Read only for the SubActionType check, which passes if the sub action at comparedIndex
        /// has any of these types.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public System.Collections.Generic.List<SubAction.SubActionType> subActionTypes = new System.Collections.Generic.List<SubAction.SubActionType>();

        /// <summary>
        /// False requires every looked-up action to pass; true needs just one passing action.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public bool anyMatch = false;

        /// <summary>
        /// Compared only when conditionalType is ActionType.
        /// </summary>
        [System.ComponentModel.DefaultValue(ActionType.Attack)]
        [Newtonsoft.Json.JsonProperty]
        public ActionType actionType = ActionType.Attack;

        /// <summary>
        /// An empty lookup leaves matchActionResult false, so with no actions the result is false
        /// before inversion. Example with three actions that pass, fail and pass: with anyMatch
        /// true the loop stops at the first and gives true; with anyMatch false it sets true, then
        /// meets the failure, logs it and gives false.
        /// </summary>
        public override ConditionalVariableValue EvaluateConditionalVariable(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // ToList runs the lazy lookup in full before any resolver is applied.
            var matchingActions = new ActionConditionalActionLookupFactory(this, selfEntity, stateInformation)
                .Create()
                .GetMatchingActions()
                .ToList();

            bool matchActionResult = false;
            IActionConditionalResolver actionConditionalResolver = new ActionConditionalResolverFactory().GetActionConditionalResolver(this, selfEntity, stateInformation);

            foreach(var matchingAction in matchingActions)
            {
                var conditionIsTrue = actionConditionalResolver.ConditionIsTrue(matchingAction);

                if (conditionIsTrue)
                {
                    matchActionResult = true;

                    if(this.anyMatch)
                    {
                        break;
                    }
                }

                // In all-must-match mode a single failure overrides any earlier success and ends
                // the loop.
                if(!this.anyMatch && !conditionIsTrue)
                {
                    PelnetorServiceLogger.Log($"Action '{matchingAction.actionName}' does not meet condition '{conditionalType}'", PelnetorServiceLogger.LogLevel.MATCH_DIAGNOSTICS);

                    matchActionResult = false;
                    break;
                }
            }

            // Any conditionalResult other than TRUE inverts the outcome.
            if(this.conditionalResult == ConditionalResult.TRUE)
            {
                return new ConditionalVariableValue(matchActionResult);
            }

            return new ConditionalVariableValue(!matchActionResult);
        }

        /// <summary>
        /// This conditional supplies no localization parameters.
        /// </summary>
        public override System.Collections.Generic.List<System.Tuple<string, string>> GetLocParams(string filteredObjectName)
        {
            return new System.Collections.Generic.List<System.Tuple<string, string>>();
        }
    }
}
