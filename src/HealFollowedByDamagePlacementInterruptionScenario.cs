/*
 * Decides that an action is interrupted when its not-yet-run sub-actions include a Heal and the
 * future action contains an ApplyDamage or MoveDamageCounters sub-action.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class
        HealFollowedByDamagePlacementInterruptionScenario : ISimultaneousActionInterruptionScenario
    {
        [JsonConstructor]
        public HealFollowedByDamagePlacementInterruptionScenario(){ }
        public bool ActionShouldInterrupt(QueuedAction currentAction, QueuedAction futureAction)
        {
            // Only the remaining sub-actions count, so a Heal that has already run no longer
            // causes an interruption.
            var currentActionHasHeal = currentAction.RemainingSubActions.Any(queuedSubAction => queuedSubAction.subAction is Heal);
            if (!currentActionHasHeal)
                return false;
            var futureActionsContainsDamagePlacement =
                futureAction.matchAction.subActions.Any(subAction =>
                    subAction is ApplyDamage || subAction is MoveDamageCounters);
            return futureActionsContainsDamagePlacement;
        }
    }
}
