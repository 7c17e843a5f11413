/*
 * Removes status effects from the entities of a grouping and records each removal in one
 * RemoveStatusEffectModification. It returns true only if at least one effect was removed. For
 * each entity it picks one mode, in this order: every effect that came from the parent action,
 * then one effect chosen by tag, then effects of a given class and enum value, then effects of an
 * application type. Entities that block this sub-action are skipped. The private effectRemoved
 * flag is shared with AddRemoveEffectToModification, which sets it on each recorded removal.
 */
using MatchLogic.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    [Serializable]
    public class RemoveStatusEffect : SubAction
    {
        [JsonProperty]
        public EntityGrouping entityGrouping = new EntityGrouping();

        [JsonProperty]
        [DefaultValue(StatusEffectKey.ModifyDamage)]
        public StatusEffectKey statusEffectClass;

        [JsonProperty]
        public StringVariableTotal statusEffectTagSelection = new StringVariableTotal();

        /// <summary>
        /// Zero turns this filter off. A nonzero value selects removal by statusEffectClass
        /// together with this value.
        /// </summary>
        [JsonProperty]
        public int statusEffectEnumType;

        [JsonProperty]
        [DefaultValue(StatusEffectApplicationType.Ability)]
        public StatusEffectApplicationType statusEffectApplicationType;

        /// <summary>
        /// Passed to the type-based and application-type removals to limit which applier's effects
        /// are removed.
        /// </summary>
        [JsonProperty]
        public EntityCategoryPlayerSubset appliedByPlayerSubset;

        [JsonProperty]
        public bool removeAllEffectsOriginatingFromParentAction;

        [JsonIgnore] private bool effectRemoved;

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // Resolving can request input, so status is checked here and again after the tag value
            // is read, before anything is removed.
            var toEntities = entityGrouping?.GetEntities(selfEntity, stateInformation);
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            // A null tag total gives an empty string, which turns tag mode off.
            var statusEffectTag = statusEffectTagSelection?.GetValue(selfEntity, stateInformation) ?? "";
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            var actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            var subactionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            RemoveStatusEffectModification removeStatusEffectModification = new RemoveStatusEffectModification(parentAction, selfEntity, actionProcessID, subactionProcessID);
            effectRemoved = false;

            foreach (var toEntity in toEntities)
            {
                if (MatchUtils.IsSubActionBlocked(toEntity, new SubActionDataObject { SubActionType = GetSubActionType() }, parentAction, false, stateInformation))
                {
                    continue;
                }
                if (removeAllEffectsOriginatingFromParentAction)
                {
                    // A copy of the list is iterated because effects are removed from the entity
                    // inside the loop.
                    foreach (var effect in new List<AppliedStatusEffect>(toEntity.GetAllAppliedStatusEffects()))
                    {
                        if (effect.actionSourceID == parentAction.actionSourceID && toEntity.RemoveStatusEffectByEffectID(effect.effectID))
                        {
                            // The removal is recorded with the configured class and application
                            // type. Only the enum value is read from the removed effect.
                            AddRemoveEffectToModification(removeStatusEffectModification, toEntity, statusEffectClass, effect.statusEffect.GetEffectEnumValue(), 
                                statusEffectApplicationType, stateInformation);
                        }
                    }

                    continue;
                }

                if (!string.IsNullOrEmpty(statusEffectTag))
                {
                    statusEffectTag = LocIdProvider.ConvertLocIdToEffectTagString(statusEffectTag);
                    foreach (var effect in toEntity.GetAllAppliedStatusEffects())
                    {
                        // Only the first effect whose tag matches is acted on. It is removed by
                        // class and by that effect's enum value, and the loop stops whether or not
                        // the removal succeeded.
                        if (StatusEffect.GetEffectTagFromEffect(effect.statusEffect).Equals(statusEffectTag))
                        {
                            if (!toEntity.RemoveStatusEffectByType(StatusEffect.GetTypeFromKey(statusEffectClass), effect.statusEffect.GetEffectEnumValue(),
                                appliedByPlayerSubset, stateInformation))
                            {
                                break;
                            }

                            AddRemoveEffectToModification(removeStatusEffectModification, toEntity, statusEffectClass, effect.statusEffect.GetEffectEnumValue(), 
                                statusEffectApplicationType, stateInformation);
                            break;
                        }
                    }
                    continue;
                }

                if (statusEffectEnumType != 0)
                {
                    if (toEntity.RemoveStatusEffectByType(StatusEffect.GetTypeFromKey(statusEffectClass), statusEffectEnumType, appliedByPlayerSubset, stateInformation))
                    {
                        AddRemoveEffectToModification(removeStatusEffectModification, toEntity, statusEffectClass, statusEffectEnumType,
                            statusEffectApplicationType, stateInformation);
                    }

                    continue;
                }

                // NONE turns this last mode off, so an entity that matches no mode is left
                // unchanged.
                if (statusEffectApplicationType != StatusEffectApplicationType.NONE && toEntity.RemoveStatusEffectsByApplicationType(statusEffectApplicationType, appliedByPlayerSubset, stateInformation))
                {
                    AddRemoveEffectToModification(removeStatusEffectModification, toEntity, statusEffectClass, 0, statusEffectApplicationType, stateInformation);
                }
            }

            // The modification is added even when nothing was removed.
            stateInformation.matchOperation.AddModification(removeStatusEffectModification);

            // effectRemoved is reset before the loop, so it reflects only removals made on this run
            // of the instance.
            return effectRemoved;
        }

        /// <summary>
        /// Sets effectRemoved before recording. The null check on the modification does not keep
        /// the flag from being set.
        /// </summary>
        void AddRemoveEffectToModification(RemoveStatusEffectModification removeStatusEffectModification, MatchEntity entity, StatusEffectKey statusEffectKey, int statusEffectEnumEntry, StatusEffectApplicationType originActionType, StateInformation stateInformation)
        {
            effectRemoved = true;
            removeStatusEffectModification?.AddRemoveStatusEffect(entity, statusEffectKey, statusEffectEnumEntry, originActionType, stateInformation);
        }

        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.RemoveStatusEffect;
        }
    }
}
