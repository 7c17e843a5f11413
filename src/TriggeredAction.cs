/*
 * Decides whether a passive, event-triggered action fires for its owning entity. The event type
 * must match triggerEventType. The trigger entity must fall within triggerTarget, or triggerTarget
 * must have no locations. It must also satisfy the triggeredByWho evaluator. For card owners,
 * matching BlockCardActions effects can veto the action. The action's conditions are evaluated
 * last.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class TriggeredAction : MatchAction, IPassiveAction
    {
        /// <summary>
        /// Effects are associated with this, such as "during your turn" "dominion" and "being fierce"
        /// </summary>
        [DefaultValue(EntityCategoryPlayerSubset.Both)] [JsonProperty] public EntityCategoryPlayerSubset triggeredByWho = EntityCategoryPlayerSubset.Both;
        /// <summary>
        /// With no entity locations, any trigger entity qualifies.
        /// </summary>
        [JsonProperty] public EntityGrouping triggerTarget = new EntityGrouping();
        [DefaultValue(MatchEventType.DuringEndTurn)] [JsonProperty] public MatchEventType triggerEventType;
        [JsonProperty] public TriggerEvent removalEvent = new TriggerEvent();
        [JsonProperty] public bool worksOutOfPlay;
        [JsonProperty] public PassiveVisualEffect passiveEffect;
        [JsonProperty] public bool rerunConditionsOnActionStart;
        /// <summary>
        /// Passes only when every conditional variable in the inherited conditions passes.
        /// </summary>
        public bool AreValidConditions(MatchEntity selfEntity, StateInformation stateInformation)
        {
            return MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, conditions);
        }

        /// <summary>
        /// Every failed check returns false; only the final conditions check can return true.
        /// </summary>
        public override bool IsValidAction(MatchEntity selfEntity, StateInformation stateInformation)
        {
            if (stateInformation.triggerEvent.matchEventType == triggerEventType)
            {
                if(triggerTarget.Includes(stateInformation.triggerEvent.triggerEntity, selfEntity, stateInformation) || triggerTarget.entityLocations.Count == 0)
                {
                    // A new evaluator is created per call for the triggeredByWho subset. It
                    // compares the trigger entity with selfEntity.
                    if (!new EntityCategoryPlayerSubsetEvaluatorFactory().GetEntityCategoryPlayerSubsetEvaluator(triggeredByWho).EntityMatchesCategory(stateInformation.triggerEvent.triggerEntity, selfEntity, stateInformation))
                    {
                        return false;
                    }

                    if (selfEntity is CardEntity card)
                    {
                        // Only cards are subject to action blocking; other owners skip directly to
                        // the conditions.
                        foreach (AppliedStatusEffect blockActionEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockCardActions), selfEntity, stateInformation))
                        {
                            if (blockActionEffect.statusEffect is BlockCardActions blockActions)
                            {
                                if(blockActions.effectTag == BlockCardActions.EffectTag.BlockCardActions)
                                {
                                    string storedActionName = blockActions.allowSpecificAction?.GetValue(selfEntity, stateInformation) ?? "";
                                    // An action whose name equals the effect's allowed action is
                                    // exempt. An empty or missing allowed name exempts nothing.
                                    if (string.IsNullOrEmpty(storedActionName) || !storedActionName.Equals(actionName))
                                    {
                                        // Ability blocks whose applied effect has an empty strVal
                                        // do not veto here.
                                        if (!(blockActions.blockedCardActions == ActionType.Ability && string.IsNullOrEmpty(blockActionEffect.strVal)))
                                        {
                                            // The veto requires a blocked format other than NONE
                                            // that equals the card's current format.
                                            if (blockActions.blockedCardFormats != CardFormat.NONE && blockActions.blockedCardFormats == card.GetCardFormat(stateInformation.matchOperation.workingBoard))
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return AreValidConditions(selfEntity, stateInformation);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns passiveEffect through its StatusEffect type for IPassiveAction callers.
        /// </summary>
        public StatusEffect GetPassiveEffect()
        {
            return passiveEffect;
        }

        public bool GetWorksOutOfPlay()
        {
            return worksOutOfPlay;
        }
    }
}
