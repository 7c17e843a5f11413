/*
 * Applies the configured status effect to every entity the target grouping resolves, as a
 * Json.NET-serialized sub-action. For each target it first checks generic sub-action blocking and
 * any BlockStatusEffects on that target, recording blocked deltas. It then picks the effect to
 * apply, which is a copy with a new application type when the trigger came from a copied action.
 * Next it removes special conditions the new one replaces, creates the applied effect and logs it
 * in modifications. Whenever the operation starts waiting for input it returns false at once;
 * blocked targets get a fizzle UI trigger at the end.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MatchLogic
{
    [System.Serializable]
    public class ApplyStatusEffect : SubAction
    {
        /// <summary>
        /// Template effect shared by every run; GetStatusEffectToApply changes only a deep copy,
        /// never this instance.
        /// </summary>
        [JsonProperty]
        public StatusEffect statusEffect;
        [JsonProperty]
        public EntityGrouping target = new EntityGrouping();

        [JsonConstructor]
        public ApplyStatusEffect() { }

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // EffectOrigin points at the acting entity while targets are resolved and is cleared
            // after each target's blocker checks and again before returning.
            stateInformation.SetEntityCategory(EntityCategory.EffectOrigin, selfEntity.entityID);
            List<MatchEntity> targetEntities = target.GetEntities(selfEntity, stateInformation);
            // Target selection can need player input, in which case nothing is applied yet.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                return false;

            string actionProcessId = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subActionProcessId = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            // The apply modification is always added at the end, even if empty; the activate
            // modification is added only when it holds entities.
            ApplyStatusEffectModification subActionModification = new (parentAction, selfEntity, actionProcessId, subActionProcessId);
            ActivateStatusEffectModification changes = new (parentAction, selfEntity, actionProcessId, subActionProcessId);

            // Collects blocked targets both for the fizzle triggers and for the final return
            // value.
            List<string> blockedApplicationEntityIds = new();  
            foreach (MatchEntity targetEntity in targetEntities)
            {
                // Out-of-play cards are skipped and do not count as blocked.
                if (targetEntity is CardEntity targetCardEntity && targetCardEntity.IsOutOfPlay())
                    continue;

                bool isSubActionBlocked = MatchUtils.IsSubActionBlocked(targetEntity, new SubActionDataObject() { SubActionType = GetSubActionType() }, parentAction, false, stateInformation);
                if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                    return false;

                //Add the blocked actions modification to here, if any
                List<AppliedStatusEffect> retrievedBlockedEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockStatusEffects), targetEntity, stateInformation);
                // Holds this target's blocked deltas and is added to the operation only when at
                // least one blocker matched.
                BlockedActionModification blockedActionModification = new(stateInformation.matchOperation);
                foreach (AppliedStatusEffect potentialActionBlocker in retrievedBlockedEffects)
                {
                    if (potentialActionBlocker.statusEffect is BlockStatusEffects blockEffect)
                    {
                        if (blockEffect.effectTag == BlockStatusEffects.EffectTag.BlockStatusEffects)
                        {
                            // EffectOrigin is set to the acting entity again before each blocker's
                            // condition check.
                            stateInformation.SetEntityCategory(EntityCategory.EffectOrigin, selfEntity.entityID);
                            if (blockEffect.DoesIncomingMeetConditions(targetEntity, stateInformation))
                            {
                                // A nonzero enum value blocks one specific effect: both the effect
                                // class and its enum value must match. With zero, a match on
                                // application type or on the effect class key is enough. Each
                                // matching blocker adds its own delta.
                                if (blockEffect.statusEffectEnumValue != 0)
                                {
                                    //check for special status application blockers
                                    if(statusEffect.GetType() == StatusEffect.GetTypeFromKey(blockEffect.statusEffectClass) &&
                                        statusEffect.GetEffectEnumValue() == blockEffect.statusEffectEnumValue)
                                    {
                                        isSubActionBlocked = true;
                                        blockedActionModification.AddBlockedDelta(targetEntity, stateInformation.matchOperation, potentialActionBlocker);
                                    }
                                } else
                                {
                                    //check for subaction application blockers
                                    if (MatchUtils.DoesStatusEffectApplicationTypeMatch(blockEffect.BlockedApplicationType, statusEffect.statusEffectApplicationType) ||
                                        statusEffect.statusEffectType == blockEffect.statusEffectClass)
                                    {
                                        isSubActionBlocked = true;
                                        blockedActionModification.AddBlockedDelta(targetEntity, stateInformation.matchOperation, potentialActionBlocker);
                                    }
                                }
                            }
                        }
                    }
                }

                if (blockedActionModification.appliedBlockedDeltas.Count > 0)
                    stateInformation.matchOperation.AddModification(blockedActionModification);

                stateInformation.ClearEntityCategory(EntityCategory.EffectOrigin);

                //Retrieve the status effect that will be applied, being sure to apply the correct application type
                StatusEffect statusEffectToApply = GetStatusEffectToApply(parentAction, selfEntity, stateInformation);

                //Special conditions can only be applied to active entities.
                if (statusEffectToApply.statusEffectType == StatusEffectKey.SpecialCondition && targetEntity.currentPos != BoardPos.Player1Active && targetEntity.currentPos != BoardPos.Player2Active)
                    isSubActionBlocked = true;

                // Targets blocked by any rule, including a special condition aimed at a non-active
                // slot, are only listed for the fizzle trigger and get no effect.
                if(isSubActionBlocked)
                {
                    blockedApplicationEntityIds.Add(targetEntity.entityID);
                } else
                {
                    // Sleep, BadlyPoisoned and PermanentSleep replace one another: applying any of
                    // them first removes all three existing ones. The removal modification is
                    // added even when nothing was removed.
                    if (statusEffectToApply.statusEffectType == StatusEffectKey.SpecialCondition &&
                        (statusEffectToApply.GetEffectEnumValue() == (int)SpecialConditionEffect.EffectTag.Sleep ||
                        statusEffectToApply.GetEffectEnumValue() == (int)SpecialConditionEffect.EffectTag.BadlyPoisoned ||
                        statusEffectToApply.GetEffectEnumValue() == (int)SpecialConditionEffect.EffectTag.PermanentSleep))
                    {
                        RemoveStatusEffectModification removeSCModif = new(parentAction, selfEntity, actionProcessId, subActionProcessId);
                        if (targetEntity.RemoveStatusEffectByType(typeof(SpecialConditionEffect), (int)SpecialConditionEffect.EffectTag.Sleep))
                            removeSCModif.AddRemoveStatusEffect(targetEntity, StatusEffectKey.SpecialCondition, (int)SpecialConditionEffect.EffectTag.Sleep, StatusEffectApplicationType.NONE, stateInformation);
                        if (targetEntity.RemoveStatusEffectByType(typeof(SpecialConditionEffect), (int)SpecialConditionEffect.EffectTag.BadlyPoisoned))
                            removeSCModif.AddRemoveStatusEffect(targetEntity, StatusEffectKey.SpecialCondition, (int)SpecialConditionEffect.EffectTag.BadlyPoisoned, StatusEffectApplicationType.NONE, stateInformation);
                        if (targetEntity.RemoveStatusEffectByType(typeof(SpecialConditionEffect), (int)SpecialConditionEffect.EffectTag.PermanentSleep))
                            removeSCModif.AddRemoveStatusEffect(targetEntity, StatusEffectKey.SpecialCondition, (int)SpecialConditionEffect.EffectTag.PermanentSleep, StatusEffectApplicationType.NONE, stateInformation);

                        stateInformation.matchOperation.AddModification(removeSCModif);
                    }

                    // A new Paralyze replaces an existing Paralyze.
                    if (statusEffectToApply.statusEffectType == StatusEffectKey.SpecialCondition && statusEffectToApply.GetEffectEnumValue() == (int) SpecialConditionEffect.EffectTag.Paralyze)
                    {
                        RemoveStatusEffectModification removeSCModif = new(parentAction, selfEntity, actionProcessId, subActionProcessId);
                        if (targetEntity.RemoveStatusEffectByType(typeof(SpecialConditionEffect), (int)SpecialConditionEffect.EffectTag.Paralyze))
                            removeSCModif.AddRemoveStatusEffect(targetEntity, StatusEffectKey.SpecialCondition, (int)SpecialConditionEffect.EffectTag.Paralyze, StatusEffectApplicationType.NONE, stateInformation);
                        stateInformation.matchOperation.AddModification(removeSCModif);
                    }

                    // A new Poison replaces an existing Poison only; an existing BadlyPoisoned is
                    // kept.
                    if (statusEffectToApply.statusEffectType == StatusEffectKey.SpecialCondition && statusEffectToApply.GetEffectEnumValue() == (int)SpecialConditionEffect.EffectTag.Poison)
                    {
                        RemoveStatusEffectModification removeSCModif = new(parentAction, selfEntity, actionProcessId, subActionProcessId);
                        if (targetEntity.RemoveStatusEffectByType(typeof(SpecialConditionEffect), (int)SpecialConditionEffect.EffectTag.Poison))
                            removeSCModif.AddRemoveStatusEffect(targetEntity, StatusEffectKey.SpecialCondition, (int)SpecialConditionEffect.EffectTag.Poison, StatusEffectApplicationType.NONE, stateInformation);
                        stateInformation.matchOperation.AddModification(removeSCModif);
                    }

                    //check and see if there is a modc effect restore mapping that will need to be applied to the new effect
                    string restoreEffectId = "";
                    // The restore ID is looked up by the parent action's source ID and stays empty
                    // when there is no mapping or no entry.
                    if (stateInformation.modcRestoreEffectIDMappings != null && stateInformation.modcRestoreEffectIDMappings.ContainsKey(parentAction.actionSourceID))
                        restoreEffectId = stateInformation.modcRestoreEffectIDMappings[parentAction.actionSourceID];

                    // Creating the applied effect can start a wait for input. The check comes
                    // before AddStatusEffect, so the effect is not attached, but any special
                    // conditions removed above stay removed.
                    AppliedStatusEffect appliedStatusEffect = new (selfEntity, targetEntity, statusEffectToApply, statusEffectToApply.duration, stateInformation, restoreEffectId, parentAction.actionName, parentAction.actionSourceID, parentAction.actionType);
                    if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                        return false;
                    targetEntity.AddStatusEffect(appliedStatusEffect);
                    subActionModification.AddStatusEffectEntity(targetEntity, appliedStatusEffect, appliedStatusEffect.remainingDuration, stateInformation);
                    changes.AddStatusEffectEntity(targetEntity, appliedStatusEffect, stateInformation);

                    // Special conditions also store the applied effect's intVal in the board
                    // tracker, keyed by its effect ID.
                    if(statusEffectToApply.statusEffectType == StatusEffectKey.SpecialCondition)
                        stateInformation.matchOperation.workingBoard.specialConditionValueTracker.Add(appliedStatusEffect.effectID, appliedStatusEffect.intVal);
                }
            }

            if(blockedApplicationEntityIds.Count > 0)
            {
                foreach (string blockedEntityTarget in blockedApplicationEntityIds)
                {
                    // One fizzle trigger per blocked target, tied to the action's origin position.
                    CreateUITriggerModification UITriggerMod = new(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessId, subActionProcessId, true, true, ClientTrigger.ActionEffect, (int)ActionVFX.Fizzle, blockedEntityTarget);
                    stateInformation.matchOperation.AddModification(UITriggerMod);
                }
            }

            stateInformation.matchOperation.AddModification(subActionModification);
            if (changes.updatedEntities.Count != 0)
                stateInformation.matchOperation.AddModification(changes);

            stateInformation.ClearEntityCategory(EntityCategory.EffectOrigin);
            // Returns true unless every resolved target was blocked. Example: 3 targets with 1
            // blocked gives true; 2 of 2 blocked gives false; an empty target list gives false.
            return blockedApplicationEntityIds.Count != targetEntities.Count;
        }

        internal override List<System.Tuple<string, string>> GetLocParams()
        {
            // This sub-action supplies no localization parameters.
            return new List<System.Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.ApplyStatusEffect;
        }

        /// <summary>
        /// Returns the template unless the trigger event has a copied action ID and the template's
        /// application type is neither Game nor Special. In that case the type is derived from the
        /// parent action, and a deep copy is made only if it differs. Example: an Attack-type
        /// template run by an ability with NormalAbility becomes an Ability-type copy.
        /// </summary>
        private StatusEffect GetStatusEffectToApply(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            if (string.IsNullOrEmpty(stateInformation.triggerEvent.copiedActionID) || 
                statusEffect.statusEffectApplicationType == StatusEffectApplicationType.Game || 
                statusEffect.statusEffectApplicationType == StatusEffectApplicationType.Special)
            {
                return statusEffect;
            }

            StatusEffectApplicationType copiedActionModifiedStatusEffectApplicationType = GetCopiedActionModifiedStatusEffectApplicationType(parentAction, selfEntity, stateInformation);
            if (copiedActionModifiedStatusEffectApplicationType != statusEffect.statusEffectApplicationType)
            {
                StatusEffect statusEffectCopy = statusEffect.DeepCopy();
                statusEffectCopy.statusEffectApplicationType = copiedActionModifiedStatusEffectApplicationType;
                return statusEffectCopy;
            }
            return statusEffect;
        }

        private StatusEffectApplicationType GetCopiedActionModifiedStatusEffectApplicationType(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // The first matching property in the order listed wins; when nothing matches, the
            // template's own type is kept.
            if (parentAction.actionType == ActionType.Attack)
            {
                if (parentAction.actionProperties.Contains(ActionProperties.NormalAttack))
                    return StatusEffectApplicationType.Attack;
                if (parentAction.actionProperties.Contains(ActionProperties.GxAttack))
                    return StatusEffectApplicationType.AttackGX;
                if (parentAction.actionProperties.Contains(ActionProperties.VStarAttack))
                    return StatusEffectApplicationType.AttackVStar;
            } else if (parentAction.actionType == ActionType.Ability)
            {
                if (parentAction.actionProperties.Contains(ActionProperties.NormalAbility))
                    return StatusEffectApplicationType.Ability;
                if (parentAction.actionProperties.Contains(ActionProperties.VStarAbility))
                    return StatusEffectApplicationType.AbilityVStar;
            } else if (parentAction.actionType == ActionType.Trainer)
            {
                // Trainer types are derived only when the acting entity is a card; both item
                // formats map to Item.
                if (selfEntity is CardEntity selfCard)
                {
                    if (selfCard.GetCardFormat(stateInformation.matchOperation.workingBoard) == CardFormat.TrainerTool)
                        return StatusEffectApplicationType.Tool;
                    if (selfCard.GetCardFormat(stateInformation.matchOperation.workingBoard) == CardFormat.TrainerSupporter)
                        return StatusEffectApplicationType.Supporter;
                    if (selfCard.GetCardFormat(stateInformation.matchOperation.workingBoard) == CardFormat.TrainerStadium)
                        return StatusEffectApplicationType.Stadium;
                    if (selfCard.GetCardFormat(stateInformation.matchOperation.workingBoard) == CardFormat.TrainerItem || selfCard.GetCardFormat(stateInformation.matchOperation.workingBoard) == CardFormat.TrainerItemDaldedor)
                        return StatusEffectApplicationType.Item;
                }
            }
            return statusEffect.statusEffectApplicationType;
        }
    }
}
