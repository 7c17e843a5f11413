/*
 * Recognises abilities whose only job is to move damage counters, optionally followed by their own
 * cooldown. ContainedInFilter passes if any action in the sequence qualifies. The public static
 * IsDamageCounterMovementAbility requires that the first sub action is a MoveDamageCounters with a
 * non-empty from, that the action is an Ability, and that any second sub action is a cooldown.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    public class HasDamageCounterMovementAbilityActionFilterEvaluator : IActionFilterEvaluator
    {
        public IEnumerable<MatchAction> ComparisonActions { get; }

        public HasDamageCounterMovementAbilityActionFilterEvaluator(IEnumerable<MatchAction> comparisonActions)
        {
            ComparisonActions = comparisonActions;
        }

        public bool ContainedInFilter()
        {
            return ComparisonActions.Any(action =>
            {
                MoveDamageCounters moveDamageCounters;
                return IsDamageCounterMovementAbility(action, out moveDamageCounters);
            });
        }

        /// <summary>
        /// The out parameter receives the first sub action whenever it is a MoveDamageCounters,
        /// even when the method then returns false; otherwise it is null. An action with no sub
        /// actions fails.
        /// </summary>
        public static bool IsDamageCounterMovementAbility(MatchAction action, out MoveDamageCounters moveDamageCountersSubAction)
        {
            moveDamageCountersSubAction = null;

            var firstSubAction = action.subActions.FirstOrDefault() as MoveDamageCounters;
            if (firstSubAction == null)
            {
                return false;
            }

            moveDamageCountersSubAction = firstSubAction;

            bool actionIsAbility = action.actionType == ActionType.Ability;

            bool fromIsDefined = firstSubAction.from != null && !firstSubAction.from.IsEmpty();

            // For example, [MoveDamageCounters] qualifies, [MoveDamageCounters, cooldown]
            // qualifies, and any action with three sub actions fails.
            bool hasNoOrJustCooldownSubActions = action.subActions.Count == 1
                || (action.subActions.Count == 2 && IsSubActionAbilityCooldown(action, action.subActions[1]));

            return actionIsAbility
                && fromIsDefined
                && hasNoOrJustCooldownSubActions
            ;
        }

        /// <summary>
        /// A cooldown is an ApplyStatusEffect whose BlockCardActions effect names the blocked
        /// action through a SingleStringTotal.
        /// </summary>
        private static bool IsSubActionAbilityCooldown(MatchAction action, SubAction subAction)
        {
            if (!(subAction is ApplyStatusEffect applyStatusEffect))
            {
                return false;
            }
            if (!(applyStatusEffect.statusEffect is BlockCardActions blockCardActions))
            {
                return false;
            }
            if (!(blockCardActions.blockedSpecificAction is SingleStringTotal singleStringTotal))
            {
                return false;
            }
            // An explicit string must exactly equal this action's actionName, and an
            // ActionDataStrings variable counts when its currentOperationAction flag is set; any
            // other variable kind does not count.
            switch (singleStringTotal.stringVariable)
            {
                case ExplicitStringVariable explicitStringVariable:
                    return explicitStringVariable.explicitValue == action.actionName;
                case ActionDataStrings actionDataStrings:
                    return actionDataStrings.currentOperationAction;
                default:
                    return false;
            }
        }
    }
}
