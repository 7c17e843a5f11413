/*
 * Scans applied status effects for the first block effect that blocks damage or all sub-actions,
 * accepts the compared entity and carries the BlockSubActions tag. The answer is whether that
 * effect's action name is the bench damage-negation name.
 */
using System.Collections.Generic;
namespace MatchLogic
{
    public static class TeraUtils
    {
        public static bool IsUsingTeraBlock(MatchEntity comparedEntity, List<AppliedStatusEffect> statusEffects, StateInformation stateInformation)
        {
            // An empty list gives false; a null list throws when foreach starts.
            foreach (var statusEffect in statusEffects)
            {
                if (statusEffect.statusEffect is BlockSubActionEffects blockEffect)
                {
                    if ((blockEffect.blockedSubActionType == SubAction.SubActionType.Damage ||
                    blockEffect.blockedSubActionType == SubAction.SubActionType.AllSubActions) &&
                    blockEffect.DoesIncomingMeetConditions(comparedEntity, stateInformation) &&
                    blockEffect.effectTag == BlockSubActionEffects.EffectTag.BlockSubActions)
                    {
                        // The first qualifying effect decides the result, so a later qualifying
                        // effect with the matching name is never reached if an earlier one has
                        // another name.
                        return statusEffect.actionName == "NegateDamageToTeraOnBench";
                    }
                }
            }

            return false;
        }
    }
}
